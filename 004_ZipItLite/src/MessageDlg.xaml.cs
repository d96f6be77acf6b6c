using System.Windows;
using ZipItModel.Archive;

namespace ZipItLite
{
    /// <summary>
    /// Tells of an entry that can't be extracted and asks whether to skip all such entries or
    /// cancel; each button's Tag is its answer.
    /// </summary>
    public partial class MessageDlg : ModalDialog
    {
        public MessageDlg()
        {
            InitializeComponent();
        }

        private void Answer_Click(object sender, RoutedEventArgs e)
        {
            ((ArchiveMessageArgs)DataContext).Action = (ArchiveMessageAction)((FrameworkElement)sender).Tag;
            Close();
        }
    }
}
