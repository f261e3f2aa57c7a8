/*
 * Code-behind for the WPF tasks sync settings window. It builds the XAML content, sets a
 * translated title after the product caption, and binds a TasksSyncViewModel that receives the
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
    /// Interaction logic for TasksSyncDialog.xaml
    /// </summary>
    public partial class TasksSyncDialog : MultiLangCustomWindow
    {
        public TasksSyncDialog()
        {
            InitializeComponent();

            // Set after InitializeComponent, so it overrides any XAML Title.
            this.Title = ProductInfo.DialogCaption + "tasks-settings".Translate();
            this.DataContext = new TasksSyncViewModel(this);
        }
    }
}
