/*
 * Drives a WPF dialog for choosing Outlook folders that hold one item type, in single- or
 * multi-select mode. Init stores the dialog options and builds a refresh delegate, then runs it:
 * the delegate scans the folders (or reuses a cached hierarchy), wraps each top-level entry in a
 * FolderViewModel and subscribes to every node's SelectionChanged event. Selection changes come
 * from those events and from the TreeView's SelectedItemChanged handler, and both feed
 * SelectSingleRow or UpdateSelectionCounter. These keep a shared counter that drives
 * IsOkBtnEnabled. GetAllSelectedFolders reads the result afterwards, so Init must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Addin.Common.Configuration;
using Microsoft.Office.Interop.Outlook;
using RalneLia.Factories.Outlook;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using MessageBox = System.Windows.MessageBox;

namespace Addin.Common.ViewModels
{
    public class ChooseFoldersBaseViewModel : ViewModelBase
    {
        //View Properties
        protected System.Collections.ObjectModel.ObservableCollection<FolderViewModel> _foldersTree;
        /// <summary>
        /// Assigned only by Init, so GetFoldersTree does nothing before Init has run.
        /// </summary>
        protected Action<bool> _getItemsTreeAction;
        /// <summary>
        /// Number of selected nodes: forced to 1 by single-row selection, and moved up or down by
        /// one per multi-select change.
        /// </summary>
        protected int _selectedItemsCounter;
        protected Window _parentWindow;
        protected FolderViewModel _selectedViewModel;
        protected OlItemType _outlookItemType;
        protected Visibility _newItemButtonVisibility;
        /// <summary>
        /// Survives tree rebuilds and is reused by the refresh delegate unless a forced refresh is
        /// asked for.
        /// </summary>
        private List<OutlookSubFolderInfo> _cachedFoldersHierarchy;
        public Visibility AddNewBtnVisibility { get; set; }
        private bool _isNewFolderBtnEnabled;

        #region View Model Properties

        /// <summary>
        /// A counter of 0, for example right after a rebuild, disables the OK button.
        /// </summary>
        public bool IsOkBtnEnabled => _selectedItemsCounter > 0;

        private bool CtrlPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        /// <summary>
        /// Before the tree is built this returns a new empty collection on each read, so nothing
        /// added to it is kept.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FolderViewModel> ListViewItems => _foldersTree
            ?? new System.Collections.ObjectModel.ObservableCollection<FolderViewModel>();
        public string Title => ProductInfo.GenerateDialogCaption(GetDialogTitle());
        public bool ShowReadOnly { get; set; }
        public bool IsMultiSelectMode { get; set; }

        public FolderViewModel SelectedFolderViewModel
        {
            // Multi-select mode hides the single selection, which also makes IsNewFolderBtnEnabled
            // false.
            get => IsMultiSelectMode ? null : _selectedViewModel;
            set
            {
                _selectedViewModel = value;
                // The getter of IsNewFolderBtnEnabled depends on this value, so the binding is
                // refreshed here.
                NotifyProperty("IsNewFolderBtnEnabled");
            }
        }

        public Visibility NewItemButtonVisibility
        {
            get { return _newItemButtonVisibility; }
            set
            {
                _newItemButtonVisibility = value;
                NotifyProperty("NewItemButtonVisibility");
            }
        }

        public bool IsNewFolderBtnEnabled
        {
            // True only in single-select mode with a folder selected and the stored flag set.
            get { return IsMultiSelectMode ? false : SelectedFolderViewModel == null ? false : _isNewFolderBtnEnabled; }
            set
            {
                _isNewFolderBtnEnabled = value;
                NotifyProperty("IsNewFolderBtnEnabled");
            }
        }

        #endregion

        /// <summary>
        /// Passing true rescans Outlook even when a cached hierarchy exists.
        /// </summary>
        protected void GetFoldersTree(bool forceRefresh)
        {
            _getItemsTreeAction?.Invoke(forceRefresh);
        }

        public virtual void TreeViewDoubleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each root adds its selected folders through GetSelectedFolders. _foldersTree must
        /// already have been built by Init.
        /// </summary>
        public List<OutlookFolderInfo> GetAllSelectedFolders(bool getFullNames = true)
        {
            var selectedFolders = new List<OutlookFolderInfo>();
            foreach (var folderModel in _foldersTree)
            {
                selectedFolders.AddRange(folderModel.GetSelectedFolders());
            }
            if (getFullNames)
            {
                // Null entries keep their place in the returned list but are not renamed.
                foreach (var folders in selectedFolders.Where(x => x != null))
                {
                    folders.FolderName = OutlookFolders.GetFolderNameWithStorageName(OutlookFactory.Application, OutlookFactory.MAPISession, folders.FolderId);
                }
            }
            return selectedFolders;
        }

        protected  void Init(bool allowCreateNewFolder, bool isMultiSelect, Window parentWindow, bool showReadOnly,
                                   OlItemType outlookItemType)
        {
            _newItemButtonVisibility = Visibility.Visible;
            // Hidden, unlike Collapsed, keeps the button's layout space.
            AddNewBtnVisibility = allowCreateNewFolder ? Visibility.Visible : Visibility.Hidden;
            ShowReadOnly = showReadOnly;
            _outlookItemType = outlookItemType;
            IsMultiSelectMode = isMultiSelect;
            _parentWindow = parentWindow;
            // The tree and the counter are reset before repopulating, so selections from an
            // earlier tree cannot keep OK enabled.
            _getItemsTreeAction = (forceRefresh) =>
            {
                _foldersTree =
                    new System.Collections.ObjectModel.ObservableCollection<FolderViewModel>();
                _selectedItemsCounter = 0;
                NotifyProperty("IsOkBtnEnabled");
                // Without an Outlook application the tree stays empty, and BindEvents then runs
                // over an empty list.
                if (OutlookFactory.Application != null)
                {
                    var foldersHierarchy = new List<OutlookSubFolderInfo>();
                    // Both operands are plain values, so the non-short-circuit | behaves like ||.
                    // On the first call the cache is null and a scan runs; later calls with false
                    // reuse the cache.
                    if (_cachedFoldersHierarchy == null | forceRefresh)
                    {
                        OutlookFolders.InitScanOptions(OutlookFactory.CurrentProfileName,
                                                            Settings.Instance.ScanStrageSubfolders,
                                                            Settings.Instance.ScanSubfoldersDepth,
                                                            Settings.Instance.ScanSharePointFolders,
                                                            Settings.Instance.ScanSharePointSubfolders,
                                                            Settings.Instance.ScanPublicFolders);
                        // The result comes back through the ref list and is then cached.
                        OutlookFolders.GetAllFoldersByItemTypeAsHierarchyList(OutlookFactory.Application,
                                                                              OutlookFactory.MAPISession,
                                                                              ref foldersHierarchy, outlookItemType);
                        _cachedFoldersHierarchy = foldersHierarchy;
                    }
                    else
                    {
                        foldersHierarchy = _cachedFoldersHierarchy;
                    }


                    foreach (var foldersHierarchyItem in foldersHierarchy)
                    {
                        _foldersTree.Add(new FolderViewModel(foldersHierarchyItem, outlookItemType,
                            IsMultiSelectMode, ShowReadOnly));
                    }
                }

                // Only the roots are passed here; BindEvents recurses into their children.
                BindEvents(_foldersTree.ToList());
            };
            // Builds the first tree from the cache or a fresh scan, before the button flag is set.
            GetFoldersTree(false);
            IsNewFolderBtnEnabled = allowCreateNewFolder;
        }

        protected virtual string GetDialogTitle()
        {
            switch (_outlookItemType)
            {
                case OlItemType.olAppointmentItem:
                    return "choose-calendar-folder".Translate();
                case OlItemType.olContactItem:
                    return "choose-contacts-folder".Translate();
                case OlItemType.olTaskItem:
                    return "choose-tasks-folder".Translate();
                default:
                    // Other item types get an empty title, which is still passed to
                    // GenerateDialogCaption.
                    return "";
            }
        }

        /// <summary>
        /// since the treeview display nodes in batches, it will not generate all the selected  TreeViewItems everytime!
        /// because of this, upon TreeViewItem.IsSelected property changed and IsSelected == true, 
        /// the find methods which iterates the TreeViewItems, will fail.
        ///  -so basically, we need to bind the folderViewmodel here and track its selection.
        /// </summary>
        /// <param name="folders"></param>
        protected void BindEvents(IEnumerable<FolderViewModel> folders)
        {
            foreach (var f in folders)
            {
                // Each call adds another handler, so binding the same nodes twice would route each
                // change here twice.
                f.SelectionChanged += ((sender, args) =>
                {
                    if (sender is FolderViewModel folderViewModel)
                    {
                        if (!IsMultiSelectMode)
                        {
                            SelectSingleRow(folderViewModel);
                        }
                        else
                        {
                            UpdateSelectionCounter(folderViewModel);
                        }
                    }
                });
                // Recurses so that nested folders report their selection as well.
                if (f.Items.Count > 0)
                {
                    BindEvents(f.Items);
                }
            }
        }

        /// <summary>
        /// Clears every node under every root and then marks only the chosen one, so in
        /// single-select mode at most one node stays selected.
        /// </summary>
        private void SelectSingleRow(FolderViewModel selectedItem)
        {
            foreach (var item in _foldersTree)
            {
                item.DeselectWithChildren();
            }
            selectedItem.IsSelected = true;
            _selectedItemsCounter = 1;
            NotifyProperty("IsOkBtnEnabled");
        }

        /// <summary>
        /// Expects IsSelected to already hold the new state. A node that has just become selected
        /// raises the count, for example from 2 to 3.
        /// </summary>
        private void UpdateSelectionCounter(FolderViewModel folderViewModel)
        {
            if (folderViewModel.IsSelected)
            {
                _selectedItemsCounter++;
            }
            else
            {
                _selectedItemsCounter--;
            }
            NotifyProperty("IsOkBtnEnabled");
        }

        public void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A one-shot flag, set further down before the TreeViewItem is deselected, so the
            // event that causes is ignored once.
            if (_skipSelectionChangedEvent)
            {
                _skipSelectionChangedEvent = false;
                return;
            }
            var tv = sender as TreeView;
            var folderViewModel = e.NewValue as FolderViewModel;
            if (folderViewModel == null)
            {
                return;
            }
            if (IsMultiSelectMode)
            {
                if (CtrlPressed)
                {
                    // Ctrl+click toggles the node. A selected node clicked with Ctrl becomes
                    // unselected and the counter drops by one.
                    folderViewModel.IsSelected = !folderViewModel.IsSelected;
                    UpdateSelectionCounter(folderViewModel);
                }
                else
                {
                    // Without Ctrl, a click in multi-select mode replaces the whole selection with
                    // this single node.
                    SelectSingleRow(folderViewModel);
                }


            }
            else
            {
                SelectSingleRow(folderViewModel);
                // Only single-select mode records the node as SelectedFolderViewModel, which
                // enables the new-folder button.
                SelectedFolderViewModel = folderViewModel;
            }
            // notify the appropriate treeviewItem
            // for this to work, MVVM TreeView Selection plugin is needed.
            // http://treeviewselectionext.codeplex.com/
            if (tv != null)
            {
                // The Tag is expected to hold the TreeViewItem; any other value skips the UI
                // reset.
                var treeViewItem = tv.Tag as TreeViewItem;
                if (treeViewItem != null)
                {
                    // since we are preventing the UI behaviour of selecting a treeViewItem upon click,
                    // window.show() is not called on the treeViewItem from the plugin, 
                    // so we need to skip the vm wiring to the treeViewItem.selected event handler.
                    _skipSelectionChangedEvent = true;
                    
                    // this is a bug with the wpf treeviewselection plugin
                    treeViewItem.IsSelected = false;

                    ////  WE ARE preventing the UI behaviour for treeviewItem selection and body highlight
                    treeViewItem.Focus();

                }

            }
        }
        /// <summary>
        /// Set just before the TreeViewItem is deselected and cleared by the next
        /// SelectedItemChanged call.
        /// </summary>
        private bool _skipSelectionChangedEvent;

    }
}
