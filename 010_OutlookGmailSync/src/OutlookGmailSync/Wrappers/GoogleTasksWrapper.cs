/*
 * Wraps the Google tasks service for one account. It reads task lists and their tasks into
 * GeneralTask objects, creates lists, and adds, updates and deletes tasks. GetTasksList records
 * the ids of tasks that fail to parse. Every write goes through ForEachTask, which logs each
 * failure and shows a tray message. ForEachTask abandons the batch by throwing once five items
 * have failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using OutlookGmailSync.Core;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Managers;
using Shared.Core;
using GoogleTask = Google.Apis.Tasks.v1.Data.Task;

namespace OutlookGmailSync.Wrappers
{
    /// <summary>
    /// Wraps the Google tasks service for one account, as GoogleCalendarWrapper does calendars.
    /// Writes stop after the fifth failed item.
    /// </summary>
    public class GoogleTasksWrapper : Logger
    {
        /// <summary>
        /// Handed to the service in the constructor, so changing it later does not reach an
        /// existing service.
        /// </summary>
        public String ApplicationName = "RalneLia";
        private TasksService TasksService { get; set; }
        public SyncSettings Settings { get; set; }

        public GoogleTasksWrapper(SyncSettings settings, string username = "", string password = "")
        {
            Settings = settings;
            TasksService = new TasksService(ApplicationName);
            // Both credentials default to empty, and SyncTasksManager passes only the user name.
            TasksService.setUserCredentials(username, password);
        }

        public List<TaskList> GetTaskLists()
        {
            return TasksService.GetTaskLists();
        }

        public TaskList CreateTaskList(string title)
        {
            return TasksService.InsertTaskList(new TaskList { Title = title });
        }

        /// <summary>
        /// The list with its tasks; with filterByDate, tasks completed and last changed before the
        /// settings' filter date are left out, as on the Outlook side. Null when there is no such list.
        /// </summary>
        public GeneralTasksList GetTasksList(string listId, bool filterByDate)
        {
            // Finds the list by fetching all of the account's lists and matching the id.
            var list = GetTaskLists().FirstOrDefault(x => x.Id == listId);
            return list == null ? null : new GeneralTasksList(list, (taskList, generalList) =>
            {
                foreach (var task in TasksService.GetTasks(taskList.Id).Where(t => !filterByDate || !GeneralTask.SkipTaskByDate(t, Settings.TasksFilterUtcDate)))
                {
                    // A null from SafeCreate puts the task's id in FailedToParse, which SyncTasks
                    // hands on to FilterFailedEvents.
                    var generalTask = Utility.SafeCreate<GeneralTask>(new object[] { task }, Settings.SettingsFolderPath);
                    if (generalTask != null)
                    {
                        generalList.Items.Add(generalTask);
                    }
                    else
                    {
                        generalList.FailedToParse.Add(task.Id);
                    }
                }
            });
        }

        /// <summary>The callback gets each task's own id and the new Google task's id.</summary>
        public void AddTasks(GeneralTasksList list, List<GeneralTask> tasks, Action<string, string> processAddedTask = null)
        {
            ForEachTask(tasks, "Can't add Google task", task =>
            {
                var googleTask = new GoogleTask();
                task.Update(googleTask);
                // The new Google id is known only after the insert; a failing insert skips the
                // callback, so no pair is stored for that task.
                processAddedTask?.Invoke(task.Id, TasksService.InsertTask(list.Id, googleTask).Id);
            });
        }

        public void UpdateTasks(GeneralTasksList list, List<GeneralTask> tasks)
        {
            ForEachTask(tasks, "Can't update Google task", task =>
            {
                // Setting the id makes the update hit the existing Google task; task.Update fills
                // in the other fields.
                var googleTask = new GoogleTask { Id = task.Id };
                task.Update(googleTask);
                TasksService.UpdateTask(list.Id, googleTask);
            });
        }

        public void DeleteTasks(GeneralTasksList list, IEnumerable<GeneralTask> tasks)
        {
            ForEachTask(tasks, "Can't delete Google task", task => TasksService.DeleteTask(list.Id, task.Id));
        }

        private void ForEachTask(IEnumerable<GeneralTask> tasks, string sFailure, Action<GeneralTask> action)
        {
            // The count is kept per call: failures 1 to 4 are logged and skipped, and the fifth
            // one throws, leaving the remaining tasks untouched.
            var errorCounter = 0;
            foreach (var task in tasks)
            {
                try
                {
                    action(task);
                }
                catch (Exception ex)
                {
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, task.GenerateAdditionalInfo());
                    Tray.Message.TrayMessageWindow.Instance.AddTaskMessage(sFailure + "\r\nSubject: " + task.Subject + "\r\nSee errors logs for details");
                    if (++errorCounter >= 5)
                    {
                        throw new Exception("Too many errors: " + sFailure);
                    }
                }
            }
        }
    }
}
