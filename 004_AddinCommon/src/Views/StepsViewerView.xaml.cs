using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Addin.Common.ViewModels.DialogWizards;

namespace Addin.Common.Views {
  /// <summary>
  /// Interaction logic for StepsViewerView.xaml
  /// </summary>
  public partial class StepsViewerView : UserControl {

    public StepsViewerView() {
      InitializeComponent();
    }

    /// <summary>
    /// A click on a step hands it to the step's view model, whose viewer asks the wizard to move there.
    /// </summary>
    private void StepMouseUp(object sender, MouseButtonEventArgs e) {
      ((StepsViewerStepViewModel)((FrameworkElement)sender).DataContext).OnMouseUp();
    }
  }

}
