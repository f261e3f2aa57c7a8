/*
 * Restore data for one Google account: its credentials, an Outlook folder, an enabled flag, its
 * calendars and their Outlook pairings, and the lite-rules and verified flags that GoogleAccount
 * also stores.
 */
using System.Collections.Generic;

namespace SqliteProcessing.RestoreObjects
{
    public class GmailAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string RefreshToken { get; set; }
        public OutlookFolderInfo Folder { get; set; }
        public bool IsEnabled { get; set; }
        public List<CalendarSyncRelation> CalendarRelations { get; set; }
        public List<GoogleCalendarInfo> GoogleCalendars { get; set; }
        public bool IsLiteRules { get; set; }
        public bool IsVerifyed { get; set; }
    }
}
