/*
 * Restore data pairing one Outlook calendar with one Google calendar, with a merge direction and
 * an enabled flag.
 */
using Shared.Constants;

namespace SqliteProcessing.RestoreObjects
{
    public class CalendarSyncRelation
    {
        public OutlookCalendarInfo OutlookCalendar { get; set; }
        public GoogleCalendarInfo GoogleCalendar { get; set; }
        public CalendarSyncSource MergeDirection { get; set; }
        public bool IsEnabled { get; set; }
    }
}
