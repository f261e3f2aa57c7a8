/*
 * Supplies GroupTemplate for items implementing ISyncRelationGroupViewModel and null otherwise, so
 * WPF falls back to its default template.
 */
namespace Addin.Common.ResourceDictionaries{
   using System.Windows;
   using System.Windows.Controls;
   using Addin.Common.ViewModels;

   public class RelationGroupTemplateSelector : DataTemplateSelector{
      public DataTemplate GroupTemplate{ get; set; }

      public override DataTemplate SelectTemplate(object item, DependencyObject container){
         if (item is ISyncRelationGroupViewModel)
            return GroupTemplate;

         return null;
      }
   }
}
