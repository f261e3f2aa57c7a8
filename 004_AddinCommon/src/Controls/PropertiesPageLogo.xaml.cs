/*
 * User control with no logic of its own; the constructor only loads the content defined in its
 * XAML.
 */
using Addin.Common.ViewModels;
using WPFControls.Templates.UserControls;

namespace Addin.Common.Controls
{
    /// <summary>
    /// Interaction logic for ProperiesPageLogo.xaml
    /// </summary>
    public partial class PropertiesPageLogo : MultiLangModernUserControl
    {
        public PropertiesPageLogo()
        {
            InitializeComponent();
        }
    }
}
