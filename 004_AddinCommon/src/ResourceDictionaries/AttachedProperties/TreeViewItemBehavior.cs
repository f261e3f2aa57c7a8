/*
 * Defines an attached bool property for TreeViewItem. When it turns true, the item is scrolled
 * into view with a padded area around it, and then the flag on the item's view model is set back
 * to false through IBringToView. Only a change to true does anything, and setting it to false is
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Addin.Common.ResourceDictionaries.AttachedProperties
{
    public class TreeViewItemBehavior
    {
        #region BringIntoViewAndSelect

        public static bool GetBringIntoViewAndSelect(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(BringIntoViewAndSelectProperty);
        }

        public static void SetBringIntoViewAndSelect(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(BringIntoViewAndSelectProperty, value);
        }

        public static readonly DependencyProperty BringIntoViewAndSelectProperty =
            DependencyProperty.RegisterAttached("BringIntoViewAndSelect", typeof(bool), typeof(TreeViewItemBehavior),
                                                new UIPropertyMetadata(false, OnBringIntoViewAndSelectChanged));

        private static void OnBringIntoViewAndSelectChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (!(depObj is TreeViewItem item))
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool) e.NewValue)
            {
                // The rectangle is in item coordinates and reaches 120 units left of and 20 units
                // above the item's origin, so space around the item becomes visible too.
                item.BringIntoView(new Rect(-120, -20, 160, 120));
                ((IBringToView)item.DataContext).BringIntoViewAndSelect = false;
            }
        }

        #endregion // BringIntoViewAndSelect
    }

}
