/*
 * Holds the archive settings, sets their defaults, copies and compares them, and stores them as
 * integers under a key in HKEY_LOCAL_MACHINE. Load overwrites the three properties listed in it
 * from registry values with the same names. Afterwards, unless the shared License reports a
 * registration, it caps Compression at Normal and forces the update mode and the path method back
 * to their defaults. Reflection or registry failures in SaveProperty and Load surface as
 * InvalidProgramException.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace ZipItModel
{
    public class Options
    {
        private Compression compression;
        private UpdateMode updateMode;
        private FilePathStoreMethod filePathStoreMethod;
        private bool passwordProtected;
        private string password;
        private bool sfx;

        public Options()
        {
            SetDefaultOptions();
        }

        /// <summary>
        /// Defaults are set first, so any property that the registry lacks keeps its default value.
        /// </summary>
        public Options(string rootKey)
        {
            SetDefaultOptions();
            Load(rootKey);
        }

        public Compression Compression { get => compression; set => compression = value; }
        public UpdateMode UpdateMode { get => updateMode; set => updateMode = value; }
        public FilePathStoreMethod FilePathStoreMethod { get => filePathStoreMethod; set => filePathStoreMethod = value; }
        public bool PasswordPretected { get => passwordProtected; set => passwordProtected = value; }
        public string Password { get => password; set => password = value; }
        public bool SFX { get => sfx; set => sfx = value; }
        /// <summary>
        /// KeepStructure starts true and RenameFiles false; SetDefaultOptions, CopyTo and Equals
        /// leave both untouched.
        /// </summary>
        public bool KeepStructure { get; set; } = true;
        public bool RenameFiles { get; set; }

        public void SetDefaultOptions()
        {
            Compression = Compression.Normal;
            UpdateMode = UpdateMode.AddAndReplace;
            FilePathStoreMethod = FilePathStoreMethod.Relative;
            PasswordPretected = false;
            Password = string.Empty;
            SFX = false;
        }

        public void CopyTo(Options opt)
        {
            opt.Compression = Compression;
            opt.UpdateMode = UpdateMode;
            opt.FilePathStoreMethod = FilePathStoreMethod;
            opt.PasswordPretected = PasswordPretected;
            opt.Password = Password;
            opt.SFX = SFX;
        }

        /// <summary>
        /// Compares the same six properties that CopyTo copies, with Password compared by ordinal
        /// string equality; a null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(Options opt)
        {
            if (opt.Compression != Compression)
                return false;

            if (opt.UpdateMode != UpdateMode)
                return false;

            if (opt.FilePathStoreMethod != FilePathStoreMethod)
                return false;

            if (opt.PasswordPretected != PasswordPretected)
                return false;

            if (opt.Password != Password)
                return false;

            if (opt.SFX != SFX)
                return false;

            return true;
        }

        public void SaveProperty(string rootKey, string prop)
        {
            try
            {
                PropertyInfo p = GetType().GetProperty(prop);
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(rootKey))
                {
                    // The property value is unboxed to int, so bool or string properties throw
                    // here. An unknown name gives a null PropertyInfo, which also throws; both
                    // cases are rethrown below without the original exception.
                    rk.SetValue(p.Name, (int)p.GetValue(this, null));
                }
            }
            catch
            {
                throw new InvalidProgramException(a.ac(-510520813));
            }
        }

        public void Load(string rootKey)
        {
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(rootKey);
                if (rk == null)
                    return;

                string[] props = new string[] { a.ac(-510520650), a.ac(-510520700), a.ac(-510520683) };

                foreach (var item in props)
                {
                    PropertyInfo prop = GetType().GetProperty(item);
                    // The fallback is the property's current value, so a missing registry value
                    // leaves the property unchanged.
                    object val = rk.GetValue(prop.Name, prop.GetValue(this, null));

                    if (val != null)
                        prop.SetValue(this, val, null);
                }

                // The first access to License.Instance reads the license from the registry.
                if (!License.Instance.IsRegistered)
                {
                    // This relies on the Compression members being ordered so that levels above
                    // Normal have larger values.
                    if (Compression > Compression.Normal)
                        Compression = Compression.Normal;

                    UpdateMode = UpdateMode.AddAndReplace;
                    FilePathStoreMethod = FilePathStoreMethod.Relative;
                }
            }
            catch
            {
                throw new InvalidProgramException(a.ac(-510520745));
            }
            finally
            {
                // The key is closed on every path, including the early return when the key is
                // missing.
                if (rk != null)
                    rk.Close();
            }
        }
    }
}
