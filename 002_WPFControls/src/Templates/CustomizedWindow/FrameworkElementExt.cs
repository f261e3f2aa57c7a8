/*
 * Moves an element in front of its siblings in a parent Panel by giving it a ZIndex one higher
 * than the highest sibling ZIndex.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WPFControls.Templates.CustomizedWindow
{
    public static class FrameworkElementExt
    {
        public static void BringToFront(this FrameworkElement element)
        {
            if (element == null) return;

            var parent = element.Parent as Panel;

            if (parent == null) return;

            // With no siblings, DefaultIfEmpty yields 0, so the element gets ZIndex 1.
            var maxZ = parent.Children.OfType<UIElement>().Where(x => x != element).Select(x => Panel.GetZIndex(x)).DefaultIfEmpty().Max();

            Panel.SetZIndex((UIElement)element, maxZ + 1);
        }
    }
}
