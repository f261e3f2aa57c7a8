/*
 * Backs up an Outlook calendar as a zip of per-appointment iCalendar files, and merges such a zip
 * back into a calendar. Both directions work in a temp folder that is cleared before and after.
 * They report progress through LogCurrentState and SetCompletness, and end with counts and the
 * total time through SendCallback. The import parses every file first. It then pairs each calendar
 * appointment with at most one similar backup entry, updates the pairs whose values differ and
 * adds the unpaired entries. ActionCanceled is checked only while the files are parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalendarAPI;
using Shared.Constants;
using Shared.Core;
using Shared.Managers;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Calendar backups: each appointment of an Outlook calendar as an iCalendar file (.ics) in a
    /// zip, and such a zip read back into a calendar.
    /// </summary>
    public partial class BackupRestoreManager
    {
        /// <summary>
        /// Outlook access for the calendar operations. The tasks constructor leaves this field
        /// unset.
        /// </summary>
        private OutlookCalendarWrapper mOutlookCalendarWrapper;
        /// <summary>The settings of the job, for the calendar and the task backups.</summary>
        private SyncSettings mSettings;

        internal BackupRestoreManager(OutlookCalendarWrapper wrapper, SyncSettings settings)
        {
            mOutlookCalendarWrapper = wrapper;
            mSettings = settings;
            // A default check that never cancels, so the loops can call ActionCanceled without a
            // null test. Callers may replace it.
            ActionCanceled = () => { return false; };
        }

        public void ExportAppointments(string fileName, string folderId)
        {
            var profiler = new Profiler();
            SendCallback(string.Format("Export to \"{0}\"", fileName));

            LogCurrentState(0, "Cleaning temp folder");
            var folderName = "ExportCalendar";
            // The export starts from an empty temp folder. The zip takes only the paths listed in
            // appointmentFiles, not whatever the folder holds.
            FileManager.CleanTempFolder(folderName);

            var appointmentFiles = new List<string>();
            // The callback gets each appointment with its index and the total. Progress is 90 *
            // index / total in integer arithmetic, so item 3 of 7 gives 270 / 7 = 38. Multiplying
            // first keeps the result from collapsing to 0.
            mOutlookCalendarWrapper.DoActionForAllItems((appointment, currentIdx, totalCount) =>
            {
                var exportFileName = FileManager.GetTempFileName(folderName) + ".ics";
                appointment.SaveAs(exportFileName, Microsoft.Office.Interop.Outlook.OlSaveAsType.olICal);
                appointmentFiles.Add(exportFileName);
                // Export covers 0–90 percent, as for contacts.
                LogCurrentState(90 * currentIdx / totalCount, string.Format("Exporting Outlook appointments {0}/{1}", currentIdx, totalCount));
            }, folderId);

            LogCurrentState(90, "Zipping files");
            // The zip is built before the temp folder is cleaned, because cleaning removes the
            // saved .ics files it reads.
            ZipManager.CreateZip(fileName, appointmentFiles);

            LogCurrentState(95, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);

            SetCompletness(100);
            SendCallback("exported", appointmentFiles.Count);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes, profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            SendCallback("Export is finished");
        }

        /// <summary>
        /// Merges a backup into the calendar: an appointment similar to one already there (same
        /// subject and start) updates it, with the backup's values; the others are added.
        /// </summary>
        public void ImportAppointments(string fileName, string folderId)
        {
            var profiler = new Profiler();
            SendCallback(string.Format("Import from \"{0}\"", fileName));

            var folderName = "ImportCalendar";
            LogCurrentState(0, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);
            // The backup is unpacked into the emptied temp folder, and every file found there is
            // then treated as one appointment.
            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
            SetCompletness(10);

            var files = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));
            var imported = new List<GeneralAppointment>();
            for (int i = 0; i < files.Count; i++)
            {
                // The appointment is only read from its file, never saved as it is.
                var item = mOutlookCalendarWrapper.GetAppointment(files[i]);
                // A file GetAppointment could not open gives a null item, and no creation is
                // tried. A null from SafeCreate counts the same, and either case ends in the tray
                // message below.
                var appointment = item == null ? null : Utility.SafeCreate<GeneralAppointment>(new object[] { item }, mSettings.SettingsFolderPath);
                if (appointment != null)
                {
                    imported.Add(appointment);
                }
                else
                {
                    Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage(string.Format("Appointment file \"{0}\" could not be read\r\nSee errors logs for details", System.IO.Path.GetFileName(files[i])));
                }
                // The COM item is released in both branches once its values are copied into the
                // GeneralAppointment.
                OutlookCalendarWrapper.ReleaseComObject(item);
                LogCurrentState(string.Format("Importing appointments {0}/{1}", i + 1, files.Count));
                // Cancelling here returns before the calendar is read or changed. The extracted
                // files stay until the next import cleans the folder first.
                if (ActionCanceled()) return;
            }
            SetCompletness(30);

            // The calendar and its appointments are read only after the whole backup is parsed. An
            // unknown id stops the import before anything is written.
            var calendar = mOutlookCalendarWrapper.GetCalendarById(folderId);
            if (calendar == null)
            {
                throw new Exception(string.Format("No such calendar \"{0}\" in Outlook", folderId));
            }
            SetCompletness(50);

            // The backup takes the source side of the merge, so its values win.
            MergeRulesManager.InitializeByCalendarSyncSource(CalendarSyncSource.GoogleToOutlook);
            // SyncReminders is static on MergeRulesManager, so this job's setting also holds for
            // later merges until it is set again.
            MergeRulesManager.SyncReminders = mSettings.SyncReminders;
            var updated = new List<GeneralAppointment>();
            foreach (var current in calendar.Appointments)
            {
                // The first backup entry similar to this appointment is taken, even if later
                // entries are similar too.
                var fromBackup = imported.FirstOrDefault(x => x.IsSimilarTo(current));
                if (fromBackup == null)
                {
                    continue;
                }
                // An entry equal to the calendar's appointment is paired but not rewritten, so it
                // is counted neither as updated nor as added.
                if (!current.Equals(fromBackup))
                {
                    fromBackup.Type = CalendarType.Google;
                    // The recurrence carries its own type, so it is switched along with the entry.
                    if (fromBackup.Recurrence != null)
                    {
                        fromBackup.Recurrence.Type = CalendarType.Google;
                    }
                    fromBackup.Merge(current);
                    // The calendar's own appointment object is what UpdateCalendarAppointments
                    // receives below.
                    updated.Add(current);
                }
                // ReferenceEquals removes just this instance. Other backup entries with equal
                // values can still pair with later appointments or be added.
                imported.RemoveAll(x => ReferenceEquals(x, fromBackup));
            }
            mOutlookCalendarWrapper.UpdateCalendarAppointments(calendar, updated);
            SetCompletness(70);

            // Only entries that matched no appointment remain in imported, and they are added as
            // new appointments.
            mOutlookCalendarWrapper.AddEventsToCalendar(calendar, imported);

            LogCurrentState(95, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);

            SetCompletness(100);
            SendCallback("added to Outlook", imported.Count);
            SendCallback("updated", updated.Count);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes, profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            SendCallback("Import is finished");
        }
    }
}
