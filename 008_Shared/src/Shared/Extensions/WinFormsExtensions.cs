/*
 * ListBox helpers that add or remove many items between BeginUpdate and EndUpdate, so the control
 * redraws once instead of once per item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Shared.Extensions
{
    public static class WinFormsExtensions
    {
        public static void AddItemsRange(this ListBox listBox, IEnumerable<object> collection)
        {
            listBox.BeginUpdate();
            foreach (object item in collection)
            {
                listBox.Items.Add(item);
            }
            listBox.EndUpdate();
        }

        public static void RemoveItemsRange(this ListBox listBox, IEnumerable<object> collection)
        {
            listBox.BeginUpdate();
            // ToList copies the input first, so a sequence built over the ListBox's own items is
            // not changed while it is being read.
            foreach (object item in collection.ToList())
            {
                listBox.Items.Remove(item);
            }
            listBox.EndUpdate();
        }
    }
}
