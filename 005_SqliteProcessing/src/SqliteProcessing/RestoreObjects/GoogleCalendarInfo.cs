/*
 * Restore-data description of a Google calendar; GoogleCalendar.GetOrCreate copies all four values
 * into a new record.
 */
namespace SqliteProcessing.RestoreObjects
{
    public class GoogleCalendarInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsReadOnly { get; set; }
        public string FontWeight { get; set; }
    }
}
