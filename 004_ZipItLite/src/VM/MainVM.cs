using ZipItLite.Registry;
using ZipItModel;
using ZipItVM;

namespace ZipItLite.VM
{
    /// <summary>
    /// View model of the main window: the archive, its options (kept under Rev.Root), the typed
    /// password and the .zip association.
    /// </summary>
    public class MainVM : BaseVM
    {
        private string _password = string.Empty;
        private string _confirmPassword = string.Empty;

        public MainVM()
        {
            Options = new OptionsVM(Rev.Root);
            Archive = new ArchiveVM(Options);
        }

        public ArchiveVM Archive { get; private set; }

        public OptionsVM Options { get; private set; }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
        }

        public bool IsFilesAssociated
        {
            get { return RegistryService.Instance.IsFilesAssociated; }
            set
            {
                RegistryService.Instance.AssociateFiles(value);
                OnPropertyChanged("IsFilesAssociated");
            }
        }

        public void OpenArchive(string fileName)
        {
            Archive.OpenArchive(fileName);
        }

        public void DragTreeFiles()
        {
            Archive.DragTreeFiles();
        }

        /// <summary>
        /// Shows the archive's current password in both boxes.
        /// </summary>
        public void OptionChangeBegin()
        {
            Password = Archive.Password;
            ConfirmPassword = Archive.Password;
        }

        /// <summary>
        /// The typed password protects the archive only when "password protected" is checked and
        /// both boxes match; otherwise the archive gets none.
        /// </summary>
        public void OptionChagneEnd()
        {
            if (Options.Options.PasswordPretected && Password == ConfirmPassword)
                Archive.Password = Password;
            else
                Archive.Password = string.Empty;
        }
    }
}
