/*
 * Holds the results of one calendar sync pass: the Google calendars retrieved, plus the calendar
 * relations to update and to disable, each grouped under a string key.
 */
using Google.Apis.Calendar.v3.Data;
using SqliteProcessing.DbObjects;
using System.Collections.Generic;
using System.Windows.Forms;

namespace OutlookGmailSync.Core.Calendars
{
    public class SyncCalendarsResult
    {
        public List<GoogleCalendar> retrievedGoogleCalendars = new List<GoogleCalendar>();
        public Dictionary<string, List<GoogleOutlookCalendarRelation>> updatedRelations = new Dictionary<string, List<GoogleOutlookCalendarRelation>>();
        public Dictionary<string, List<GoogleOutlookCalendarRelation>> disableRelations = new Dictionary<string, List<GoogleOutlookCalendarRelation>>();
    }
}
