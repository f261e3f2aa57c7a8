/*
 * Converts a DateTime between UTC and a given time zone, resetting its Kind first so the
 * TimeZoneInfo conversions accept values of any incoming Kind.
 */
using System;

namespace OutlookGmailSync.Managers
{
    public static class DateTimeExtensions
    {
        public static DateTime ConvertTimeToUTC(this DateTime timestamp, TimeZoneInfo timeZone)
        {
            // A Local or Utc Kind paired with a different zone would make ConvertTimeToUtc throw.
            timestamp = DateTime.SpecifyKind(timestamp, (timeZone == TimeZoneInfo.Local) ? DateTimeKind.Local : DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTimeToUtc(timestamp, timeZone);
        }

        public static DateTime ConvertTimeFromUTC(this DateTime timestamp, TimeZoneInfo timeZone)
        {
            timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(timestamp, timeZone);
        }
    }
}
