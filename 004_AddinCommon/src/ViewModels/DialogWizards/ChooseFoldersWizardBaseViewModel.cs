/*
 * Drives a folder-choosing wizard on top of the base folder chooser. On step 1 the user picks a
 * folder from ListViewItems, and on step 2 picks items from ListViewItemsStep2; when WizardStep
 * equals 3, rule settings are shown instead of the tree. Steps change through double-clicks, the
 * steps viewer's change requests and WizardBack, and each change goes through the clamping
 * WizardStep setter, which recomputes the label, button text and visibilities. Subclasses fill the
 * step-2 list and commit the choice by overriding the virtual hooks. The OK button's enabled state
 * is recomputed on every step change and by selection handlers that act only while their own step
 * is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using Shared.Core;
using Shared.Extensions;
using SqliteProcessing.DbObjects;

namespace Addin.Common.ViewModels.DialogWizards
{
    public class ChooseFoldersWizardBaseViewModel : ChooseFoldersBaseViewModel
    {
        protected Dispatcher _uiDispatcher;
        /// <summary>
        /// Upper bound for the WizardStep clamp: with the default of 2, assigning 3 stores 2, so
        /// the rule-settings step only shows if a subclass raises this value.
        /// </summary>
        protected int _maxWizardStep = 2;
        protected GoogleAccount _currentAccount;
        /// <summary>
        /// Cleared after the first automatic refresh in MoveToGoogleItemStep, so an empty step-2
        /// list triggers at most one automatic refresh per instance.
        /// </summary>
        protected bool _autoRefreshGoogleCollection = true;
        /// <summary>
        /// When true, the step-2 list is reread on every entry to step 2, not only while it is
        /// empty.
        /// </summary>
        protected bool _secondCollectionDependsFromFirst;
 
        protected int _wizardStep;

        public int WizardStep
        {
            get { return _wizardStep; }
            set
            {
                // Clamps the value, for example 0 gives 1 and 5 with a maximum of 2 gives 2, so
                // WizardBack on step 1 stays on step 1.
                if (value < 1) _wizardStep = 1;
                else if (value > _maxWizardStep)
                    _wizardStep = _maxWizardStep;
                else _wizardStep = value;

                // A step with no entry gets an empty label, which on the last step also collapses
                // the top panel.
                LabelText = _stepsLabelText.ContainsKey(_wizardStep)
                    ? _stepsLabelText[_wizardStep].Translate()
                    : string.Empty;

                BackBtnVisibility = _wizardStep == 1
                    ? Visibility.Collapsed
                    : Visibility.Visible;

                if (_wizardStep < _maxWizardStep)
                {
                    OkBtnText = "next".Translate();
                    TopButtonPanelVisibility = Visibility.Visible;
                    RefreshButtonVisibility = Visibility.Visible;
                    NewItemButtonVisibility = Visibility.Visible;
                }
                else
                {
                    OkBtnText = "finish".Translate();
                    TopButtonPanelVisibility = string.IsNullOrEmpty(LabelText)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    RefreshButtonVisibility = Visibility.Collapsed;
                    NewItemButtonVisibility = Visibility.Collapsed;
                }

                // Raised on every assignment, including ones that leave the step unchanged after
                // clamping.
                if (StepChanged != null)
                    StepChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler StepChanged;


        protected Visibility _newItemButtonVisibility;

        public Visibility NewItemButtonVisibility
        {
            get { return _newItemButtonVisibility; }
            set
            {
                _newItemButtonVisibility = value; NotifyProperty("NewItemButtonVisibility");
            }
        }

        protected Visibility _refreshButtonVisibility;

        public Visibility RefreshButtonVisibility
        {
            get { return _refreshButtonVisibility; }
            set
            {
                _refreshButtonVisibility = value; NotifyProperty("RefreshButtonVisibility");
            }
        }

        protected Visibility _visibilityTopButtonPanel;

        public Visibility TopButtonPanelVisibility
        {
            get { return _visibilityTopButtonPanel; }
            set
            {
                _visibilityTopButtonPanel = value;
                NotifyProperty("TopButtonPanelVisibility");
            }
        }

        private string _newItemBtnLabel;

        protected string _newFolderDialogTitle;

        protected string _newFolderDialogDefaultText;

        public string NewItemBtnLabel
        {
            get { return _newItemBtnLabel; }
            set { _newItemBtnLabel = value; NotifyProperty("NewItemBtnLabel"); }
        }

        public Visibility RuleSettingsVisibility
        {
            get
            {
                if (WizardStep != 3)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility TreeViewVisibility
        {
            get
            {
                if (WizardStep == 3)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        private Visibility _trialMessageVisibility = Visibility.Collapsed;

        public Visibility TrialMessageVisibility
        {
            get { return _trialMessageVisibility; }
            set { _trialMessageVisibility = value; NotifyProperty("TrialMessageVisibility"); }
        }

        public FoldersTreeCollection ListViewItemsStep2 { get; private set; }

        /// <summary>
        /// Selects the list the tree shows for the current step, and returns null for any other
        /// step. Because the setter does not notify this property, code that changes the step
        /// raises the notification itself, as MoveToGoogleItemStep and WizardBack do.
        /// </summary>
        public FoldersTreeCollection DispalyedListViewItems
        {
            get
            {
                switch (WizardStep)
                {
                    case 1: return ListViewItems;
                    case 2: return ListViewItemsStep2;
                    default: return null;
                }
            }
        }

        public StepsViewerViewModel StepsViewerViewModel { get; set; }

        protected Dictionary<int, string> _stepsLabelText;

        private Visibility _backBtnVisibility;

        public Visibility BackBtnVisibility
        {
            get { return _backBtnVisibility; }
            set { _backBtnVisibility = value; NotifyProperty("BackBtnVisibility"); }
        }

        private string _okBtnText;

        public string OkBtnText
        {
            get { return _okBtnText; }
            set { _okBtnText = value; NotifyProperty("OkBtnText"); }
        }

        private string _labelText;

        public string LabelText
        {
            get { return _labelText; }
            set { _labelText = value; NotifyProperty("LabelText"); }
        }

        public object RuleSettingsViewModel { get; set; }

        /// <summary>
        /// The step is set first so that the step-2 selection handler is active during loading. The
        /// list is reread if it depends on step 1 or is empty, and a still-empty list asks the
        /// subclass for a refresh with the reread as its callback. Steps viewer index 1 is the
        /// second, Google step.
        /// </summary>
        protected void MoveToGoogleItemStep()
        {
            WizardStep = 2;
            if (_secondCollectionDependsFromFirst || ListViewItemsStep2.Count == 0)
            {
                ReadStep2CollectionFromDb();
                if (_autoRefreshGoogleCollection && ListViewItemsStep2.Count == 0)
                {
                    RefreshStep2CollectionInDb(ReadStep2CollectionFromDb);
                    _autoRefreshGoogleCollection = false;
                }
            }
            NotifyProperty("DispalyedListViewItems");
            // Set explicitly because the count-changed handler only fires when the count changes,
            // not on entering the step.
            IsOkBtnEnabled = ListViewItemsStep2.SelectedCount > 0;
            StepsViewerViewModel.ActiveStep = 1;
        }

        /// <summary>
        /// The label dictionary must exist before WizardStep = 1 because the setter reads it, and
        /// at that point it is empty, so LabelText starts empty. The steps viewer gets two entries,
        /// index 0 for Outlook and index 1 for Google.
        /// </summary>
        public ChooseFoldersWizardBaseViewModel(GoogleAccount currentAccount)
        {
            _stepsLabelText = new Dictionary<int, string>();
            _newItemButtonVisibility = Visibility.Visible;
            // Captures the dispatcher of the constructing thread for subclasses to use.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            WizardStep = 1;
            _currentAccount = currentAccount;
            AddNewBtnVisibility = Visibility.Hidden;
            ListViewItemsStep2 = new FoldersTreeCollection();
            // Each handler is gated by the step so that changes in the list not being shown never
            // alter the OK button.
            ListViewItems.SelectionChanged += ((s, e) =>
                {
                    if (WizardStep == 1)
                        IsOkBtnEnabled = IsSelectedItemCanBeChosen;
                });
            ListViewItemsStep2.SelectedCountChanged += ((s, e) =>
                {
                    if (WizardStep == 2)
                        IsOkBtnEnabled = ListViewItemsStep2.SelectedCount > 0;
                });
            StepsViewerViewModel = new StepsViewerViewModel();
            StepsViewerViewModel.StepsList.Add(new StepsViewerStepViewModel(StepsViewerStepViewModel.ImageType.Outlook));
            StepsViewerViewModel.StepsList.Add(new StepsViewerStepViewModel(StepsViewerStepViewModel.ImageType.Google));
            StepsViewerViewModel.OnReguestStepChange += StepsViewerViewModelOnOnReguestStepChange;
        }

        /// <summary>
        /// The requested index is zero-based, so WizardStep - 1 is the current index and a request
        /// for it is ignored. Index 1 validates the step-1 choice and advances, index 2 moves to
        /// step 3 (clamped by _maxWizardStep), and index 0 steps back once.
        /// </summary>
        private void StepsViewerViewModelOnOnReguestStepChange(object sender, GenericEventArgs<int> genericEventArgs)
        {
            int addToStep = genericEventArgs.Item;
            if ((WizardStep - 1) == addToStep) return;
            if (addToStep == 1)
            {
                if (!IsOkBtnEnabled) return;
                if (!IsSelectedItemCanBeChosen)
                {
                    ErrorDialog.ShowError("Select folder first".Translate(), true);
                    return;
                }
                MoveToGoogleItemStep();
            }
            if (addToStep == 2)
            {
                if (!IsOkBtnEnabled) return;
                // With the default maximum of 2, this stores 2 again.
                WizardStep = 3;
                StepsViewerViewModel.ActiveStep = 2;
            }
            if (addToStep == 0)
                WizardBack();
        }

        /// <summary>
        /// The base version only refreshes each item's read-only name and sorts by Header.
        /// Overrides decide where the items come from.
        /// </summary>
        protected virtual void ReadStep2CollectionFromDb()
        {
            foreach (var newItem in ListViewItemsStep2.AllItemsAsList)
            {
                UpdateReadOnlyItemName(newItem);
            }
            ListViewItemsStep2.Sort(x => x.Header, true);
        }

        /// <summary>
        /// The base version does nothing and never runs the callback, so without an override a
        /// refresh leaves the step-2 list unchanged.
        /// </summary>
        protected virtual void RefreshStep2CollectionInDb(Action afterRefreshInDbAction = null)
        { }

        /// <summary>
        /// The default reports closeDialog as true, so a step-2 double-click closes the dialog with
        /// result true unless a subclass overrides this.
        /// </summary>
        protected virtual void AddRelation(out bool closeDialog)
        {
            closeDialog = true;
        }

        protected virtual void CreateStep2NewItemAsync(Action<object> callback)
        { }

        protected virtual void UpdateNewFolderInDb(OutlookFolderInfo outlookFolderInfo) { }
        
        /// <summary>
        /// Step 1 reloads the folder tree, step 2 refreshes the list and then rereads it, and any
        /// other step does nothing.
        /// </summary>
        public virtual void RefreshWizardLists()
        {
            if (WizardStep == 1)
            {
                GetFoldersTree();
                return;
            }
            else if (WizardStep == 2)
            {
                RefreshStep2CollectionInDb(ReadStep2CollectionFromDb);
            }
        }

        /// <summary>
        /// On step 2 a double-click commits the relation. On any other step it validates the step-1
        /// selection and advances.
        /// </summary>
        public override void TreeViewDoubleClick(object sender, EventArgs e)
        {
            if (WizardStep == 2)
            {
                bool closeDialog;
                AddRelation(out closeDialog);
                if (closeDialog)
                    SetDialogResultAndClose(true);
            }
            else
            {
                if (!IsSelectedItemCanBeChosen)
                {
                    ErrorDialog.ShowError("Select folder first".Translate(), true);
                    return;
                }
                MoveToGoogleItemStep();
            }
        }

        /// <summary>
        /// On step 1 a null result from the new-folder dialog skips the database update. On step 2
        /// the subclass creates the item asynchronously and passes it to the callback.
        /// </summary>
        public void AddWizardNewItem()
        {
            if (WizardStep == 1)
            {
                var newOutlookFolder = AddNewFolderWithParams(_newFolderDialogDefaultText,
                    _newFolderDialogTitle);
                if (newOutlookFolder != null)
                    UpdateNewFolderInDb(newOutlookFolder);
            }
            else
                if (WizardStep == 2)
                {
                    CreateStep2NewItemAsync((dynamic newGoogleCollectionItem) =>
                        {
                            if (newGoogleCollectionItem != null)
                            {
                                // The item is dynamic, so the FolderViewModel constructor overload
                                // is chosen at run time from its actual type.
                                FolderViewModel newFolderModel = new FolderViewModel(newGoogleCollectionItem);
                                ListViewItemsStep2.Add(newFolderModel);
                                // The list is re-sorted by FolderObject.Name after the insert,
                                // unlike the Header sort in ReadStep2CollectionFromDb, and then
                                // the new item is selected.
                                ListViewItemsStep2.Sort(x => x.FolderObject.Name, true);
                                newFolderModel.BringIntoViewAndSelect = true;                              
                            }
                        });
                }
        }
        
        /// <summary>
        /// The decrement goes through the clamp, so 1 stays 1. OK enablement is recomputed from the
        /// step-1 selection, and the viewer's zero-based index follows the new step.
        /// </summary>
        public void WizardBack()
        {
            WizardStep--;
            NotifyProperty("DispalyedListViewItems");
            IsOkBtnEnabled = IsSelectedItemCanBeChosen;
            StepsViewerViewModel.ActiveStep = WizardStep - 1;

        }
    }
}
