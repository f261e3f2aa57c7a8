using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Shared.Constants;

namespace OutlookGmailSync.Dialogs
{
    partial class DeleteItemsPrompt: FormOnFront
    {
        /// <summary>
        /// Each row's Tag carries its contact so GetSelectedItems can return it. The boxes start
        /// unchecked, so deleting anything needs an explicit tick.
        /// </summary>
        public DeleteItemsPrompt(List<OutlookGmailSync.Core.GeneralContact> items)
        {
            InitializeComponent();

            Text = ProductInfo.DialogCaption + "Delete items";
            listViewItems.Items.Clear();
            foreach (var item in items)
            {
                listViewItems.Items.Add(new ListViewItem(new string[] { item.NameFull, "Remove from " + item.Type.ToString() }) { Tag = item });
            }
            chbApplyToAll.Checked = false;
            chbDontShowAgain.Checked = false;

            // Widths are set on Shown, once the list's client width is final. Action stays at 125
            // and Full name takes whatever remains.
            Shown += (s, e) =>
            {
                if (listViewItems.Columns.Count > 1)
                {
                    listViewItems.Columns[1].Width = 125;
                    listViewItems.Columns[0].Width = listViewItems.ClientSize.Width - listViewItems.Columns[1].Width;
                }
            };

        }

        /// <summary>
        /// Inverse of the "Don't show" box, so true means prompt again next time.
        /// </summary>
        public bool ShowAgain
        {
            get { return !chbDontShowAgain.Checked; }
        }

        /// <summary>
        /// Returns checked rows in list order, skipping rows whose Tag is not a contact. If nothing
        /// is checked, the list is empty.
        /// </summary>
        public List<OutlookGmailSync.Core.GeneralContact> GetSelectedItems()
        {
            var itemsToRemove = new List<OutlookGmailSync.Core.GeneralContact>();
            for (int i = 0; i < listViewItems.Items.Count; i++)
            {
                if (listViewItems.Items[i].Checked)
                {
                    itemsToRemove.Add(listViewItems.Items[i].Tag as OutlookGmailSync.Core.GeneralContact);
                }
            }
            return itemsToRemove.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Clearing the box unchecks every row, undoing any individual ticks too.
        /// </summary>
        private void chbApplyToAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewItems.Items)
            {
                item.Checked = chbApplyToAll.Checked;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
