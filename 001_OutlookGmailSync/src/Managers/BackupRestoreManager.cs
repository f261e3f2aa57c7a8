/*
 * Backs up and restores Outlook contacts, calendar appointments and tasks as zip archives that
 * hold one file per item. Each constructor takes one kind of wrapper, or a list of contact
 * wrappers, together with the shared SyncSettings, and each public method returns at once unless
 * the matching wrapper was supplied. Exports walk the items through the wrapper, save each one as
 * a .msg, .ics or .oft file in a named temp folder, zip those files and then clean the folder.
 * Imports extract an archive into a temp folder and load each file back as a general item. Each
 * loaded item is matched against the target folder's current items, changed matches are merged and
 * updated, and the unmatched rest are added. Progress, cancellation and result messages go through
 * the Logger base members and the ActionCanceled delegate, which is handed to the wrapper before
 * each run.
 */
using CalendarAPI;
using OutlookGmailSync.Core;
using OutlookGmailSync.Core.Exceptions;
using OutlookGmailSync.Core.Tasks;
using OutlookGmailSync.Forms;
using OutlookGmailSync.Wrappers;
using Shared.Core;
using Shared.Extensions;
using Shared.Managers;
using Shared.Upgrade;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Tray.Message;
using WPFControls.Dialogs;

namespace OutlookGmailSync.Managers
{
    public partial class BackupRestoreManager : Logger
    {
        #region Events
        /// <summary>
        /// Polled between items: when it returns true, an import loop returns at once without
        /// cleanup or completion messages. Init installs a delegate that always returns false, so
        /// callers replace it after construction to make cancelling possible.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }
        #endregion /* Events */

        #region Fields
        /// <summary>
        /// Contact wrapper used by ImportContacts. ExportContacts points it at each wrapper of the
        /// list in turn, so after an export it holds the last wrapper processed.
        /// </summary>
        private OutlookWrapper mOutlookWrapper = null;
        /// <summary>
        /// Set by the list constructor; ExportContacts also fills it with the single wrapper so
        /// that both cases share one loop.
        /// </summary>
        private List<OutlookWrapper> mOutlookWrappers = null;
        private OutlookCalendarWrapper mOutlookCalendarWrapper = null;
        /// <summary>
        /// Shared with the caller and mutated here: Init clears the contact filters, and a failed
        /// RDO setup switches UseRDO off for every later operation that uses the same object.
        /// </summary>
        private SyncSettings mSettings = null;
        #endregion /* Fields */

        #region Constructor
        /// <summary>
        /// The wrapper's LogCurrentStateAction is pointed at this logger, so progress the wrapper
        /// reports while loading or saving items appears alongside the manager's own progress.
        /// </summary>
        public BackupRestoreManager(OutlookTaskWrapper wrapper, SyncSettings settings)
        {
            mOutlookTaskWrapper = wrapper;
            mSettings = settings;
            mOutlookTaskWrapper.LogCurrentStateAction = LogCurrentStateAction;
            Init();
        }

        public BackupRestoreManager(OutlookWrapper wrapper, SyncSettings settings)
        {
            mOutlookWrapper = wrapper;
            mSettings = settings;
            mOutlookWrapper.LogCurrentStateAction = LogCurrentStateAction;
            Init();
        }

        /// <summary>
        /// Unlike the other constructors, this one does not hook LogCurrentStateAction on the
        /// listed wrappers.
        /// </summary>
        public BackupRestoreManager(List<OutlookWrapper> wrappers, SyncSettings settings)
        {
            mOutlookWrappers = wrappers;
            mSettings = settings;
            Init();
        }

        public BackupRestoreManager(OutlookCalendarWrapper wrapper, SyncSettings settings)
        {
            mOutlookCalendarWrapper = wrapper;
            mSettings = settings;
            mOutlookCalendarWrapper.LogCurrentStateAction = LogCurrentStateAction;
            Init();
        }

        /// <summary>
        /// Called by every constructor. It turns off email and phone filtering on the shared
        /// settings so that contact loading is not narrowed by those filters.
        /// </summary>
        private void Init()
        {
            mSettings.FilterContactsByEmail = false;
            mSettings.FilterContactsByPhone = false;
            ActionCanceled = () => { return false; };
        }

        #endregion /* Constructor */

        /// <summary>
        /// Restores a contacts archive into the folder with the given id. Backup contacts are
        /// paired with existing ones by relation scoring, pairs that differ are merged and the
        /// Outlook contact is updated, and backup contacts left unpaired are added as new items.
        /// Only works with the single-wrapper constructor.
        /// </summary>
        public void ImportContacts(string fileName, string folderId)
        {
            if (mOutlookWrapper == null)
                return;

            // If RDO setup fails for this folder, UseRDO is cleared, and the next check then takes
            // the Outlook object model path. Both checks read the flag after that possible change,
            // so exactly one kind of folder initialisation runs.
            if (mSettings.UseRDO)
            {
                string storeId = RedemptionWrapper.Instance().GetStoreIdByFolderId(folderId);

                if (!mOutlookWrapper.TryInitRdoContactsFolder(mSettings, folderId, storeId: storeId))
                {
                    mSettings.UseRDO = false;
                }
            }

            if (!mSettings.UseRDO)
            {
                mOutlookWrapper.IntitContactsFolder(folderId);
            }

            Profiler profiler = new Profiler();

            // The translated label is format argument 1 and the path is argument 0, so the message
            // reads as the label followed by the quoted file name.
            SendCallback(string.Format("{1} \"{0}\"", fileName, "Import from".Translate()));

            // Gives the wrapper the same cancel delegate so that its own item loops can stop as
            // well.
            mOutlookWrapper.ActionCanceled = ActionCanceled;

            string folderName = "ImportContacts";

            // The temp folder is emptied first so that files left over from an earlier or
            // cancelled run are not read back as part of this archive.
            LogCurrentState(0, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);

            LogCurrentState(0, "Extracting Outlook items...");
            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));

            LogCurrentState(0, "Obtaining Outlook collection...");
            SetCompletness(10);
            // Every extracted file is treated as a contact. Files that do not load (null) are
            // skipped without being counted.
            List<string> contactsFiles = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));

            int idx = 1;
            List<GeneralContact> currentContacts = new List<GeneralContact>();
            foreach (string file in contactsFiles)
            {
                // Dynamic because the item is either an RDO message or an Outlook object-model
                // contact, depending on UseRDO.
                dynamic contact = null;
                if (mSettings.UseRDO)
                {
                    contact = RedemptionWrapper.Instance().GetMessageFromMsgFile(file);
                }
                else
                {
                    contact = mOutlookWrapper.GetContact(file);
                }
                if (contact != null)
                {
                    GeneralContact gc = new GeneralContact(contact);

                    // Each backup contact receives the wrapper's picture hash and last-update
                    // tables, the same ones for all contacts.
                    gc.PicturesOldHash = mOutlookWrapper.PictureHashes;
                    gc.PicturesOldLastUpdates = mOutlookWrapper.PictureLastUpdates;
                    currentContacts.Add(gc);
                }

                // Released on every pass, including when loading returned null, and before the
                // cancel check, so a cancel does not leave the current COM item held.
                InteropMarshal.FinalReleaseComObject(ref contact);

                LogCurrentState(string.Format("{2} {3} {0}/{1}", idx, contactsFiles.Count, "Importing".Translate(), "contacts".Translate()));
                // Returning here leaves the extracted files in the temp folder; the next run
                // cleans them up at its start.
                if (ActionCanceled())
                    return;
                idx++;
            }

            SetCompletness(30);
            List<string> contactsEmails = new List<string>();
            HashSet<string> contactsPhones = new HashSet<string>();
            // Loads the contacts currently in the target folder. The phone set is filled as a side
            // result and cleared at once because only the contact list is needed here.
            List<GeneralContact> outlookContacts = mOutlookWrapper.GetContacts(ref contactsEmails, ref contactsPhones);
            contactsPhones.Clear();//particulary clear memory
            SetCompletness(50);

            #region Find relations
            // Links each Outlook contact to its candidate backup contacts and their similarity
            // scores. This is what GetTheMostSimilarRelatedContact reads below.
            GeneralContact.AddRelations(outlookContacts, currentContacts);
            #endregion /* Find relations */

            #region Update related and possible
            idx = 1;
            int updateCounter = 0;

            // One Items collection is used for every update and add that follows, and it is
            // released once both loops have finished.
            var folderItems = mOutlookWrapper.GetCurrentContactsFolder().Items;//the same used for all contacts
            // The RDO items are passed to UpdateContact only when RDO is active; otherwise null is
            // passed.
            Redemption.RDOItems rdoFolderItems = (mSettings.UseRDO) ? folderItems : null;

            // Outlook contacts with the highest ScoreByProperty go first, so the strongest pairs
            // claim their backup partners before weaker ones. Once a pair is made, both sides are
            // removed from the other candidates' relations, so later contacts no longer see them.
            foreach (var outlookContact in outlookContacts.OrderByDescending(x => x.Relations.CompareInfo.ScoreByProperty))
            {
                GeneralContact relatedToOutlookContact = outlookContact.GetTheMostSimilarRelatedContact();

                if (relatedToOutlookContact != null)
                {
                    SyncContactsManager.RemoveContactFromRelations(currentContacts, outlookContact);
                    SyncContactsManager.RemoveContactFromRelations(outlookContacts, relatedToOutlookContact);

                    // A pair that is already equal is not written, but the backup contact is still
                    // removed below so it is not added again as a duplicate.
                    if (!outlookContact.Equals(relatedToOutlookContact))
                    {
                        relatedToOutlookContact.Type = Shared.Constants.ContactType.Google;//preserve this old logic

                        // Merge is called on the backup contact with the Outlook contact as its
                        // argument. The Outlook-side contact is then the one passed to
                        // UpdateContact and saved.
                        relatedToOutlookContact.Merge(outlookContact);

                        relatedToOutlookContact.Type = Shared.Constants.ContactType.Google;//preserve this old logic

                        mOutlookWrapper.UpdateContact(outlookContact, rdoFolderItems: rdoFolderItems);
                        updateCounter++;
                    }
                    // After this loop, currentContacts holds only the backup contacts that found
                    // no partner. Those are the ones the add step creates.
                    currentContacts.Remove(relatedToOutlookContact);
                }

                if (outlookContacts.Count > 0)
                    LogCurrentState(string.Format("{2} Outlook {3} {0}/{1}", idx, outlookContacts.Count, "Updating".Translate(), "items".Translate()));
                if (ActionCanceled())
                    return;
                idx++;
            }
            #endregion /*Update related and possible */
            SetCompletness(70);

            #region Add missing
            int addedCounter = 0;
            // Each unpaired backup contact is created as a new item in the same folder collection
            // that the update loop used.
            foreach (GeneralContact currentContact in currentContacts)
            {
                bool isPhoto = false;
                currentContact.Type = Shared.Constants.ContactType.Google;//preserve this old logic

                mOutlookWrapper.AddContact(currentContact, folderItems, null, out isPhoto);
                addedCounter++;
                // The position shown is the running add count, so the last message reads N/N when
                // every remaining contact has been added.
                LogCurrentState(string.Format("{2} Outlook {3} {0}/{1}", addedCounter, currentContacts.Count, "Adding".Translate(), "items".Translate()));
                if (ActionCanceled())
                    return;
            }
            #endregion /* Add missing */
            // Releases the shared folder items only after both the update loop and the add loop
            // have finished with them.
            InteropMarshal.ReleaseComObject(ref folderItems, true, true);

            LogCurrentState(95, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);
            SetCompletness(100);

            // Result messages are sent only for non-zero counts, so an import where nothing
            // changed reports only the time and the finish message.
            if (addedCounter > 0)
                SendCallback(string.Format("{0} {1} {2} ({3} Outlook)", addedCounter, "items".Translate(), "added to".Translate(), "to".Translate()));

            if (updateCounter > 0)
                SendCallback(string.Format("{0} {1} {2}", updateCounter, "items".Translate(), "updated".Translate()));

            SendTotalTimeCallback(profiler);
            SendCallback("Import is finished".Translate());

            // Reached only when the import runs to the end; an early guard return or a cancel
            // shows no dialog.
            ParentInvoke(() => { SimpleDialog.ShowInfo("import-is-finished".Translate()); });
        }

        /// <summary>
        /// Writes one zip per contact wrapper. A path without an extension is treated as a folder,
        /// and a name is generated for each archive inside it. A path with an extension is used as
        /// the archive path itself, so every wrapper in a list writes to that same path.
        /// </summary>
        public void ExportContacts(string folderOrFileName, string additionalKey = null)
        {
            if (mOutlookWrapper == null && mOutlookWrappers == null)
            {
                return;
            }

            // For example, a path ending in "\Backups" counts as a folder, while one ending in
            // "\Backups\c.zip" counts as a file. A folder whose name contains a dot is therefore
            // treated as a file.
            bool isFolderPath = !Path.HasExtension(folderOrFileName);

            // Keeps the original folder because folderOrFileName is replaced by each generated
            // archive path inside the loop.
            string backupFolderPath = folderOrFileName;

            if (mOutlookWrapper != null)
            {
                mOutlookWrappers = new List<OutlookWrapper>() { mOutlookWrapper };
            }

            // Computed once as two-digit day, two-digit month and four-digit year joined by dots,
            // so every archive from one call carries the same date.
            string backupDate = DateTime.Now.Date.ToString("dd.MM.yyyy");

            foreach (OutlookWrapper outlookWrapper in mOutlookWrappers)
            {
                mOutlookWrapper = outlookWrapper;

                if (mSettings.UseRDO)
                {
                    // RDO setup is tried for each wrapper's own FolderIdToInit. One failure clears
                    // UseRDO, so the remaining wrappers use the object model as well.
                    string storeId = RedemptionWrapper.Instance().GetStoreIdByFolderId(mOutlookWrapper.FolderIdToInit);

                    if (!mOutlookWrapper.TryInitRdoContactsFolder(mSettings, mOutlookWrapper.FolderIdToInit, storeId: storeId))
                    {
                        mSettings.UseRDO = false;
                    }
                }

                if (!mSettings.UseRDO)
                {
                    mOutlookWrapper.IntitContactsFolder(mOutlookWrapper.FolderIdToInit);
                }

                Profiler profiler = new Profiler();

                if (isFolderPath)
                {
                    if (!Directory.Exists(backupFolderPath))
                    {
                        Directory.CreateDirectory(backupFolderPath);
                    }
                    string defFolderName = OutlookFolders.GetFolderNameWithStorageName(null, outlookWrapper.GetCurrentContactsFolder());
                    // For example, folder "D:\B", folder name "Contacts" and key "k" give
                    // "D:\B\contacts_backup_Contacts_<date>_(k).zip". With a null or empty key,
                    // the "_(k)" part is omitted.
                    folderOrFileName = string.Format("{2}\\contacts_backup_{0}_{1}{3}.zip", defFolderName, backupDate, backupFolderPath,
                        string.IsNullOrEmpty(additionalKey) ? "" : string.Format("_({0})", additionalKey));
                }

                SendCallback(string.Format("{1} \"{0}\"", folderOrFileName, "Export to".Translate()));

                mOutlookWrapper.ActionCanceled = ActionCanceled;

                LogCurrentState(0, "Cleaning temp folder".Translate());
                string folderName = "ExportContacts";
                FileManager.CleanTempFolder(folderName);

                List<string> contactsFiles = new List<string>();
                int totalAdded = 0;
                // Each contact is saved as a Unicode .msg file under a fresh temp name. Only files
                // that exist after SaveAs are zipped and counted.
                mOutlookWrapper.DoActionForAllContacts((contact, currentIdx, totalCount) =>
                {
                    string saveAs = FileManager.GetTempFileName(folderName) + ".msg";
                    contact.SaveAs(saveAs, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode);

                    if (File.Exists(saveAs))
                    {
                        contactsFiles.Add(saveAs);
                        totalAdded++;
                    }
                    // Maps the item position onto 0–90 percent, leaving the remainder for zipping
                    // and cleanup. Item 50 of 200 gives 90*50/200 = 22 after integer division.
                    // Multiplying before dividing matters, because 50/200 alone would already
                    // truncate to 0.
                    LogCurrentState(90 * (currentIdx) / totalCount, string.Format("{2} Outlook {3} {0}/{1}", currentIdx, totalCount, "Exporting".Translate(), "contacts".Translate()));
                    // The result is not checked here; stopping inside the loop relies on the
                    // wrapper, which received the same delegate above.
                    ActionCanceled();
                });

                LogCurrentState(90, "Zipping files".Translate());
                // The zip is built from the collected list, so it is created even when no contact
                // was saved.
                ZipManager.CreateZip(folderOrFileName, contactsFiles);

                LogCurrentState(95, "Cleaning temp folder".Translate());
                // Cleanup runs both before and after each wrapper's pass. Because every pass uses
                // the same temp folder name, this keeps one wrapper's files out of the next
                // wrapper's archive.
                FileManager.CleanTempFolder(folderName);
                SetCompletness(100);

                if (totalAdded > 0)
                    SendCallback(string.Format("{0} {1} {2}", totalAdded, "items".Translate(), "exported".Translate()));

                SendTotalTimeCallback(profiler);
                SendCallback("Export is finished".Translate());

            }

            // A single finish dialog is shown after all wrappers have been exported.
            ParentInvoke(() => { SimpleDialog.ShowInfo("export-is-finished".Translate()); });
        }

        /// <summary>
        /// Writes one .ics-based zip per folder id, following the same folder-or-file rule as the
        /// contact export. Here too, a file path is reused for every id in the list.
        /// </summary>
        public void ExportAppointments(string folderOrFileName, IList<string> folderIds, string additionalKey = null)
        {
            if (mOutlookCalendarWrapper == null)
            {
                return;
            }

            string backupDate = DateTime.Now.Date.ToString("dd.MM.yyyy");

            bool isFolderPath = !Path.HasExtension(folderOrFileName);

            foreach (string folderId in folderIds)
            {
                string zipFileName;
                if (isFolderPath)
                {
                    if (!Directory.Exists(folderOrFileName))
                    {
                        Directory.CreateDirectory(folderOrFileName);
                    }

                    // The folder is looked up only to build the archive name; items are read later
                    // by DoActionForAllItems using the folder id.
                    dynamic folderNew = null;
                    if (mSettings.UseRDO)
                    {
                        string storeId = RedemptionWrapper.Instance().GetStoreIdByFolderId(folderId);
                        folderNew = RedemptionWrapper.Instance().GetCachedFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts,
                            folderId, storeId: storeId);
                    }
                    else
                    {
                        folderNew = BaseOutlookWrapper<Microsoft.Office.Interop.Outlook.AppointmentItem, GeneralAppointment, string>.GetCurrentOutlookFolder(folderId,
                            Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
                    }

                    string defFolderName = OutlookFolders.GetFolderNameWithStorageName(null, folderNew);
                    zipFileName = string.Format("{2}\\calendars_backup_{0}_{1}{3}.zip", defFolderName, backupDate, folderOrFileName,
                        string.IsNullOrEmpty(additionalKey) ? "" : string.Format("_({0})", additionalKey));
                }
                else
                {
                    zipFileName = folderOrFileName;
                }
                Profiler profiler = new Profiler();

                SendCallback(string.Format("{1} \"{0}\"", zipFileName, "Export to".Translate()));

                // The delegate is assigned again on each pass, but it is the same one each time.
                mOutlookCalendarWrapper.ActionCanceled = ActionCanceled;

                LogCurrentState(0, "Cleaning temp folder".Translate());
                string folderName = "ExportContacts";
                FileManager.CleanTempFolder(folderName);

                List<string> appointmentFiles = new List<string>();
                int totalAdded = 0;

                // Reset for each folder. Once the user confirms with the checkbox ticked, later
                // save failures in this folder are only written to the log.
                bool skipFailedEvents = false;

                mOutlookCalendarWrapper.DoActionForAllItems((appointment, currentIdx, totalCount) =>
                {
                    try
                    {
                        string saveAs = FileManager.GetTempFileName(folderName) + ".ics";
                        // A save that throws leaves nothing in appointmentFiles, so that
                        // appointment is missing from the archive and from totalAdded.
                        appointment.SaveAs(saveAs, Microsoft.Office.Interop.Outlook.OlSaveAsType.olICal);

                        appointmentFiles.Add(saveAs);
                        totalAdded++;
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, ex);
                        if (!skipFailedEvents)
                        {
                            ParentInvoke(() =>
                            {
                                YesNoDialog dialog = new YesNoDialog("Export Appointments".Translate(),
                                    string.Format("failed to export appointment".Translate(), appointment.Subject, appointment.Start.ToString()));

                                dialog.SetCheckBoxText("dont ask again and skip the following failed events".Translate(), false);

                                // Answering yes continues without the failed item. Any other
                                // result throws from inside the ParentInvoke delegate, carrying
                                // the save error as its inner exception.
                                if (dialog.ShowDialog() == true)
                                {
                                    // Confirming without ticking the checkbox keeps the flag
                                    // false, so the next failure asks again.
                                    skipFailedEvents = dialog.CheckBoxValue;
                                }
                                else
                                {
                                    throw new Exception("Failed calendar export", ex);
                                }
                            });
                        }
                    }
                    // Runs after both success and failure, so progress still advances past items
                    // that failed to save.
                    LogCurrentState(90 * (currentIdx) / totalCount, string.Format("{2} Outlook {3} {0}/{1}", currentIdx, totalCount, "Exporting".Translate(), "appointments".Translate()));
                    ActionCanceled();
                }, folderId);

                LogCurrentState(90, "Zipping files".Translate());
                ZipManager.CreateZip(zipFileName, appointmentFiles);

                LogCurrentState(95, "Cleaning temp folder".Translate());
                FileManager.CleanTempFolder(folderName);
                SetCompletness(100);

                if (totalAdded > 0)
                    SendCallback(string.Format("{0} {1} {2}", totalAdded, "items".Translate(), "exported".Translate()));

                SendTotalTimeCallback(profiler);
                SendCallback("Export is finished".Translate());
            }

            ParentInvoke(() => { SimpleDialog.ShowInfo("export-is-finished".Translate()); });
        }

        /// <summary>
        /// Same flow as the appointment export, but tasks are saved as Outlook templates (.oft).
        /// The folder used for naming always comes from the object model, and there is no RDO
        /// branch.
        /// </summary>
        public void ExportTasks(string folderOrFileName, IList<string> folderIds, string additionalKey = null)
        {
            if (mOutlookTaskWrapper == null)
            {
                return;
            }

            string backupDate = DateTime.Now.Date.ToString("dd.MM.yyyy");

            bool isFolderPath = !Path.HasExtension(folderOrFileName);

            foreach (string folderId in folderIds)
            {
                string zipFileName;
                if (isFolderPath)
                {
                    if (!Directory.Exists(folderOrFileName))
                    {
                        Directory.CreateDirectory(folderOrFileName);
                    }

                    Microsoft.Office.Interop.Outlook.Folder folder = BaseOutlookWrapper<Microsoft.Office.Interop.Outlook.TaskItem, GeneralTask, Shared.ExtMAPI.ExtMAPIWrapper.TaskStruct>.GetCurrentOutlookFolder(folderId,
                        Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);

                    // The folder's own Application is passed when building the storage-qualified
                    // name.
                    string defFolderName = OutlookFolders.GetFolderNameWithStorageName(folder.Application, folder);
                    zipFileName = string.Format("{2}\\tasks_backup_{0}_{1}{3}.zip", defFolderName, backupDate, folderOrFileName,
                                string.IsNullOrEmpty(additionalKey) ? "" : string.Format("_({0})", additionalKey));
                }
                else
                {
                    zipFileName = folderOrFileName;
                }
                Profiler profiler = new Profiler();

                SendCallback(string.Format("{1} \"{0}\"", zipFileName, "Export to".Translate()));

                mOutlookTaskWrapper.ActionCanceled = ActionCanceled;

                LogCurrentState(0, "Cleaning temp folder".Translate());
                string folderName = "ExportTasks";
                FileManager.CleanTempFolder(folderName);

                List<string> tasksFiles = new List<string>();
                int totalAdded = 0;

                // Reset for each folder, and it works the same way as in the appointment export:
                // once it is set, failed tasks are skipped without asking.
                bool skipFailedEvents = false;

                mOutlookTaskWrapper.DoActionForAllItems((task, currentIdx, totalCount) =>
                {
                    try
                    {
                        string saveAs = FileManager.GetTempFileName(folderName) + ".oft";
                        task.SaveAs(saveAs, Microsoft.Office.Interop.Outlook.OlSaveAsType.olTemplate);

                        tasksFiles.Add(saveAs);
                        totalAdded++;
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, ex);
                        if (!skipFailedEvents)
                        {
                            ParentInvoke(() =>
                            {
                                YesNoDialog dialog = new YesNoDialog("export-tasks".Translate(),
                                                              string.Format("failed-to-export-task".Translate(), task.Subject, task.StartDate.ToString()));

                                dialog.SetCheckBoxText("dont-ask-again-and-skip-the-following-failed-tasks".Translate(), false);

                                if (dialog.ShowDialog() == true)
                                {
                                    skipFailedEvents = dialog.CheckBoxValue;
                                }
                                else
                                {
                                    throw new Exception("Failed tasks export", ex);
                                }
                            });
                        }
                    }
                    LogCurrentState(90 * (currentIdx) / totalCount, string.Format("{2} Outlook {3} {0}/{1}", currentIdx, totalCount, "Exporting".Translate(), "tasks".Translate()));
                    ActionCanceled();
                }, folderId);

                LogCurrentState(90, "Zipping files".Translate());
                ZipManager.CreateZip(zipFileName, tasksFiles);

                LogCurrentState(95, "Cleaning temp folder".Translate());
                FileManager.CleanTempFolder(folderName);
                SetCompletness(100);

                if (totalAdded > 0)
                    SendCallback(string.Format("{0} {1} {2}", totalAdded, "items".Translate(), "exported".Translate()));

                SendTotalTimeCallback(profiler);
                SendCallback("Export is finished".Translate());
            }

            ParentInvoke(() => { SimpleDialog.ShowInfo("export-is-finished".Translate()); });
        }

        public void ExportAppointments(string fileName, string folderId)
        {
            // A string array implements IList<string>, so this resolves to the multi-folder
            // overload with no additional key.
            ExportAppointments(fileName, new string[] { folderId });
        }

        public void ImportTasks(string fileName, string folderId)
        {
            // The target folder is resolved before the wrapper check. Without either a task
            // wrapper or the folder, the method returns before any file work is done.
            Microsoft.Office.Interop.Outlook.Folder targetFolder = OutlookApplication.Instance.GetFolderFromID(folderId);

            if (mOutlookTaskWrapper == null || targetFolder == null) return;

            Profiler profiler = new Profiler();

            SendCallback(string.Format("{1} \"{0}\"", fileName, "Import tasks from".Translate()));

            mOutlookTaskWrapper.ActionCanceled = ActionCanceled;

            string folderName = "ImportTasks";

            LogCurrentState(0, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);

            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
            SetCompletness(10);
            // Each extracted file is opened with GetTask; files that do not yield a task are
            // skipped.
            List<string> tasksFiles = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));

            int idx = 1;
            List<GeneralTask> currentTasks = new List<GeneralTask>();
            foreach (string file in tasksFiles)
            {
                Microsoft.Office.Interop.Outlook.TaskItem task = mOutlookTaskWrapper.GetTask(file);

                if (task != null)
                {
                    currentTasks.Add(new GeneralTask(task));
                }

                // Each COM task is released right after its GeneralTask is built, and also when
                // loading returned null.
                InteropMarshal.FinalReleaseComObject(ref task);
                LogCurrentState(string.Format("{2} {3} {0}/{1}", idx, tasksFiles.Count, "importing".Translate(), "tasks".Translate()));
                if (ActionCanceled())
                    return;
                idx++;
            }

            SetCompletness(30);
            // Loads the tasks currently in the target folder. The returned list object is also
            // what AddTasks receives later.
            GeneralTasksList generalTaskList = mOutlookTaskWrapper.InitializeGeneralTasksListById(folderId, true);
            List<GeneralTask> outlookTasks = generalTaskList.Tasks;

            SetCompletness(50);

            #region Update existing
            idx = 1;
            int updateCounter = 0;
            // Each Outlook task is paired with the first backup task that WeakEquals it. With 100
            // existing and 80 backup tasks, that is up to 8000 comparisons. Removing a paired
            // backup task stops it from pairing with a second Outlook task.
            foreach (GeneralTask currentTask in outlookTasks)
            {
                GeneralTask taskFromOld = currentTasks.FirstOrDefault(x => x.WeakEquals(currentTask));

                if (taskFromOld != null)
                {
                    if (!currentTask.Equals(taskFromOld))
                    {
                        taskFromOld.Type = Shared.Constants.ItemSourceType.ItemTypeGoogle;//preserve this old logic

                        // After the merge, the Outlook-side task is the one written back to the
                        // target folder.
                        taskFromOld.Merge(currentTask);

                        taskFromOld.Type = Shared.Constants.ItemSourceType.ItemTypeOutlook;//preserve this old logic

                        mOutlookTaskWrapper.UpdateTask(currentTask, targetFolder);
                        updateCounter++;
                    }
                    currentTasks.Remove(taskFromOld);
                }

                LogCurrentState(string.Format("{2} Outlook {3} {0}/{1}", idx, outlookTasks.Count, "Updating".Translate(), "tasks".Translate()));
                if (ActionCanceled())
                    return;
                idx++;
            }
            #endregion /*Update Existing*/

            SetCompletness(70);

            #region Add new
            // All backup tasks left unpaired are added in a single call. The message then reports
            // the list's count as it stands after AddTasks returns.
            if (currentTasks.Count > 0)
            {
                mOutlookTaskWrapper.AddTasks(generalTaskList, currentTasks, null);
                if (currentTasks.Count > 0)
                {
                    SendCallback(string.Format("{0} {1} {2} ({3} Outlook)", currentTasks.Count, "items".Translate(), "added to".Translate(), "to".Translate()));
                }
            }

            #endregion /*Add new*/

            LogCurrentState(95, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);
            SetCompletness(100);

            // For tasks and appointments, the added message is sent before the updated one, which
            // is the reverse of the contact import.
            if (updateCounter > 0)
                SendCallback(string.Format("{0} {1} {2}", updateCounter, "items".Translate(), "updated".Translate()));

            SendTotalTimeCallback(profiler);
            SendCallback("Import is finished".Translate());

            ParentInvoke(() => { SimpleDialog.ShowInfo("import-is-finished".Translate()); });
        }

        /// <summary>
        /// Restores an appointments archive into the folder with the given id. The matching works
        /// as in the task import, but files that cannot be turned into a GeneralAppointment are
        /// counted and logged instead of being dropped without a trace.
        /// </summary>
        public void ImportAppointments(string fileName, string folderId)
        {
            Microsoft.Office.Interop.Outlook.Folder targetFolder = OutlookApplication.Instance.GetFolderFromID(folderId);

            if (mOutlookCalendarWrapper == null || targetFolder == null) return;

            Profiler profiler = new Profiler();

            SendCallback(string.Format("{1} \"{0}\"", fileName, "Import calendar from".Translate()));

            mOutlookCalendarWrapper.ActionCanceled = ActionCanceled;

            string folderName = "ImportCalendar";

            LogCurrentState(0, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);

            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
            SetCompletness(10);
            List<string> appointmentsFiles = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));

            #region Get Current Appointments
            int idx = 1;
            List<GeneralAppointment> currentAppointments = new List<GeneralAppointment>();
            int failedToParseCounter = 0;
            foreach (string file in appointmentsFiles)
            {
                Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem = mOutlookCalendarWrapper.GetAppointment(file);

                if (appointmentItem != null)
                {
                    // SafeCreate is given the COM item, null and the current profile name. A null
                    // result is treated as a parse failure below.
                    GeneralAppointment appointment = Utility.SafeCreate<GeneralAppointment>(
                        new object[] { appointmentItem, null, mSettings.CurrentProfileName }, mSettings.SettingsFolderPath);

                    // The subject is read before the COM item is released, because it is needed
                    // for the failure message. An empty string is used if reading it fails.
                    string subject = (string)Utility.SafeGetValue(() => appointmentItem.Subject, string.Empty);

                    InteropMarshal.FinalReleaseComObject(ref appointmentItem);

                    if (appointment != null)
                    {
                        currentAppointments.Add(appointment);
                    }
                    else
                    {
                        failedToParseCounter++;
                        // Only the first six failures, with the counter from 1 to 6, produce a
                        // tray message and a log entry. Ten bad files give six of each, and the
                        // rest are only counted.
                        if (failedToParseCounter < 7)
                        {
                            TrayMessageWindow.Instance.AddCalendarMessage(string.Format("outlook-appointment-parsing-failed-subject-see-errors-logs-for-details".Translate(), subject));
                            // The log entry holds the subject and the full text of the extracted
                            // file, framed by blank lines, so the failing input can be inspected.
                            string errInfo = string.Format("Failed to import Appointment Item ({1}).{0}{0}{2}{0}{0}", Environment.NewLine, subject, File.ReadAllText(file));

                            Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, new GoogleAddEventsException(errInfo));
                        }
                    }
                }
                LogCurrentState(string.Format("{2} {3} {0}/{1}", idx, appointmentsFiles.Count, "importing".Translate(), "appointments".Translate()));
                if (ActionCanceled())
                    return;
                idx++;
            }
            #endregion /* Get Current Appointments */

            SetCompletness(30);
            GeneralCalendar outlookCalendar = mOutlookCalendarWrapper.InitializeGeneralCalendarById(folderId, true);
            List<GeneralAppointment> outlookAppointments = outlookCalendar.Appointments;

            SetCompletness(50);

            #region Update existing
            idx = 1;
            int updateCounter = 0;
            foreach (GeneralAppointment currentAppointment in outlookAppointments)
            {
                // Unlike the other loops, progress and cancellation are checked before the item is
                // handled, so a cancel stops before touching the current appointment.
                LogCurrentState(string.Format("{2} Outlook {3} {0}/{1}", idx, outlookAppointments.Count, "Updating".Translate(), "appointments".Translate()));
                if (ActionCanceled())
                    return;
                idx++;

                // Matching is first-WeakEquals, just as for tasks, and a paired backup appointment
                // is removed so it cannot be added again.
                GeneralAppointment appointmentFromOld = currentAppointments.FirstOrDefault(x => x.WeakEquals(currentAppointment));

                if (appointmentFromOld != null)
                {
                    if (!currentAppointment.Equals(appointmentFromOld))
                    {
                        appointmentFromOld.Type = Shared.Constants.CalendarType.Google;//preserve this old logic
                        // A recurrence, when present, gets the same type as its appointment before
                        // the merge.
                        if (appointmentFromOld.Recurrence != null)
                            appointmentFromOld.Recurrence.Type = Shared.Constants.CalendarType.Google;

                        appointmentFromOld.Merge(currentAppointment);

                        appointmentFromOld.Type = Shared.Constants.CalendarType.Outlook;//preserve this old logic

                        // After the merge, the Outlook-side appointment is written back to the
                        // target folder.
                        mOutlookCalendarWrapper.UpdateAppointment(currentAppointment, targetFolder);
                        updateCounter++;
                    }
                    currentAppointments.Remove(appointmentFromOld);
                }
            }
            #endregion /*Update Existing*/

            SetCompletness(70);

            #region Add new
            if (currentAppointments.Count > 0)
            {
                // Adds every unpaired backup appointment in one call, passing the calendar that
                // was loaded for this folder.
                mOutlookCalendarWrapper.AddEventsToCalendar(outlookCalendar, currentAppointments, null);
                if (currentAppointments.Count > 0)
                {
                    SendCallback(string.Format("{0} {1} {2} ({3} Outlook)", currentAppointments.Count, "items".Translate(), "added to".Translate(), "to".Translate()));
                }
            }
            #endregion /*Add new*/

            LogCurrentState(95, "Cleaning temp folder".Translate());
            FileManager.CleanTempFolder(folderName);
            SetCompletness(100);

            if (updateCounter > 0)
                SendCallback(string.Format("{0} {1} {2}", updateCounter, "items".Translate(), "updated".Translate()));

            SendTotalTimeCallback(profiler);
            SendCallback("Import is finished".Translate());

            ParentInvoke(() => { SimpleDialog.ShowInfo("import-is-finished".Translate()); });
        }
    }
}
