using System;
using System.ComponentModel;
using System.Windows;
using ZipItVM;

namespace ZipItLite
{
    /// <summary>
    /// Progress of packing or extracting; its DataContext is the ArchiveVM. It closes itself when
    /// the work completes, and stays open after a cancel or a failure until Close is clicked.
    /// </summary>
    public partial class ProgressDlg : ModalDialog
    {
        private ArchiveProgressVM _progress;

        public ProgressDlg()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _progress = ((ArchiveVM)DataContext).ArchiveProgress;
            _progress.PropertyChanged += Progress_PropertyChanged;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_progress != null)
                _progress.PropertyChanged -= Progress_PropertyChanged;
        }

        private void Progress_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsComplete" && _progress.IsComplete && !_progress.IsCanceled)
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
