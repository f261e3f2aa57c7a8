/*
 * Drives a three-step wizard that links an Outlook contacts folder to a Google contacts group:
 * step 1 selects the Outlook folder, step 2 selects a Google group from a tree built out of the
 * groups stored in Settings for the current account, and step 3 shows contact rule settings.
 * Refreshing and creating groups go through SyncManager with callbacks that rebuild or patch the
 * step-2 tree once the database has the new data. The StepChanged handler adjusts titles, button
 * labels and licensing visibility per step. The SelectionChanged handler keeps OK disabled while
 * any selected group has no Google id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using RalneLia.Communication;
using Shared.Core;
using Shared.Extensions;
using System.Linq;
using SqliteProcessing.DbObjects;
using OlItemType = Microsoft.Office.Interop.Outlook.OlItemType;
using Settings = Addin.Common.Configuration.Settings;

namespace Addin.Common.ViewModels.DialogWizards
{
    /// <summary>
    /// Contacts specialisation of the base folder wizard; step-2 tree items wrap GoogleGroup
    /// objects, which the handlers below cast FolderObject to.
    /// </summary>
    public class ChooseContactFoldersWizardViewModel : ChooseFoldersWizardBaseViewModel
    {
        protected override void ReadStep2CollectionFromDb()
        {
            // Cleared first so that repeated rebuilds after a database refresh do not duplicate
            // entries.
            ListViewItemsStep2.Clear();

            //get groups for current account from db
            List<GoogleGroup> allGroupsMaybeWithRoot = Settings.Instance.GetGoogleGroups().Where(x => x.GoogleAccountId == this._currentAccount.DbId).ToList();
            List<GoogleGroup> displayedGroupsWithoutRoot = new List<GoogleGroup>();

            // Only the first root group is used; if there is none, no account entry is shown and
            // nothing is preselected.
            GoogleGroup googleRootDir = allGroupsMaybeWithRoot.FirstOrDefault(x => x.IsRoot);

            //get all system directories
            GoogleGroup googleSystemPlaceholderDir = new GoogleGroup() //creating placeholder for system groups
            {
                IsRoot = false
                , IsReadOnly = true
                , Name = "system-groups".Translate("System Groups")
                , GoogleIdString = null
                , SubItems = new List<GoogleGroup>()
            };
            googleSystemPlaceholderDir.SubItems.AddRange(allGroupsMaybeWithRoot.Where(x => !x.IsRoot && !string.IsNullOrEmpty(x.SystemGroup)));

            //get all user label directories (exept root so it must be added back and placeholder(will be added only if it has subitems))
            GoogleGroup googleUserLabelsPlaceholderDir = new GoogleGroup() //creating placeholder for user labels
            {
                IsRoot = false
                , IsReadOnly = false
                , Name = "groups-labels".Translate("Groups/Labels")
                , GoogleIdString = null
                , SubItems = new List<GoogleGroup>()
            };
            googleUserLabelsPlaceholderDir.SubItems.AddRange(allGroupsMaybeWithRoot.Where(x => !x.IsRoot && string.IsNullOrEmpty(x.SystemGroup)));

            // Placeholders are shown only when they have children, so an account with only a root
            // group shows a single entry.
            if (googleRootDir != null)
                displayedGroupsWithoutRoot.Add(googleRootDir);
            if (googleUserLabelsPlaceholderDir.SubItems.Count > 0)
                displayedGroupsWithoutRoot.Add(googleUserLabelsPlaceholderDir);
            if (googleSystemPlaceholderDir.SubItems.Count > 0)
                displayedGroupsWithoutRoot.Add(googleSystemPlaceholderDir);

            //show groups in treeview
            FolderViewModel selectRoot = null, selectOutlook = null;
            foreach (GoogleGroup group in displayedGroupsWithoutRoot)
            {
                FolderViewModel folder = new FolderViewModel(group);
                if (group.IsRoot)
                {
                    // The header becomes, for example, "UserName (All My Contacts)" instead of the
                    // group's own name.
                    folder.Header = string.Format("{0} ({1})", _currentAccount.UserName, "all-my-contacts".Translate("All My Contacts"));
                    folder.IsSelected = true;
                    selectRoot = folder;
                }
                else if (!group.IsRoot && group.IsReadOnly)
                {
                    // Among the top-level entries only the System Groups placeholder is non-root
                    // and read-only, so this captures it for expanding at the end.
                    selectOutlook = folder;
                }
                ListViewItemsStep2.Add(folder);
            }

            //find groups without id which means that they are not added to google system in sync and disable them.
            foreach (FolderViewModel folderViewModel in ListViewItemsStep2.AllItemsAsList.Where(x => !x.FolderObject.IsRoot))
            {
                // Walks every item, placeholders included, since they also have no GoogleIdString;
                // such items are renamed, and disabled for unlicensed users.
                if (string.IsNullOrEmpty(folderViewModel.FolderObject.GoogleIdString))
                {
                    UpdateReadOnlyItemName(folderViewModel);
                    if (!Settings.Instance.IsLicensed) //disable for non-licensed users
                        folderViewModel.IsEnabled = false;
                }
            }
            // Sorting by header happens after the headers above are set, so the account entry
            // sorts by its "UserName (...)" text.
            ListViewItemsStep2.Sort(x => x.Header);
            if (selectRoot != null)
                selectRoot.BringIntoViewAndSelect = true;
            if (selectOutlook != null)
                selectOutlook.IsExpanded = true;
        }

        protected override void RefreshStep2CollectionInDb(Action afterRefreshInDbAction = null)
        {
            // Without a refresh token the user is asked to reauthorize; on this path no refresh
            // happens and neither afterRefreshInDbAction nor FireOnDbRefreshed is called.
            if (string.IsNullOrEmpty(_currentAccount.RefreshToken)) //account is not authorised
            {
                YesNoDialog dialog = new YesNoDialog("Google accounts management".Translate(), string.Format("tasks-reauthorize-google-account".Translate(), _currentAccount.UserName), "", "", "", "", "", "");
                dialog.ShowDontShowAgainCheckbox(false);
                if (dialog.ShowDialog() == true)
                {
                    GoogleAccountsDialog googleAccountsDialog = new GoogleAccountsDialog();
                    googleAccountsDialog.TryShow();
                }
            }
            else
            {
                // The caller's action runs before FireOnDbRefreshed, so its effects are in place
                // when listeners react to the refresh.
                SyncManager.Instance.UpdateGoogleGroups(_currentAccount, () =>
                {
                    if (afterRefreshInDbAction != null)
                        afterRefreshInDbAction.Invoke();
                    FireOnDbRefreshed();
                });
            }
        }

        protected override void CreateStep2NewItemAsync(Action<object> callback)
        {
            string newContactsGroupName = AskForNewName("new-google-contacts-group".Translate(), "enter-google-contacts-group-name".Translate());
            // A cancelled or blank name stops creation with no message.
            if (string.IsNullOrWhiteSpace(newContactsGroupName))
                return;

            //new Google Contacts groups is always creted inside "Groups/Labels" directory
            //Check if group already exists
            string newContactsGroupNameLower = newContactsGroupName.ToLower();
            FolderViewModel existingLabelAccount;
            FolderViewModel existingLabel;
            // Case-insensitive comparison via ToLower; a name equal to the account name is refused
            // and the account entry is selected instead.
            if (_currentAccount.Name.ToLower().Equals(newContactsGroupNameLower))
            {
                ErrorDialog.ShowError("label-account".Translate("It is not possible to create a label named as account name."), fErrorinCaption: true);

                existingLabelAccount = ListViewItemsStep2.FirstOrDefault(folder =>
                    {
                        return folder.FolderObject.IsRoot && !folder.FolderObject.IsOtherContacts;
                    });

                if (existingLabelAccount != null)
                    existingLabelAccount.BringIntoViewAndSelect = true;
                return;
            }
            // Duplicate check across all tree items, placeholders included, again
            // case-insensitive; the existing item is selected so the user sees it.
            existingLabel = ListViewItemsStep2.AllItemsAsList.FirstOrDefault(group => group.FolderObject.Name.ToLower().Equals(newContactsGroupName.ToLower()));
            if (existingLabel != null)
            {
                ErrorDialog.ShowError("label-exists".Translate("Label name already exists."), fErrorinCaption: true);
                existingLabel.BringIntoViewAndSelect = true;
                return;
            }

            // Runs after SyncManager creates the group; the group is read back from the database
            // by name and account id and inserted into the tree by hand rather than rebuilding it.
            Action createContactsLabelAction = () =>
            {
                //new group is not created in db by sync because group is not refreshed from google immediatelly - get it ourselves for current account
                GoogleGroup newGroup = ((DbObject)Settings.Instance).DBWrapper.GetObjects<GoogleGroup>(null, new Dictionary<string, object>() { { "name", newContactsGroupName }, { "google_account_id", _currentAccount.DbId } }, false).FirstOrDefault();
                if (newGroup != null)
                {
                    FolderViewModel newLabel = new FolderViewModel(newGroup);
                    FolderViewModel selectedAccount = ListViewItemsStep2.FirstOrDefault(folder =>
                    {
                        return folder.FolderObject.IsRoot && !folder.FolderObject.IsOtherContacts;
                    });
                    // The Groups/Labels placeholder is recognised as the top-level entry that is
                    // writable and has no Google id.
                    FolderViewModel placeHolderGroupsLabels = ListViewItemsStep2.FirstOrDefault(folder =>
                    {
                        return !folder.FolderObject.IsReadOnly && string.IsNullOrEmpty(folder.FolderObject.GoogleIdString); //userdefined
                    });
                    // If no labels existed yet, the placeholder is created here and inserted at
                    // index 1, right after the first entry.
                    if (placeHolderGroupsLabels == null && selectedAccount != null)
                    {
                        placeHolderGroupsLabels = new FolderViewModel(new GoogleGroup()
                        {
                            IsRoot = false
                            , IsReadOnly = false
                            , Name = "groups-labels".Translate("Groups/Labels")
                            , GoogleIdString = null
                            , SubItems = new List<GoogleGroup>()
                        });
                        ListViewItemsStep2.Insert(1, placeHolderGroupsLabels); //after account which is first
                    }
                    // When no account entry exists, the new label is not added to the tree.
                    if (placeHolderGroupsLabels != null && selectedAccount != null)
                    {
                        placeHolderGroupsLabels.SubFolders.Add(newLabel);
                        newLabel.BringIntoViewAndSelect = true;
                    }
                }
            };
            // Creation is asynchronous; this method returns before the new label appears.
            SyncManager.Instance.CreateGoogleContactsGroup(_currentAccount, newContactsGroupName, createContactsLabelAction);
        }

        protected override void UpdateNewFolderInDb(OutlookFolderInfo outlookFolderInfo)
        {
            Settings.Instance.UpdateOrCreateOutlookContactFolder(outlookFolderInfo);
        }

        protected override string GetDialogTitle()
        {
            // The title is computed once and cached in _wizardDialogTitle.
            if (string.IsNullOrEmpty(_wizardDialogTitle))
                _wizardDialogTitle = "choose-contacts-folder".Translate("Outlook Contacts");
            return _wizardDialogTitle;
        }

        public override void TreeViewDoubleClick(object sender, EventArgs e)
        {
            // Step 3 confirms via AddRelation and closes with a true result only if the relation
            // was added.
            if (WizardStep == 3)
            {
                bool sucessfull;
                AddRelation(out sucessfull);
                if (sucessfull)
                    SetDialogResultAndClose(true);
            }
            else if (WizardStep == 2)
            {
                WizardStep = 3;
                // ActiveStep is zero-based while WizardStep starts at 1, so step 3 maps to index
                // 2.
                StepsViewerViewModel.ActiveStep = WizardStep - 1;
            }
            else if (WizardStep == 1)
            {
                base.TreeViewDoubleClick(sender, e);
            }
        }

        public ChooseContactFoldersWizardViewModel(GoogleAccount currentAccount)
            : base(currentAccount)
        {
            Init(true, false, true, OlItemType.olContactItem);
            // Caps navigation at three steps, matching the three labels below.
            _maxWizardStep = 3;
            NewItemBtnLabel = "new-outlook-contacts-folder".Translate();

            // Labels are indexed by WizardStep (1 to 3); step 3 has no label because it shows rule
            // settings instead of a tree.
            _stepsLabelText[1] = "please-select-outlook-contacts-folder".Translate();
            _stepsLabelText[2] = "please-select-google-group".Translate();
            _stepsLabelText[3] = string.Empty;
            LabelText = _stepsLabelText[1];

            _newFolderDialogTitle = "Enter Outlook contacts folder name".Translate();
            _newFolderDialogDefaultText = "new-outlook-contacts-folder".Translate();

            //bind events
            StepChanged += (s, e) =>
            {
                // Reset on every step change so that the step-2 licensing state does not persist
                // into the other steps.
                TrialMessageVisibility = Visibility.Collapsed;
                NewItemButtonVisibility = Visibility.Visible;
                if (WizardStep == 1)
                {
                    // Re-selects whichever folder was selected before, so returning to a step
                    // scrolls it back into view.
                    FolderViewModel selctedFolder = DispalyedListViewItems.AllItemsAsList.Where(item => item.IsSelected).FirstOrDefault();
                    if (selctedFolder != null) //preselect selected folder
                        selctedFolder.BringIntoViewAndSelect = true;
                    NewItemBtnLabel = "new-outlook-contacts-folder".Translate();
                    TitleUpdate("choose-contacts-folder".Translate("Outlook Contacts"));
                }
                else if (WizardStep == 2)
                {
                    FolderViewModel selctedFolder = DispalyedListViewItems.AllItemsAsList.Where(item => item.IsSelected).FirstOrDefault();
                    if (selctedFolder != null) //preselect selected folder
                        selctedFolder.BringIntoViewAndSelect = true;
                    NewItemBtnLabel = "new-google-contacts-group".Translate();
                    TitleUpdate("choose-google-group".Translate("Google Contacts"));

                    // Unlicensed users see the trial message and cannot create new groups in step
                    // 2.
                    TrialMessageVisibility = Settings.Instance.IsLicensed ? Visibility.Collapsed : Visibility.Visible;
                    NewItemButtonVisibility = Settings.Instance.IsLicensed ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (WizardStep == 3)
                {
                    //update settings for selected item
                    var selectedGroupIsNotRoot = ListViewItemsStep2.AllItemsAsList.Where(item => item.IsSelected).Any(item => !((GoogleGroup)item.FolderObject).IsRoot);
                    ((ContactRuleSettingsViewModel)RuleSettingsViewModel).IsSyncToGoogleGroup = selectedGroupIsNotRoot;

                    //to settings view
                    TitleUpdate("Settings".Translate());
                }

                // Raised for every step because these visibilities depend on the current step.
                NotifyProperty("RuleSettingsVisibility");
                NotifyProperty("TreeViewVisibility");
            };
            // OK is enabled only when at least one item is selected and none of the selected items
            // lacks a Google id, which excludes the placeholders and groups not yet synced.
            ListViewItemsStep2.SelectionChanged += (s, e) =>
                {
                    //Allow to continue only if one item is selected and it is not placeholder catalog.
                    bool selected = ListViewItemsStep2.SelectedCount > 0;
                    bool notPlaceholder = false;
                    if (selected)
                        notPlaceholder = !ListViewItemsStep2.AllItemsAsList.Where(item => item.IsSelected).Any(item => String.IsNullOrEmpty(((GoogleGroup)item.FolderObject).GoogleIdString));
                    IsOkBtnEnabled = (selected && notPlaceholder);
                };

            //init rule settings
            RuleSettingsViewModel = new ContactRuleSettingsViewModel(false);

            //add steps viewer steps
            StepsViewerViewModel.StepsList.Add(new StepsViewerStepViewModel(StepsViewerStepViewModel.ImageType.Preferences));
        }
    }
}
