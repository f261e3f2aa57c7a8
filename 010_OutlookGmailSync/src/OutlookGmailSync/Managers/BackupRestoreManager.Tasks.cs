/*
 * Backs up Outlook tasks folders as zips of per-task .oft templates, and merges such a zip back
 * into one folder. Export loops over the given folder ids, and each folder gets its own temp
 * cleaning, a progress run from 0 to 100 and its own callbacks. Import parses every file into a
 * GeneralTask and loads the target folder. It pairs each folder task with the first backup task of
 * the same subject, merges and saves the pairs whose content differs, and adds the unpaired backup
 * tasks. Both hand this manager's cancel check to the task wrapper first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Wrappers;
using Shared.Core;
using Shared.Extensions;
using Shared.Managers;
using Outlook = Microsoft.Office.Interop.Outlook;
using TaskStruct = Shared.ExtMAPI.ExtMAPIWrapper.TaskStruct;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Task backups (written after 001's): each task of an Outlook tasks folder saved as a
    /// template (.oft) in a zip, and such a zip merged back into a folder.
    /// </summary>
    public partial class BackupRestoreManager
    {
        /// <summary>
        /// Outlook access for the task operations. The calendar constructor leaves this field
        /// unset.
        /// </summary>
        private OutlookTaskWrapper mOutlookTaskWrapper;

        /// <summary>
        /// Shares mSettings with the calendar side. As there, ActionCanceled defaults to a check
        /// that never cancels.
        /// </summary>
        public BackupRestoreManager(OutlookTaskWrapper wrapper, SyncSettings settings)
        {
            mOutlookTaskWrapper = wrapper;
            mSettings = settings;
            ActionCanceled = () => { return false; };
        }

        /// <summary>
        /// A path without an extension is a folder: each tasks folder then gets its own
        /// "tasks_backup_[folder]_[date].zip" in it.
        /// </summary>
        public void ExportTasks(string folderOrFileName, IList<string> folderIds, string additionalKey = null)
        {
            // The date string is computed once per call, so every zip of one call carries the same
            // date.
            string backupDate = DateTime.Now.Date.ToString("dd.MM.yyyy");
            // Any extension, not only .zip, makes the path count as a single output file.
            bool isFolderPath = !Path.HasExtension(folderOrFileName);

            foreach (string folderId in folderIds)
            {
                string zipFileName = folderOrFileName;
                if (isFolderPath)
                {
                    // CreateDirectory does nothing when the folder already exists, so repeating it
                    // for each folder id is a no-op after the first.
                    Directory.CreateDirectory(folderOrFileName);
                    var folder = BaseOutlookWrapper<Outlook.TaskItem, GeneralTask, TaskStruct>.GetCurrentOutlookFolder(folderId, Outlook.OlDefaultFolders.olFolderTasks);
                    // The zip name uses the folder's name together with its store's name. With
                    // additionalKey "auto", the name ends in "_(auto).zip".
                    string defFolderName = OutlookFolders.GetFolderNameWithStorageName(folder.Application, folder);
                    zipFileName = Path.Combine(folderOrFileName, string.Format("tasks_backup_{0}_{1}{2}.zip", defFolderName, backupDate,
                        string.IsNullOrEmpty(additionalKey) ? "" : string.Format("_({0})", additionalKey)));
                }
                Profiler profiler = new Profiler();
                SendCallback(string.Format("{1} \"{0}\"", zipFileName, "Export to".Translate()));

                // Handing the check to the wrapper lets it see the same cancel request as this
                // manager.
                mOutlookTaskWrapper.ActionCanceled = ActionCanceled;
                LogCurrentState(0, "Cleaning temp folder".Translate());
                string folderName = "ExportTasks";
                // The temp folder is cleared once per folder id. Each zip still takes only the
                // paths in its own tasksFiles list.
                FileManager.CleanTempFolder(folderName);

                List<string> tasksFiles = new List<string>();
                mOutlookTaskWrapper.DoActionForAllItems((task, currentIdx, totalCount) =>
                {
                    try
                    {
                        string saveAs = FileManager.GetTempFileName(folderName) + ".oft";
                        task.SaveAs(saveAs, Outlook.OlSaveAsType.olTemplate);
                        tasksFiles.Add(saveAs);
                    }
                    catch (Exception ex)
                    {
                        // A task that can't be saved is logged and left out (001 asks whether to go on).
                        Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, ex);
                        AddErrorDetail(string.Format("failed-to-export-task".Translate() + ": {0}", task.Subject), ex.StackTrace);
                    }
                    // Progress advances whether or not the save worked. In integer arithmetic,
                    // task 1 of 3 gives 30 and task 2 of 3 gives 60.
                    LogCurrentState(90 * currentIdx / totalCount, string.Format("{2} Outlook {3} {0}/{1}", currentIdx, totalCount, "Exporting".Translate(), "tasks".Translate()));
                }, folderId);

                LogCurrentState(90, "Zipping files".Translate());
                ZipManager.CreateZip(zipFileName, tasksFiles);

                LogCurrentState(95, "Cleaning temp folder".Translate());
                FileManager.CleanTempFolder(folderName);
                // Completeness reaches 100 once per folder, so with several folders progress
                // starts again from 0 for the next one.
                SetCompletness(100);

                // The count is of templates actually saved, so tasks that failed are not included.
                SendCallback("exported".Translate(), tasksFiles.Count);
                SendTotalTimeCallback(profiler);
                SendCallback("Export is finished".Translate());
            }
        }

        /// <summary>
        /// Merges a backup into the folder: a task with the subject of one already there is merged
        /// into it (by the merge rules), the others are added.
        /// </summary>
        public void ImportTasks(string fileName, string folderId)
        {
            // The folder is looked up by entry id alone, with no store id. It is the folder each
            // changed task is saved into.
            Outlook.Folder targetFolder = OutlookApplication.Instance.GetFolderFromID(folderId);

            Profiler profiler = new Profiler();
            SendCallback(string.Format("{1} \"{0}\"", fileName, "Import tasks from".Translate()));

            mOutlookTaskWrapper.ActionCanceled = ActionCanceled;
            string folderName = "ImportTasks";
            LogCurrentState(0, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);

            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
            SetCompletness(10);
            List<string> tasksFiles = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));

            int idx = 1;
            List<GeneralTask> currentTasks = new List<GeneralTask>();
            foreach (string file in tasksFiles)
            {
                // The task is only read from its file, never saved as it is.
                Outlook.TaskItem task = mOutlookTaskWrapper.GetTask(file);
                // A file GetTask cannot open is skipped without a message, and it still advances
                // idx.
                if (task != null)
                {
                    // Built without MAPI data, so the body is read from the item itself. The
                    // GeneralTask keeps copies of the values after the COM item is released.
                    currentTasks.Add(new GeneralTask(task));
                }
                // The item is released right after its values are copied, whether it was read or
                // not.
                InteropMarshal.FinalReleaseComObject(ref task);
                LogCurrentState(string.Format("{2} {3} {0}/{1}", idx, tasksFiles.Count, "importing".Translate(), "tasks".Translate()));
                // Cancelling here returns before the folder is loaded or changed.
                if (ActionCanceled())
                    return;
                idx++;
            }

            SetCompletness(30);
            GeneralTasksList generalTaskList = mOutlookTaskWrapper.InitializeGeneralTasksListById(folderId, true);
            List<GeneralTask> outlookTasks = generalTaskList.Tasks;
            SetCompletness(50);

            idx = 1;
            int updateCounter = 0;
            foreach (GeneralTask currentTask in outlookTasks)
            {
                // Each backup task pairs with one folder task at most.
                GeneralTask taskFromOld = currentTasks.FirstOrDefault(x => x.WeakEquals(currentTask));
                // Pairing is by subject alone. Among several backup tasks with one subject, the
                // first in file order is used.
                if (taskFromOld != null)
                {
                    // Equals compares subject, body, due date and completion only. A task that
                    // differs only in its start or completion date is treated as unchanged and is
                    // not saved.
                    if (!currentTask.Equals(taskFromOld))
                    {
                        // The backup's task takes the Google side of the merge, as in 001.
                        taskFromOld.Type = Shared.Constants.ItemSourceType.ItemTypeGoogle;
                        // With the backup task as google and the folder task as outlook,
                        // MergeRulesManager picks subject, body, due date, completion and
                        // completion date by its rules and the two change times. Merge then writes
                        // the picks into both tasks.
                        taskFromOld.Merge(currentTask);
                        taskFromOld.Type = Shared.Constants.ItemSourceType.ItemTypeOutlook;

                        // Only the folder task is saved. It carries the merged values together
                        // with its own entry id.
                        mOutlookTaskWrapper.UpdateTask(currentTask, targetFolder);
                        updateCounter++;
                    }
                    // Taking the paired backup task out keeps it from pairing a second time and
                    // from being added below.
                    currentTasks.Remove(taskFromOld);
                }

                LogCurrentState(string.Format("{2} Outlook {3} {0}/{1}", idx, outlookTasks.Count, "Updating".Translate(), "tasks".Translate()));
                // Cancelling here keeps the updates already saved and adds no tasks.
                if (ActionCanceled())
                    return;
                idx++;
            }

            SetCompletness(70);
            // Backup tasks that matched no subject in the folder are added to it as new tasks.
            if (currentTasks.Count > 0)
            {
                mOutlookTaskWrapper.AddTasks(generalTaskList, currentTasks, null);
            }

            LogCurrentState(95, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);
            SetCompletness(100);

            // currentTasks now holds only the tasks that were added, so its count is the added
            // total.
            SendCallback("added to Outlook".Translate(), currentTasks.Count);
            SendCallback("updated".Translate(), updateCounter);
            SendTotalTimeCallback(profiler);
            SendCallback("Import is finished".Translate());
        }
    }
}
