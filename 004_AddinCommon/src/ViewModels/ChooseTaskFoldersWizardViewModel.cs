/*
 * Lets the user pair an Outlook tasks folder (step 1) with a Google task list (step 2) for the
 * current Google account, and saves each pairing as a tasks relation row. Step 2 offers the stored
 * task lists of that account and reloads them from Google through SyncManager. AddRelation first
 * creates whichever side does not exist yet, then picks the merge direction from the read-only
 * flags of both sides. AddNewRelation then rejects duplicates and inserts the row. When the Google
 * list must be created first, the relation is added later in a callback on the window's
 * dispatcher, which also closes the wizard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Addin.Common.Configuration;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Addin.Common.DialogsWPF;
using RalneLia.Communication;
using RalneLia.Factories.Outlook;
using Shared;
using Shared.Extensions;
using Addin.Common.Extensions;
using Shared.Tools;
using Microsoft.Office.Interop.Outlook;
using Shared.Core;

namespace Addin.Common.ViewModels
{
    public class ChooseTaskFoldersWizardViewModel : ChooseFoldersWizardBaseViewModel
    {
        #region Properties

        protected override string Step1LabelText
        {
            get
            {
                var text = "please-select-outlook-tasks-folder".Translate();
                return text;
            }
        }

        protected override string Step2LabelText
        {
            get
            {
                var text = "please-select-google-task-list".Translate();
                return text;
            }
        }

        #endregion Properties

        #region Constructors

        public ChooseTaskFoldersWizardViewModel(
            System.Windows.Window parentWindow,
            GoogleAccount currentAccount,
            short wizardStep = 1,
            Action callBackAction = null)
            : base(parentWindow, currentAccount, wizardStep, callBackAction)
        {
            // Passing OlItemType.olTaskItem makes the base class work with Outlook task folders;
            // read-only item names are refreshed only after Init has run.
            Init(true, false, parentWindow, true, OlItemType.olTaskItem);
            UpdateReadOnlyItemsNames();
        }

        #endregion Constructors

        #region Methods

        protected override IEnumerable<object> GetStep2GoogleCollections()
        {
            // Only lists whose GoogleAccountId matches the current account's DbId are offered;
            // they are cast to object because the base class handles step 2 items untyped.
            IEnumerable<object> googleTasksLists = Settings.Instance.GetGoogleTasksLists()
                .Where(x => x.GoogleAccountId == _currentAccount.DbId)
                .Select(x => (object)x);
            // Reloading from Google is attempted only when the base class asks for it and no
            // stored list exists for this account.
            if (AutoRefreshStep2CollectionRequired)
            {
                if (googleTasksLists == null || googleTasksLists.Count() <= 0)
                {
                    RefreshStep2Collection();
                }
            }
            return googleTasksLists;
        }

        protected override void RefreshStep2Collection()
        {
            // The selection is cleared before reloading so a list from the old data does not stay
            // selected.
            Step2Item = null;
            RefreshGoogleTasksLists();
        }

        private void RefreshGoogleTasksLists()
        {
            // Without a refresh token Google cannot be queried, so the user is only offered the
            // account management dialog and the list is not reloaded.
            if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
            {
                var dialog = new YesNoDialog(
                    "Google accounts management".Translate(),
                    string.Format("tasks-reauthorize-google-account".Translate(), _currentAccount.UserName), "", "", "");
                dialog.ShowDontShowAgainCheckbox(false);
                if (dialog.ShowDialog() == true)
                {
                    var accountsManagementDialog = new GoogleAccountsDialog(false);
                    accountsManagementDialog.TryShow();
                }
            }
            else
            {
                // Once the lists are updated, the callback rebuilds the items and read-only names,
                // then raises change notifications so the bound list view and OK button state
                // update.
                SyncManager.Instance.UpdateGoogleTaskLists(_currentAccount,
                    () =>
                    {
                        RefreshItemsList();
                        UpdateReadOnlyItemsNames();
                        NotifyProperty("ListViewItems");
                        NotifyProperty("IsOkBtnEnabled");
                    });
            }
        }

        protected override bool IsGoogleItemEquals(object googleCollectionInfo)
        {
            // Items are matched by their Google id string; the argument is read through dynamic
            // because the base class passes it as object, so an object without that property fails
            // at run time.
            return Step2Item.GoogleTasksListIdString == ((dynamic)googleCollectionInfo).GoogleTasksListIdString;
        }
        
        protected override void AddRelation()
        {
            if (Step1Item != null && Step2Item != null)
            {
                GoogleTasksList googleTaskList = Step2Item;

                // An empty FolderId marks a folder that does not exist in Outlook yet; it is
                // created by name and replaces Step1Item, and on failure an error is shown and no
                // relation is added.
                if (String.IsNullOrEmpty(Step1Item.FolderId))
                {
                    var folderName = Step1Item.FolderName;
                    Step1Item = OutlookFactory.CreateTasksFolder(folderName);
                    if (Step1Item == null)
                    {
                        ErrorDialog.ShowError(string.Format("{0} \"{1}\"", "сant create folder".Translate(), folderName));
                        return;
                    }
                }

                OutlookTasksFolder outlookFolder = Settings.Instance.UpdateOrCreateOutlookTaskFolder(Step1Item);

                // Direction rules: both sides read-only gives Disabled, a read-only Google list
                // gives Outlook, a read-only Outlook folder gives Google, otherwise Both; for
                // example, a writable list with a read-only folder yields Google.
                CalendarSyncSource syncSource = CalendarSyncSource.Both;

                if (googleTaskList.IsReadonly && outlookFolder.IsReadOnly)
                {
                    syncSource = CalendarSyncSource.Disabled;
                }
                else if (googleTaskList.IsReadonly)
                {
                    syncSource = CalendarSyncSource.Outlook;
                }
                else if (outlookFolder.IsReadOnly)
                {
                    syncSource = CalendarSyncSource.Google;
                }

                GoogleAccount account = _currentAccount;
                
                // An empty Google id marks a list not yet created on Google. After creation, the
                // callback finds it again by name and account and adds the relation on the UI
                // thread, closing the wizard. If no match is found, nothing is added. The early
                // return keeps a relation from being stored with a list that has no DbId.
                if (String.IsNullOrEmpty(googleTaskList.GoogleTasksListIdString))
                {
                    string newGoogleCalendarName = googleTaskList.Name;
                    Action callback = () =>
                    {
                        GoogleTasksList gCalendar = Settings.Instance.GetAllFromDB<GoogleTasksList>().FirstOrDefault(x=>x.Name == newGoogleCalendarName && x.GoogleAccountId == _currentAccount.DbId);
                        if (gCalendar != null)
                        {
                            googleTaskList = gCalendar;
                            _parentWindow.Dispatcher.Invoke(new Action(() => 
                            AddNewRelation(googleTaskList, outlookFolder, syncSource, account, true)));  
                        }
                    };

                    SyncManager.Instance.CreateGoogleCalendar(account, newGoogleCalendarName, callback, false);
                    return;
                }

                AddNewRelation(googleTaskList, outlookFolder, syncSource, account);
            }
        }

        private void AddNewRelation(GoogleTasksList googleTaskList, OutlookTasksFolder outlookTaskFolder,
            CalendarSyncSource syncSource, GoogleAccount account, bool closeWizard = false)
        {
            // A pair counts as a duplicate only when both the list DbId and the folder DbId match
            // an existing relation.
            bool isExists =
                Settings.Instance.GetGoogleOutlookTasksRelations()
                    .Any(
                        x =>
                            x.GoogleTasksListId == googleTaskList.DbId &&
                            x.OutlookTasksFolderId == outlookTaskFolder.DbId);

            if (isExists)
            {
                ShowError("relation already exists".Translate());
            }
            else
            {
                GoogleOutlookTasksRelation rel = new GoogleOutlookTasksRelation
                {
                    GoogleTasksListId = googleTaskList.DbId,
                    IsEnabled = true,
                    MergeDirection = syncSource,
                    OutlookTasksFolderId = outlookTaskFolder.DbId
                };
                
                Settings.Instance.InsertIntoDB(rel);

                // The caller's callback runs only after a new relation is inserted, not when a
                // duplicate was reported.
                if (_callBackAction != null)
                {
                    _callBackAction();
                }
            }

            // The window closes whenever closeWizard is set, even after the duplicate error.
            if (closeWizard)
            {
                _parentWindow.Close();
            }
        }

        protected override OutlookFolderInfo CreateStep1NewItem()
        {
            var newFolderName = AskForNewName("new-outlook-task-folder".Translate(), "Enter Outlook task folder name".Translate());
            if (String.IsNullOrWhiteSpace(newFolderName))
            {
                return null;
            }

            // SafeGet yields a null parent id when no folder is selected or the selected entry has
            // no folder.
            var parentId = SelectedFolderViewModel.SafeGet(x => x.Folder).SafeGet(x => x.FolderId);
            // The folder type passed to Outlook is derived from the wizard's item type, which the
            // constructor sets to task items.
            var newFolder = OutlookFactory.CreateFolder(parentId, newFolderName, _outlookItemType.GetItemFolderType());
            if (newFolder != null)
            {
                Settings.Instance.UpdateOrCreateOutlookTaskFolder(newFolder);
            }
            else
            {
                ErrorDialog.ShowError(string.Format("{0} \"{1}\"", "сant create folder".Translate(), newFolderName));
            }
            return newFolder;

        }

        protected override void CreateStep2NewItemAsync(Action<object> callback)
        {
            var googleTaskListName = AskForNewName("new-google-task-list".Translate(), "Enter Google task list name".Translate());
            // A blank or cancelled name returns without creating anything, and the callback is
            // never invoked.
            if (String.IsNullOrWhiteSpace(googleTaskListName))
            {
                return;
            }

            // After creation, the new list is found again by name within the current account; the
            // caller's callback receives it only if that lookup succeeds.
            Action calback = () =>
                {
                    var newList =
                        Settings.Instance.GetAllFromDB<GoogleTasksList>()
                            .FirstOrDefault(x => x.Name == googleTaskListName && x.GoogleAccountId == _currentAccount.DbId);
                    if (newList != null)
                    {
                        callback(newList);
                    }
                };

            SyncManager.Instance.CreateGoogleTaskList(_currentAccount, googleTaskListName, calback);
        }
        #endregion Methods
    }
}
