/*
 * Outlook-side calendar type; adds nothing to CalendarInfo.
 */
namespace Shared.Core
{
    public class OutlookCalendarInfo : CalendarInfo
    {
    }
}
