/*
 * Decides whether the product runs as registered or as a trial by checking values kept in the
 * registry against keys recomputed from them. One shared instance is created on first use of
 * Instance through Init(), which builds it and then loads it. The three-argument Init only builds
 * an unloaded instance, so its caller must call LoadLicense. LoadLicense first resets all public
 * state, then sets IsRegistered, IsValid, the licensee names and DaysLeft; any exception returns
 * the object to its reset state.
 */
using System;
using Microsoft.Win32;

namespace ZipItModel
{
    public class License
    {
        private string licenseGuid;
        private string appKey;
        private static License instance;
	    private string licenseVersion;

        private int daysLeft;
        private bool isValid;
        private bool isRegistered;

        private string licensedToName;
        private string licensedToLastname;

        private License(string liceseGUID, string appKey, string licenseVersion)
        {
            licenseGuid = liceseGUID;
            this.appKey = appKey;
            this.licenseVersion = licenseVersion;

            Reset();
        }

        public string LicenseGUID
        {
            get
            {
                return licenseGuid;
            }
        }

        public string AppKey
        {
            get
            {
                return appKey;
            }
        }

        public string LicenseVersion
        {
            get
            {
                return licenseVersion;
            }
        }

        public static void Init()
        {
            // Init with arguments assigns instance before Instance is read here, so the getter
            // finds it set and does not call Init again.
            Init(a.ac(-510521042), a.ac(-510521083), a.ac(-510520991));
            Instance.LoadLicense();
        }

        public static void Init(string liceseGUID, string appKey, string licenseVersion)
        {
            instance = new License(liceseGUID, appKey, licenseVersion);
        }

        public static License Instance
        {
            get
            {
                if (instance == null)
                {
                    Init();
                }

                return instance;
            }
        }

        public bool IsValid { get => isValid; private set => isValid = value; }

        public bool IsRegistered { get => isRegistered; private set => isRegistered = value; }

        public string LicensedToName { get => licensedToName; private set => licensedToName = value; }

        public string LicensedToLastname { get => licensedToLastname; private set => licensedToLastname = value; }

        public int DaysLeft
        {
            get
            {
                return daysLeft;
            }

            private set
            {
                daysLeft = value;
            }
        }

        /// <summary>
        /// After this, the license is neither valid nor registered, both names are empty and
        /// DaysLeft is zero.
        /// </summary>
        private void Reset()
        {
            IsValid = false;
            IsRegistered = false;
            LicensedToName = string.Empty;
            LicensedToLastname = string.Empty;
            DaysLeft = 0;
        }

        public void LoadLicense()
        {
            Reset();

            try
            {
                // If the subkey is missing, OpenSubKey returns null and the next line throws; the
                // catch then resets everything.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(appKey, false);
                LicensedToName = rk.GetValue(a.ac(-510520967), string.Empty).ToString();
                LicensedToLastname = rk.GetValue(a.ac(-510521016), string.Empty).ToString();
                string regKey = rk.GetValue(a.ac(-510520993), string.Empty).ToString();

                // GetValue with a null name reads the subkey's default value, which holds the
                // second key.
                RegistryKey rkCR = Registry.ClassesRoot.OpenSubKey(a.ac(-510521004) + licenseGuid, false);
                string classRootKey = rkCR.GetValue(null, string.Empty).ToString();
                string trialKey = rkCR.GetValue(a.ac(-510520924), string.Empty).ToString();

                bool notValid = true;
                // Registration is checked only when both names and both stored keys are non-empty.
                if (!string.IsNullOrEmpty(LicensedToName) && !string.IsNullOrEmpty(LicensedToLastname) && !string.IsNullOrEmpty(regKey) && !string.IsNullOrEmpty(classRootKey))
                {
                    // The names are lowercased, so their case does not affect the key. The second
                    // key chains the first with the machine ID, so a registration only matches on
                    // the machine it was computed for. Both comparisons ignore case.
                    string calcRegKey = CommonUtils.Security.Security.CalculateKey(a.ac(-510520900) + licenseVersion + LicensedToName.ToLower() + LicensedToLastname.ToLower() + a.ac(-510520952));
                    string calcClassRootKey = CommonUtils.Security.Security.CalculateSecondaryKey(a.ac(-510520900) + licenseVersion + calcRegKey + CommonUtils.Security.Security.GetMachineID() + a.ac(-510520952));
                    if (string.Compare(calcRegKey, regKey, true) == 0 && string.Compare(calcClassRootKey, classRootKey, true) == 0)
                    {
                        notValid = false;
                        IsRegistered = true;
                        IsValid = true;
                    }
                }

                if (notValid)
                {
                    LicensedToName = string.Empty;
                    LicensedToLastname = string.Empty;
                }

                // A trial is considered only when registration failed, and a missing trial value
                // resets all state.
                if (!IsRegistered)
                {
                    if (string.IsNullOrEmpty(trialKey))
                    {
                        Reset();
                        return;
                    }

                    DaysLeft = 0;
                    DateTime currentDate = DateTime.Today;
                    // Checks today and each of the previous ten days. Example: a trial key
                    // computed three days ago matches at i = 3, so DaysLeft = 7. A key from ten
                    // days ago gives 0, and an older one is never matched; in both cases DaysLeft
                    // stays 0. Unlike the registration keys, this comparison is case-sensitive.
                    for (int i = 0; i <= 10; i++)
                    {
                        string calcKey = CommonUtils.Security.Security.CalculateSecondaryKey(a.ac(-510520900) + licenseVersion + currentDate.ToString(a.ac(-510520943)) + CommonUtils.Security.Security.GetMachineID() + a.ac(-510520952));
                        if (calcKey == trialKey)
                        {
                            DaysLeft = 10 - i;
                            break;
                        }
                        else
                        {
                            currentDate = currentDate.Add(new TimeSpan(-1, 0, 0, 0));
                        }
                    }

                    if (DaysLeft > 0)
                        IsValid = true;
                }
            }
            catch
            {
                Reset();
            }
        }

        public bool Register(string key)
        {
            return false;
        }
    }
}
