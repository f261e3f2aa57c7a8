/*
 * Backs a folder-picker dialog: it fills ListViewItems with a tree of Outlook folders, tracks
 * which entries are selected, drives the OK and new-folder buttons, and raises events that the
 * hosting dialog handles. A derived class calls one of the Init overloads. The typed overload
 * stores a closure in _getItemsTreeAction that rebuilds the tree, and GetFoldersTree runs that
 * closure. The item type kept in _outlookItemType is shared state. It decides the dialog title,
 * which selected entries count as choosable, and whether AddNewFolderWithParams can create a
 * subfolder under the single selected folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Microsoft.Office.Interop.Outlook;
using RalneLia.Factories.Outlook;
using Shared.Core;
using Shared.Extensions;
using Shared.Constants;

namespace Addin.Common.ViewModels.ChooseFolder
{
    public class ChooseFoldersBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Set just before the tagged tree item is deselected, so the next SelectedItemChanged call
        /// only clears this flag and returns.
        /// </summary>
        private bool _skipSelectionChangedEvent;

        /// <summary>
        /// Rebuilds ListViewItems. While it is null, GetFoldersTree does nothing.
        /// </summary>
        protected Action _getItemsTreeAction;
        /// <summary>
        /// Null means no type filter: every selected entry counts as choosable, the base title is
        /// empty and AddNewFolderWithParams returns null.
        /// </summary>
        protected OlItemType? _outlookItemType;

        public event EventHandler<GenericEventArgs<bool>> ChangeDialogResult;
        public event EventHandler OnRelationAdded;
        public event EventHandler OnDbRefreshed;

        public Visibility AddNewBtnVisibility { get; set; }

        private bool _isOkBtnEnabled;
        public bool IsOkBtnEnabled
        {
            get { return _isOkBtnEnabled; }
            set { _isOkBtnEnabled = value; NotifyProperty("IsOkBtnEnabled"); }
        }

        public bool IsSelectedItemCanBeChosen
        {
            // True if at least one selected entry qualifies. With a type set, the entry's
            // FolderObject must be an OutlookFolderInfo of that type. With no type, any selected
            // entry qualifies. With nothing selected, the result is false.
            get { return ListViewItems.AllItemsAsList.Where(item => item.IsSelected).Any(item => { var folderInfo = item.FolderObject as OutlookFolderInfo; return _outlookItemType.HasValue ? folderInfo != null && folderInfo.FolderType == _outlookItemType.Value : true; }); }
        }

        public FoldersTreeCollection ListViewItems { get; private set; }
        protected string _wizardDialogTitle;
        public string Title
        {
            get { return ProductInfo.GenerateDialogCaption(GetDialogTitle()); }
        }
        /// <summary>
        /// Raising the change for Title makes bindings read it again through GetDialogTitle and
        /// GenerateDialogCaption.
        /// </summary>
        public void TitleUpdate(string sNewTitle)
        {
            _wizardDialogTitle = sNewTitle;
            NotifyProperty("Title");
        }

        public bool ShowReadOnly { get; set; }

        private bool _isNewFolderBtnEnabled;
        public bool IsNewFolderBtnEnabled
        {
            // The stored flag alone is not enough: the button is also off in multi-row mode and
            // unless exactly one entry is selected. Init re-raises this property whenever
            // SelectedCount changes.
            get { return _isNewFolderBtnEnabled && ListViewItems.SelectionMode == FoldersTreeCollection.SelectMode.SingleRow && ListViewItems.SelectedCount == 1; }
            set { _isNewFolderBtnEnabled = value; NotifyProperty("IsNewFolderBtnEnabled"); }
        }

        public ChooseFoldersBaseViewModel()
        {
            ListViewItems = new FoldersTreeCollection();
        }

        protected void UpdateReadOnlyItemName(FolderViewModel folderViewModel)
        {
            // Uses dynamic, so IsReadOnly is resolved at runtime on whatever FolderObject holds. A
            // null FolderObject counts as not read-only.
            dynamic folderInfo = folderViewModel.FolderObject;
            dynamic isReadOnly = (folderInfo != null) && folderInfo.IsReadOnly;
            if (isReadOnly)
            {
                // Compares the lower-cased header with both the English suffix and the translated
                // suffix, so calling this again does not append a second suffix.
                var sTmp = folderViewModel.Header.ToLower();
                //if already 'read-only'
                if (sTmp.EndsWith(" (read only)") || sTmp.EndsWith(string.Format(" ({0})", "read-only".Translate().ToLower())))
                    return;   
                // For example, "Inbox" becomes "Inbox (" plus the translated read-only text plus
                // ")".
                folderViewModel.Header = string.Format("{0} ({1})", folderViewModel.Header, "read-only".Translate());
            }
        }

        protected string AskForNewName(string defaultName = "", string title = "")
        {
            var dialog = new EnterTextDialog();
            if (!string.IsNullOrWhiteSpace(title))
            {
                dialog.NewTitle = title;
            }
            if (!string.IsNullOrWhiteSpace(defaultName))
            {
                // The dialog size and prefilled text are set only when a default name is given.
                dialog.SetupDialog(355, 135, defaultName);
            }
            // A cancelled dialog yields an empty string, and callers treat that as "no name".
            return dialog.ShowDialog() == true ? dialog.EnteredText : string.Empty;
        }

        protected void GetFoldersTree()
        {
            if(_getItemsTreeAction != null)
                _getItemsTreeAction();
        }

        /// <summary>
        /// This overload leaves the type filter null and does not assign _getItemsTreeAction, so
        /// GetFoldersTree only runs an action that was already set.
        /// </summary>
        protected void Init(bool allowCreateNewFolder, bool isMultiSelect, bool showReadOnly)
        {
            AddNewBtnVisibility = allowCreateNewFolder ? Visibility.Visible : Visibility.Hidden;
            ShowReadOnly = showReadOnly;
            _outlookItemType = null;

            // The mode changes only for multi-select; otherwise the collection keeps its current
            // mode.
            if (isMultiSelect) ListViewItems.SelectionMode = FoldersTreeCollection.SelectMode.MultiRow;

            GetFoldersTree();
            if (allowCreateNewFolder)
            {
                IsNewFolderBtnEnabled = true;
                ListViewItems.SelectedCountChanged += (s, e) => NotifyProperty("IsNewFolderBtnEnabled");
            }
        }

        protected void Init(bool allowCreateNewFolder, bool isMultiSelect, bool showReadOnly, OlItemType outlookItemType)
        {
            AddNewBtnVisibility = allowCreateNewFolder ? Visibility.Visible : Visibility.Hidden;
            ShowReadOnly = showReadOnly;
            _outlookItemType = outlookItemType;

            if (isMultiSelect) ListViewItems.SelectionMode = FoldersTreeCollection.SelectMode.MultiRow;

            // The closure below captures this variable. The first GetFoldersTree call fills it, so
            // the end of Init can scroll to the default folder.
            FolderViewModel defaultViewModel = null;

            _getItemsTreeAction = () => {
                // Clearing first lets the action run again without duplicating entries.
                ListViewItems.Clear();

                // Without an Outlook application the tree stays empty.
                if (OutlookFactory.Application != null)
                {
                    var allSubFolders = new List<OutlookSubFolderInfo>();

                    // The scan options are taken from Settings and must be set before the
                    // hierarchy call below, which reads them.
                    OutlookFolders.InitScanOptions(
                        OutlookFactory.CurrentProfileName,
                        Settings.Instance.ScanStrageSubfolders,
                        Settings.Instance.ScanSubfoldersDepth,
                        Settings.Instance.ScanSharePointFolders,
                        Settings.Instance.ScanSharePointSubfolders,
                        Settings.Instance.ScanPublicFolders,
                        Settings.Instance.UseMapi
                        );


                    OutlookFolders.GetAllFoldersByItemTypeAsHierarchyList(OutlookFactory.Application, OutlookFactory.MAPISession, ref allSubFolders, outlookItemType);

                    foreach (var allSubFolder in allSubFolders)
                    {
                        // Read-only folders are dropped here when they are not to be shown. Any
                        // that remain get a suffix later from UpdateReadOnlyItemName.
                        if (!showReadOnly && allSubFolder.IsReadOnly)
                            continue;
                        ListViewItems.Add(new FolderViewModel(allSubFolder, isMultiSelect, ShowReadOnly));
                    }

                    foreach (var folderViewModel in ListViewItems.AllItemsAsList)
                    {
                        UpdateReadOnlyItemName(folderViewModel);

                        // Overwrites any earlier selection, so only the item type's default
                        // folders start selected. If several exist, the last one visited becomes
                        // defaultViewModel.
                        folderViewModel.IsSelected = folderViewModel.IsItemTypeDefaultFolder;
                        if (folderViewModel.IsItemTypeDefaultFolder)
                            defaultViewModel = folderViewModel;
                    }

                    ListViewItems.Sort(x => x.FolderObject.Name, true);
                }
            };
            GetFoldersTree();

            if (allowCreateNewFolder)
            {
                IsNewFolderBtnEnabled = true;
                ListViewItems.SelectedCountChanged += (s, e) => NotifyProperty("IsNewFolderBtnEnabled");
            }
            if (defaultViewModel != null)
                defaultViewModel.BringIntoViewAndSelect = true;
        }

        /// <summary>
        /// Appointment maps to calendar, contact to contacts and task to tasks. Any other type, or
        /// no type, gives an empty title.
        /// </summary>
        protected virtual string GetDialogTitle()
        {
            return _outlookItemType.HasValue
                ? _outlookItemType.Value == OlItemType.olAppointmentItem
                    ? "choose-calendar-folder".Translate()
                    : _outlookItemType.Value == OlItemType.olContactItem
                        ? "choose-contacts-folder".Translate()
                        : _outlookItemType.Value == OlItemType.olTaskItem ? "choose-tasks-folder".Translate() : ""
                : "";
        }

        protected OutlookFolderInfo AddNewFolderWithParams(string defaultName = "", string dialogtTitle = "")
        {
            // With no item type, nothing happens and no message is shown.
            if (!_outlookItemType.HasValue)
                return null;

            // A new folder needs exactly one parent, so zero or several selected entries produce
            // an error message.
            if (ListViewItems.SelectedCount != 1)
            {
                ErrorDialog.ShowError("Select folder first".Translate(), true);
                return null;
            }

            var folderName = AskForNewName(defaultName, dialogtTitle);
            if (!string.IsNullOrWhiteSpace(folderName))
            {
                OutlookFolderInfo newFolder = null;
                var selfModel = ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
                // The parent must be an OutlookFolderInfo. Otherwise newFolder stays null and the
                // error below is shown.
                if (selfModel != null && selfModel.FolderObject is OutlookFolderInfo)
                {
                    newFolder = OutlookFactory.CreateFolder(((OutlookFolderInfo)selfModel.FolderObject).FolderId, folderName, _outlookItemType.Value.GetItemFolderType());
                }

                if (newFolder == null)
                {
                    ErrorDialog.ShowError(string.Format("{0} \"{1}\"", "cant create folder".Translate(), folderName), true);
                    return null;
                }

                // Stamping the filter type makes the new folder pass the IsSelectedItemCanBeChosen
                // test.
                newFolder.FolderType = _outlookItemType.Value;

                var folderModel = new FolderViewModel(newFolder, ListViewItems.SelectionMode == FoldersTreeCollection.SelectMode.MultiRow, ShowReadOnly)
                {
                    Header = string.Concat(newFolder.FolderName, " (0)")
                };
                // The new model goes under the selected parent, then the whole tree is sorted
                // again by name before the new entry is scrolled to and selected.
                selfModel.SubFolders.Add(folderModel);
                ListViewItems.Sort(x => x.FolderObject.Name, true);
                folderModel.BringIntoViewAndSelect = true;
                return newFolder;
            }
            return null;
        }

        protected void FireOnRelationAdded()
        {
            if (OnRelationAdded != null)
                OnRelationAdded(this, EventArgs.Empty);
        }

        public virtual void TreeViewDoubleClick(object sender, EventArgs e)
        {
        }

        public void FireOnDbRefreshed()
        {
            if (OnDbRefreshed != null)
                OnDbRefreshed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises ChangeDialogResult. Closing is left to whoever handles the event, and
        /// without subscribers nothing happens.
        /// </summary>
        public void SetDialogResultAndClose(bool value)
        {
            if (ChangeDialogResult != null)
                ChangeDialogResult(this, new GenericEventArgs<bool>(value));
        }

        /// <summary>
        /// Each tree selection change flips IsSelected on the newly selected view model. For
        /// example, clicking an entry that is already checked unchecks it. SelectionChangedByEvent
        /// is true only during the flip.
        /// </summary>
        public void SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (_skipSelectionChangedEvent)
            {
                _skipSelectionChangedEvent = false;
                return;
            }
            var tree = sender as TreeView;
            if (tree != null)
            {
                // The item stored in the tree's Tag is deselected and given focus, and the skip
                // flag suppresses the selection event this may raise.
                var item = tree.Tag as TreeViewItem;
                if (item != null)
                {
                    _skipSelectionChangedEvent = true;
                    item.IsSelected = false;
                    item.Focus();
                }
            }
            var viewModel = e.NewValue as FolderViewModel;
            if (viewModel != null)
            {
                viewModel.SelectionChangedByEvent = true;
                viewModel.IsSelected = !viewModel.IsSelected;
                viewModel.SelectionChangedByEvent = false;
            }
        }

        public void AddNewFolder()
        {
            AddNewFolderWithParams();
        }

        /// <summary>
        /// Uses the same type-match rule that IsSelectedItemCanBeChosen applies to selected
        /// entries.
        /// </summary>
        private bool HasCompatibleOnly(FolderViewModel item)
        {
            var folderInfo = item.FolderObject as OutlookFolderInfo;
            return _outlookItemType.HasValue ? folderInfo != null && folderInfo.FolderType == _outlookItemType.Value : true;
        }
    }
}
