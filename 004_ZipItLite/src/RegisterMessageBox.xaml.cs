/*
 * A small modal window with two buttons: OK only closes it, and Register brings up the shared help
 * window on its buy-or-register tab and then closes this box. Only one help window is meant to
 * exist. It is kept in the object storage service from the service locator, so the first call
 * creates and registers it and later calls fetch and reuse it. In both cases a one-shot Activated
 * handler closes this box once the help window is activated. Whether the help window opens modally
 * depends on whether a main window is registered in that service.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZipItVM.Interfaces;
using ZipItVM;
using System.Windows.Resources;
using ZipItVM.Implementation;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for RegisterMessageBox.xaml
    /// </summary>
    public partial class RegisterMessageBox : Window, IModalDialog
    {
        public RegisterMessageBox()
        {
            InitializeComponent();
        }

        #region IModalDialog implementation
        public void SetOwner(IWindow owner)
        {
            // The 'as' cast gives null when the owner is not a WPF Window, so the dialog then ends
            // up with no owner instead of throwing.
            Window owner1 = owner as Window;
            this.Owner = owner1;
        }

        public void ForceClose()
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }
        #endregion IModalDialog implementation

         private void btnOK_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
        }

         private void Window_Loaded(object sender, RoutedEventArgs e)
         {
             if (DataContext == null)
             {
                 return;
             }

             RegisterMessageBoxVM vm = DataContext as RegisterMessageBoxVM;
         }

         private void btnRegister_Click(object sender, RoutedEventArgs e)
         {
             OpenHelpDlg();
             this.ForceClose();
         }

         /// <summary>
         /// This works on the help-about-buyorregister section.
         /// </summary>
         private HelpDlg OpenHelpDlg()
         {
             IObjectStorageService objSvc = ZipItVM.Implementation.ServiceLocator.Instance.GetInstance<IObjectStorageService>();
             
             HelpDlg helpWnd;
             IWindow mainWnd = objSvc.GetInstance<IWindow>(SLConstants.MainWindow);
             
             if (!objSvc.HasInstance<HelpDlg>(SLConstants.HelpWindow))
             {
                 helpWnd = new HelpDlg();
                 // Registering before the window is shown means any later call finds and reuses
                 // this same instance instead of making a second help window.
                 objSvc.AddInstance(SLConstants.HelpWindow, helpWnd);
                 ZipItLite.VM.HelpVM vm = new ZipItLite.VM.HelpVM();

                 helpWnd.DataContext = vm;
                 // Set to null first so the lambda can refer to its own delegate and unsubscribe
                 // itself on the first activation.
                 EventHandler onActivated = null;
                 onActivated = (o, a) =>
                 {
                     helpWnd.Activated -= onActivated;
                     ForceClose();
                 };
                 helpWnd.Activated += onActivated;

                 helpWnd.SelectBuyOrRegisterTab();


                 // With no main window registered, ShowDialog blocks until the help window closes;
                 // otherwise Show returns at once.
                 if (mainWnd == null)
                 {
                     helpWnd.ShowDialog();
                 }
                 else
                 {
                     helpWnd.Show();
                 }
             }
             else
             {
                 helpWnd = objSvc.GetInstance<HelpDlg>(SLConstants.HelpWindow);
                 // A minimized or maximized help window is put back to normal size so the user can
                 // see the tab being selected.
                 if (helpWnd.WindowState != WindowState.Normal)
                     helpWnd.WindowState = WindowState.Normal;

                 // The handler removes itself when it runs, so the reused help window keeps none.
                 EventHandler onActivated = null;
                 onActivated = (o, a) =>
                 {
                     helpWnd.Activated -= onActivated;
                     ForceClose();
                 };
                 helpWnd.Activated += onActivated;

                 helpWnd.SelectBuyOrRegisterTab();

                 if (mainWnd == null)
                 {
                     helpWnd.ShowDialog();
                 }
                 else
                 {
                     helpWnd.Show();
                 }
             }

             return helpWnd;

         }
    }
}
