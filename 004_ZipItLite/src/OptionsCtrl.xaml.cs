/*
 * A user control with three option combo boxes. Each one's selection-changed handler sets
 * SelectedItem again to the item at SelectedIndex, but only when that index points to an existing
 * item.
 */
using System.Windows;
using System.Windows.Controls;
using ZipItVM;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for OptionsCtrl.xaml
    /// </summary>
    public partial class OptionsCtrl : UserControl
    {
        public OptionsCtrl()
        {
            InitializeComponent();
        }

        private void cbCompression_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index must lie between 0 and Count minus 1. For example, with 3 items an index
            // of 2 passes, while -1 (no selection) is skipped.
            if (cbCompression.Items.Count > cbCompression.SelectedIndex && cbCompression.SelectedIndex >= 0)
                cbCompression.SelectedItem = cbCompression.Items[cbCompression.SelectedIndex];
        }

        private void cbUpdateMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range check as the compression box above.
            if (cbUpdateMethod.Items.Count > cbUpdateMethod.SelectedIndex && cbUpdateMethod.SelectedIndex >= 0)
                cbUpdateMethod.SelectedItem = cbUpdateMethod.Items[cbUpdateMethod.SelectedIndex];
        }

        private void cbFilesPaths_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range check again, for the file paths box.
            if (cbFilesPaths.Items.Count > cbFilesPaths.SelectedIndex && cbFilesPaths.SelectedIndex >= 0)
                cbFilesPaths.SelectedItem = cbFilesPaths.Items[cbFilesPaths.SelectedIndex];
        }
    }
}
