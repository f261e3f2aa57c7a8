using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Managers;
using Shared.Communication;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync
{
    /// <summary>
    /// The handlers of the calendar words besides the sync: backup and restore, similar and
    /// duplicate appointments, and the visibility of a Google calendar's public events.
    /// </summary>
    public static partial class AgentCommandHandlers
    {
        /// <summary>
        /// Each folder is written to "calendars_backup_[folder]_[date].zip" in the chosen directory.
        /// </summary>
        private static ServiceReturnObject<bool> BackupCalendar(AgentCommand command, CommunicationManager operations)
        {
            var result = new ServiceReturnObject<bool>();
            foreach (var sFolderId in command.Get("-e").Split(','))
            {
                var folderResult = operations.BackupAppointments(BackupFileName("calendars", sFolderId, command.Get("-o")), Folder(sFolderId), command.SyncSettings);
                CommunicationManager.WaitForRunningActions();
                result = folderResult.HasError ? folderResult : result;
            }
            return result;
        }

        /// <summary>
        /// The backup's appointments are merged into the folder (BackupRestoreManager.ImportAppointments).
        /// </summary>
        private static ServiceReturnObject<bool> RestoreAppointments(AgentCommand command, CommunicationManager operations)
        {
            return operations.RestoreAppointments(command.Get("-i"), Folder(command.Get("-e")), command.SyncSettings);
        }

        /// <summary>
        /// The Outlook calendars of the enabled calendar relations; a silent run shows no prompt.
        /// </summary>
        private static ServiceReturnObject<bool> FindSimilarAppointments(AgentCommand command, CommunicationManager operations)
        {
            return operations.FindSimilarAppointments(CalendarRelations(command), command.SyncSettings, command.Silent);
        }

        private static ServiceReturnObject<bool> CheckDuplicatesOutlookCalendar(AgentCommand command, CommunicationManager operations)
        {
            var calendarIds = command.Get("-e").Split(',').Where(s => s.Length > 0).ToList();
            return operations.CheckDuplicatesInOutlookCalendars(calendarIds, command.SyncSettings, command.Silent);
        }

        /// <summary>
        /// Sets the calendar's public events back to the calendar's default visibility, signed in as
        /// the account that the database holds the calendar for.
        /// </summary>
        private static ServiceReturnObject<bool> ResetPublicEventsToDefault(AgentCommand command)
        {
            var result = new ServiceReturnObject<bool>();
            string sCalendarId = command.Get("-c");
            var calendar = command.Database.GetObjects<GoogleCalendar>(conditions: new Dictionary<string, object> { { "google_calendar_id", sCalendarId } }).FirstOrDefault();
            var account = calendar == null ? null : command.Database.GetObjectById<GoogleAccount>(calendar.GoogleAccountId);
            if (account == null)
            {
                result.AddError(string.Format("The calendar \"{0}\" is not in the database.", sCalendarId));
                return result;
            }
            int nReset = new CalendarAPI.GoogleCalendarWrapper(command.SyncSettings, account.UserName).ResetPublicEventsToDefault(sCalendarId);
            CommunicationManager.CommandLineCallbacks.UpdateState(100, string.Format("{0} public events set to the calendar's default visibility", nReset));
            result.Initialize(true);
            return result;
        }
    }
}
