/*
 * A lazily created single instance that wraps registry access for the application. .zip file
 * association is handed to a helper, which gets the running assembly's path and a fixed program
 * id. Two dialog folder paths are kept as string values under an application key in HKLM. Each
 * getter opens that key read-only and returns an empty string on any failure. Each setter opens or
 * creates the key through MachineRoot with write access and silently drops any exception.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;

namespace ZipItLite.Registry
{
    internal class RegistryService
    {
        /// <summary>
        /// A subkey path relative to HKEY_LOCAL_MACHINE, not a full hive path.
        /// </summary>
        private const string Root = "SOFTWARE\\BelviRel\\ZipIt";
        static RegistryService _service = null;
        /// <summary>
        /// Serves both as the key name under HKEY_CLASSES_ROOT and as the id handed to the
        /// association helper.
        /// </summary>
        private const string ProgID = "ZipIt";

        static public RegistryService Instance
        {
            get
            {
                if (_service == null)
                {
                    _service = new RegistryService();
                }
                return _service;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists or creates it, writable; the caller owns the
        /// returned key, and null comes back when any exception occurs, for example when access is
        /// denied.
        /// </summary>
        private RegistryKey ClassRoot
        {
            get
            {
                try
                {
                    RegistryKey cr = Microsoft.Win32.Registry.ClassesRoot;
                    RegistryKey newKey = cr.CreateSubKey(ProgID);
                    return newKey;
                }
                catch { }
                return null;
            }
        }

        public static string AppRoot
        {
            get
            {
                return RegistryService.Root;
            }
        }

        /// <summary>
        /// Same pattern under HKLM: gives a writable key for the setters, or null when it cannot be
        /// opened or created.
        /// </summary>
        private RegistryKey MachineRoot
        {
            get
            {
                try
                {
                    RegistryKey lmRoot = Microsoft.Win32.Registry.LocalMachine;
                    RegistryKey zipIt = lmRoot.CreateSubKey(RegistryService.AppRoot);
                    return zipIt;
                }
                catch { }
                return null;
            }
        }

        #region Behaviors
        public void AssociateFiles(bool bAssociate)
        {
            // The path of the assembly file holding this code, recorded as the program that opens
            // .zip files.
            string ApplicationFullFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            CommonUtils.FileAssociation.AssociateFiles(bAssociate, ".zip", ApplicationFullFileName, ProgID);
        }

        public bool IsFilesAssociated
        {
            get
            {
                return CommonUtils.FileAssociation.IsFilesAssociated(".zip", ProgID);
            }
        }
        #endregion Behaviors

        #region Open and Add File Dlg save path
        public string OpenDlgPath
        {
            get
            {
                try
                {
                    // Opened read-only, so a user without write access to the machine key can
                    // read it, and closed after the read.
                    using (RegistryKey zipIt = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryService.AppRoot))
                    {
                        // A missing key or value makes this dereference throw; the catch below
                        // turns that into an empty string.
                        return zipIt.GetValue("OpenDlgPath").ToString();
                    }
                }
                catch { }
                return string.Empty;
            }
            set
            {
                try
                {
                    // If this is null, SetValue throws and the catch discards it, so the saved
                    // path simply stays unchanged.
                    RegistryKey zipIt = MachineRoot;
                    zipIt.SetValue("OpenDlgPath", value, Microsoft.Win32.RegistryValueKind.String);
                    zipIt.Close();
                }
                catch { }
            }
        }

        public string AddFileDlgPath
        {
            get
            {
                try
                {
                    using (RegistryKey zipIt = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryService.AppRoot))
                    {
                        // Same read-only read and empty-string fallback as OpenDlgPath, for a
                        // separate value name.
                        return zipIt.GetValue("AddFileDlgPath").ToString();
                    }
                }
                catch { }
                return string.Empty;
            }
            set
            {
                try
                {
                    RegistryKey zipIt = MachineRoot;
                    zipIt.SetValue("AddFileDlgPath", value, Microsoft.Win32.RegistryValueKind.String);
                    zipIt.Close();
                }
                catch { }
            }
        }
        #endregion Open and Add File Dlg save path
    }
}
