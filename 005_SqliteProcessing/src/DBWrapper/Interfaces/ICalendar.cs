/*
 * Contract for a calendar record: its row id, name, read-only flag and font weight text.
 */
using System.Data.SQLite;

namespace DBWrapper.Interfaces
{
    public interface ICalendar
    {
        long DbId { get; set; }
        string Name { get; set; }
        bool IsReadOnly { get; set; }
        string FontWeight { get; set; }
    }
}
