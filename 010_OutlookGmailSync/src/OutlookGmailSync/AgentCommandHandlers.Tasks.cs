using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Core;
using OutlookGmailSync.Dialogs;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Wrappers;
using Shared.Communication;
using Shared.Constants;
using Shared.Managers;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync
{
    /// <summary>
    /// The tasks words: sync-tasks, get-google-task-lists, create-google-task-list, backup-tasks
    /// and restore-tasks.
    /// </summary>
    public static partial class AgentCommandHandlers
    {
        private static ServiceReturnObject<bool> RunTaskWord(AgentCommand command)
        {
            if (command.Word == "sync-tasks")
            {
                return SyncTasks(command);
            }
            if (command.Word == "get-google-task-lists" || command.Word == "create-google-task-list")
            {
                return StoreTaskLists(command, command.Get("-a"), command.Word == "create-google-task-list" ? command.Get("-n") : null);
            }
            // Backups hold every task of the folder, and a restore matches against every one.
            var brm = new BackupRestoreManager(new OutlookTaskWrapper(command.SyncSettings, false), command.SyncSettings) { ActionCanceled = CommunicationManager.IsActionCanceled };
            return command.Word == "backup-tasks"
                ? RunTasksWork(command, brm, () => brm.ExportTasks(command.Get("-o"), command.Get("-e").Split(',')), "Export state")
                : RunTasksWork(command, brm, () => brm.ImportTasks(command.Get("-i"), command.Get("-e")), "Import state");
        }

        /// <summary>
        /// Syncs every enabled tasks relation by its merge direction. A silent run shows no delete
        /// prompt: it follows the last stored answer and leaves it as it is.
        /// </summary>
        private static ServiceReturnObject<bool> SyncTasks(AgentCommand command)
        {
            var relations = command.Database.GetObjects<GoogleOutlookTasksRelation>(conditions: new Dictionary<string, object> { { "is_enabled", 1 } }, loadAssociations: true);
            var manager = new SyncTasksManager
            {
                ActionCanceled = CommunicationManager.IsActionCanceled,
                ShowDeleteDialog = command.Settings.ShowDeleteTasks && !command.Silent,
                DeleteDialogResult = command.Settings.DeleteTasksResult
            };
            var result = RunTasksWork(command, manager, () => manager.SyncTasks(relations, command.SyncSettings), "Synchronization state");
            if (!command.Silent)
            {
                command.Settings.ShowDeleteTasks = manager.ShowDeleteDialog;
                command.Settings.DeleteTasksResult = manager.DeleteDialogResult;
            }
            return result;
        }

        /// <summary>
        /// Stores the account's Google task lists (after making the named one, when a name is
        /// given): new lists are added, known ones get their present name.
        /// </summary>
        private static ServiceReturnObject<bool> StoreTaskLists(AgentCommand command, string sUserName, string sNewListName)
        {
            var account = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", sUserName } }).FirstOrDefault();
            if (account == null)
            {
                var result = new ServiceReturnObject<bool>();
                result.AddError(string.Format("The account \"{0}\" is not in the database.", sUserName));
                return result;
            }
            var manager = new SyncTasksManager { ActionCanceled = CommunicationManager.IsActionCanceled };
            return RunTasksWork(command, manager, () =>
            {
                var stored = command.Database.GetObjects<GoogleTasksList>(conditions: new Dictionary<string, object> { { "google_account_id", account.DbId } });
                foreach (var list in manager.GetTaskLists(Account(command, sUserName), sNewListName, command.SyncSettings))
                {
                    var known = stored.FirstOrDefault(x => x.GoogleTasksListIdString == list.Id);
                    if (known == null)
                    {
                        DbObject.Add(command.Database, new GoogleTasksList { GoogleAccountId = account.DbId, Name = list.Title, GoogleTasksListIdString = list.Id, IsReadOnly = false });
                    }
                    else
                    {
                        known.Name = list.Title;
                    }
                }
            }, null);
        }

        /// <summary>
        /// Runs the work as CommunicationManager runs its operations: messages go to the log the
        /// add-in shows; a run without -s shows the progress in the agent's progress dialog (where a
        /// title is given), which keeps errors open until it is closed.
        /// </summary>
        private static ServiceReturnObject<bool> RunTasksWork(AgentCommand command, Logger worker, Action work, string title)
        {
            var callbacks = CommunicationManager.CommandLineCallbacks;
            SynchronizationProcessesManager.ResetEvent(SynchronizationProcessesManager.SyncCanceledEventName);
            worker.SendCallbackAction = (percent, message) => callbacks.UpdateState(percent, message);
            if (command.Silent || title == null)
            {
                return CommunicationManager.DoSafe<bool>(work, command.SyncSettings);
            }

            var dialog = new ProgressDialog { Text = ProductInfo.DialogCaption + title, Settings = command.SyncSettings, EventsLogger = worker, DialogAction = work };
            worker.LogCurrentStateAction = (percent, state) => dialog.UpdateStatus(percent, state);
            worker.AddErrorDetailAction = dialog.AddErrorDetail;
            dialog.FormClosed += (s, e) =>
            {
                if (!dialog.IsWorkFinished)
                {
                    SynchronizationProcessesManager.FireEvent(SynchronizationProcessesManager.SyncCanceledEventName);
                    dialog.ActionCanceled = true;
                }
            };
            dialog.ShowDialog();
            return new ServiceReturnObject<bool>();
        }
    }
}
