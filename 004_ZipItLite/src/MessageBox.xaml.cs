/*
 * A modal message window. It implements IModalDialog through explicit members that pass every call
 * straight to the Window base, so callers that hold only the interface can show it, close it, and
 * set its result, data context and events. On load it reads a MessageBoxVM from DataContext and
 * shows the error, info or warning icon that matches its Type.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZipItVM;
using ZipItVM.Interfaces;
using ZipItVM.Implementation;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : Window, IModalDialog
    {
        public MessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The "as" cast gives null for any owner that is not a WPF Window, and the dialog is then
        /// left without an owner.
        /// </summary>
        public void SetOwner(IWindow owner)
        {
            Window w = owner as Window;
            this.Owner = w;
        }

        /// <summary>
        /// Closes the window in the same way as the OK button.
        /// </summary>
        public void ForceClose()
        {
            base.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is missing, is not a MessageBoxVM, or has a Type not listed below, no
            // icon's visibility is changed.
            if (DataContext == null) return;
            MessageBoxVM vm = DataContext as MessageBoxVM;
            if (vm == null) return;
            switch (vm.Type)
            {
                case MessageBoxType.Error:
                    this.imgErrorSmall.Visibility = Visibility.Visible;
                    break;
                case MessageBoxType.Message:
                    this.imgInfoSmall.Visibility = Visibility.Visible;
                    break;
                case MessageBoxType.Warning:
                    this.imgWarrningSmall.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        #region IModalDialog Members

        /// <summary>
        /// Blocks until the window closes and returns its DialogResult.
        /// </summary>
        bool? IModalDialog.ShowDialog()
        {
            return base.ShowDialog();
        }

        void IModalDialog.Close()
        {
            base.Close();
        }

        /// <summary>
        /// In WPF, setting DialogResult on a window shown with ShowDialog closes it. Setting it on
        /// a window that was not shown modally throws InvalidOperationException.
        /// </summary>
        bool? IModalDialog.DialogResult
        {
            get
            {
                return base.DialogResult;
            }
            set
            {
                base.DialogResult = value;
            }
        }

        object IModalDialog.DataContext
        {
            get
            {
                return base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        bool IModalDialog.IsLoaded { get{return base.IsLoaded;}}

        /// <summary>
        /// Handlers are added directly to Window.Closed, so they run whether the window is closed
        /// through the interface or through the OK button.
        /// </summary>
        event System.EventHandler IModalDialog.Closed
        {
            add
            {
                base.Closed += value;
            }
            remove
            {
                base.Closed -= value;
            }
        }

        event System.Windows.RoutedEventHandler IModalDialog.Loaded
        {
            add
            {
                base.Loaded += value;
            }
            remove
            {
                base.Loaded -= value;
            }
        }
        #endregion

    }
}
