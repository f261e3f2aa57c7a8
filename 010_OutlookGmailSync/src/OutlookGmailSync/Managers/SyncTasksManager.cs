/*
 * Syncs Outlook task folders with Google task lists, one relation at a time, and lists or creates
 * a Google account's task lists. For each relation SyncTasks loads both sides and reads the
 * relation's stored Outlook-to-Google id pairs. SplitTasks then sorts the tasks into adds, updates
 * and deletions for each side. Each side is written only as far as the relation's merge rules
 * allow. DeleteTasks runs last and may ask the user first. ShowDeleteDialog and DeleteDialogResult
 * carry the user's deletion answer from one relation, and one call, to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Google.Apis.Tasks.v1.Data;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Dialogs;
using OutlookGmailSync.Wrappers;
using Shared.Constants;
using Shared.Core;
using Shared.Managers;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Syncs the tasks of each tasks relation (Outlook tasks folder and Google task list), as
    /// SyncCalendarsManager does calendars, and lists and creates Google task lists.
    /// </summary>
    public class SyncTasksManager : BaseSyncManager
    {
        /// <summary>
        /// Whether DeleteTasks shows the prompt; unticking its "show again" choice turns it off for
        /// later relations and later SyncTasks calls on this instance.
        /// </summary>
        public bool ShowDeleteDialog { get; set; }
        /// <summary>
        /// The last answer from the prompt; while the prompt is hidden, this answer alone decides
        /// whether the pending deletions run.
        /// </summary>
        public bool DeleteDialogResult { get; set; }

        public SyncTasksManager()
        {
            ShowDeleteDialog = true;
            DeleteDialogResult = true;
        }

        /// <summary>The account's task lists, after making the named one when a name is given.</summary>
        public List<TaskList> GetTaskLists(GmailAccount account, string newTaskListName, SyncSettings settings)
        {
            SendCallback(string.Format("Start retrieving task lists for Google account(\"{0}\")", account.Username));
            var googleWrapper = new GoogleTasksWrapper(settings, account.Username, account.Password);
            if (!string.IsNullOrEmpty(newTaskListName))
            {
                googleWrapper.CreateTaskList(newTaskListName);
                SendCallback(string.Format("Created task list \"{0}\"", newTaskListName));
            }
            var result = googleWrapper.GetTaskLists();
            SetCompletness(100);
            SendCallback("retrieved Google task lists", result.Count);
            return result;
        }

        /// <summary>
        /// No exception is caught here, so one thrown by a wrapper ends the whole run and leaves
        /// later relations unsynced; GoogleTasksWrapper throws after five failed items.
        /// </summary>
        public void SyncTasks(List<GoogleOutlookTasksRelation> relations, SyncSettings settings)
        {
            ShowTrayMessage("Started Tasks Sync");
            Profiler profiler = new Profiler();
            var outlookWrapper = new OutlookTaskWrapper(settings) { LogCurrentStateAction = LogCurrentState, ActionCanceled = ActionCanceled };
            SendCallback("Start tasks synchronization");
            SetCompletness(10);
            int currentRelationNumber = 0;

            foreach (var relation in relations)
            {
                // A cancel between relations returns at once, which skips the closing progress,
                // callbacks and tray message.
                if (ActionCanceled())
                {
                    return;
                }
                // Progress runs from 10 toward 100 over the relations in integer math: with 4
                // relations, the second one logs 10 + 90 * 1 / 4 = 32.
                LogCurrentState(10 + 90 * currentRelationNumber++ / relations.Count, string.Format("Sync \"{0}\" and \"{1}\"(\"{2}\")",
                    relation.OutlookTasksFolder.Name.PrepareCut(12), relation.GoogleTasksList.Name.PrepareCut(12), relation.GoogleAccount.UserName));

                var googleWrapper = new GoogleTasksWrapper(settings, relation.GoogleAccount.UserName) { LogCurrentStateAction = LogCurrentState, ActionCanceled = ActionCanceled };
                var outlookTasks = outlookWrapper.InitializeGeneralTasksListById(relation.OutlookTasksFolder.OutlookFolderId, true);
                var googleTasks = googleWrapper.GetTasksList(relation.GoogleTasksList.GoogleTasksListIdString, settings.FilterTasksByDate);
                // A missing side skips just this relation; when both sides are missing, the
                // message names the Outlook folder.
                if (outlookTasks == null || googleTasks == null)
                {
                    SendCallback(string.Format("Aborting synchronization. Reason: {0} \"{1}\" was not found.",
                        outlookTasks == null ? "Outlook tasks folder" : "Google task list",
                        outlookTasks == null ? relation.OutlookTasksFolder.Name : relation.GoogleTasksList.Name));
                    continue;
                }
                SendCallback("retrieved from Google", googleTasks.Tasks.Count);
                SendCallback("retrieved from Outlook", outlookTasks.Tasks.Count);

                // The relation's direction: its source side wins, Both lets the newest change win.
                MergeRulesManager.InitializeByCalendarSyncSource(relation.MergeDirection);

                // Duplicates inside one side are deleted there, as the other items to delete.
                var outlookDuplicates = new List<GeneralTask>();
                var googleDuplicates = new List<GeneralTask>();
                if (settings.CheckTasksOnDuplicates)
                {
                    CheckCollectionOnDuplicates(ref outlookTasks, ref outlookDuplicates);
                    CheckCollectionOnDuplicates(ref googleTasks, ref googleDuplicates);
                }

                // SplitTasks and the write steps below read MergeRulesManager's CanUpdate flags,
                // so the rules must be set before this point. The stored pairs come from the
                // relation's own file, and each change to them is saved.
                var storedRelations = TaskRelations.Get(settings.SettingsFolderPath, relation);
                // A Google task that failed to parse is absent from googleTasks.Tasks, so
                // SplitTasks alone would take its paired Outlook task as deleted on Google. For
                // that reason, the ids that failed on each side go to FilterFailedEvents together
                // with the split.
                var splitted = FilterFailedEvents(storedRelations, SplitTasks(storedRelations, googleTasks.Tasks, outlookTasks.Tasks),
                    outlookTasks.FailedToParse, googleTasks.FailedToParse);
                // Tasks sent again to either side drop their old pair here, so a new one is stored.
                storedRelations.RemoveRelationsByOutlookId(splitted.AddToGoogleList.Where(x => storedRelations.OutlookToGoogle.ContainsKey(x.Id)).Select(x => x.Id).ToList());
                storedRelations.RemoveRelationsByGoogleId(splitted.AddToOutlookList.Where(x => storedRelations.OutlookToGoogle.ContainsValue(x.Id)).Select(x => x.Id).ToList());
                // Duplicates are deleted only on a side the merge rules let change, because a
                // side's delete list reaches deleteList only inside that side's branch below.
                splitted.DeleteFromOutlookList.AddRange(outlookDuplicates);
                splitted.DeleteFromGoogleList.AddRange(googleDuplicates);

                // Wrappers call this for each task they make, so it is stored with its source.
                Action<string, string> addUpdate = (outlookId, googleId) => storedRelations.AddUpdateRelation(outlookId, googleId);
                var deleteList = new List<GeneralTask>();
                // On Google, adds run before updates. Through addUpdate, the Google id of each
                // added task becomes a stored pair as soon as the insert returns.
                if (MergeRulesManager.CanUpdateGoogle)
                {
                    googleWrapper.AddTasks(googleTasks, splitted.AddToGoogleList, addUpdate);
                    googleWrapper.UpdateTasks(googleTasks, splitted.UpdateGoogleList);
                    SendCallback("added to Google", splitted.AddToGoogleList.Count);
                    deleteList.AddRange(splitted.DeleteFromGoogleList);
                }
                if (MergeRulesManager.CanUpdateOutlook)
                {
                    outlookWrapper.AddTasks(outlookTasks, splitted.AddToOutlookList, addUpdate);
                    var folder = OutlookApplication.Instance.GetFolderFromID(outlookTasks.Id, outlookTasks.StoreId);
                    splitted.UpdateOutlookList.ForEach(task => outlookWrapper.UpdateTask(task, folder));
                    SendCallback("added to Outlook", splitted.AddToOutlookList.Count);
                    deleteList.AddRange(splitted.DeleteFromOutlookList);
                }
                SendCallback("updated", splitted.UpdateGoogleList.Count);
                DeleteTasks(outlookWrapper, googleWrapper, googleTasks, deleteList, storedRelations);
            }

            SetCompletness(100);
            SendTotalTimeCallback(profiler);
            SendCallback("Synchronization is finished");
            ShowTrayMessage("Completed Tasks Sync");
        }

        /// <summary>
        /// Deletions run last; the prompt, while it is shown, chooses which tasks go, and its last
        /// answer holds while it is hidden.
        /// </summary>
        private void DeleteTasks(OutlookTaskWrapper outlookWrapper, GoogleTasksWrapper googleWrapper, GeneralTasksList googleTasks,
            List<GeneralTask> deleteList, TaskRelations storedRelations)
        {
            // An empty list brings up no prompt, so the remembered answer stays as it was.
            if (deleteList.Count == 0)
            {
                return;
            }
            if (ShowDeleteDialog)
            {
                var deleteItemsPrompt = new DeleteItemsPrompt(deleteList);
                deleteItemsPrompt.ShowDialog();
                // Once the prompt is hidden, the answer given now stands for every later deletion
                // on this instance, and it then applies to the whole list without a selection.
                ShowDeleteDialog = deleteItemsPrompt.ShowAgain;
                DeleteDialogResult = deleteItemsPrompt.DialogResult == DialogResult.OK;
                deleteList = deleteItemsPrompt.GetSelectedItems<GeneralTask>();
            }
            // A cancel from the prompt, or a remembered cancel while the prompt is hidden, deletes
            // nothing, and the pairs of those tasks are kept.
            if (!DeleteDialogResult)
            {
                return;
            }
            // Each task is deleted on its own side according to its Type; a task of any other type
            // lands in neither list.
            var fromGoogle = deleteList.Where(x => x.Type == ItemSourceType.ItemTypeGoogle).ToList();
            var fromOutlook = deleteList.Where(x => x.Type == ItemSourceType.Outlook).ToList();
            storedRelations.RemoveRelationsByGoogleId(fromGoogle.Select(x => x.Id));
            storedRelations.RemoveRelationsByOutlookId(fromOutlook.Select(x => x.Id));
            googleWrapper.DeleteTasks(googleTasks, fromGoogle);
            outlookWrapper.DeleteTasks(fromOutlook);
            SendCallback("deleted from Google", fromGoogle.Count);
            SendCallback("deleted from Outlook", fromOutlook.Count);
        }

        /// <summary>
        /// Sorts the tasks as SplitAppointments does appointments: a stored pair is compared (and
        /// merged when it differs), an unpaired task equal to one of the other side is paired with
        /// it, the rest is added to the other side; a paired task whose partner is gone was deleted
        /// there, and is deleted here when this side may change, else sent again.
        /// </summary>
        public static SplittedResult<GeneralTask> SplitTasks(TaskRelations storedRelations, List<GeneralTask> googleTasks, List<GeneralTask> outlookTasks)
        {
            // AddToOutlookList starts as a copy of every Google task. Each Google task matched
            // below is removed from it, so whatever is left has no Outlook partner.
            var result = new SplittedResult<GeneralTask> { AddToOutlookList = googleTasks.ToList() };
            foreach (var outlookTask in outlookTasks)
            {
                string googleId;
                if (storedRelations.OutlookToGoogle.TryGetValue(outlookTask.Id, out googleId))
                {
                    var target = result.AddToOutlookList.FirstOrDefault(x => x.Id == googleId);
                    if (target != null)
                    {
                        // When the two differ, Merge is called on the Google task with the Outlook
                        // one, and each side's task goes to its own update list.
                        if (!outlookTask.Equals(target))
                        {
                            target.Merge(outlookTask);
                            result.UpdateOutlookList.Add(outlookTask);
                            result.UpdateGoogleList.Add(target);
                        }
                        result.AddToOutlookList.Remove(target);
                    }
                    else if (MergeRulesManager.CanUpdateOutlook)
                    {
                        // The partner is gone from Google, so the task is deleted here when
                        // Outlook may change; otherwise it is sent to Google again.
                        result.DeleteFromOutlookList.Add(outlookTask);
                    }
                    else
                    {
                        result.AddToGoogleList.Add(outlookTask);
                    }
                }
                else
                {
                    // With no stored pair, the first still-unmatched Google task equal to this one
                    // becomes its partner, and the new pair is saved at once.
                    var target = result.AddToOutlookList.FirstOrDefault(x => x.Equals(outlookTask));
                    if (target != null)
                    {
                        result.AddToOutlookList.Remove(target);
                        storedRelations.AddUpdateRelation(outlookTask.Id, target.Id);
                    }
                    else
                    {
                        result.AddToGoogleList.Add(outlookTask);
                    }
                }
            }

            // The loop iterates a copy because tasks are removed from the list inside it. Example:
            // Google has G1, G2 and G3, Outlook has O1, and the stored pairs are O1 to G1 and O9
            // to G2. G2 and G3 remain here. G2 is paired with a task that is not among the loaded
            // Outlook tasks, so it is deleted from Google. G3 is sent to Outlook.
            foreach (var googleTask in result.AddToOutlookList.ToList())
            {
                if (storedRelations.OutlookToGoogle.ContainsValue(googleTask.Id))
                {
                    // When Google may not change, such a task stays in AddToOutlookList and is
                    // added to Outlook again.
                    if (MergeRulesManager.CanUpdateGoogle)
                    {
                        result.DeleteFromGoogleList.Add(googleTask);
                        result.AddToOutlookList.Remove(googleTask);
                    }
                }
            }
            return result;
        }
    }
}
