/*
 * Lets the user sort a list of appointments into a delete list and a keep list. Selected entries
 * move between the starting list and either target, in both directions. ItemsToDelete returns
 * whatever the delete list holds when it is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalendarAPI;
using Shared.Extensions;
using WPFControls.Dialogs;
using WPFControls.Templates;

namespace OutlookGmailSync.DialogsWpf
{
    public partial class DeleteSimilarItemsPrompt : MultiLangCustomWindow
    {
        public DeleteSimilarItemsPrompt(List<GeneralAppointment> items)
            : base(true)
        {
            InitializeComponent();
            foreach (GeneralAppointment item in items)
                listBoxSimilar.Items.Add(item);

            buttonMoveToDelete.Click += (s, e) => MoveSelectedItems(listBoxSimilar, listBoxDelete);
            buttonMoveFromDelete.Click += (s, e) => MoveSelectedItems(listBoxDelete, listBoxSimilar);
            buttonMoveToKeep.Click += (s, e) => MoveSelectedItems(listBoxSimilar, listBoxKeep);
            buttonMoveFromKeep.Click += (s, e) => MoveSelectedItems(listBoxKeep, listBoxSimilar);
        }

        /// <summary>
        /// Read live from the list box, so it reflects every move made up to the moment it is
        /// enumerated.
        /// </summary>
        public IEnumerable<GeneralAppointment> ItemsToDelete => listBoxDelete.Items.Cast<GeneralAppointment>();

        /// <summary>
        /// With nothing selected, shows a translated error and leaves both lists unchanged.
        /// </summary>
        private void MoveSelectedItems(ListBox source, ListBox destination)
        {
            var rawSelected = source.SelectedItems.Cast<GeneralAppointment>();
            // The selection is copied because removing items from the source changes its
            // SelectedItems while that collection would still be enumerated.
            var selectedItems = rawSelected as IList<GeneralAppointment> ?? rawSelected.ToList();
            if (!selectedItems.Any())
            {
                SimpleDialog.ShowError("select event first".Translate());
                return;
            }

            foreach (var item in selectedItems.ToList())
            {
                destination.Items.Add(item);
            }

            // Removal runs after all adds and over a separate copy, so the shrinking selection
            // cannot change which items move.
            foreach (var item in selectedItems.ToList())
            {
                source.Items.Remove(item);
            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = false;
        }
    }
}
