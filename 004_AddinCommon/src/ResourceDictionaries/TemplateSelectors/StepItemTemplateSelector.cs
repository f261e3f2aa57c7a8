/*
 * Returns the configured StepTemplate for every StepsViewerStepViewModel item and null for any
 * other item, and the container is never consulted.
 */
using Addin.Common.ViewModels.DialogWizards;
using System.Windows;
using System.Windows.Controls;

namespace Addin.Common.ResourceDictionaries.TemplateSelectors
{
    public class StepItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StepTemplate{get; set;}

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is StepsViewerStepViewModel step))
                return null;

            return StepTemplate;

        }
    }
}
