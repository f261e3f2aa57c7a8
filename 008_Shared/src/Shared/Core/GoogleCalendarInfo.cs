/*
 * Google-side calendar; Update copies this calendar's Name and IsReadOnly onto the argument.
 */
namespace Shared.Core
{
    public class GoogleCalendarInfo : CalendarInfo
    {
        public void Update(GoogleCalendarInfo calendar)
        {
            calendar.Name = Name;
            calendar.IsReadOnly = IsReadOnly;
        }
    }
}
