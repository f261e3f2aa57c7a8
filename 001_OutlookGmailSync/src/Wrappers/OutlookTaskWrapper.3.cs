/*
 * Syncs Outlook tasks against GeneralTask data: it finds a task folder by entry id, loads its
 * items through the base class with an optional date filter, and adds, updates or deletes Outlook
 * task items. Each method gets COM objects from OutlookApplication.Instance, copies fields with
 * GeneralTask.Update, saves, and releases references with InteropMarshal.FinalReleaseComObject.
 * Caught failures go to CommunicationManager.CheckOutlookAccessExceptions first, then to the
 * exception log under Settings.SettingsFolderPath, and for add and update also to the tray window.
 * The Settings given to the constructor supply the filter flag, the filter date and the log
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using OutlookGmailSync.Core;
using OutlookGmailSync.Core.Exceptions;
using OutlookGmailSync.Core.Settings;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Managers;
using Outlook = Microsoft.Office.Interop.Outlook;
using Shared;
using Shared.Core;
using Shared.Super.Extensions;
using Tray.Message;
using Shared.Constants;
using Shared.Managers;
using Shared.ExtMAPI;
using Shared.Extensions;

namespace OutlookGmailSync.Wrappers
{
    public class OutlookTaskWrapper : BaseOutlookWrapper<Outlook.TaskItem, GeneralTask, ExtMAPIWrapper.TaskStruct>
    {
        #region Constants
        private const string DaslTaskDateCompletedName = "\"http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/810F0040\"";
        private const string DaslTaskCompleteName = "\"http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B\"";

        #endregion
        /// <summary>
        /// Title, used when log about loading items from collection
        /// </summary>
        protected override string LoadingFromCollectionTitle
        {
            get
            {
                return "obtain-outlook-task-items-using".Translate();
            }
        }

        protected override string ParsingOutlookItemsTitle01
        {
            get
            {
                return "parsing-outlook-tasks-0-1".Translate();
            }
        }

        protected override string ParsingOutlookItemsTitle00
        {
            get
            {
                // Turns the already translated two-placeholder title into a one-argument format by
                // replacing every "{1}" with "{0}", so string.Format needs only a single value.
                return ParsingOutlookItemsTitle01.Translate().Replace("{1}", "{0}");
            }
        }

        /// <summary>
        /// When true, will check item's CreationTime, ModificationTime, and LastModificationTime
        /// when loading items from collection
        /// </summary>
        public bool FilterItemsByDate
        {
            get;
            set;
        }

        #region Constructors
        /// <param name="settings">Current settings configuration</param>
        /// <param name="filterItemsByDate">When true, will check item's CreationTime, ModificationTime, and LastModificationTime</param>
        public OutlookTaskWrapper(SyncSettings settings, bool? filterItemsByDate = null)
        {
            Settings = settings;
            // A null argument falls back to settings.FilterTasksByDate, while an explicit true or
            // false overrides the settings for this wrapper only.
            FilterItemsByDate = filterItemsByDate ?? settings.FilterTasksByDate;
        }
        #endregion

        /// <summary>
        /// Lookup tasks list based on entryId
        /// </summary>
        /// <param name="entryId">Outlook folder entryId</param>
        /// <returns>Tasks list, that matches specified EntryID</returns>
        public GeneralTasksList InitializeGeneralTasksListById(string entryId)
        {
            GeneralTasksList tasksList = null;
            Outlook.Folder folder = null;
            // When Outlook is null, no lookup is tried and the method returns null without logging
            // anything.
            if (Outlook != null)
            {
                try
                {
                    folder = OutlookApplication.Instance.GetFolderFromID(entryId);
                    if (folder != null)
                    {
                        // The folder is handed to the list together with the base-class LoadItems
                        // method.
                        tasksList = new GeneralTasksList(folder, LoadItems);
                    }
                    else
                    {
                        // A missing folder is logged, and tasksList stays null.
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath,
                                                       new Exception(
                                                         string.Format(
                                                           "Outlook folder with id = \"{0}\" is not found.",
                                                           entryId)));
                    }
                }
                catch (COMException ex)
                {
                    // The access check runs before logging, and the method then returns null
                    // instead of rethrowing.
                    CommunicationManager.CheckOutlookAccessExceptions(ex);
                    LogCurrentState("failed-to-obtain-outlook-tasks".Translate());
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex);
                    tasksList = null;
                }
                finally
                {
                    // Runs in every path, including after a successful build, so the local folder
                    // reference is always released before returning.
                    InteropMarshal.FinalReleaseComObject(ref folder);
                }
            }
            return tasksList;
        }

        /// <summary>
        /// Returning true means the item is left out of generalCalendar; corruptedCount is never
        /// changed here.
        /// </summary>
        protected override bool FilterOnLoadFromCollection(GeneralCollection<GeneralTask> generalCalendar, Outlook.TaskItem outlookItem, ref int corruptedCount)
        {
            //if "sync date filter is on" and task is old, then don't add it to the sync list
            if (FilterItemsByDate && GeneralTask.SkipTaskByDate(outlookItem, Settings.TasksFilterUtcDate))
                return true;

            return false;
        }

        /// <summary>
        /// Add list of tasks to outlook
        /// </summary>
        /// <param name="outlookTaskFolder">Outlook task folder</param>
        /// <param name="tasks">Tasks that needs to be added to outlook folder</param>
        /// <param name="processAddedTask"> action used to add subscription managers entryid and googleid
        /// string1 - outlook entryId
        /// string2 - google task id
        ///</param>
        /// <exception cref="Exception">There was a problem when adding new tasks to outlook. Too many errors while adding</exception>
        /// <exception cref="SystemException">Cannot add task to outlook. See details</exception>
        public void AddTasks(GeneralTasksList outlookTaskFolder, List<GeneralTask> tasks, Action<string, string> processAddedTask = null)
        {
            // The folder is looked up by both its Id and its StoreId.
            var outlookFolder = OutlookApplication.Instance.GetFolderFromID(outlookTaskFolder.Id, outlookTaskFolder.StoreId);
            Outlook.Items outlookItems = null;

            if (outlookFolder != null)
            {
                outlookItems = outlookFolder.Items;
            }

            // If either the folder or its Items collection is missing, the else branch releases
            // whatever was obtained and throws with the folder Title.
            if (outlookFolder != null && outlookItems != null)
            {
                // The aggregator collects failures for each task during this call, so one bad task
                // does not stop the rest.
                ExceptionAgregator.Initialize();
                var index = 0;
                var errorOccurSequentlyCount = 0;
                foreach (var task in tasks)
                {
                    // index is 1-based, so the first task in tasks is reported to GeneralException
                    // as position 1.
                    index++;
                    try
                    {
                        var newTask = (Outlook.TaskItem)outlookItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem);
                        task.Update(newTask);

                        // The item is saved before EntryID is read, because a new Outlook item
                        // gets its EntryID only when it is saved.
                        newTask.Save();

                        // The callback receives the new Outlook EntryID first and the GeneralTask
                        // Id second.
                        if (processAddedTask != null) processAddedTask(newTask.EntryID, task.Id);

                        InteropMarshal.FinalReleaseComObject(ref newTask);
                    }
                    catch (Exception ex)
                    {
                        CommunicationManager.CheckOutlookAccessExceptions(ex);
                        var innerEx = new SystemException(task.GenerateAdditionalInfo(), ex);

                        ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(innerEx, index));
                        // Each failure is written on its own only when the aggregator is not
                        // initialized; otherwise it waits for the combined log after the loop.
                        if (!ExceptionAgregator.Initialized)
                        {
                            Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, task.GenerateAdditionalInfo());
                        }

                        TrayMessageWindow.Instance.AddTaskMessage(
                          string.Format("cant-add-outlook-task-subject-see-errors-logs-for-details".Translate(), task.Subject));

                        errorOccurSequentlyCount++;
                        // The counter is never reset after a success, so the fifth failure in the
                        // call throws. For example, failures at tasks 2, 4, 6, 8 and 10 end the
                        // loop at task 10.
                        if (errorOccurSequentlyCount >= 5)
                        {
                            throw new Exception("Too many errors when adding outlook task");
                        }

                        continue;
                    }
                }

                if (ExceptionAgregator.Count > 0)
                {
                    // The combined log is built with tasks.Count as the total, and Reset runs only
                    // when no failure was collected.
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath,
                                                   new OutlookAddItemsException(
                                                     ExceptionAgregator.GetComplexEventLog(tasks.Count)));
                }
                else
                {
                    ExceptionAgregator.Reset();
                }

                InteropMarshal.FinalReleaseComObject(ref outlookItems);
                InteropMarshal.FinalReleaseComObject(ref outlookFolder);
            }
            else
            {
                InteropMarshal.FinalReleaseComObject(ref outlookItems);
                InteropMarshal.FinalReleaseComObject(ref outlookFolder);
                throw new Exception(string.Format("No such task folder \"{0}\" in Outlook", outlookTaskFolder.Title));
            }
        }

        /// <summary>
        /// Delete tasks by their entryIds
        /// </summary>
        /// <param name="tasks">Outlook tasks</param>
        public void DeleteTasks(IEnumerable<GeneralTask> tasks)
        {
            LogCurrentState(@"deleting-tasks-from-outlook".Translate());
            // Count() walks tasks once before the loop, so the sequence is enumerated twice.
            var totalCount = tasks.Count();
            var index = 0;
            foreach (var task in tasks)
            {
                //do not delete permanent object, which might be part of collection
                if (task.Type == ItemSourceType.Synchronization)
                {
                    // GetTaskById returns null on a COMException, so a task that cannot be found
                    // is simply not deleted.
                    var taskItem = GetTaskById(task.Id);

                    if (taskItem != null)
                    {
                        taskItem.Delete();
                    }

                    InteropMarshal.FinalReleaseComObject(ref taskItem);
                }

                // index is checked before it is incremented, so progress is logged at 0, 50, 100
                // and so on. With 120 tasks the log shows 0/120, 50/120 and 100/120.
                if (index % 50 == 0)
                {
                    LogCurrentState(string.Format("deleting-tasks-from-outlook-0-1".Translate(), index, totalCount));
                }
                index++;
            }
        }

        /// <summary>
        /// Get task by entryId
        /// </summary>
        /// <param name="entryId">Entry id</param>
        /// <returns></returns>
        public Outlook.TaskItem GetTaskById(string entryId)
        {
            // Returns null when Outlook is null or the lookup throws a COMException.
            Outlook.TaskItem t = null;
            if (Outlook != null)
            {
                try
                {
                    t = OutlookApplication.Instance.GetItemFromID(entryId);
                }
                catch (COMException ex)
                {
                    CommunicationManager.CheckOutlookAccessExceptions(ex);
                    // Unlike the other methods, this one logs without Settings.SettingsFolderPath.
                    Utility.WriteExceptionLogFile(ex);
                    t = null;
                }
            }

            return t;
        }

        internal Outlook.TaskItem GetTask(string filePath)
        {
            // A missing file yields null. An existing template is opened by Outlook with
            // Missing.Value for the optional folder argument, and the result is cast to TaskItem,
            // which throws if the template holds another item type.
            if (File.Exists(filePath))
            {
                var itemFromTemplateObj = OutlookApplication.Instance.Outlook.CreateItemFromTemplate(filePath, Missing.Value);
                return (Outlook.TaskItem)itemFromTemplateObj;
            }

            return null;
        }

        /// <summary>
        /// Updates task in the outlook folder
        /// </summary>
        /// <param name="task"></param>
        /// <param name="folder"></param>
        /// <exception cref="Exception">Will write in the LOG file in Settings.SettingsFolderPath</exception>
        public void UpdateTask(GeneralTask task, Outlook.Folder folder)
        {
            //if new task is a temporary task, then old task in the synchronization folder might be older, or temporary task might miss some of the information
            if (task.Type == ItemSourceType.Synchronization)
            {
                // The item is looked up inside the given folder through the base-class
                // GetItemById.
                var outlookTask = GetItemById(task.Id, folder);

                // When the item is not found, nothing is updated and no error is logged.
                if (outlookTask != null)
                {
                    try
                    {
                        task.Update(outlookTask);
                        outlookTask.Save();
                    }
                    catch (Exception ex)
                    {
                        // A failed update or save is not rethrown; it is logged with a fixed
                        // message and reported to the tray so the sync can continue.
                        CommunicationManager.CheckOutlookAccessExceptions(ex);
                        var additionalInfo = "Updating appointment's properties failed";
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, new Exception(additionalInfo, ex));
                        TrayMessageWindow.Instance.AddContactMessage(
                          string.Format("saving-appointment-to-outlook-failed-please-see-errors-log-for-more-details".Translate(), task.Subject));
                    }
                }
                // Called whether or not the item was found, so the reference is released after
                // every lookup of a Synchronization task.
                InteropMarshal.FinalReleaseComObject(ref outlookTask);
            }
        }
    }
}
