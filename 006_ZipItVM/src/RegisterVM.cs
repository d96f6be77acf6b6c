/*
 * Backs a registration form. Register is enabled once the first name, last name and key are all
 * non-empty. Registering recomputes the expected key from fixed text, the license version and the
 * lowercased names. It then compares that key with the typed key, ignoring dashes and case. On a
 * match it stores the key and names under the app's LocalMachine key, stores a machine-bound
 * secondary key under a CLSID entry, reloads the model license and notifies LicenseVM. Each
 * outcome is reported in a message box owned by the help window when one is stored.
 */
using System;
using System.Windows.Input;
using CommonUtils.Security;
using Unity;
using Microsoft.Win32;
using ZipItModel;
using ZipItVM.Implementation;
using ZipItVM.Interfaces;

namespace ZipItVM
{
	public class RegisterVM : BaseVM
	{
        string _licensedToName;
        string _licensedToLastname;
        string _licenseKey;
        RelayCommand _registerCommand;
        string _appRootKey;
        string _licenseVersion;
        string _licenseGUID;

        public RegisterVM()
		{}

		public RegisterVM(string appRootKey, string licenseVersion, string licenseGUID)
		{
			this._appRootKey = appRootKey;
			this._licenseVersion = licenseVersion;
			this._licenseGUID = licenseGUID;

			// Clear runs through the setters, so the fields start as empty strings rather than
			// null. Register can then call ToLower on the names once CanRegister allows it.
			Clear();
		}

        #region Register Command

        public ICommand RegisterCommand
		{
			get
			{
                // Created on the first access. CanRegister decides whether the button is enabled.
                if (_registerCommand == null)
                    _registerCommand =
                        new RelayCommand(param => Register(), param => CanRegister());
                return _registerCommand;
			}
		}

		public string LicensedToName
		{
			get
			{
				return _licensedToName;
			}
			set
			{
				_licensedToName = value;
                // No change notice is raised here. The requery only checks again whether Register
                // may run.
                CommandManager.InvalidateRequerySuggested();
			}
		}

		public string LicensedToLastname
		{
			get
			{
				return _licensedToLastname;
			}
			set
			{
				_licensedToLastname = value;
                CommandManager.InvalidateRequerySuggested();
			}
		}

		public string LicenseKey
		{
			get
			{
				return _licenseKey;
			}
			set
			{
				_licenseKey = value;
				CommandManager.InvalidateRequerySuggested();
			}
		}

		#endregion

		#region Private Methods

		private void Register()
		{
			IObjectStorageService serv = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			IModalDialogService vm_serv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IWindow helpWnd = null;
			
			// Guarded with HasInstance, so helpWnd stays null when no help window is stored.
			if (serv.HasInstance<IWindow>(SLConstants.HelpWindow))
				helpWnd = serv.GetInstance<IWindow>(SLConstants.HelpWindow);

			IModalDialog view = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mb = new MessageBoxVM();

			// The names are lowercased first, so "Ann" and "ann" give the same expected key.
			string key = Security.CalculateKey(
				"LICENSE_SEED_PLACEHOLDER" +
				_licenseVersion +
				LicensedToName.ToLower() + 
				LicensedToLastname.ToLower() +
				"BAF"
			);

			// Dashes are removed and the comparison ignores case, so a typed "AB-CD" matches a
			// computed "abcd".
			if( string.Compare( LicenseKey.Replace( "-", string.Empty ), key, true ) != 0 )
			{
				mb.Title = "Error";
				mb.OKButtonTitle = "OK";
				mb.Message = "You have enter an invalid License Key.\r\nPlease check if any of your details were entered "+
									"incorrectly and try again later.";
				mb.Type = MessageBoxType.Error;

				vm_serv.ShowDialog(view, mb, helpWnd);
				return;
			}

			// Built from the verified key plus the machine ID, so the stored secondary value is
			// tied to this computer.
			string secondKey = Security.CalculateSecondaryKey(
				"LICENSE_SEED_PLACEHOLDER" +
					_licenseVersion +
					key +
					Security.GetMachineID() +
					"BAF" );

			try
			{
				// CreateSubKey under LocalMachine or ClassesRoot can throw without enough rights.
				// The catch below turns that into the registry error message.
				RegistryKey licenseKey = Registry.LocalMachine.CreateSubKey(_appRootKey);
                licenseKey.SetValue("LicenseKey", key, RegistryValueKind.String);
                licenseKey.SetValue("LicenseName", LicensedToName, RegistryValueKind.String);
                licenseKey.SetValue("LicenseLastName", LicensedToLastname, RegistryValueKind.String);
                licenseKey.Close();

				RegistryKey machineKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + _licenseGUID);
                machineKey.SetValue(null, secondKey, RegistryValueKind.String);
                machineKey.Close();

				// license loaded and registered
				License.Instance.LoadLicense();

                // If the reloaded license still reports unregistered, this throw leads to the same
                // error message as a registry failure.
                if (!License.Instance.IsRegistered)
                    throw new Exception();

				// Raises change notices so views bound to LicenseVM show the registered state.
				LicenseVM.Instance.IsRegistredChanged();
			}
			catch
			{
				mb.Title = "Error";
				mb.OKButtonTitle = "OK";
				mb.Message = "An error occurred while accessing the system registry. It could happen " +
									"because you are not running FolderSpy as an administrator, or your system just is misbehaving.\n\n" +
									"Please try to register again later.";
				mb.Type = MessageBoxType.Error;

				vm_serv.ShowDialog(view, mb, helpWnd);
				return;
			}
			
			// The fields are cleared only on success. On either error path the typed values stay
			// so they can be corrected.
			Clear();
			
			mb.Title = "Registration";
			mb.OKButtonTitle = "OK";
			mb.Message = "Congratulations, you have just registered FolderSpy :).\n" +
								"Thank you for purchasing our software, and enjoy the features and improvements of the\n" +
								"Profession edition :)";
			mb.Type = MessageBoxType.Message;

			vm_serv.ShowDialog(view, mb, helpWnd);
		}

		private void Clear()
		{
			LicensedToName = String.Empty;
			LicensedToLastname = String.Empty;
			LicenseKey = String.Empty;
		}

		private bool CanRegister()
		{
			if (string.IsNullOrEmpty(LicensedToName)
					|| string.IsNullOrEmpty(LicensedToLastname)
					|| string.IsNullOrEmpty(LicenseKey))
				return false;

			return true;
		}

		#endregion

        #region Private Command Methods

        void _registerCommand_Executed(object sender)
        {
            Register();
        }

        bool _registerCommand_CanExecute(object sender)
        {
            return CanRegister();
        }
        
        #endregion
    }
}
