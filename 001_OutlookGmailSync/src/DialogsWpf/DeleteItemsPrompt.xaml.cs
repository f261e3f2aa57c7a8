/*
 * Builds a checklist dialog from contacts, calendar events, tasks or Google group candidates. It
 * wraps each input in a display row, and after the dialog closes the caller reads back the
 * original objects behind the checked rows. Each constructor maps its input to DeleteItem records
 * and passes them to Initialize, which turns them into DispalyDeleteItem rows held in
 * ListViewItems. Row checks, the apply-to-all box and the Space key all lead to a recount that
 * enables OK only while at least one row is checked. GetSelectedItems and ShowAgain are read after
 * the OK or Cancel handler sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using OutlookGmailSync.Core;
using CalendarAPI;
using Shared;
using Shared.Extensions;
using OutlookGmailSync.Core.Tasks;
using WPFControls.Dialogs;
using WPFControls.Templates;

namespace OutlookGmailSync.DialogsWpf
{
    public partial class DeleteItemsPrompt : MultiLangCustomWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Set while apply-to-all updates every row, so the per-row checked handler skips its scan
        /// of the list; the scan then runs once after the loop ends.
        /// </summary>
        private bool buttonIsBlocked = false;

        /// <summary>
        /// Source names are assigned before Initialize because PrepareDeleteItemTitle reads them to
        /// append a source to each row title.
        /// </summary>
        public DeleteItemsPrompt(List<GeneralContact> items, string outlookSourceName = null, string googleSourceName = null) : base(true)
        {
            InitializeComponent();
            OutlookSourceName = outlookSourceName;
            GoogleSourceName = googleSourceName;

            // Duplicates get a translated prefix: a duplicate contact titled Ann becomes the
            // translated word for duplicate, a space, then Ann.
            Func<GeneralContact, string> getTitle = (x) => x.IsDuplicate ? "duplicate".Translate() + " " + x.GetTitle() : x.GetTitle();

            // Type holds the enum name, so PrepareDeleteItemTitle can match "Outlook" or "Google";
            // Tag keeps the original object for GetSelectedItems.
            Initialize(items.Select(x => new DeleteItem()
            {
                Title = getTitle(x),
                Type = x.Type.ToString(),
                Tag = x
            }), "Contacts".Translate());

            Height += 17;
        }

        public DeleteItemsPrompt(List<GeneralAppointment> items, string outlookSourceName = null, string googleSourceName = null) : base(true)
        {
            InitializeComponent();
            OutlookSourceName = outlookSourceName;
            GoogleSourceName = googleSourceName;

            Initialize(items.Select(x => new DeleteItem()
            {
                Title = (x.IsDuplicate ? "duplicate".Translate() + " " : "") + x.Subject,
                Type = x.Type.ToString(),
                Tag = x
            }), "Calendar Events".Translate());

            Height += 17;
        }

        public DeleteItemsPrompt(List<GeneralTask> items, string outlookSourceName = null, string googleSourceName = null) : base(true)
        {
            InitializeComponent();
            OutlookSourceName = outlookSourceName;
            GoogleSourceName = googleSourceName;

            Initialize(items.Select(x => new DeleteItem()
            {
                Title = (x.IsDuplicate ? "duplicate".Translate() + " " : "") + x.Subject,
                Type = x.Type.ToString(),
                Tag = x
            }), "Tasks".Translate());

            Height += 17;
        }

        /// <summary>
        /// In group mode, Type carries the deletion reason rather than a side, and Tag holds the
        /// whole key/value pair, so callers must ask GetSelectedItems for KeyValuePair&lt;string,
        /// GroupCandidate&gt;.
        /// </summary>
        public DeleteItemsPrompt(Dictionary<string, GroupCandidate> items, string outlookSourceName = null, string googleSourceName = null) : base(true)
        {
            InitializeComponent();
            chbDontShowAgain.Visibility = Visibility.Collapsed;
            textBoxCleanUp.Visibility = Visibility.Visible;
            OutlookSourceName = outlookSourceName;
            GoogleSourceName = googleSourceName;

            Initialize(items.Select(x => new DeleteItem()
            {
                Title = x.Value.Title,
                Type = x.Value.Reason,
                Tag = x
            }), "Google Groups".Translate(), true);

            // Replaces the generic title that Initialize set, which would otherwise read as delete
            // plus "Google Groups".
            Title = Constants.ProductInfo.DialogCaption + "Google Groups Cleanup".Translate();
            firstGridViewColumn.Header = "Group Name".Translate();
            secondGridViewColumn.Header = "Reason to Delete".Translate();

            // Sorts the bound rows by property name; the string must match the DispalyDeleteItem
            // property Fullname or the sort has nothing to compare.
            var view = CollectionViewSource.GetDefaultView(listViewItems.ItemsSource);
            view.SortDescriptions.Add(new SortDescription("Fullname", ListSortDirection.Ascending));

            // Assigned once the window has loaded, so it overrides whatever text label1 holds at
            // that point.
            Loaded += (s, e) =>
            {
                label1.Text = "the following groups can be removed".Translate();
            };
        }

        /// <summary>
        /// Rebuilds ListViewItems from scratch with every row unchecked, and starts with OK
        /// disabled because nothing is selected yet.
        /// </summary>
        private void Initialize(IEnumerable<DeleteItem> itemsForDelete, string itemsName = "items", bool isGroups = false)
        {
            AddResizableElement(label1);
            AddResizableElement(msgLabel);
            AddResizableElement(textBoxCleanUp);

            Title = Constants.ProductInfo.DialogCaption + "delete".Translate() + " " + itemsName;
            btnOK.IsEnabled = false;

            ListViewItems = new ObservableCollection<DispalyDeleteItem>();
            foreach (var item in itemsForDelete)
            {
                // For contacts, events and tasks the action reads as "Remove from Outlook" or
                // "Remove from Google" (translated); for groups it is the reason text unchanged.
                string actionLabel = isGroups ? item.Type : "Remove from".Translate() + " " + item.Type;
                ListViewItems.Add(new DispalyDeleteItem()
                {
                    Fullname = PrepareDeleteItemTitle(item),
                    Action = actionLabel,
                    Tag = item.Tag,
                    IsItemChecked = false
                });
            };
            // ListViewItems is replaced after InitializeComponent, so this notice lets bindings
            // pick up the new collection.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListViewItems)));
            chbApplyToAll.IsChecked = false;
            chbDontShowAgain.IsChecked = false;
        }

        /// <summary>
        /// One checkable row; raising a notice on IsItemChecked lets the row's checkbox follow
        /// changes made in code by Space or apply-to-all.
        /// </summary>
        public class DispalyDeleteItem : INotifyPropertyChanged
        {
            private bool isItemChecked;
            public event PropertyChangedEventHandler PropertyChanged;
            public bool IsItemChecked { get => isItemChecked; set { isItemChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsItemChecked))); } }
            public object Tag { get; set; }
            public string Fullname { get; set; }
            public string Action { get; set; }
        }

        /// <summary>
        /// Intermediate record built by the constructors before rows exist: Title, the side or
        /// reason in Type, and the original object in Tag.
        /// </summary>
        public class DeleteItem
        {
            public string Title { get; set; }
            public string Type { get; set; }
            public object Tag { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<DispalyDeleteItem> ListViewItems { get; set; }
        public string OutlookSourceName { get; set; }
        public string GoogleSourceName { get; set; }

        /// <summary>
        /// Space on a focused row toggles its check; marking the event handled keeps other handlers
        /// from acting on the same key.
        /// </summary>
        private void OnGridKeyUp(object sender, KeyEventArgs e)
        {
            if (sender is ListViewItem item && e.Key == Key.Space)
            {
                var model = item.DataContext as DispalyDeleteItem;
                if (model != null)
                    model.IsItemChecked = !model.IsItemChecked;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enables OK only when at least one row in the list view is checked; an empty list leaves
        /// it disabled.
        /// </summary>
        private void ItemCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (buttonIsBlocked) { return; }
            btnOK.IsEnabled = listViewItems.Items.Cast<object>().Select(item => item as DispalyDeleteItem).Any(listItem => listItem != null && listItem.IsItemChecked);
        }

        /// <summary>
        /// An unchecked or indeterminate (null) box gives true; only a checked box gives false.
        /// </summary>
        public bool ShowAgain => !chbDontShowAgain.IsChecked ?? true;

        /// <summary>
        /// Casts each checked row's Tag to T and drops nulls; a T that does not match the
        /// constructor's Tag type throws InvalidCastException.
        /// </summary>
        public List<T> GetSelectedItems<T>() => ListViewItems
            .Where(listItem => listItem.IsItemChecked)
            .Select(listItem => (T)listItem.Tag)
            .Where(x => x != null).ToList();

        /// <summary>
        /// Copies the box state to every row, with null counting as unchecked, so afterwards OK is
        /// enabled only if the box is checked and rows exist.
        /// </summary>
        private void chbApplyToAll_CheckedChanged(object sender, EventArgs e)
        {
            var chb = sender as CheckBox;
            if (chb != null)
            {
                buttonIsBlocked = true;
                bool check = chb.IsChecked ?? false;
                foreach (DispalyDeleteItem item in ListViewItems)
                {
                    item.IsItemChecked = check;
                }

                buttonIsBlocked = false;
                btnOK.IsEnabled = listViewItems.Items.Cast<object>().Select(item => item as DispalyDeleteItem).Any(listItem => listItem != null && listItem.IsItemChecked);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Appends the matching source name in brackets plus a trailing space: Title "Meeting",
        /// Type "Outlook" and OutlookSourceName "Work" give "Meeting (Work) ". Types that contain
        /// "Group" use GoogleSourceName, and an empty name adds nothing but the space.
        /// </summary>
        private string PrepareDeleteItemTitle(DeleteItem item)
        {
            string itemSource = string.Empty;
            if (item.Type == "Outlook" && !string.IsNullOrEmpty(OutlookSourceName))
                itemSource = $" ({OutlookSourceName})";
            else if ((item.Type == "Google" || item.Type.Contains("Group")) && !string.IsNullOrEmpty(GoogleSourceName))
                itemSource = $" ({GoogleSourceName})";

            return $"{item.Title}{itemSource} ";
        }
    }
}
