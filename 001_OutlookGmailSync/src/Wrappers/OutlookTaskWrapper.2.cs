/*
 * Exposes Outlook task folders to the sync code. InitializeGeneralTasksListById turns a folder
 * entry ID into a GeneralTasksList and hands it LoadItems as its loader. LoadItems tries a
 * date-restricted Find when date filtering is on, and otherwise loads the whole item collection.
 * Each Outlook item becomes a GeneralTask through ProcessOutlookItem, which adds MAPI data when a
 * profile is connected. AddTasks, UpdateTask and DeleteTasks write changes back to Outlook. COM
 * failures are passed to CommunicationManager.CheckOutlookAccessExceptions before they are logged,
 * and COM references obtained here are freed with InteropMarshal.FinalReleaseComObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tray.Message;

using Shared;
using Shared.Core;
using Shared.Extensions;
using Shared.ExtMAPI;
using Shared.Managers;

using OutlookGmailSync.Core;
using OutlookGmailSync.Core.Exceptions;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Managers;

namespace OutlookGmailSync.Wrappers
{
    using OutlookInterop = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Binds the base wrapper to Outlook TaskItem objects, GeneralTask results and per-task MAPI
    /// TaskStruct data; the three title properties supply the progress text the base loader shows.
    /// </summary>
    public class OutlookTaskWrapper : BaseOutlookWrapper<OutlookInterop.TaskItem, GeneralTask, ExtMAPIWrapper.TaskStruct>
    {
        protected override string LoadingFromCollectionTitle
        {
            get { return "obtain-outlook-task-items-using".Translate(); }
        }

        protected override string ParsingOutlookItemsTitle01
        {
            get { return "parsing-outlook-tasks-0-1".Translate(); }
        }

        protected override string ParsingOutlookItemsTitle00
        {
            // Reuses the two-placeholder text with "{1}" turned into "{0}", so one argument fills
            // both slots: "Parsing {0} of {1}" becomes "Parsing {0} of {0}".
            get { return ParsingOutlookItemsTitle01.Translate().Replace("{1}", "{0}"); }
        }
        //=======================================================
        //  constructor
        //=======================================================
        public OutlookTaskWrapper(SyncSettings settings, bool? filterItemsByDate = null)
        {
            Settings = settings;
            // An explicit argument wins over the setting, and passing null falls back to
            // settings.FilterTasksByDate.
            FilterItemsByDate = filterItemsByDate ?? settings.FilterTasksByDate;
        }

        //=======================================================
        //  public interface
        //=======================================================
        public GeneralTasksList InitializeGeneralTasksListById(string entryId)
        {
            // Stays null if Outlook is unavailable, the folder ID is unknown or a COM error
            // occurs, so callers must check for null.
            GeneralTasksList calendar = null;
            if (Outlook != null)
            {
                OutlookInterop.Folder tasksFolder = null;
                try
                {
                    tasksFolder = OutlookApplication.Instance.GetFolderFromID(entryId);
                    if (tasksFolder != null)
                        calendar = new GeneralTasksList(tasksFolder, LoadItems);
                    else
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath,
                                                      new Exception(string.Format("Outlook folder with id = \"{0}\" is not found.", entryId)));
                }
                catch (COMException e)
                {
                    // The COM error goes to the access check first; only after that call returns
                    // is it logged and the result cleared.
                    CommunicationManager.CheckOutlookAccessExceptions(e);

                    LogCurrentState("failed-to-obtain-outlook-tasks".Translate());
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, e);
                    calendar = null;
                }
                finally
                {
                    // Runs on success, on a missing folder and on a COM error alike.
                    InteropMarshal.FinalReleaseComObject(ref tasksFolder);
                }
            }

            return calendar;
        }

        //================================================
        //  load functions
        //================================================
        private void LoadItems(OutlookInterop.Folder tasksFolder, GeneralTasksList generalCollection)
        {
            // Resets the error aggregator so errors from an earlier load are not reported with
            // this one.
            ExceptionAgregator.Initialize();

            Constants.ObtainMethod obtainMethod = default(Constants.ObtainMethod);
            bool byItemsCountDifference = false;
            InitializeLoadingParameters(ref obtainMethod, ref byItemsCountDifference);

            // find in MAPI for Tasks
            Dictionary<string, ExtMAPIWrapper.TaskStruct> mapiDataByEntryID = null;
            // With a MAPI profile, data for every task in the folder is fetched at once and keyed
            // by entry ID for ProcessOutlookItem to look up; without one the dictionary stays null
            // and only a progress message is sent.
            if (ExtMAPIWrapper.ConnectedWithProfile)
                mapiDataByEntryID = ExtMAPIWrapper.GetTaskInFolder(tasksFolder, OutlookProfileName);
            else
                SendCallback(string.Format("   {0} {1}...", "obtain-outlook-task-items-using".Translate("Obtain Outlook Task items using"), "Find".Translate()));

            bool bFind = false;
            // The Find path runs only for the Find or ForEach methods and only with date
            // filtering; in every other case bFind stays false and the collection loader below
            // runs.
            if (obtainMethod == Constants.ObtainMethod.Find ||
                obtainMethod == Constants.ObtainMethod.ForEach)
            {
                if (FilterItemsByDate)
                {
                    DateTime date = Settings.TasksFilterUtcDate;
                    DateTime dateBefore100Years = DateTime.Now.Date.AddYears(100);
                    // Keeps tasks that are not complete, or that were completed between the filter
                    // date and 100 years after today; both dates use the culture's "g" short date
                    // and time format.
                    string sqlByDate = @"@SQL= {0} = 0 OR ({1} >= '{2}' AND {1} < '{3}')".Apply(DaslTaskCompleteName,
                                                                                                DaslTaskDateCompletedName,
                                                                                                date.ToString("g"),
                                                                                                dateBefore100Years.ToString("g"));
                    List<string> restrictions = new List<string> { sqlByDate };
                    // A false result means Find did not produce the items, which sends control to
                    // the full-collection fallback.
                    bFind = LoadItemsByFind(tasksFolder, generalCollection, "[LastModificationTime] > '{0}'", restrictions, mapiDataByEntryID);
                }
            }

            if (!bFind)
                LoadItemsFromCollection(tasksFolder, generalCollection, mapiDataByEntryID);
        }

        protected override bool FilterOnLoadFromCollection(GeneralCollection<GeneralTask> generalCalendar, OutlookInterop.TaskItem outlookItem, ref int corruptedCount)
        {
            // Returning true drops the item from the load; the corrupted count is left unchanged
            // because a date skip is not a failure.
            if (FilterItemsByDate && GeneralTask.SkipTaskByDate(outlookItem, Settings.TasksFilterUtcDate))
                return true;

            return false;
        }

        protected override Exception ProcessOutlookItem(object outlookItem, GeneralCollection<GeneralTask> generalCollection, ref int nCorruptedCount,
            Dictionary<string, ExtMAPIWrapper.TaskStruct> mapiDataByEntryId = null, bool fWriteExceptionToFile = true)
        {
            // A null item is ignored without being counted as corrupted.
            OutlookInterop.TaskItem taskItem = (OutlookInterop.TaskItem)outlookItem;
            if (taskItem == null)
                return null;

            string sEntryId = taskItem.EntryID;
            // Replaces a missing dictionary with an empty one so the lookup below works without a
            // null check.
            mapiDataByEntryId = mapiDataByEntryId ?? new Dictionary<string, ExtMAPIWrapper.TaskStruct>();
            Exception generalException = null;

            ExtMAPIWrapper.TaskStruct? mapiData = null;
            if (mapiDataByEntryId.ContainsKey(sEntryId))
                mapiData = mapiDataByEntryId[sEntryId];

            // get data via MAPI if not found
            if (mapiData == null && ExtMAPIWrapper.ConnectedWithProfile)
                mapiData = ExtMAPIWrapper.GetTaskDataByID(taskItem, OutlookProfileName);

            // SafeCreate builds the task from (taskItem, mapiData); on failure it yields null and
            // leaves the exception in LastSafeCreateException. A null log folder is passed when
            // file logging is off.
            GeneralTask task = Utility.SafeCreate<GeneralTask>(new object[] { taskItem, mapiData }, fWriteExceptionToFile ? Settings.SettingsFolderPath : null);
            if (task != null)
            {
                generalCollection.Items.Add(task);
            }
            else
            {
                generalException = Utility.LastSafeCreateException;
                // Cleared so a later failure cannot pick up this exception.
                Utility.LastSafeCreateException = null;

                // The pre-increment shows tray messages for the first six failures only: counts 1
                // to 6 produce messages and the seventh onward do not. The entry ID is still
                // recorded for every failure.
                if (++nCorruptedCount < 7)
                {
                    // Reads the subject through SafeGetValue, falling back to an empty string,
                    // because the item has already failed to parse.
                    string subject = (string)Utility.SafeGetValue(() => taskItem.Subject, string.Empty);
                    TrayMessageWindow.Instance.AddTaskMessage(
                        String.Format("outlook-task-parsing-failed-subject-see-errors-logs-for-details".Translate(), subject));
                }

                generalCollection.FailedToParse.Add(sEntryId);
            }

            return generalException;
        }

        public void AddTasks(GeneralTasksList outlookTaskFolder, List<GeneralTask> tasks, Action<string, string> processAddedTask = null)
        {
            // The folder is located by both entry ID and store ID.
            OutlookInterop.Folder folder = OutlookApplication.Instance.GetFolderFromID(outlookTaskFolder.Id, outlookTaskFolder.StoreId);
            OutlookInterop.Items calendarItems = null;
            if (folder != null)
                calendarItems = folder.Items;

            if (folder != null && calendarItems != null)
            {
                ExceptionAgregator.Initialize();

                // i is the 1-based position of the task, used to tag aggregated errors.
                int i = 0, nErrors = 0;
                foreach (GeneralTask task in tasks)
                {
                    i++;
                    try
                    {
                        OutlookInterop.TaskItem newOutlookTask = (OutlookInterop.TaskItem)calendarItems.Add(OutlookInterop.OlItemType.olTaskItem);
                        task.Update(newOutlookTask);
                        // Saving comes before the callback so the new item's EntryID can be passed
                        // along with the source task Id.
                        newOutlookTask.Save();

                        if (processAddedTask != null)
                            processAddedTask(newOutlookTask.EntryID, task.Id);

                        InteropMarshal.FinalReleaseComObject(ref newOutlookTask);
                    }
                    catch (Exception e)
                    {
                        CommunicationManager.CheckOutlookAccessExceptions(e);

                        ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new SystemException(task.GenerateAdditionalInfo(), e), i));
                        // When the aggregator is not collecting, the error is written to the log
                        // file straight away.
                        if (!ExceptionAgregator.Initialized)
                            Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, e, task.GenerateAdditionalInfo());

                        TrayMessageWindow.Instance.AddTaskMessage(
                                String.Format("cant-add-outlook-task-subject-see-errors-logs-for-details".Translate(), task.Subject));
                        // The fifth failure throws and ends the batch, so tasks after it are not
                        // added. For example, failures on tasks 2, 4, 6, 8 and 9 stop the loop
                        // inside task 9.
                        if (++nErrors >= 5)
                            throw new Exception("Too many errors when adding outlook task");
                    }
                }

                // After the loop, collected errors go into one combined log entry sized by the
                // task count; with no errors the aggregator is reset.
                if (ExceptionAgregator.Count > 0)
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, new OutlookAddItemsException(ExceptionAgregator.GetComplexEventLog(tasks.Count)));
                else
                    ExceptionAgregator.Reset();

                InteropMarshal.FinalReleaseComObject(ref calendarItems);
                InteropMarshal.FinalReleaseComObject(ref folder);
            }
            else
            {
                // Releases whatever was obtained before reporting the missing folder.
                InteropMarshal.FinalReleaseComObject(ref calendarItems);
                InteropMarshal.FinalReleaseComObject(ref folder);

                throw new Exception(string.Format("No such task folder \"{0}\" in Outlook", outlookTaskFolder.Title));
            }
        }

        public void DeleteTasks(IEnumerable<GeneralTask> tasks)
        {
            LogCurrentState("deleting-tasks-from-outlook".Translate());

            // Enumerates tasks twice, once for the count and once for the loop.
            int nTasksCount = tasks.Count(), nCounter = 0;
            foreach (GeneralTask task in tasks)
            {
                // Tasks from other sources are skipped, but they still advance the progress
                // counter.
                if (task.Type == Constants.ItemSourceType.Outlook)
                {
                    // A null result (not found, or a logged COM error) means nothing is deleted.
                    OutlookInterop.TaskItem outlookTask = GetTaskById(task.Id);
                    if (outlookTask != null)
                        outlookTask.Delete();

                    InteropMarshal.FinalReleaseComObject(ref outlookTask);
                }

                // Progress is logged before the increment, so it appears at 0, 50, 100 and so on
                // out of the total.
                if (nCounter % 50 == 0)
                    LogCurrentState(string.Format("deleting-tasks-from-outlook-0-1".Translate(), nCounter, nTasksCount));

                ++nCounter;
            }
        }

        public OutlookInterop.TaskItem GetTaskById(string entryId)
        {
            OutlookInterop.TaskItem taskItem = null;
            if (Outlook != null)
            {
                try
                {
                    // A COM error here is logged to the default log location, and the method
                    // returns null.
                    taskItem = OutlookApplication.Instance.GetItemFromID(entryId);
                }
                catch (COMException e)
                {
                    CommunicationManager.CheckOutlookAccessExceptions(e);

                    Utility.WriteExceptionLogFile(e);
                    taskItem = null;
                }
            }

            return taskItem;
        }


        internal OutlookInterop.TaskItem GetTask(string filePath)
        {
            OutlookInterop.TaskItem newTask = null;
            // A missing file gives null; otherwise Outlook creates a new task item from the
            // template file.
            if (!File.Exists(filePath))
                return null;

            newTask = (OutlookInterop.TaskItem)OutlookApplication.Instance.Outlook.CreateItemFromTemplate(filePath);
            return newTask;
        }

        public void UpdateTask(GeneralTask task, OutlookInterop.Folder folder)
        {
            if (task.Type == Constants.ItemSourceType.Outlook)
            {
                // Only Outlook-sourced tasks are looked up, and the search is limited to the given
                // folder.
                OutlookInterop.TaskItem taskItem = GetItemById(task.Id, folder);
                if (taskItem != null)
                {
                    try
                    {
                        task.Update(taskItem);
                        taskItem.Save();
                    }
                    catch (Exception e)
                    {
                        // The error is logged and a tray message is shown, but nothing is
                        // rethrown, so the caller goes on to the next task.
                        CommunicationManager.CheckOutlookAccessExceptions(e);

                        const string msg = "Updating appointment's properties failed";
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, new Exception(msg, e));
                        TrayMessageWindow.Instance.AddContactMessage(
                                        string.Format("saving-appointment-to-outlook-failed-please-see-errors-log-for-more-details".Translate(), task.Subject));
                    }
                }

                // Runs whether or not the item was found or saved.
                InteropMarshal.FinalReleaseComObject(ref taskItem);
            }
        }
    }
}
