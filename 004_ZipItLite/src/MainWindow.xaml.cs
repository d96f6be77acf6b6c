/*
 * Code-behind for the main archive window: it builds a MainVM as the DataContext and turns mouse,
 * keyboard and dialog input into calls on that VM and its Archive, while the VM's property changes
 * flow back into the password boxes and the loading overlay. Tree clicks, double-clicks and moves
 * share the _clearOnUp, _canDrag, _doubleClick and _dragStartPoint fields, so the handlers depend
 * on the down, move, up order of one press. The window draws its own title bar and resize thumbs,
 * and it hooks the native window procedure so a maximized window fits the monitor's work area. The
 * help dialog is kept as one shared instance in the object storage service.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZipItLite.Registry;
using ZipItLite.VM;
using ZipItVM;
using ZipItVM.Implementation;

namespace ZipItLite
{
    public partial class MainWindow : Window, ZipItVM.Interfaces.IWindow
    {
        #region const
        /// <summary>
        /// Number of device pixels a maximized window extends past each edge of the monitor's work
        /// area; WmGetMinMaxInfo applies it to both position and size.
        /// </summary>
        private static readonly int WndPadding = 20;
        /// <summary>
        /// Open and save dialog filter: the first entry lists both the .zip and .zipit patterns,
        /// and the second entry shows every file.
        /// </summary>
        private const string ArchiveFilter = "Zip archives (*.zip;*.zipit)|*.zip;*.zipit|All files (*.*)|*.*";
        private static readonly PropertyInfo IsSelectionChangeActiveProperty = typeof(TreeView).GetProperty("IsSelectionChangeActive", BindingFlags.Instance | BindingFlags.NonPublic);
        #endregion

        #region Data Member
        /// <summary>
        /// Text of the archive name box when it got keyboard focus; on focus loss it is compared
        /// with the current text to decide whether the archive should be reopened.
        /// </summary>
        private string _archiveNameBeforeChange = string.Empty;
        /// <summary>
        /// Set when the left button goes down on an item that is already selected, so the selection
        /// is reset on button up instead of down and a press inside a multi-selection can still
        /// drag all of it.
        /// </summary>
        private bool _clearOnUp;
        /// <summary>
        /// True from a left-button press on a selected item until the drag starts or the button is
        /// released; MouseMove starts a drag only while it is set.
        /// </summary>
        private bool _canDrag;
        /// <summary>
        /// Set after a double-click opens a file so the next left-button-down handler returns at
        /// once and clears it, without redoing selection or drag setup.
        /// </summary>
        private bool _doubleClick;
        /// <summary>
        /// Cursor position in window coordinates at the press that armed the drag; MouseMove
        /// measures movement from it.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Records that the current archive name text has already been submitted, by Enter or focus
        /// loss, so the same text is not opened twice.
        /// </summary>
        private bool _triedToOpenArchive;
        /// <summary>
        /// Non-null only while the loading visual is shown; it is created when a long operation
        /// starts and released when that operation ends.
        /// </summary>
        private ThreadedVisualHelper _loadingCtrl;
        #endregion

        #region Constructor
        public MainWindow()
        {
            InitializeComponent();


            this.VM = new MainVM();
            this.DataContext = this.VM;
            // Needed so VM-side password changes can be pushed into the password boxes, which
            // OnVMPropertyChange does.
            this.VM.PropertyChanged += new PropertyChangedEventHandler(OnVMPropertyChange);
            // Drives the loading overlay and the enabled state of the window from the archive's
            // long-operation flags.
            this.VM.Archive.PropertyChanged += new PropertyChangedEventHandler(OnArchivePropertyChange);

            // Passing true as the last argument makes the handler run even after a child element
            // has already marked the event handled, so selection and drag tracking see every
            // press.
            tvFileList.AddHandler(TreeView.MouseLeftButtonDownEvent, new RoutedEventHandler(tvFileList_MouseLeftButtonDown), true);
            tvFileList.AddHandler(TreeView.MouseLeftButtonUpEvent, new RoutedEventHandler(tvFileList_MouseLeftButtonUp), true);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // If a help dialog was opened through OpenHelpDlg, it is closed along with the main
            // window.
            ZipItVM.Interfaces.IObjectStorageService oss = ZipItVM.Implementation.ServiceLocator.Instance.GetInstance<ZipItVM.Interfaces.IObjectStorageService>();
            HelpDlg dlg = oss.GetInstance<HelpDlg>(SLConstants.HelpWindow);
            if (dlg != null)
            {
                dlg.Close();
            }
            base.OnClosing(e);
        }
        #endregion

        #region Public Property
        public MainVM VM { get; set; }
        #endregion

        #region Event Handler
        void OnArchivePropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // Either property starts this path, but only IsDoingLongOperation is read, so the
            // overlay follows that one flag.
            if (e.PropertyName == "IsDoingLongOperation" || e.PropertyName == "IsAddingFiles")
            {
                if (((ArchiveVM)sender).IsDoingLongOperation)
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                    // Disabling the window blocks input while the archive works; the end branch
                    // enables it again only when a loading visual exists.
                    this.IsEnabled = false;

                    // Visual-state transitions across the whole window are jumped to their end
                    // state before the overlay appears.
                    StopAnimations(this);
                    // A second "begin" keeps the loading visual that is already running.
                    if (_loadingCtrl == null)
                    {
                        _loadingCtrl = new ThreadedVisualHelper(()=>new LoadingCtrl(), null);
                        // The helper's HostVisual becomes the overlay's child, so whatever the
                        // helper builds with the LoadingCtrl factory is drawn inside vwLoading.
                        vwLoading.Child = _loadingCtrl.HostVisual;
                    }
                    this.vwLoading.Visibility = Visibility.Visible;
                }
                else
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    if (_loadingCtrl != null)
                    {
                        // The overlay is removed before Exit is called, so vwLoading no longer
                        // holds the host visual once the helper exits.
                        this.vwLoading.Visibility = Visibility.Collapsed;
                        this.vwLoading.Child = null;
                        _loadingCtrl.Exit();
                        _loadingCtrl = null;
                        this.IsEnabled = true;
                    }
                }

            }
        }

        /// <summary>
        /// Recursively walks the visual tree from current; for every FrameworkElement it calls
        /// SkipToFill on the storyboard of each transition in each of its VisualStateGroups, then
        /// repeats for every visual child.
        /// </summary>
        private void StopAnimations(object current)
        {
            FrameworkElement t = current as FrameworkElement;
            if (t != null)
            {
                IList groups = VisualStateManager.GetVisualStateGroups(t);
                foreach (VisualStateGroup group in groups)
                {
                    foreach (VisualTransition trans in group.Transitions)
                    {
                        if (trans.Storyboard != null)
                            trans.Storyboard.SkipToFill(t);
                    }
                }
            }

            // Any DependencyObject is searched for children, including ones that are not
            // FrameworkElements, so nested elements are still reached.
            DependencyObject parent = current as DependencyObject;
            if (parent != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    StopAnimations(VisualTreeHelper.GetChild(parent, i));
                }
            }
        }

        void OnVMPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Password")
            {
                // PasswordBox.Password is not a bindable dependency property, so it is synced by
                // hand; the inequality check skips the write when the box already holds the value,
                // so the round trip through PasswordChanged back to the VM does not reset the box.
                if (this.VM.Password != this.pswdBox1.Password)
                {
                    this.pswdBox1.Password = this.VM.Password;
                }
            }
            else if (e.PropertyName == "ConfirmPassword")
            {
                // Same one-way sync and echo guard as above, for the confirmation box.
                if (this.VM.ConfirmPassword != this.pswdBox2.Password)
                {
                    this.pswdBox2.Password = this.VM.ConfirmPassword;
                }
            }
        }

        private void tbiOptions_GotFocus(object sender, RoutedEventArgs e)
        {
            VM.OptionChangeBegin();
        }

        private void tbiOptions_LostFocus(object sender, RoutedEventArgs e)
        {
            VM.OptionChagneEnd();
        }

        private void tvFileList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                // The dropped paths are passed to the archive as a batch; the second argument
                // differs from the one btnAddFile_Click uses.
                this.VM.Archive.AddFilesAsync(files,false);
            }
        }

        private void pswdBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordChanged from the box copies the text into the VM, the reverse of
            // OnVMPropertyChange.
            MainVM vm = (MainVM)this.DataContext;
            vm.Password = this.pswdBox1.Password;
        }

        private void pswdBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            MainVM vm = (MainVM)this.DataContext;
            vm.ConfirmPassword = this.pswdBox2.Password;
        }

        private void tvFileList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Without Ctrl held, the selection is cleared and the tree's selected item becomes the
        /// only selection; with Ctrl, the item is added and nothing else changes. An item that is
        /// already selected is not re-added.
        /// </summary>
        private void HandleTreeSelection(TreeView treeView)
        {
            ArchiveEntryTreeVM item = (ArchiveEntryTreeVM)treeView.SelectedItem;
            if (item == null)
            {
                // Nothing is selected, so no reset is left pending for button up.
                _clearOnUp = false;
                return;
            }


            // Clear selection if ctrl key is up.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                this.VM.Archive.SelectTreeNode(null);
            }

            if (item != null && !item.IsSelected)
                this.VM.Archive.AddSelectedTreeNode(item);
        }

        private void tvFileList_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Ignores the press that belongs to a double-click that has already opened a file.
            if (_doubleClick)
            {
                _doubleClick = false;
                return;
            }

            _canDrag = false;
            TreeView tv = this.tvFileList;
            ArchiveEntryTreeVM item = (ArchiveEntryTreeVM)tv.SelectedItem;
            if (item == null)
                return;

            // An unselected item is selected right away on press; an already selected one waits
            // until button up, so dragging a multi-selection keeps it whole.
            if (item.IsSelected == false)
            {
                HandleTreeSelection((TreeView)sender);
            }
            else
                _clearOnUp = true;

            // The drag is armed only when the press lands inside a TreeViewItem whose entry is
            // selected; a press on empty space or an unselected row leaves _canDrag false.
            TreeViewItem anchestor = FindAnchestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (anchestor != null && ((ArchiveEntryTreeVM)anchestor.DataContext).IsSelected)
            {
                // Capturing the tree keeps move and up events coming to it even if the cursor
                // leaves the tree during the drag.
                Mouse.Capture(tv);
                _dragStartPoint = (e as MouseEventArgs).GetPosition(null);
                _canDrag = true;
            }
        }

        private void tvFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // check if double click happen on a selected item, like windows explorer
            TreeViewItem anchestor = FindAnchestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            // As in Windows Explorer, only a double-click on a selected row does anything.
            if (anchestor == null || !((ArchiveEntryTreeVM)anchestor.DataContext).IsSelected)
            {
                return;
            }

            TreeView tv = this.tvFileList;
            ArchiveEntryTreeVM item = (ArchiveEntryTreeVM)tv.SelectedItem;
            if (item == null)
                return;

            // Folders are not opened; only file entries reach OpenFile.
            if (item.IsFile == false)
                return;

            // Capture is released and _doubleClick set before OpenFile, so the next press is
            // skipped instead of starting a drag.
            Mouse.Capture(null);
            _doubleClick = true;
            this.VM.Archive.OpenFile(item);
        }

        private void tvFileList_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Every release ends capture and disarms the drag, whether or not a drag began.
            Mouse.Capture(null);
            _canDrag = false;

            if (_clearOnUp)
            {
                // Runs the reset that was put off for a press on an already selected item; with
                // Ctrl up, that item becomes the only selection.
                HandleTreeSelection((TreeView)sender);
                _clearOnUp = false;
            }

        }

        private void tvFileList_MouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(null);
            Vector diff = _dragStartPoint - point;

            // Example: with a minimum drag distance of 4 and a press at (100,100), a move to
            // (103,102) does nothing, while (105,100) gives |diff.X| = 5 and starts the drag.
            if (_canDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Disarmed before the call, so one press starts at most one drag.
                    _canDrag = false;

                    MainVM vm = (MainVM)this.DataContext;
                    vm.DragTreeFiles();
                    return;
                }
            }
            // Disarms a stale drag when a move arrives after the button was released but no up
            // event reached the tree.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _canDrag = false;
            }
        }


        /// <summary>
        /// Walks up the visual tree from current and returns the first element of type T, including
        /// current itself, or null when the root is passed without a match.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        /// <summary>
        /// Toggles between maximized and normal; it is shared by the maximize button and the title
        /// bar double-click.
        /// </summary>
        private void Maximize()
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        private void wndMain_SourceInitialized(object sender, EventArgs e)
        {
            System.IntPtr handle = (new WindowInteropHelper(this)).Handle;
            // The hook lets WindowProc see native messages before WPF handles them; the window
            // handle only exists from SourceInitialized on.
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }

        static IntPtr WindowProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // The one message this hook acts on; its lParam is read as a MINMAXINFO by
                // WmGetMinMaxInfo.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
            }
            // handled is never set, so default processing still runs and uses the updated
            // structure.
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Rewrites the maximized position and size in the MINMAXINFO at lParam so a maximized
        /// window covers the nearest monitor's work area plus WndPadding on each side. Example: on
        /// a 1920x1080 monitor with a 40-pixel taskbar at the bottom, the work area is 0,0 to
        /// 1920,1040, so the position becomes (-20,-20) and the size 1960x1080. A 60-pixel taskbar
        /// on the left gives a position X of 60 - 20 = 40.
        /// </summary>
        private static void WmGetMinMaxInfo( IntPtr hwnd, IntPtr lParam )
        {
            OS.Win32.MINMAXINFO mmi = (OS.Win32.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(OS.Win32.MINMAXINFO));
            uint MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = OS.Win32.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // If no monitor is found, the structure is written back unchanged.
            if (monitor != System.IntPtr.Zero)
            {
                OS.Win32.MonitorInfo monitorInfo = new OS.Win32.MonitorInfo();
                // Init runs before GetMonitorInfo, which fills the work and monitor rectangles.
                monitorInfo.Init();

                OS.Win32.GetMonitorInfo(monitor, ref monitorInfo);
                OS.Win32.RectStruct rcWorkArea = monitorInfo.WorkArea;
                OS.Win32.RectStruct rcMonitorArea = monitorInfo.Monitor;
                mmi.ptMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left) - WndPadding;
                mmi.ptMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top) - WndPadding;
                mmi.ptMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left) + WndPadding * 2;
                mmi.ptMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top) + WndPadding * 2;
            }
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        public void OpenExtractDlg()
        {
            // Returns without any message when the archive reports it cannot extract.
            if (VM.Archive.CanExtract == false)
                return;

            this.ofdExtract.Show();
        }

        private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the custom title bar moves the window.
            DragMove();
        }

        private void titleBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Maximize();
        }

        private void wndMain_Closing(object sender, CancelEventArgs e)
        {
            this.VM.PropertyChanged -= new PropertyChangedEventHandler(OnVMPropertyChange);
            this.VM.Archive.PropertyChanged -= new PropertyChangedEventHandler(OnArchivePropertyChange);

            // The handlers are detached and the archive closed before the VM reference is dropped.
            this.VM.Archive.CloseArchive(true);
            this.DataContext = null;
            this.VM = null;
        }
        #endregion

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // A modal dialog that shares this window's MainVM, so its settings change the same VM.
            SettingDlg dlg = new SettingDlg();
            dlg.Owner = this;
            dlg.DataContext = this.VM;
            dlg.ShowDialog();
        }

        private void tbArchiveName_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Enter opens the typed path and marks it submitted, so losing focus afterwards
                // does not open it again.
                this.VM.OpenArchive(this.tbArchiveName.Text);
                _triedToOpenArchive = true;
            }
        }

        private void tbArchiveName_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _triedToOpenArchive = false;
            // Takes the text on focus entry as the baseline that LostKeyboardFocus compares
            // against.
            _archiveNameBeforeChange = tbArchiveName.Text;
        }

        private void tbArchiveName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Example: the box gains focus holding "a.zip", the user types "b.zip" and tabs away
            // without pressing Enter, so "b.zip" is opened once; after Enter, or with unchanged
            // text, nothing happens.
            if (_triedToOpenArchive == false && _archiveNameBeforeChange != tbArchiveName.Text)
            {
                _triedToOpenArchive = true;
                this.VM.OpenArchive(this.tbArchiveName.Text);
            }
        }

        private void tbArchiveName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit makes the current text new again, so it may be submitted by Enter or focus
            // loss.
            _triedToOpenArchive = false;
        }

        private void thumbRight_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Right edge: the width follows the drag, clamped to MinWidth; Left does not change.
            double newWidth = this.Width + e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            this.Width = newWidth;
        }

        private void thumbLeft_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Left edge: the width grows by the leftward drag and Left moves by the same delta,
            // keeping the right edge fixed. Example: Width 500, MinWidth 300, change -10 gives
            // width 510, delta 10, Left - 10; change +250 gives 250, clamped to 300, delta -200,
            // Left + 200.
            double newWidth = this.Width - e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            double delta = newWidth - this.Width;
            this.Width = newWidth;
            this.Left -= delta;
        }

        private void thumbTop_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Top edge: the height and Top are adjusted as the left thumb does for width and Left,
            // keeping the bottom edge fixed.
            double newHeight = this.Height - e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            double delta = newHeight - this.Height;
            this.Height = newHeight;
            this.Top -= delta;
        }

        private void thumbBottom_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double newHeight = this.Height + e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            this.Height = newHeight;
        }

        /// <summary>
        /// Bottom-right corner: both sizes follow the drag and the top-left corner stays put.
        /// </summary>
        private void thumbRB_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double newWidth = this.Width + e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            this.Width = newWidth;
            double newHeight = this.Height + e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            this.Height = newHeight;
        }

        /// <summary>
        /// Top-left corner: the top and left edge steps run in turn, so the bottom-right corner
        /// stays fixed.
        /// </summary>
        private void thumbLT_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double newHeight = this.Height - e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            double delta = newHeight - this.Height;
            this.Height = newHeight;
            this.Top -= delta;

            double newWidth = this.Width - e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            delta = newWidth - this.Width;
            this.Width = newWidth;
            this.Left -= delta;
        }

        /// <summary>
        /// Top-right corner: the top is adjusted with Top moved, and the width grows to the right.
        /// </summary>
        private void thumbRT_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double newHeight = this.Height - e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            double delta = newHeight - this.Height;
            this.Height = newHeight;
            this.Top -= delta;

            double newWidth = this.Width + e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            this.Width = newWidth;
        }

        /// <summary>
        /// Bottom-left corner: the left edge moves with Left, and the height grows downward.
        /// </summary>
        private void thumbLB_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double newWidth = this.Width - e.HorizontalChange; 
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            double delta = newWidth - this.Width;
            this.Width = newWidth;
            this.Left -= delta;

            double newHeight = this.Height + e.VerticalChange; 
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            this.Height = newHeight;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ArchiveFilter;
            // The folder of the last opened archive is reused as the start folder and stored again
            // after each pick.
            dlg.InitialDirectory = RegistryService.Instance.OpenDlgPath;
            if (dlg.ShowDialog(this) == true)
            {
                RegistryService.Instance.OpenDlgPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                // The picked path is also shown in the name box, then opened.
                this.tbArchiveName.Text = dlg.FileName;
                this.VM.OpenArchive(dlg.FileName);
            }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = ArchiveFilter;
            dlg.DefaultExt = ".zip";
            if (dlg.ShowDialog(this) == true)
            {
                this.tbArchiveName.Text = dlg.FileName;
                this.VM.Archive.CreateArchive(dlg.FileName);
            }
        }

        private void btnExtract_Click(object sender, RoutedEventArgs e)
        {
            OpenExtractDlg();
        }

        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.InitialDirectory = RegistryService.Instance.AddFileDlgPath;
            if (dlg.ShowDialog(this) == true)
            {
                // A true dialog result means at least one file was picked, so FileNames[0] exists;
                // its folder becomes the next start folder.
                RegistryService.Instance.AddFileDlgPath = System.IO.Path.GetDirectoryName(dlg.FileNames[0]);
                this.VM.Archive.AddFilesAsync(dlg.FileNames);
            }
        }

        /// <summary>
        /// The options change begins when the keyboard focus enters the options panel and ends
        /// when it leaves, not on each move between the panel's own boxes.
        /// </summary>
        private void expOptions_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The focus handlers ignore their event arguments, so null is passed.
            if ((bool)e.NewValue)
                tbiOptions_GotFocus(sender, null);
            else
                tbiOptions_LostFocus(sender, null);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            OpenHelpDlg();
        }

        /// <summary>
        /// Opens or reuses the help dialog and then switches it to its buy-or-register tab.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HelpDlg dlg = OpenHelpDlg();
            dlg.SelectBuyOrRegisterTab();
        }

        /// <summary>
        /// Keeps a single help dialog, stored under SLConstants.HelpWindow: the first call creates
        /// it with a new HelpVM and shows it, while later calls restore it from minimized or
        /// maximized and bring it to the front. The instance is returned on both paths so callers
        /// can pick a tab.
        /// </summary>
        private HelpDlg OpenHelpDlg()
        {
            ZipItVM.Interfaces.IObjectStorageService oss = ZipItVM.Implementation.ServiceLocator.Instance.GetInstance<ZipItVM.Interfaces.IObjectStorageService>();
            if (oss.HasInstance<HelpDlg>(SLConstants.HelpWindow) == false)
            {
                HelpDlg dlg = new HelpDlg();
                // Registered before Show so that OnClosing and later calls here find the same
                // instance.
                oss.AddInstance(SLConstants.HelpWindow, dlg);
                dlg.DataContext = new HelpVM();
                dlg.Show();
                return dlg;
            }
            else
            {
                HelpDlg dlg = oss.GetInstance<HelpDlg>(SLConstants.HelpWindow);
                if (dlg.WindowState != WindowState.Normal)
                    dlg.WindowState = WindowState.Normal;
                dlg.Activate();
                return dlg;
            }
        }

    }
}
