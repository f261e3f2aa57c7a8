/*
 * Builds the folder tree for a folder-choosing dialog and tracks which folders are selected.
 * FolderViewModel wraps an Outlook or Google folder object and builds its children recursively.
 * FoldersTreeCollection keeps AllItemsAsList, a flat list of every node at any depth, and
 * subscribes to each node's SelectionChanged and each SubFolders collection. Each selection change
 * is handled by the collection's selection mode, which may clear other nodes, update the count and
 * raise SelectionChanged. ChooseOutlookFolderViewModel listens to that event to enable OK, then
 * returns selected folders of the requested item type with full names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Addin.Common.DialogsWPF;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows;
using System.Windows.Input;
using SqliteProcessing.DbObjects;
using Shared.Core;
using Microsoft.Office.Interop.Outlook;
using RalneLia;
using RalneLia.Factories.Outlook;
using Shared;
using Shared.Extensions;

namespace Addin.Common.ViewModels.ChooseFolder {
    /// <summary>
    /// Top-level tree nodes plus a flat index of all descendants, so selection can be counted and
    /// changed across the whole tree without walking it each time.
    /// </summary>
    public class FoldersTreeCollection : ObservableCollection<FolderViewModel> {
        /// <summary>
        /// Re-entrancy guard, set while a selection change is handled, because handling one change
        /// sets IsSelected on other nodes, which raises SelectionChanged back into the handler.
        /// </summary>
        bool _skipSelectionChange = false;
        int _selectedCount;
        SelectMode _selectMode;

        public event EventHandler OnCustomSelection;
        public event EventHandler SelectedCountChanged;
        public event EventHandler SelectionChanged;

        public enum SelectMode { SingleRow, MultiRow, Custom };

        /// <summary>
        /// In SingleRow and MultiRow modes this returns a counter kept up to date incrementally. In
        /// Custom mode it recounts the flat list on every read, since custom handlers may change
        /// selection without touching the counter.
        /// </summary>
        public int SelectedCount { 
            get {
                if (SelectionMode == SelectMode.SingleRow || SelectionMode == SelectMode.MultiRow) {
                    return _selectedCount;
                }
                else {
                    return AllItemsAsList.Count(x => x.IsSelected);
                }
            }
            // SelectedCountChanged fires only when the value actually differs.
            private set {
                if (_selectedCount != value) {
                    _selectedCount = value;
                    if (SelectedCountChanged != null) { SelectedCountChanged(this, EventArgs.Empty); }
                }
            }
        }

        public List<FolderViewModel> AllItemsAsList { get; private set; }

        public SelectMode SelectionMode {
            get { return _selectMode; }
            set {
                _selectMode = value;
                // Update the selected count when the selection mode changes.
                SelectedCount = AllItemsAsList.Count(x => x.IsSelected);
            }
        }
        /// <summary>
        /// Clears every node in the flat list, descendants included, then selects the given one.
        /// Those clears re-enter OnItemSelectionChanged, but the guard makes them return at once.
        /// </summary>
        void SelectSingleRow(FolderViewModel folderViewModel) {
            foreach (FolderViewModel aItem in AllItemsAsList) { aItem.IsSelected = false; }
            folderViewModel.IsSelected = true;

            if (this.SelectedCount != 1) {  SelectedCount = 1; }
        }
        void OnItemSelectionChanged(object sender, EventArgs e) {
            // Skip if a selection change is already in-progress, to avoid cyclical event invokes.
            if (_skipSelectionChange) { return; } else { _skipSelectionChange = true; }

            FolderViewModel aFolderSettings = (FolderViewModel)sender;
            switch (SelectionMode) {
                case SelectMode.SingleRow:
                    SelectSingleRow(aFolderSettings);
                    break;
                case SelectMode.MultiRow:
                    // Ctrl-click, or a change not made through the UI event, toggles this node
                    // alone and moves the counter by one; for example, with 2 selected a
                    // Ctrl-click on a third gives 3. A plain click falls back to single selection.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || !aFolderSettings.SelectionChangedByEvent) {
                        if (aFolderSettings.IsSelected) {
                            SelectedCount = SelectedCount + 1;
                        }
                        else {
                            SelectedCount = SelectedCount - 1;
                        }
                    }
                    else {
                        SelectSingleRow(aFolderSettings);
                    }
                    break;
                case SelectMode.Custom:
                    // The changed folder, not the collection, is passed as sender, so the handler
                    // knows which node changed.
                    if (this.OnCustomSelection != null) { OnCustomSelection(aFolderSettings, EventArgs.Empty); }
                    if (SelectedCountChanged != null) { SelectedCountChanged(this, EventArgs.Empty); }
                    break;
            }
            if (SelectionChanged != null) { SelectionChanged(this, EventArgs.Empty); }
            _skipSelectionChange = false;
        }

        /// <summary>
        /// Handles changes both to this collection and to every SubFolders collection it subscribes
        /// to, so nodes added at any depth are indexed. Each new node and all its descendants are
        /// wired and added; removed ones are unwired and dropped.
        /// </summary>
        void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (FolderViewModel aItem in e.NewItems) {
                    aItem.SelectionChanged += OnItemSelectionChanged;
                    AllItemsAsList.Add(aItem);
                    // A node that arrives already selected is passed through the selection logic
                    // so the mode's rules and counter apply to it.
                    if (aItem.IsSelected) { OnItemSelectionChanged(aItem, EventArgs.Empty); }

                    aItem.SubFolders.CollectionChanged += OnCollectionChanged;
                    // Add further sub items.
                    foreach (FolderViewModel aSubFolder in aItem.AllSubFoldersAsList) {
                        aSubFolder.SelectionChanged += OnItemSelectionChanged;
                        AllItemsAsList.Add(aSubFolder);
                        if (aItem.IsSelected) { OnItemSelectionChanged(aItem, EventArgs.Empty); }

                        //Watch for future changes in subfolders collection
                        aSubFolder.SubFolders.CollectionChanged += OnCollectionChanged;
                    }
                }
            }
            if (e.OldItems != null) {
                foreach (FolderViewModel aItem in e.OldItems) {
                    aItem.SelectionChanged -= OnItemSelectionChanged;
                    AllItemsAsList.Remove(aItem);

                    aItem.SubFolders.CollectionChanged -= OnCollectionChanged;
                    // Remove further sub items.
                    foreach (FolderViewModel aSubFolder in aItem.AllSubFoldersAsList) {
                        aSubFolder.SelectionChanged -= OnItemSelectionChanged;
                        AllItemsAsList.Remove(aSubFolder);

                        aSubFolder.SubFolders.CollectionChanged -= OnCollectionChanged;
                    }
                }
            }
            // Count currently selected folders.
            SelectedCount = AllItemsAsList.Count(x => x.IsSelected);

            if (SelectionChanged != null) { SelectionChanged(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Removes items one by one rather than calling the base Clear, so each removal reports
        /// OldItems and the handlers and flat-list entries of every node and descendant are removed
        /// too.
        /// </summary>
        public new void Clear() {
            foreach (FolderViewModel aItem in this.Items.ToList()) {
                this.Remove(aItem);
            }

            if (SelectionChanged != null) { SelectionChanged(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Sorts by rebuilding the collection. Each folder's subtree is sorted before it is
        /// re-added, so the fresh SubFolders collections made by SortSubItems are the ones the
        /// collection subscribes to. With fSortFirstLevel false, the top level keeps its order and
        /// only the subtrees are sorted.
        /// </summary>
        public void Sort(Func<FolderViewModel, object> orderBy, bool fSortFirstLevel = true) {
            List<FolderViewModel> aHolder = fSortFirstLevel
                                                ? this.OrderBy((x) => orderBy(x)).ToList()
                                                : this.ToList();

            Clear();

            foreach (FolderViewModel aFolder in aHolder) {
                aFolder.SortSubItems(orderBy);
                Add(aFolder);
            }
        }

        /// <summary>
        /// The CollectionChanged subscription must exist before any item is added, or the flat list
        /// and the selection wiring miss those items.
        /// </summary>
        public FoldersTreeCollection() : base() {
            AllItemsAsList = new List<FolderViewModel>();

            this.CollectionChanged += OnCollectionChanged;
        }
    }
    
    /// <summary>
    /// The view model for a folder.
    /// </summary>
    public class FolderViewModel : ViewModelBase, Addin.Common.ResourceDictionaries.AttachedProperties.IBringToView {
        public event EventHandler SelectionChanged;

        private bool _bringIntoViewAndSelect;
        /// <summary>
        /// Setting true also selects the node; setting false leaves the selection as it is.
        /// </summary>
        public bool BringIntoViewAndSelect {
            get { return _bringIntoViewAndSelect; }
            set {
                _bringIntoViewAndSelect = value;
                if (_bringIntoViewAndSelect) { IsSelected = true; }
                NotifyProperty("BringIntoViewAndSelect");
            }
        }

        bool _isSelected;
        /// <summary>
        /// SelectionChanged is raised before the property notification, and only on a real change,
        /// so FoldersTreeCollection sees each toggle once.
        /// </summary>
        public bool IsSelected {
            get { return _isSelected; }
            set {
                if (_isSelected != value) {
                    _isSelected = value;
                    if (SelectionChanged != null) { SelectionChanged(this, EventArgs.Empty); }
                    NotifyProperty("IsSelected");
                }
            }
        }

        private bool _isExpanded = true;
        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                if (_isExpanded != value) {
                    _isExpanded = value;
                    NotifyProperty("IsExpanded");
                }
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled {
            get { return _isEnabled; }
            set {
                _isEnabled = value;
                NotifyProperty("IsEnabled");
            }
        }

        /// <summary>
        /// Held as dynamic so any object with a Name property can back a node; Init reads Name
        /// through runtime binding.
        /// </summary>
        public dynamic FolderObject { get; private set; }


        private ObservableCollection<FolderViewModel> _subFolders;
        public ObservableCollection<FolderViewModel> SubFolders {
            get { return _subFolders; }
            set {
                _subFolders = value;
                NotifyProperty("SubFolders");
            }
        }

        public string Header { get; set; }
        public string ToolTipText { get; set; }

        public bool IsCheckBoxVisible { get; set; }
        public bool IsItemTypeDefaultFolder { get; }
        /// <summary>
        /// Set outside this class. FoldersTreeCollection reads it in MultiRow mode to tell UI
        /// clicks from other changes.
        /// </summary>
        public bool SelectionChangedByEvent { get; set; }

        /// <summary>
        /// Builds a new list on every call, parent before children, depth first. For A with
        /// children B (child C) and D it returns B, C, D, without A itself.
        /// </summary>
        public List<FolderViewModel> AllSubFoldersAsList {
            get {
                List<FolderViewModel> aHolder = new List<FolderViewModel>();
                if (_subFolders != null) {
                    foreach (FolderViewModel aSubFolder in _subFolders) {
                        aHolder.Add(aSubFolder);
                        aHolder.AddRange(aSubFolder.AllSubFoldersAsList);
                    }
                }
                return aHolder;
            }
        }

        /// <summary>
        /// Must run first in each constructor, because it creates _subFolders, which the
        /// constructors then fill. An object with no Name property fails at runtime when Header is
        /// read.
        /// </summary>
        void Init(object folderObject) {
            FolderObject = folderObject;
            _subFolders = new ObservableCollection<FolderViewModel>();
            Header = ((dynamic)FolderObject).Name;
        }

        /// <summary>
        /// Sorts children before their own level, then replaces SubFolders through the setter so
        /// the property change is notified. Any handler attached to the old collection stays on
        /// that old instance.
        /// </summary>
        public void SortSubItems(Func<FolderViewModel, object> orderBy) {
            if (SubFolders != null && SubFolders.Count > 0) {
                foreach (FolderViewModel aFolder in SubFolders) {
                    aFolder.SortSubItems(orderBy);
                }
                SubFolders = new ObservableCollection<FolderViewModel>(SubFolders.OrderBy(orderBy));
            }
        }

        /// <summary>
        /// Initializes a new instance of the FolderViewModel class.
        /// </summary>
        public FolderViewModel(OutlookFolderInfo folderInfo, bool isCheckBoxVisible, bool showReadOnly) {
            Init(folderInfo);
            IsCheckBoxVisible = isCheckBoxVisible;
            ToolTipText = folderInfo.FolderPath;
            // Get-only, so it can be set only here, in the constructor.
            this.IsItemTypeDefaultFolder = folderInfo.IsItemTypeDefaultFolder;

            if (folderInfo.SubFolders != null) {
                // Children are ordered by FolderName and built with the same checkbox and
                // read-only flags, so the whole subtree follows one filter. Read-only folders are
                // left out only when showReadOnly is false.
                foreach (OutlookSubFolderInfo aItem in folderInfo.SubFolders.OrderBy(x => x.FolderName)) {
                    if (showReadOnly || !aItem.IsReadOnly) { _subFolders.Add(new FolderViewModel(aItem, IsCheckBoxVisible, showReadOnly)); }
                }
            }
        }


        public FolderViewModel(object googleItemInfo) {
            Init(googleItemInfo);
        }

        public FolderViewModel(GoogleGroup googleItemInfo) {
            Init(googleItemInfo);

            if (googleItemInfo.SubItems != null) {
                foreach (var aItem in googleItemInfo.SubItems) {
                    _subFolders.Add(new FolderViewModel(aItem));
                }
            }
        }
    }

    public class ChooseOutlookFolderViewModel : ChooseFoldersBaseViewModel {
        /// <summary>
        /// Returns the first selected node whose Outlook folder type matches the dialog's item
        /// type, or null if there is none. Its FolderName is overwritten in place with the name
        /// including the storage name, so the tree node's object changes too.
        /// </summary>
        public OutlookFolderInfo GetSelectedFolderWithFullName() {
            var selectedFolder = ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected && x.FolderObject is OutlookFolderInfo 
                && ((OutlookFolderInfo)x.FolderObject).FolderType == _outlookItemType);

            if (selectedFolder != null && selectedFolder.FolderObject is OutlookFolderInfo) {
                var folderObject = (OutlookFolderInfo)selectedFolder.FolderObject;

                //replace folder name as full name path
                folderObject.FolderName = OutlookFolders.GetFolderNameWithStorageName(
                    OutlookFactory.Application, OutlookFactory.MAPISession, folderObject.FolderId);
                return folderObject;
            }
            return null;
        }

        /// <summary>
        /// Same filter as above, over all selected nodes; nodes not backed by OutlookFolderInfo are
        /// dropped by the as-cast and null check. Each result's FolderName is overwritten in place
        /// with the full name.
        /// </summary>
        public List<OutlookFolderInfo> GetAllSelectedFoldersWithFullName() {
            List<OutlookFolderInfo> allSelectedOutlookFolders = ListViewItems.AllItemsAsList
                .Where(x => x.IsSelected)
                .Select(x => x.FolderObject as OutlookFolderInfo)
                .Where(x => x != null && x.FolderType == _outlookItemType)
                .ToList();

            foreach (OutlookFolderInfo outlookFolder in allSelectedOutlookFolders){
                //replace folder name as full name path
                outlookFolder.FolderName = OutlookFolders.GetFolderNameWithStorageName(
                    OutlookFactory.Application, OutlookFactory.MAPISession, outlookFolder.FolderId);
            }
            
            return allSelectedOutlookFolders;
        }

        /// <summary>
        /// Closes with a positive result only when at least one selected folder has the requested
        /// item type; otherwise it shows an error and keeps the dialog open.
        /// </summary>
        public override void TreeViewDoubleClick(Object sender, EventArgs e) {
            int countSelected = ListViewItems.AllItemsAsList.Count(x => x.IsSelected && x.FolderObject is OutlookFolderInfo 
                && ((OutlookFolderInfo)x.FolderObject).FolderType == _outlookItemType);
            
            if (countSelected > 0){
                SetDialogResultAndClose(true);
            }
            else{
                ErrorDialog.ShowError("Select folder first".Translate(), true);
            }
        }


        public ChooseOutlookFolderViewModel(bool allowCreateNewFolder, Microsoft.Office.Interop.Outlook.OlItemType outlookItemType
            , bool isMultiSelect, bool showReadOnly = true) {
            // Subscribed before Init, so any SelectionChanged raised while Init runs already
            // updates IsOkBtnEnabled. OK is enabled only for a selected folder of the requested
            // item type.
            ListViewItems.SelectionChanged += (s, e) => {
                IsOkBtnEnabled = ListViewItems.AllItemsAsList.Any(x => x.IsSelected && x.FolderObject is OutlookFolderInfo 
                    && ((OutlookFolderInfo)x.FolderObject).FolderType == _outlookItemType);
            };
            Init(allowCreateNewFolder, isMultiSelect, showReadOnly, outlookItemType);
        }

        /// <summary>
        /// Closes with a negative dialog result regardless of the selection.
        /// </summary>
        public void Close(object sender, EventArgs e) { SetDialogResultAndClose(false); }

    }

}
