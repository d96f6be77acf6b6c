using System.Windows;
using ZipItModel.Archive;
using ZipItVM;

namespace ZipItLite
{
    /// <summary>
    /// Asks for the password of an encrypted entry; each button's Tag is its answer.
    /// </summary>
    public partial class PasswordDlg : ModalDialog
    {
        public PasswordDlg()
        {
            InitializeComponent();
        }

        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            PasswordVM vm = (PasswordVM)DataContext;
            vm.Args.Password = pswdBox.Password;
            vm.Args.Action = (ArchivePasswordAction)((FrameworkElement)sender).Tag;
            Close();
        }
    }
}
