using System;
using OS;

namespace CommonUtils
{
    /// <summary>
    /// Wraps the HKEY_CLASSES_ROOT subkey named by the extension. Every member catches its own
    /// exceptions instead of passing them to the caller.
    /// </summary>
    public class FileAssociation
    {
        private string _fileExtension;

        /// <summary>
        /// An object which represents a file association.
        /// </summary>
        /// <param name="extension">The file extension without the point.</param>
        public FileAssociation(string extension)
        {
            _fileExtension = extension;
        }

        /// <summary>
        /// Returns true, if the file association for this file extension exists,
        /// otherwise false.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
                    // The key is read only to test whether it is there, then closed.
                    Microsoft.Win32.RegistryKey fkey = rkey.OpenSubKey(_fileExtension);
                    if (fkey == null)
                    {
                        return false;
                    }
                    fkey.Close();
                }
                catch
                {
                    // Any exception, including lack of access, is reported as "does not exist".
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Creates a regstry subkey for this file extension.
        /// </summary>
        public void Create()
        {
            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
                rkey.CreateSubKey(_fileExtension).Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the registry subkey for this file extension.
        /// </summary>
        public void Delete()
        {
            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
                rkey.DeleteSubKeyTree(_fileExtension);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Return the coresponding Progid to this file association.
        /// </summary>
        /// <returns>Returns the name of the Progid, otherwise an empty value.</returns>
        public string GetProgID()
        {
            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
                using (rkey = rkey.OpenSubKey(_fileExtension))
                {
                    // Reads the default value of the key. If that value or the key is missing,
                    // ToString or GetValue throws, and the catch returns an empty string.
                    return rkey.GetValue("", null, Microsoft.Win32.RegistryValueOptions
                        .DoNotExpandEnvironmentNames).ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets a new Progid to this file association.
        /// </summary>
        /// <param name="progId">The name of the file class.</param>
        public void SetProgID(string progId)
        {
            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
                // The key is opened for writing. If it does not exist, rkey is null, the call
                // throws, and the exception is swallowed, so the ProgID is left unchanged.
                rkey = rkey.OpenSubKey(_fileExtension, true);
                rkey.SetValue(string.Empty, progId, Microsoft.Win32.RegistryValueKind.String);
                rkey.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Associates the files for particular file extension.
        /// </summary>
        /// <param name="bAssociate">true to associate, else false.</param>
        /// <param name="fileType">The file extension, which will be associated.</param>
        /// <param name="path">The path to the executable which will be started if a file is double clicked.</param>
        /// <param name="progID">The name of the file class.</param>
        public static void AssociateFiles(bool bAssociate, string fileType, string path, string progID)
        {
            try
            {
                if (bAssociate)
                {
                    Microsoft.Win32.RegistryKey rkey, skey, rkDefaultIcon, rkshell;

                    rkey = Microsoft.Win32.Registry.ClassesRoot;
                    skey = rkey.CreateSubKey(progID);
                    rkDefaultIcon = skey.CreateSubKey("DefaultIcon");
                    // The icon is taken from index 0 of the executable. The path is quoted so that
                    // spaces in it are allowed.
                    rkDefaultIcon.SetValue(null, "\"" + path + "\",0");
                    rkDefaultIcon.Close();

                    rkshell = skey.CreateSubKey("shell\\open\\command");
                    // The command of the "open" verb. "%1" is replaced by the path of the opened
                    // file.
                    rkshell.SetValue(null, path + " \"%1\"", Microsoft.Win32.RegistryValueKind.ExpandString);
                    rkshell.Close();
                    skey.Close();
                }
                FileAssociation fa = new FileAssociation(fileType);
                // The extension key must exist before SetProgID, because SetProgID opens the key
                // and never creates it.
                if (!fa.Exists)
                {
                    fa.Create();
                }
                if (bAssociate)
                {
                    fa.SetProgID(progID);
                }
                else
                {
                    // Disassociating only clears the default value. The ProgID key and the
                    // extension key are both kept.
                    fa.SetProgID(string.Empty);
                }

                // Tells the Windows shell that associations have changed, so that Explorer
                // refreshes its icons and handlers.
                Win32.SHChangeNotify(0x08000000, 0x2000, IntPtr.Zero, IntPtr.Zero);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks, if a extension is associated to a prog class.
        /// </summary>
        /// <param name="fileType">The file extension</param>
        /// <param name="progID">The name of the class file.</param>
        /// <returns>true, if the file class extension is associated,
        /// otherwise false.</returns>
        public static bool IsFilesAssociated(string fileType, string progID)
        {
            try
            {
                FileAssociation fa = new FileAssociation(fileType);
                if (!fa.Exists)
                {
                    return false;
                }
                // The comparison is case-sensitive and exact. A failed read returns an empty
                // string, which never equals a non-empty progID.
                if (fa.GetProgID() != progID)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }// class
}//namespace
