/*
 * Supplies SettingsTemplate for ContactRuleSettingsViewModel items and null for any other item,
 * leaving WPF to use its default template.
 */
namespace Addin.Common.ResourceDictionaries{
   using System.Windows;
   using System.Windows.Controls;
   using Addin.Common.ViewModels.DialogWizards;

   public class ContactRuleSettingsTemplateSelector : DataTemplateSelector{
      public DataTemplate SettingsTemplate { get; set; }

      public override DataTemplate SelectTemplate(object item, DependencyObject container){
         if (item is ContactRuleSettingsViewModel)
            return SettingsTemplate;

         return null;
      }
   }
}
