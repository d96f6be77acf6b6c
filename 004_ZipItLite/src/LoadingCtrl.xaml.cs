/*
 * A user control whose constructor only loads its XAML content; it has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZipItLite
{
    /// <summary>
    /// Interaction logic for LoadingCtrl.xaml
    /// </summary>
    public partial class LoadingCtrl : UserControl
    {
        public LoadingCtrl()
        {
            InitializeComponent();
        }
    }
}
