/*
 * Code-behind for the WPF calendar sync settings window. It builds the XAML content, sets a
 * translated title after the product caption, and binds a CalendarSyncViewModel that receives the
 * window itself.
 */
using Addin.Common.ViewModels;
using WPFControls.Templates;
using Shared.Constants;
using Shared.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Addin.Common.DialogsWPF
{
    /// <summary>
    /// Interaction logic for CalendarsSyncDialog.xaml
    /// </summary>
    public partial class CalendarsSyncDialog : MultiLangCustomWindow
    {
        public CalendarsSyncDialog()
        {
            InitializeComponent();

            // Set after InitializeComponent, so it replaces any Title the XAML assigns.
            this.Title = ProductInfo.DialogCaption + "calendars-settings".Translate();
            this.DataContext = new CalendarSyncViewModel(this);
        }
    }
}
