/*
 * Output of a calendar sync: the calendars fetched from Google, plus relations that were updated
 * and relations to disable, each grouped under a string key. All three fields start as empty
 * collections.
 */
namespace Shared.Core
{
    using System;
    using System.Collections.Generic;

    public class SyncCalendarsResult
    {
        public List<GoogleCalendarInfo> retrievedGoogleCalendars = new List<GoogleCalendarInfo>();
        public Dictionary<String, List<CalendarSyncRelation>> updatedRelations = new Dictionary<string, List<CalendarSyncRelation>>();
        public Dictionary<String, List<CalendarSyncRelation>> disableRelations = new Dictionary<string, List<CalendarSyncRelation>>();
    }
}
