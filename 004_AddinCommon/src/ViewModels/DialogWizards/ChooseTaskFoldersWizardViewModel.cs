/*
 * Links one Outlook tasks folder, picked in step 1 (ListViewItems), to one Google task list of the
 * current account, picked in step 2 (ListViewItemsStep2), and stores the pair as a relation record
 * in Settings. AddRelation resolves both selections, creating the Outlook folder or the Google
 * list first if it has no id yet, then passes them to AddNewRelation, which rejects duplicates,
 * inserts the record and raises the relation-added event. Creating a Google list is asynchronous
 * through SyncManager: its callback reads the new list back from the database by name and account
 * before continuing. Step 2 is filled from the database and refreshed from Google only when the
 * account still has a refresh token.
 */
using System;
using System.Linq;
using DBWrapper.Utilities;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using RalneLia.Communication;
using RalneLia.Factories.Outlook;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using Addin.Common.ViewModels.ChooseFolder;
using Shared.Extensions;
using Shared.Core;
using Settings = Addin.Common.Configuration.Settings;



namespace Addin.Common.ViewModels.DialogWizards
{
  public class ChooseTaskFoldersWizardViewModel : ChooseFoldersWizardBaseViewModel
  {
    /// <summary>
    /// Duplicates are detected only by the pair of database ids. The wizard closes when closeWizard
    /// is true, even if the duplicate error was shown.
    /// </summary>
    private void AddNewRelation(GoogleTasksList googleTaskList, OutlookTasksFolder outlookTaskFolder, CalendarSyncSource syncSource, bool closeWizard = false)
    {
      var existRelation = Settings.Instance.GetGoogleOutlookTasksRelations().Any(x => x.GoogleTasksListId == googleTaskList.DbId &&
                                                                                      x.OutlookTasksFolderId == outlookTaskFolder.DbId);
      if (existRelation)
      {
        ShowError("relation already exists".Translate());
      }
      else
      {
        GoogleOutlookTasksRelation updatedRelation = new GoogleOutlookTasksRelation
        {
          GoogleTasksListId = googleTaskList.DbId,
          IsEnabled = true,
          MergeDirection = syncSource,
          OutlookTasksFolderId = outlookTaskFolder.DbId,
          LeftItemDisplayName = googleTaskList.DisplayName,
          RightItemDisplayName = outlookTaskFolder.DisplayName,
          GoogleAccountId = googleTaskList.GoogleAccountId
        };

        Settings.Instance.InsertIntoDB(updatedRelation);
        FireOnRelationAdded();
      }

      if (closeWizard)
      {
        SetDialogResultAndClose(true);
      }
    }

    /// <summary>
    /// closeDialog is false only when a Google list must be created first; the dialog then stays
    /// open, and the creation callback closes it through AddNewRelation with closeWizard set.
    /// </summary>
    protected override void AddRelation(out bool closeDialog)
    {
      closeDialog = true;

      // If either step lacks exactly one selection, nothing is added, yet closeDialog remains
      // true.
      if (ListViewItems.SelectedCount == 1 && ListViewItemsStep2.SelectedCount == 1)
      {
        var taskListItem = ListViewItemsStep2.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
        var tasksFolderItem = ListViewItems.AllItemsAsList.FirstOrDefault(x => x.IsSelected);
        if (taskListItem != null && tasksFolderItem != null)
        {
          var googleTaskList = (GoogleTasksList)taskListItem.FolderObject;
          var outlookTaskFolderInfo = (OutlookFolderInfo)tasksFolderItem.FolderObject;
          // An empty FolderId marks a folder that exists only as a name in the list, so it is
          // created in Outlook first. If creation fails, the method returns after the error with
          // closeDialog still true.
          if (string.IsNullOrEmpty(outlookTaskFolderInfo.FolderId))
          {
            var newOutlookFolderInfo = OutlookFactory.CreateTasksFolder(outlookTaskFolderInfo.FolderName);
            if (newOutlookFolderInfo != null)
            {
              outlookTaskFolderInfo = newOutlookFolderInfo;
            }
            else
            {
              ErrorDialog.ShowError($"{"cant create folder".Translate()} \"{outlookTaskFolderInfo.FolderName}\"", true);
              return;
            }
          }

          // Saving the folder gives it the DbId that the relation stores.
          var outlookFolder = Settings.Instance.UpdateOrCreateOutlookTaskFolder(outlookTaskFolderInfo);
          var syncSource = GoogleOutlookRelationUtilities.GetMergeDirection(googleTaskList, outlookFolder);

          GoogleAccount account = _currentAccount;
          // An empty Google id string means the list has not yet been created on Google.
          if (string.IsNullOrEmpty(googleTaskList.GoogleTasksListIdString))
          {
            closeDialog = false;
            var newGoogleTaskListName = googleTaskList.Name;
            Action googleListCreatedCallback = () =>
            {
              // The list is found by name and account. If two lists share a name, the first match
              // is used. If none is found, no relation is added and the dialog stays open.
              var updatedGoogleTL = Settings.Instance.GetAllFromDB<GoogleTasksList>().FirstOrDefault(x => x.Name == newGoogleTaskListName && x.GoogleAccountId == _currentAccount.DbId);
              if (updatedGoogleTL != null)
              {
                googleTaskList = updatedGoogleTL;
                // The callback comes from SyncManager, so the insert and the dialog close are sent
                // through the UI dispatcher.
                _uiDispatcher.Invoke(new Action(() => AddNewRelation(googleTaskList, outlookFolder, syncSource, true)));
              }
            };
            SyncManager.Instance.CreateGoogleTaskList(account, newGoogleTaskListName, googleListCreatedCallback);
          }
          else
          {
            AddNewRelation(googleTaskList, outlookFolder, syncSource);
          }
        }
      }
    }


    protected override void ReadStep2CollectionFromDb()
    {
      ListViewItemsStep2.Clear();
      // Only lists that belong to the current account are shown.
      foreach (dynamic googleTaskList in Settings.Instance.GetGoogleTasksLists().Where(x => x.GoogleAccountId == _currentAccount.DbId).Select(x => x))
      {
        ListViewItemsStep2.Add(new FolderViewModel(googleTaskList));
      }

      base.ReadStep2CollectionFromDb();
    }

    protected override void RefreshStep2CollectionInDb(Action afterRefreshInDbAction = null)
    {
      // Without a refresh token the user is offered account reauthorization instead. In that
      // branch afterRefreshInDbAction and the refreshed event never run.
      if (string.IsNullOrEmpty(_currentAccount.RefreshToken))
      {
        var accountRemovedNotice = new YesNoDialog("Google accounts management".Translate(), string.Format("tasks-reauthorize-google-account".Translate(),
                                                                                                             _currentAccount.UserName),
                                                   "", "", "", "", "", "");
        accountRemovedNotice.ShowDontShowAgainCheckbox(false);
        var result = accountRemovedNotice.ShowDialog();
        if (result == true)
        {
          GoogleAccountsDialog gad = new GoogleAccountsDialog();
          gad.TryShow();
        }
      }
      else
        SyncManager.Instance.UpdateGoogleTaskLists(_currentAccount, () =>
        {
          // The caller's action runs before FireOnDbRefreshed.
          afterRefreshInDbAction?.Invoke();
          FireOnDbRefreshed();
        });
    }


    protected override void CreateStep2NewItemAsync(Action<object> callback)
    {
      var newTaskListName = AskForNewName("new-google-task-list".Translate(), "Enter Google task list name".Translate());
      // A blank or whitespace name cancels without any message.
      if (string.IsNullOrWhiteSpace(newTaskListName))
      {
        return;
      }

      Action googleListCreatedCallback = () =>
      {
        // The list is looked up by the name and google_account_id columns. callback runs only if a
        // matching row exists.
        var updatedGoogleTL = Settings.Instance.DBWrapper.GetObjects<GoogleTasksList>(null, new System.Collections.Generic.Dictionary<string, object>() { {"name", newTaskListName},
                                                                                                                                  {"google_account_id", _currentAccount.DbId} }).FirstOrDefault();
        if (updatedGoogleTL != null)
        {
          callback(updatedGoogleTL);
        }
      };

      SyncManager.Instance.CreateGoogleTaskList(_currentAccount, newTaskListName, googleListCreatedCallback);
    }


    protected override void UpdateNewFolderInDb(OutlookFolderInfo outlookFolderInfo)
    {
      Settings.Instance.UpdateOrCreateOutlookTaskFolder(outlookFolderInfo);
    }


    protected override string GetDialogTitle()
    {
      // The title is translated once and cached in _wizardDialogTitle.
      if (string.IsNullOrEmpty(_wizardDialogTitle))
      {
        _wizardDialogTitle = "choose-tasks-folder".Translate("Outlook Task lists");
      }
      return _wizardDialogTitle;
    }


    public ChooseTaskFoldersWizardViewModel(GoogleAccount currentAccount) : base(currentAccount)
    {
      Init(true, false, true, OlItemType.olTaskItem);

      NewItemBtnLabel = "new-outlook-task-folder".Translate();
      // Indices 1 and 2 match the WizardStep values checked in StepChanged.
      _stepsLabelText[1] = "please-select-outlook-tasks-folder".Translate();
      _stepsLabelText[2] = "please-select-google-task-list".Translate();
      LabelText = _stepsLabelText[1];

      _newFolderDialogTitle = "Enter Outlook task folder name".Translate();
      _newFolderDialogDefaultText = "new-outlook-task-folder".Translate();

      // Only the step 2 branch makes the refresh and new-item buttons visible. Step 1 does not
      // hide them again, so after going back they keep their step 2 state.
      StepChanged += (s, e) =>
      {
        if (WizardStep == 1)
        {
          NewItemBtnLabel = "new-outlook-task-folder".Translate();
          TitleUpdate("choose-tasks-folder".Translate("Outlook Task lists"));
        }
        else if (WizardStep == 2)
        {
          NewItemBtnLabel = "new-google-task-list".Translate();
          TitleUpdate("choose-google-task-list".Translate("Google Task lists"));
          RefreshButtonVisibility = System.Windows.Visibility.Visible;
          NewItemButtonVisibility = System.Windows.Visibility.Visible;
        }
      };
    }
  }
}
