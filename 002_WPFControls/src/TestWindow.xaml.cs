/*
 * Code-behind for a WPF test window, whose constructor only loads the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
namespace WPFControls
{
    public partial class TestWindow : System.Windows.Window
    {
        private bool fContextMenuOpened = false;
        public TestWindow()
        {
            // Builds the XAML-declared elements, so named controls exist only after this call.
            InitializeComponent();
        }
    }
}
