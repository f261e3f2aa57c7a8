/*
 * A confirmation dialog that lists items which could be deleted, one checkable row each, with the
 * item kept in the row's Tag. Each public constructor turns its item type into rows of a name plus
 * an action text and passes them to the private constructor, which fills the list. After the
 * dialog closes, callers read the checked rows with GetSelectedItems of the matching type, and
 * ShowAgain for the don't-show-again box. For groups the Tag is the whole key-value pair, so that
 * pair type is the one to request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Shared.Constants;

namespace OutlookGmailSync.Dialogs
{
    partial class DeleteItemsPrompt: FormOnFront
    {
        public DeleteItemsPrompt(List<OutlookGmailSync.Core.GeneralContact> items)
            : this(items.Select(item => new ListViewItem(new string[] { item.NameFull, "Remove from " + item.Type.ToString() }) { Tag = item }))
        {
        }

        public DeleteItemsPrompt(List<CalendarAPI.GeneralAppointment> items)
            : this(items.Select(item => new ListViewItem(new string[] { item.Subject, "Remove from " + item.Type.ToString() }) { Tag = item }))
        {
        }

        /// <summary>
        /// Tasks build the side name themselves: Outlook for ItemSourceType.Outlook and Google for
        /// any other type.
        /// </summary>
        public DeleteItemsPrompt(List<OutlookGmailSync.Core.Tasks.GeneralTask> items)
            : this(items.Select(item => new ListViewItem(new string[] { item.Subject, "Remove from " + (item.Type == ItemSourceType.Outlook ? "Outlook" : "Google") }) { Tag = item }))
        {
        }

        /// <summary>
        /// Google groups found empty or duplicated; each row says why.
        /// </summary>
        public DeleteItemsPrompt(Dictionary<string, OutlookGmailSync.Wrappers.GmailWrapper.GroupCandidate> groups)
            : this(groups.Select(item => new ListViewItem(new string[] { item.Value.Title, item.Value.Reason }) { Tag = item }))
        {
        }

        private DeleteItemsPrompt(IEnumerable<ListViewItem> rows)
        {
            InitializeComponent();

            Text = ProductInfo.DialogCaption + "Delete items";
            listViewItems.Items.Clear();
            listViewItems.Items.AddRange(rows.ToArray());
            chbApplyToAll.Checked = false;
            chbDontShowAgain.Checked = false;

            // Widths are set on Shown, after layout. The action column gets 125 pixels and the
            // name column the rest, so a client width of 385 leaves 260.
            Shown += (s, e) =>
            {
                if (listViewItems.Columns.Count > 1)
                {
                    listViewItems.Columns[1].Width = 125;
                    listViewItems.Columns[0].Width = listViewItems.ClientSize.Width - listViewItems.Columns[1].Width;
                }
            };

        }

        public bool ShowAgain
        {
            get { return !chbDontShowAgain.Checked; }
        }

        /// <summary>
        /// Returns checked rows in list order, skipping rows whose Tag is not a T. If nothing is
        /// checked, the list is empty.
        /// </summary>
        public List<T> GetSelectedItems<T>()
        {
            var itemsToRemove = new List<T>();
            for (int i = 0; i < listViewItems.Items.Count; i++)
            {
                if (listViewItems.Items[i].Checked && listViewItems.Items[i].Tag is T item)
                {
                    itemsToRemove.Add(item);
                }
            }
            return itemsToRemove;
        }

        /// <summary>
        /// Unchecking the box also unchecks every row, which clears any rows ticked one by one.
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
