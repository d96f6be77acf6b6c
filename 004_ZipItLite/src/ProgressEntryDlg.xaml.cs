namespace ZipItLite
{
    /// <summary>
    /// Progress of archived files copied out by a drag; its DataContext is the
    /// ArchiveProgressEntryVM, and the archive view model closes it.
    /// </summary>
    public partial class ProgressEntryDlg : ModalDialog
    {
        public ProgressEntryDlg()
        {
            InitializeComponent();
        }
    }
}
