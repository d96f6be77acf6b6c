/*
 * A settings window whose two combo-box handlers set SelectedItem again from SelectedIndex, as
 * long as the index falls within the item list.
 */
using System.Windows;
using System.Windows.Controls;

using ZipItLite.VM;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for SettingDlg.xaml
    /// </summary>
    public partial class SettingDlg : Window
    {
        public SettingDlg()
        {
            InitializeComponent();
        }

        private void cbCompression_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips -1 (nothing selected) and any index at or past Count, so Items is never read
            // out of range.
            if (cbCompression.Items.Count > cbCompression.SelectedIndex && cbCompression.SelectedIndex >= 0)
                cbCompression.SelectedItem = cbCompression.Items[cbCompression.SelectedIndex];
        }

        private void cbFilesPaths_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard, applied to the file paths box.
            if (cbFilesPaths.Items.Count > cbFilesPaths.SelectedIndex && cbFilesPaths.SelectedIndex >= 0)
                cbFilesPaths.SelectedItem = cbFilesPaths.Items[cbFilesPaths.SelectedIndex];
        }
    }
}
