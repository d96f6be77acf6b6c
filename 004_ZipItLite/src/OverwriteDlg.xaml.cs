using System.Windows;
using ZipItModel.Archive;
using ZipItVM;

namespace ZipItLite
{
    /// <summary>
    /// Asks whether an extracted file replaces an existing one; each button's Tag is its answer.
    /// </summary>
    public partial class OverwriteDlg : ModalDialog
    {
        public OverwriteDlg()
        {
            InitializeComponent();
        }

        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            ((OverwriteVM)DataContext).Args.Action = (ArchiveOverwriteAction)((FrameworkElement)sender).Tag;
            Close();
        }
    }
}
