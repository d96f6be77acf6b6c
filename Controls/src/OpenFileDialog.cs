using System.Windows;
using System.Windows.Controls;
using ZipItVM;

namespace Controls
{
    /// <summary>
    /// Asks for a folder, starting at the archive's default extraction location, and extracts the
    /// archive of its DataContext (an ArchiveVM) there. It shows nothing itself.
    /// </summary>
    public class OpenFileDialog : Control
    {
        public OpenFileDialog()
        {
            Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            ArchiveVM archive = (ArchiveVM)DataContext;
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.SelectedPath = archive.DefaultExtractLocation;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    archive.ExtractArchive(dlg.SelectedPath);
                }
            }
        }
    }
}
