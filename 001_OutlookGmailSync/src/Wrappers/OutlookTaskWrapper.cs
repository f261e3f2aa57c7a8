/*
 * Connects an Outlook task folder with the sync engine's GeneralTask model, building on a shared
 * base wrapper that it feeds through overrides. A folder is resolved by entry id, and when
 * requested a GeneralTasksList is built with LoadItems as its loader. LoadItems either runs a
 * date-restricted query or scans the whole collection, and each item becomes a GeneralTask in
 * ProcessOutlookItem, enriched with Extended MAPI data when a profile connection exists.
 * Write-back methods add, update and delete Outlook tasks from GeneralTask data and release the
 * COM items they create or look up. Settings is set in the constructor and supplies the log folder
 * used on nearly every error path.
 */
namespace OutlookGmailSync.Wrappers
{
    using OutlookGmailSync.Core;
    using OutlookGmailSync.Core.Tasks;
    using OutlookGmailSync.Managers;
    using Shared.Constants;
    using Shared.Core;
    using Shared.ExtMAPI;
    using Shared.Extensions;
    using Shared.Managers;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Tray.Message;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using TaskStruct = Shared.ExtMAPI.ExtMAPIWrapper.TaskStruct;

    public class OutlookTaskWrapper : BaseOutlookWrapper<Outlook.TaskItem, GeneralTask, TaskStruct>
    {
        /// <summary>
        /// Quoted DASL property names for a task's completion date and its completion flag. Both
        /// are used only in the date filter that LoadItems builds.
        /// </summary>
        private const string DaslTaskDateCompletedName = "\"http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/810F0040\"";
        private const string DaslTaskCompleteName = "\"http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811C000B\"";

        protected override string LoadingFromCollectionTitle => "obtain-outlook-task-items-using".Translate();

        protected override string ParsingOutlookItemsTitle01 => "parsing-outlook-tasks-0-1".Translate();

        /// <summary>
        /// Turns the two-placeholder title into a one-placeholder one by renaming "{1}" to "{0}",
        /// so a template "{0}/{1}" becomes "{0}/{0}".
        /// </summary>
        protected override string ParsingOutlookItemsTitle00 => ParsingOutlookItemsTitle01.Translate().Replace("{1}", "{0}");

        /// <summary>
        /// When true, will check item's CreationTime, ModificationTime, and LastModificationTime
        /// when loading items from collection
        /// </summary>
        public bool FilterItemsByDate
        {
            get;
            set;
        }

        /// <summary>
        /// A non-null filterItemsByDate overrides the saved setting, and null falls back to
        /// settings.FilterTasksByDate.
        /// </summary>
        public OutlookTaskWrapper(SyncSettings settings, bool? filterItemsByDate = null)
        {
            Settings = settings;
            FilterItemsByDate = filterItemsByDate ?? settings.FilterTasksByDate;
        }

        /// <summary>
        /// Returns null when Outlook is not running, when the folder is missing or sits in a
        /// store's Deleted Items, or when lookup raises a COM or argument error. With fLoadEvents
        /// false, a found folder still sets TasksInitialized and the folder fields but null is
        /// returned, which suits callers that only need FolderID, FolderName or FolderPath.
        /// </summary>
        public GeneralTasksList InitializeGeneralTasksListById(string entryId, bool fLoadEvents)
        {
            GeneralTasksList googleTasksList = null;
            // Reset first so that a failed lookup never leaves an earlier true in place.
            TasksInitialized = false;
            Outlook.Folder outlookTasksFolder = null;
            string sErrorMessage = $"Outlook folder with id = \"{entryId}\" is not found.";
            if (OutlookApplication.Instance.Outlook != null)
            {
                try
                {
                    outlookTasksFolder = OutlookApplication.Instance.GetFolderFromID(entryId);
                    if (outlookTasksFolder != null)
                    {
                        // A folder in Deleted Items is treated as not found: it is logged with its
                        // path, null is returned, and the folder fields keep their previous
                        // values.
                        if (OutlookFolders.IsFolderInStoreDeletedItems(OutlookApplication.Instance.Outlook, OutlookApplication.Instance.CurrentSession, outlookTasksFolder))
                        {
                            Utility.WriteExceptionLogFile(
                                Settings.SettingsFolderPath,
                                new SystemException($"{sErrorMessage}{Environment.NewLine}{outlookTasksFolder.FolderPath}"));
                            return googleTasksList;
                        }

                        // Copied out as strings because the folder COM object is released in the
                        // finally block below.
                        FolderID = outlookTasksFolder.EntryID;
                        FolderName = outlookTasksFolder.Name;
                        FolderPath = outlookTasksFolder.FolderPath;
                        TasksInitialized = true;
                        if (fLoadEvents)
                        {
                            // LoadItems is handed to the list as the loader that fills it from
                            // this folder.
                            googleTasksList = new GeneralTasksList(outlookTasksFolder, LoadItems);
                        }
                    }
                    else
                    {
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, new Exception(sErrorMessage));
                    }
                }
                catch (Exception ex)
                {
                    // Only COM and argument failures are logged and turned into a null result. Any
                    // other exception propagates after the finally block releases the folder.
                    if (ex is COMException || ex is ArgumentException)
                    {
                        LogCurrentState("failed-to-obtain-outlook-tasks".Translate());
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex);
                        googleTasksList = null;
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on every path, including the early return for Deleted Items.
                    InteropMarshal.ReleaseComObject(ref outlookTasksFolder);
                }
            }

            return googleTasksList;
        }

        /// <summary>
        /// Fills generalCollection from tasksFolder. The base class chooses the obtain method. When
        /// a profile connection exists, Extended MAPI data for the whole folder is fetched once
        /// into a dictionary keyed by entry id, so ProcessOutlookItem can usually skip a per-item
        /// MAPI lookup.
        /// </summary>
        private void LoadItems(Outlook.Folder tasksFolder, GeneralTasksList generalCollection)
        {
            ObtainMethod method = default(ObtainMethod);
            bool loadInArchiveMode = false;

            InitializeLoadingParameters(ref method, ref loadInArchiveMode);

            Dictionary<string, TaskStruct> mapiDataByEntryId = null;
            if (ExtMAPIWrapper.ConnectedWithProfile)
            {
                mapiDataByEntryId = ExtMAPIWrapper.GetTaskInFolder((Outlook.MAPIFolder)tasksFolder, OutlookProfileName);
            }


            bool fLoaded = false;

            // The query path runs only for FindItems or RestrictItems with date filtering on.
            // Otherwise, or when LoadItemsByFind reports false, the full collection scan runs and
            // applies the date check per item in FilterOnLoadFromCollection.
            if (method == ObtainMethod.FindItems || method == ObtainMethod.RestrictItems)
            {
                if (FilterItemsByDate)
                {
                    DateTime firstDate = Settings.TasksFilterUtcDate;

                    // An upper bound a century past today leaves the range open-ended in practice,
                    // so only the lower bound restricts anything.
                    DateTime secondDate = DateTime.Now.Date.AddYears(100);

                    // Keeps tasks not marked complete, whatever their dates, plus completed tasks
                    // whose completion date falls in [firstDate, secondDate). A task completed
                    // before the filter date is excluded.
                    string sDaslTaskDateCompletedFilter =
                        $"@SQL= {DaslTaskCompleteName} = 0 OR ({DaslTaskDateCompletedName} >= '{firstDate.FormatForFind()}'" +
                        $" AND {DaslTaskDateCompletedName} < '{secondDate.FormatForFind()}')";

                    // Passes a LastModificationTime condition template along with the DASL
                    // completion filter and the prefetched MAPI data.
                    fLoaded = LoadItemsByFind(tasksFolder, generalCollection, "[LastModificationTime] > '{0}'",
                        new List<string> { sDaslTaskDateCompletedFilter }, mapiDataByEntryId);
                }
            }

            if (!fLoaded)
            {
                LoadItemsFromCollection(tasksFolder, generalCollection, mapiDataByEntryId);
            }

            // The prefetched dictionary is emptied and dropped once loading ends.
            mapiDataByEntryId?.Clear();
            mapiDataByEntryId = null;
        }

        /// <summary>
        /// Returning true skips the item. This happens only when date filtering is on and
        /// GeneralTask.SkipTaskByDate rejects the task against the filter date. corruptedCount is
        /// left untouched.
        /// </summary>
        protected override bool FilterOnLoadFromCollection(
            GeneralCollection<GeneralTask> generalCalendar, Outlook.TaskItem outlookItem, ref int corruptedCount)
        {
            if (FilterItemsByDate && GeneralTask.SkipTaskByDate(outlookItem, Settings.TasksFilterUtcDate))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts one item and returns the creation exception on failure, or null on success. A
        /// null item returns null and adds nothing.
        /// </summary>
        protected override Exception ProcessOutlookItem(
            object outlookItem,
            GeneralCollection<GeneralTask> generalCollection,
            ref int nCorruptedCount,
            Dictionary<string, TaskStruct> mapiDataByEntryId = null,
            bool fWriteExceptionToFile = true)
        {
            Outlook.TaskItem outlookTask = (Outlook.TaskItem)outlookItem;
            if (outlookTask == null)
            {
                return null;
            }

            string entryId = outlookTask.EntryID;

            // A null dictionary is replaced with an empty one so the lookup below needs no null
            // check.
            mapiDataByEntryId = mapiDataByEntryId ?? new Dictionary<string, TaskStruct>();

            Exception lastSafeCreateException = null;
            TaskStruct? mapiData = null;
            if (mapiDataByEntryId.ContainsKey(entryId))
            {
                mapiData = mapiDataByEntryId[entryId];
            }

            // When the prefetch has no entry for this item, its MAPI data is fetched individually.
            // Without a profile connection, mapiData stays null and is passed to the constructor
            // as is.
            if (mapiData == null)
            {
                if (ExtMAPIWrapper.ConnectedWithProfile)
                {
                    mapiData = ExtMAPIWrapper.GetTaskDataByID(outlookTask, OutlookProfileName);
                }
            }

            // SafeCreate builds the GeneralTask from the item and its MAPI data. On failure it
            // yields null and the error is read from Utility.LastSafeCreateException. A log folder
            // is passed only when fWriteExceptionToFile is true.
            var generalTask =
                Utility.SafeCreate<GeneralTask>(
                    new object[] { outlookTask, mapiData }, fWriteExceptionToFile ? Settings.SettingsFolderPath : null);

            if (generalTask != null)
            {
                generalCollection.Items.Add(generalTask);
            }
            else
            {
                lastSafeCreateException = Utility.LastSafeCreateException;
                // Cleared so that a later failure cannot report this exception again.
                Utility.LastSafeCreateException = null;

                nCorruptedCount++;

                // Tray notices cover only the first six failures counted by the shared counter.
                // The seventh failure raises the count to 7 and shows nothing. The subject falls
                // back to empty if reading it throws.
                if (nCorruptedCount < 7)
                {
                    var subject  = Utility.SafeGetValue(() => outlookTask.Subject, string.Empty);
                    TrayMessageWindow.Instance.AddTaskMessage(
                           string.Format("outlook-task-parsing-failed-subject-see-errors-logs-for-details".Translate(), subject));
                }

                // The entry id of every unparsed item is recorded alongside the successfully
                // parsed ones.
                generalCollection.FailedToParse.Add(entryId);
            }

            return lastSafeCreateException;
        }

        /// <summary>
        /// Creates one Outlook task per GeneralTask in the folder found by Id and StoreId. After
        /// each save, processAddedTask receives the new Outlook EntryID and the source task's Id,
        /// so callers can map one to the other.
        /// </summary>
        public void AddTasks(GeneralTasksList outlookTaskFolder, List<GeneralTask> tasks, System.Action<string, string> processAddedTask = null)
        {
            var folder = OutlookApplication.Instance.GetFolderFromID(outlookTaskFolder.Id, outlookTaskFolder.StoreId);
            Outlook.Items olFolderItems = null;
            if (folder != null)
            {
                olFolderItems = folder.Items;
            }

            // The release step is wrapped in an action so that both branches below share it.
            var actionFinally = new System.Action(() =>
                {
                    InteropMarshal.ReleaseComObject(ref olFolderItems);
                    InteropMarshal.ReleaseComObject(ref folder);
                });

            if (folder != null && olFolderItems != null)
            {
                int nTaskNumber = 0;
                int nErrorsCount = 0;

                foreach (GeneralTask task in tasks)
                {
                    nTaskNumber++;
                    Outlook.TaskItem newTask = null;
                    try
                    {
                        // Fields are copied by Update before Save, and EntryID is read only after
                        // the save.
                        newTask = (Outlook.TaskItem)olFolderItems.Add(Outlook.OlItemType.olTaskItem);

                        task.Update(newTask);
                        newTask.Save();
                        processAddedTask?.Invoke(newTask.EntryID, task.Id);
                    }
                    catch (Exception ex)
                    {
                        ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new SystemException(task.GenerateAdditionalInfo(), ex), nTaskNumber));

                        // Writes the log file directly only when the aggregator has not been
                        // initialized.
                        if (!ExceptionAgregator.Initialized)
                        {
                            Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, task.GenerateAdditionalInfo());
                        }

                        TrayMessageWindow.Instance.AddTaskMessage(string.Format(
                            "cant-add-outlook-task-subject-see-errors-logs-for-details".Translate(), task.Subject));
                        nErrorsCount++;

                        // lets stop errors bombing, just in case
                        if (nErrorsCount >= 5)
                        {
                            // The fifth failed task throws out of the loop. Tasks after it are not
                            // attempted, and tasks saved earlier stay in Outlook.
                            throw new Exception("Too many errors when adding outlook task");
                        }
                    }
                    finally
                    {
                        // Each new item is released on every iteration, including failed ones.
                        InteropMarshal.ReleaseComObject(ref newTask);
                    }
                }

                actionFinally();
            }
            else
            {
                actionFinally();
                throw new Exception($"No such task folder \"{outlookTaskFolder.Title}\" in Outlook");
            }
        }

        /// <summary>
        /// Deletes Outlook-sourced tasks by entry id. Other sources are skipped but still counted
        /// for progress, and ids that no longer resolve are ignored. tasks is enumerated twice,
        /// once for the total and once for deletion.
        /// </summary>
        public void DeleteTasks(IEnumerable<GeneralTask> tasks)
        {
            LogCurrentState("deleting-tasks-from-outlook".Translate());
            int nTotal = tasks.Count();
            int nCurrent = 0;

            foreach (var toDelete in tasks)
            {
                if (toDelete.Type == ItemSourceType.Outlook)
                {
                    Outlook.TaskItem taskItem = GetTaskById(toDelete.Id);
                    if (taskItem != null)
                    {
                        taskItem.Delete();
                    }
                    InteropMarshal.ReleaseComObject(ref taskItem);
                }

                // Delete Status
                if (nCurrent % 50 == 0)
                {
                    // Progress is logged before the counter increments, so it appears on items 0,
                    // 50, 100 and so on. For 120 tasks, messages show 0, 50 and 100 of 120.
                    LogCurrentState(string.Format("deleting-tasks-from-outlook-0-1".Translate(),
                        nCurrent, nTotal));
                }
                nCurrent++;
            }
        }

        /// <summary>
        /// Returns null when Outlook is not running or the lookup throws a COMException, which is
        /// logged. Other exceptions propagate. The caller owns the returned item and must release
        /// it, as DeleteTasks does.
        /// </summary>
        public Outlook.TaskItem GetTaskById(string entryId)
        {
            Outlook.TaskItem outlookTask = null;

            if (OutlookApplication.Instance.Outlook != null)
            {
                try
                {
                    outlookTask = OutlookApplication.Instance.GetItemFromID(entryId);
                }
                catch (COMException ex)
                {
                    Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex);
                    outlookTask = null;
                }
            }

            return outlookTask;
        }

        /// <summary>
        /// Returns null for a missing file. Otherwise it creates a new task item from the template
        /// file via Outlook's CreateItemFromTemplate.
        /// </summary>
        internal Outlook.TaskItem GetTask(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            return (Outlook.TaskItem)OutlookApplication.Instance.Outlook.CreateItemFromTemplate(filePath);
        }

        /// <summary>
        /// Acts only on Outlook-sourced tasks and looks the item up in the given folder. Update or
        /// save failures are logged and reported to the tray instead of thrown. The item is
        /// released whether or not it was found.
        /// </summary>
        public void UpdateTask(GeneralTask task, Outlook.Folder folder)
        {
            if (task.Type == ItemSourceType.Outlook)
            {
                Outlook.TaskItem outlookTask = GetItemById(task.Id, folder);

                if (outlookTask != null)
                {
                    try
                    {
                        task.Update(outlookTask);
                        outlookTask.Save();
                    }
                    catch (Exception ex)
                    {
                        var e = new Exception("Updating appointment's properties failed", ex);
                        Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, e);
                        TrayMessageWindow.Instance.AddContactMessage(
                            string.Format("saving-appointment-to-outlook-failed-please-see-errors-log-for-more-details".Translate(),
                                task.Subject));
                    }
                }

                InteropMarshal.ReleaseComObject(ref outlookTask);
            }
        }
    }
}
