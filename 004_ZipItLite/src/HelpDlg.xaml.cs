/*
 * A help window whose title bar drags it and whose buttons minimize or close it. It shows one help
 * topic at a time, chosen from a combo box, and can switch to its buy-or-register tab. Links and
 * the two offer buttons open their addresses in the system's default handler. When closing, the
 * window takes its own entry under SLConstants.HelpWindow out of the object storage service, which
 * it gets from the service locator.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using ZipItLite.VM;
using System.Diagnostics;
using ZipItVM.Interfaces;
using ZipItVM.Implementation;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for HelpDlg.xaml
    /// </summary>
    public partial class HelpDlg : Window, IWindow
    {
        public HelpDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DragMove works only while the left mouse button is down, so it is tied to the title
        /// bar's left-button-down event.
        /// </summary>
        private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            base.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            IObjectStorageService objStorageSrv = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
            objStorageSrv.RemoveInstance<HelpDlg>(SLConstants.HelpWindow);
            base.OnClosing(e);
        }

        private void hlStore_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's address in the browser. Marking the event handled stops the
            // hyperlink's own navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Public, so code that holds this window can open it straight at the buy-or-register tab.
        /// </summary>
        public void SelectBuyOrRegisterTab()
        {
            this.tiBuyOrRegister.IsSelected = true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex indexes this array, so its order must match the combo box items; for
            // example, index 4 shows grContentSFX.
            Grid[] grContents = new Grid[] { this.grContentHowToCreateArchive, this.grContentHowToExtractArchive, this.grContentHowToModifyArchive, this.grContentPasswordProtection, this.grContentSFX, this.grContentGeneralOptions, this.grContentContext };
            foreach (Grid gr in grContents)
            {
                // Collapsed grids stay collapsed. Visible ones become Hidden, which keeps their
                // layout space, so the window does not resize between topics.
                if (gr.Visibility == Visibility.Collapsed) continue;
                gr.Visibility = Visibility.Hidden;
            }
            // AddedItems is empty when the selection is cleared, and then every grid is left
            // hidden.
            if (e.AddedItems.Count > 0)
            {
                ComboBox cb = (ComboBox)sender;
                grContents[cb.SelectedIndex].Visibility = Visibility.Visible;
            }
        }

        private void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            // Opens the purchase offer page. Handled stops the routed click from bubbling further.
            Process.Start(new ProcessStartInfo("https://www.trialpay.com/cart/example-vendor/?c=MERCHANT_ID&tid=PURCHASE_OFFER_ID"));
            e.Handled = true;
        }

        private void btnGetFree_Click(object sender, RoutedEventArgs e)
        {
            // Opens the free offer page in the same way as the buy button.
            Process.Start(new ProcessStartInfo("http://www.trialpay.com/productpage/?c=MERCHANT_ID&tid=FREE_OFFER_ID"));
            e.Handled = true;
        }
    }
}
