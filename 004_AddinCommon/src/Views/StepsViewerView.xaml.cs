using System.Windows;
using System.Windows.Controls;

namespace Addin.Common.Views {
  /// <summary>
  /// Interaction logic for StepsViewerView.xaml
  /// </summary>
  public partial class StepsViewerView : UserControl {

    /// <summary>
    /// Generated InitializeComponent loads the XAML markup, which declares no child elements.
    /// </summary>
    public StepsViewerView() {
      InitializeComponent();
    }
  }

}
