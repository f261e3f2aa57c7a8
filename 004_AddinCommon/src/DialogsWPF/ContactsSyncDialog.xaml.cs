/*
 * Code-behind for the WPF contacts sync settings window. It builds the XAML content, sets a
 * translated title after the product caption, and binds a ContactsSyncViewModel that receives the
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
    /// Interaction logic for ContactsSyncDialog.xaml
    /// </summary>
    public partial class ContactsSyncDialog : MultiLangCustomWindow
    {
        public ContactsSyncDialog()
        {
            this.InitializeComponent();

            // Set after InitializeComponent, so it replaces any Title the XAML assigns.
            this.Title = ProductInfo.DialogCaption + "contacts-settings".Translate();
            this.DataContext = new ContactsSyncViewModel(this);
        }
    }
}
