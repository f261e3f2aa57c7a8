/*
 * Runs a two-step selection wizard: step one shows a folder tree and keeps the picked folder in
 * Step1Item, and step two shows a flat list of collections and keeps the pick in Step2Item.
 * _wizardStep (1 or 2) decides what refresh, double-click and add-new do. MoveToGoogleItemStep and
 * WizardBack move between steps by swapping _getItemsTreeAction, changing labels and buttons and
 * reselecting the remembered item. Subclasses fill in the empty virtual hooks for labels, item
 * creation, matching and AddRelation, which step two's double-click runs before closing the parent
 * window with a true dialog result.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Addin.Common.DialogsWPF;

using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;
using System.Windows;

namespace Addin.Common.ViewModels
{
    public class ChooseFoldersWizardBaseViewModel: ChooseFoldersBaseViewModel
    {
        /// <summary>
        /// Holds the step-one tree loader while the step-two loader is installed. WizardBack puts
        /// it back, so it only has a value once MoveToGoogleItemStep has run.
        /// </summary>
        protected Action<bool> _backGetItemsTreeAction;
        /// <summary>
        /// Step-two collections are fetched once and reused by the step-two loader unless a forced
        /// refresh asks for them again.
        /// </summary>
        protected IEnumerable<Object> cachedGoogleCollectionsList;

        /// <summary>
        /// Declared dynamic so it can hold an OutlookFolderInfo or whatever a subclass's step-two
        /// hooks return.
        /// </summary>
        public dynamic Step1Item { get; set; }
        public dynamic Step2Item { get; set; }
        /// <summary>
        /// These auto-properties raise no change notification, so code that changes them calls
        /// NotifyProperty itself, as MoveToGoogleItemStep and WizardBack do.
        /// </summary>
        public Visibility BackBtnVisibility { get; set; }

        public string OkBtnText { get; set; }
        protected GoogleAccount _currentAccount;
        protected Action _callBackAction;
        /// <summary>
        /// 1 means the folder step and 2 the collection step. With any other value
        /// RefreshWizardLists, GetSelectedGoogleItem and AddWizardNewItem do nothing, and
        /// TreeViewDoubleClick acts as in step one.
        /// </summary>
        protected short _wizardStep;

        string _labelText;
        public string LabelText
        {
            get { return _labelText; }
            set
            {
                _labelText = value;
                NotifyProperty("LabelText");
            }
        }

        /// <summary>
        /// The base constructor reads this, so an override runs before the subclass's own
        /// constructor body has run.
        /// </summary>
        protected virtual String Step1LabelText { get { return ""; } }
        protected virtual String Step2LabelText { get { return ""; } }

        bool _fAutoRefreshStep2Collection = true;
        /// <summary>
        /// Only the first read returns true, because the read itself clears the flag; every later
        /// read returns false.
        /// </summary>
        protected bool AutoRefreshStep2CollectionRequired { get { bool isRequired = _fAutoRefreshStep2Collection; _fAutoRefreshStep2Collection = false; return isRequired; } }

        public ChooseFoldersWizardBaseViewModel(System.Windows.Window parentWindow, GoogleAccount currentAccount, short wizardStep = 1, Action callBackAction = null)
        {
            _parentWindow = parentWindow;
            _currentAccount = currentAccount;
            _callBackAction = callBackAction;
            _wizardStep = wizardStep;
            LabelText = Step1LabelText;

            BackBtnVisibility = Visibility.Collapsed;
            OkBtnText = "next".Translate();

            AddNewBtnVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the entered text, or an empty string when the dialog does not close with a true
        /// result, so callers should treat an empty string as no name given.
        /// </summary>
        protected String AskForNewName(String defaultName, String title)
        {
            String googleCollectionName = ""; 
            EnterTextDialog dlg = new EnterTextDialog() { NewTitle = title };
            dlg.SetupDialog(355, 135, defaultName);
            bool? res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                googleCollectionName = dlg.EnteredText;
            }
            return googleCollectionName;
        }

        /// <summary>
        /// Rebuilds _foldersTree as a new sorted collection and then walks every node to add
        /// read-only suffixes. Callers must raise ListViewItems afterwards. Items are sorted by
        /// folder name when any top-level item holds an OutlookFolderInfo, otherwise by collection
        /// name when any item has collection info; otherwise the order is kept.
        /// </summary>
        protected void UpdateReadOnlyItemsNames()
        {
            if (_foldersTree == null)
            {
                return;
            }
            if (_foldersTree.Any(x => x.Folder is OutlookFolderInfo))
            {
                this._foldersTree = new ObservableCollection<FolderViewModel>(_foldersTree.OrderBy(x => ((OutlookFolderInfo)x.Folder).Name));
            }
            else if(_foldersTree.Any(x => x.GetGoogleItemInfo() != null))
            {
                this._foldersTree = new ObservableCollection<FolderViewModel>(_foldersTree.OrderBy(x => x.GetGoogleItemInfo().Name));
            }
            foreach (FolderViewModel folderViewModel in _foldersTree)
            {
                UpdateOutlookItemName(folderViewModel);
            }
        }

        /// <summary>
        /// Recursive: appends the translated read-only suffix to a read-only folder's header, sorts
        /// its children by the same rule as the top level, then handles each child.
        /// </summary>
        protected void UpdateOutlookItemName(FolderViewModel folderViewModel)
        {
            OutlookFolderInfo outlookFolderInfo = folderViewModel.Folder;
            if (outlookFolderInfo != null && outlookFolderInfo.IsReadOnly)
            {
                folderViewModel.Header = String.Format("{0} ({1})", folderViewModel.Header, "read-only".Translate());
            }

            if(folderViewModel.Items != null)
            {
                if (folderViewModel.Items.Any(x => x.Folder is OutlookFolderInfo))
                {
                    folderViewModel.Items = new ObservableCollection<FolderViewModel>(folderViewModel.Items.OrderBy(x => ((OutlookFolderInfo)x.Folder).Name));
                }
                else if(folderViewModel.Items.Any(x => x.GetGoogleItemInfo() != null))
                {
                    folderViewModel.Items = new ObservableCollection<FolderViewModel>(folderViewModel.Items.OrderBy(x => x.GetGoogleItemInfo().Name));
                }
            }
            
            // Items may be null here too, so the same check used above guards the loop.
            if (folderViewModel.Items != null)
            foreach(FolderViewModel childFolderViewModel in folderViewModel.Items)
            {
                UpdateOutlookItemName(childFolderViewModel);
            }
        }
        
        /// <summary>
        /// In step two only RefreshStep2Collection runs and no notifications are raised here, so an
        /// override must raise its own.
        /// </summary>
        public virtual void RefreshWizardLists()
        {
            if (_wizardStep == 1)
            {
                RefreshStep1Collection();
                NotifyProperty("ListViewItems");
                NotifyProperty("IsOkBtnEnabled");
            }
            else if(_wizardStep == 2)
            {
                RefreshStep2Collection();                
            }
        }

        /// <summary>
        /// Forces a reload through whichever tree loader is installed, and in step two that also
        /// refetches the cached collections. It then clears the selection count and the selected
        /// node.
        /// </summary>
        public void RefreshItemsList()
        {
            GetFoldersTree(true);
            _selectedItemsCounter = 0;
            SelectedFolderViewModel = null;
            NotifyProperty("ListViewItems");
        }

        protected virtual void RefreshStep1Collection()
        {
            RefreshItemsList();
            UpdateReadOnlyItemsNames();
        }

        protected virtual void RefreshStep2Collection()
        {
        }


        protected Object GetSelectedGoogleItem()
        {
            if (_wizardStep == 2 && SelectedFolderViewModel != null)
            {
                return SelectedFolderViewModel.GetGoogleItemInfo();
            }
            return null;
        }

        /// <summary>
        /// In step two it records the selected collection (null if none), runs AddRelation and
        /// closes the parent window with a true result. In step one it needs a selected folder of
        /// the expected type before moving on.
        /// </summary>
        public override void TreeViewDoubleClick(Object sender, EventArgs e)
        {
            if (_wizardStep == 2)
            {
                Step2Item = GetSelectedGoogleItem();                
                AddRelation();
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            }
            else
            {
                List<Object> selectedItems = GetStep1SelectedItems();
                if (selectedItems.Count == 0)
                {
                    ErrorDialog.ShowError("Select folder first".Translate());
                    return;
                }
                // When several folders are selected, only the first in the order returned by
                // GetAllSelectedFolders is used.
                Step1Item = selectedItems.First();                
                MoveToGoogleItemStep();                
            }
        }

        protected virtual List<Object> GetStep1SelectedItems() 
        { 
            // Keeps only folders whose FolderType equals _outlookItemType, so a selected folder of
            // another type counts as no selection.
            return GetAllSelectedFolders(false).Where(x => x != null && x.FolderType == _outlookItemType).Cast<Object>().ToList(); 
        }

        protected virtual void AddRelation() 
        {
        }

        protected virtual IEnumerable<Object> GetStep2GoogleCollections() 
        {
            return new List<Object>();
        }

        /// <summary>
        /// Order matters here. The loader is swapped before GetFoldersTree runs, so the tree built
        /// is the collection list. The selection is cleared before SetSelectedGoogleCollection can
        /// reselect a Step2Item remembered from an earlier WizardBack or add.
        /// </summary>
        void MoveToGoogleItemStep()
        {
            _backGetItemsTreeAction = _getItemsTreeAction;
            // Rebuilds _foldersTree as a flat list. forceRefresh true, as passed by
            // RefreshItemsList, refetches the collections, while false reuses the cache. Each item
            // is read dynamically and must expose IsReadonly at run time.
            _getItemsTreeAction = (forceRefresh) => {
                _foldersTree = new ObservableCollection<FolderViewModel>();
                if (cachedGoogleCollectionsList == null || forceRefresh)
                {
                    cachedGoogleCollectionsList = GetStep2GoogleCollections();
                }
                foreach(dynamic googleCollectionInfo in cachedGoogleCollectionsList)
                {
                    FolderViewModel googleFolder = new FolderViewModel(googleCollectionInfo);
                    if(googleCollectionInfo.IsReadonly)
                    {
                        googleFolder.Header = String.Format("{0} ({1})", googleFolder.Header, "read-only".Translate());
                    }
                    _foldersTree.Add(googleFolder);
                }
            };

            SelectedFolderViewModel = null;
            _selectedItemsCounter = 0;

            OkBtnText = "finish".Translate();

            LabelText = Step2LabelText;

            BackBtnVisibility = Visibility.Visible;

            _wizardStep = 2;
            GetFoldersTree(false);
            UpdateReadOnlyItemsNames();
            SetSelectedGoogleCollection();

            NotifyProperty("OkBtnText");
            NotifyProperty("IsOkBtnEnabled");
            NotifyProperty("ListViewItems"); 
            NotifyProperty("BackBtnVisibility");
        }

        /// <summary>
        /// The default matches nothing, so without an override step two never reselects the
        /// remembered item.
        /// </summary>
        protected virtual Boolean IsGoogleItemEquals(Object googleCollectionInfo) { return false; }

        /// <summary>
        /// Only top-level nodes are checked, which suits the flat step-two list. The first match
        /// becomes the single selection, and the counter is set to 1.
        /// </summary>
        void SetSelectedGoogleCollection()
        {
            if (Step2Item == null)
            {
                return;
            }
            foreach (FolderViewModel folderViewModel in _foldersTree)
            {
                Object googleItemInfo = folderViewModel.GetGoogleItemInfo();
                if(IsGoogleItemEquals(googleItemInfo))
                {
                    folderViewModel.IsSelected = true;
                    SelectedFolderViewModel = folderViewModel;
                    _selectedItemsCounter = 1;
                    break;
                }
            }
        }

        protected virtual OutlookFolderInfo CreateStep1NewItem() {
            return null;
        }
        
        protected virtual Object CreateStep2NewItem() { return null; }
        /// <summary>
        /// The default never calls the callback, so adding in step two does nothing unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual void CreateStep2NewItemAsync(Action<Object> callback)
        {
        
        }

        public void AddWizardNewItem()
        {
            if (_wizardStep == 1)
            {
                OutlookFolderInfo newOutlookItem = CreateStep1NewItem();
                if (newOutlookItem != null)
                {
                    Step1Item = newOutlookItem;
                    // RefreshWizardLists already sorts and labels the list in step one.
                    RefreshWizardLists();
                    SetSelectedOutlookItem();
                    NotifyProperty("IsOkBtnEnabled");
                }
            }
            else if(_wizardStep == 2)
            {
                // The list is rebuilt only when the callback passes a non-null item; a null result
                // leaves the list and the selection as they were.
                CreateStep2NewItemAsync((newGoogleCollectionItem) => {
                    if (newGoogleCollectionItem != null)
                    {
                        RefreshItemsList();
                        UpdateReadOnlyItemsNames();
                        Step2Item = newGoogleCollectionItem;
                        SetSelectedGoogleCollection();
                        NotifyProperty("ListViewItems");
                        NotifyProperty("IsOkBtnEnabled");
                    }
                });
            }
        }        

        /// <summary>
        /// Depth-first search for the node that IsEqual matches to Step1Item. On a match it marks
        /// the node selected and replaces Step1Item with the node's own item, so the stored value
        /// becomes the tree's instance.
        /// </summary>
        Boolean SelectOutlookItem(FolderViewModel folderViewModel)
        {
            if (folderViewModel.IsEqual(Step1Item))
            {
                folderViewModel.IsSelected = true;
                Step1Item = folderViewModel.GetItem();
                _selectedItemsCounter = 1;
                return true;
            }
            else
            {
                foreach (FolderViewModel childFolderViewModel in folderViewModel.Items)
                {
                    if (SelectOutlookItem(childFolderViewModel))
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each top-level node is searched in turn, starting again from the top for every root.
        /// </summary>
        void SetSelectedOutlookItem()
        {
            if (Step1Item == null)
            {
                return;
            }
            
            foreach (FolderViewModel folderViewModel in _foldersTree)
            {
                SelectOutlookItem(folderViewModel);
            }
        }

        /// <summary>
        /// Undoes MoveToGoogleItemStep: restores the step-one loader and stores the current
        /// step-two selection in Step2Item so that moving forward again reselects it. It then
        /// rebuilds the tree and reselects Step1Item. When nothing is selected, Step2Item keeps its
        /// earlier value.
        /// </summary>
        public void WizardBack()
        {
            _getItemsTreeAction = _backGetItemsTreeAction;

            OkBtnText = "next".Translate();
            LabelText = Step1LabelText;

            BackBtnVisibility = Visibility.Collapsed;

            _wizardStep = 1;
            _selectedItemsCounter = 0;
            if (SelectedFolderViewModel != null)
            {
                Step2Item = SelectedFolderViewModel.GetGoogleItemInfo();
            }            
            GetFoldersTree(false);
            UpdateReadOnlyItemsNames();
            SetSelectedOutlookItem();
            NotifyProperty("OkBtnText");
            NotifyProperty("IsOkBtnEnabled");
            NotifyProperty("ListViewItems");
            NotifyProperty("BackBtnVisibility");
        }
    }
}
