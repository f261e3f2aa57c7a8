/*
 * Restore-data description of an Outlook calendar, with the same four members as
 * GoogleCalendarInfo.
 */
namespace SqliteProcessing.RestoreObjects
{
    public class OutlookCalendarInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsReadOnly { get; set; }
        public string FontWeight { get; set; }
    }
}
