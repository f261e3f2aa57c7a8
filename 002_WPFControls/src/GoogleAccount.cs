using System.Collections.Generic;
using Shared.Core;

namespace WPFControls
{
    /// <summary>
    /// Google account with the sync rules chosen in the account rules dialog, as the dialog
    /// hands it to its ApplyAccountWithRules and SkipAccountManager events.
    /// </summary>
    public class GoogleAccount
    {
        /// <summary>
        /// True when the user chose not to have the assistant raised again
        /// </summary>
        public bool fSkipAutoShowManager { get; set; }

        #region Credentials

        public string GoogleEMail { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Non-empty once the account has been authorized
        /// </summary>
        public string RefreshToken { get; set; }

        #endregion

        #region Contacts rule

        public bool fContactSyncRule { get; set; }
        public OlFolder OutlookContactFolder { get; set; }
        public int ContactSourceIndex { get; set; }
        public int ContactConflictIndex { get; set; }

        #endregion

        #region Calendar rule

        public bool fCalendarSyncRule { get; set; }
        public OlFolder OutlookCalendarFolder { get; set; }
        /// <summary>
        /// 0 for Right, 1 for Both and 2 for Left, as CalendarRule.CalendarDirection
        /// </summary>
        public int CalendarDirectionIndex { get; set; }
        public OlFolder GoogleCalendar { get; set; }
        /// <summary>
        /// Google calendars of the account as last read
        /// </summary>
        public List<OlFolder> GoogleCalendars { get; set; }

        #endregion

        #region Schedule

        public bool SyncOnSchedule { get; set; }
        /// <summary>
        /// Index of the chosen sync period
        /// </summary>
        public int ScheduleInterval { get; set; }

        #endregion
    }
}
