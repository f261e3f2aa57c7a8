using System;
using System.Collections.Generic;
using System.Globalization;

namespace Shared.Extensions
{
    public static class DateTimeExtensions
    {
        public const string GoogleDateWithoutTimeFormat = "yyyyMMdd";
        public const string GoogleDateFormat = "yyyyMMddTHHmmss";
        public const string GoogleUntilDateFormat = "yyyyMMddTHHmmssZ";

        /// <summary>
        /// Dates at or after these Outlook sentinels are treated as "no date"; 4501-01-01 is the
        /// default empty value.
        /// </summary>
        public static DateTime OutlookEqualityMaxTime = new DateTime(4500, 1, 1);
        public static DateTime OutlookMinTime = new DateTime(1601, 4, 1);
        public static DateTime OutlookMaxTime = new DateTime(4500, 8, 31);
        public static DateTime OutlookDefaultTime = new DateTime(4501, 1, 1);

        /// <summary>
        /// Converts date and time to UTC 
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="timeZone"></param>
        /// <returns></returns>
        public static DateTime ConvertTimeToUTC(this DateTime timestamp, TimeZoneInfo timeZone)
        {
            DateTime convertedTimestamp = timestamp;
            try
            {
                if (timeZone.IsInvalidTime(timestamp))
                    timestamp = CorrectWithDaylightSaving(timestamp, timeZone);
                // ConvertTimeToUtc throws when a Local-kind time is used with a non-local zone, so
                // the kind is cleared unless the zone is Local.
                timestamp = DateTime.SpecifyKind(timestamp, timeZone == TimeZoneInfo.Local ? DateTimeKind.Local : DateTimeKind.Unspecified);
                convertedTimestamp = TimeZoneInfo.ConvertTimeToUtc(timestamp, timeZone);
            }
            catch (Exception exp)
            {
                throw new Exception(
                    string.Format("ConvertTimeToUTC failed. Date: \"{0}\". Time: \"{1}\". Datetime kind: \"{2}\" Timezone: \"{3}\". Is timezone local: \"{4}\" ",
                    timestamp.ToLongDateString(), timestamp.ToLongTimeString(), timestamp.Kind, timeZone, timeZone == TimeZoneInfo.Local), exp);
            }
            return convertedTimestamp;
        }

        /// <summary>
        /// Converts date and time from UTC 
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="timeZone"></param>
        /// <returns></returns>
        public static DateTime ConvertTimeFromUTC(this DateTime timestamp, TimeZoneInfo timeZone)
        {
            DateTime convertedTimestamp = timestamp;
            try
            {
                timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
                convertedTimestamp = TimeZoneInfo.ConvertTimeFromUtc(timestamp, timeZone);
                // The daylight correction is applied after converting only to a time that falls in
                // a gap of the target zone; a time in an overlap is kept as converted.
                if (timeZone.IsInvalidTime(convertedTimestamp))
                    convertedTimestamp = CorrectWithDaylightSaving(convertedTimestamp, timeZone);
            }
            catch (Exception exp)
            {
                throw new Exception(
                    string.Format("ConvertTimeFromUTC failed. Date: \"{0}\". Time: \"{1}\". Datetime kind: \"{2}\" Timezone: \"{3}\". Is timezone local: \"{4}\" ",
                    timestamp.ToLongDateString(), timestamp.ToLongTimeString(), timestamp.Kind, timeZone, timeZone == TimeZoneInfo.Local), exp);
            }
            return convertedTimestamp;
        }

        /// <summary>
        /// Return DateTime object with correct time for specific TimeZone. DayLight correction is applied
        /// We need this method when we extracting GMT and converting it back to DateTime. DayLight time should be add
        /// in this case.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="timeZone"></param>
        /// <returns></returns>
        public static DateTime CorrectWithDaylightSaving(DateTime timestamp, TimeZoneInfo timeZone)
        {
            DateTime correctTimestamp = timestamp;
            // Times skipped by a spring-forward gap are invalid, and ConvertTimeToUtc throws on
            // them; shifting by one hour moves them past the gap, e.g. 02:30 becomes 03:30.
            // Ambiguous fall-back times are moved forward too.
            if (timeZone.IsInvalidTime(timestamp))
            {
                correctTimestamp = timestamp.AddHours(1);
            }
            else
            {
                if (timeZone.IsAmbiguousTime(timestamp))
                {
                    correctTimestamp = timestamp.AddHours(1);
                }
            }

            return correctTimestamp;
        }

        /// <summary>
        /// Parse timestamp in one of the following formats: "yyyyMMddTHHmmssZZ", "yyyyMMddTHHmmss", "yyyyMMdd".
        /// "Z" corresponds to Zulu time zone. 
        /// </summary>
        /// <param name="timestamp">String timestamp to parse.</param>
        /// <returns></returns>
        public static DateTime ParseGoogleDateTime(string timestamp)
        {
            DateTime dtResult = DateTime.MinValue;
            Action<String> parse = (format) =>
            {
                // Only the first format that succeeds is kept; later formats are tried only while
                // the result is still MinValue.
                if (dtResult == DateTime.MinValue)
                {
                    try
                    {
                        dtResult = DateTime.ParseExact(timestamp, format, null);
                    }
                    catch (FormatException)
                    {
                    }
                }
            };

            // "ZZ" is cut to a single "Z" so the string matches GoogleUntilDateFormat.
            if (timestamp.EndsWith("ZZ"))
            {
                timestamp = timestamp.Substring(0, timestamp.Length - 1);
            }

            List<string> formats = new List<string>();
            // The order matters: a string that parses under an earlier format stops the later
            // formats from being used.
            formats.Add(GoogleDateFormat);
            formats.Add(GoogleDateWithoutTimeFormat);
            formats.Add(GoogleUntilDateFormat);

            foreach (var format in formats)
            {
                parse(format);
            }

            // A timestamp that really is DateTime.MinValue cannot be told apart from a failed
            // parse, so it also throws.
            if (dtResult == DateTime.MinValue)
            {
                throw new Exception(string.Format("Parsing timestamp(\"{0}\") for recurrence failed", timestamp));
            }
            return dtResult;
        }

        /// <summary>
        /// Checks if datetime is set up to date which means date is minimum date or maximum date or 4500 year
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static bool IsMinDateTime(this DateTime timestamp)
        {
            // The date 4500-01-01 is the smallest of the upper sentinels, so the >= comparisons
            // amount to timestamp >= 4500-01-01.
            return timestamp == DateTime.MinValue || timestamp == OutlookMinTime
                                || timestamp >= OutlookMaxTime || timestamp >= OutlookEqualityMaxTime
                                || timestamp >= OutlookDefaultTime;
        }

        /// <summary>
        /// Checks if datetime is set up to date which means date is minimum date or maximum date or 4500 year
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static bool IsOutlookMinDateTime(this DateTime timestamp)
        {
            return timestamp == OutlookMinTime
                                || timestamp == OutlookMaxTime || timestamp == OutlookEqualityMaxTime
                                || timestamp == OutlookDefaultTime;
        }
        /// <summary>
        /// Checks if the datetime is valid for the functioning of RalneLia
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns>Returns true if the date is set and lies within the range supported by Outlook</returns>
        public static bool IsValidDateTime(this DateTime timestamp)
        {
            // The result is true only when the value is strictly between 1601-04-01 and
            // 4500-01-01.
            return !IsMinDateTime(timestamp) 
                && timestamp != DateTime.MinValue
                && timestamp != OutlookDefaultTime
                && timestamp != new DateTime(1, 1, 1)
                && timestamp > OutlookMinTime && timestamp < OutlookMaxTime;
        }

        /// <summary>
        /// Verifies whether the passed argument value are within the ranges to create the datetime.
        /// Notes: one can call this method from intuitively holding a intellisense to verify the validity
        /// of the range.
        /// The following example demonstrite the same:
        /// DateTime dtPassed;
        /// var _isValid = dtPassed.VerifyArgumentRange(year, month, day)
        /// </summary>
        /// <param name="year">year expected</param>
        /// <param name="month">month exprected</param>
        /// <param name="day">day expected</param>
        /// <returns></returns>
        public static bool VerifyArgumentRange(this DateTime timestamp, int year, int month, int day)
        {
            // The year can go up to 4501 (OutlookDefaultTime.Year), above the 4500 cutoff that
            // IsValidDateTime uses.
            if (year < DateTime.MinValue.Year || year > OutlookDefaultTime.Year)
                return false;
            if (month < 1 || month > 12)
                return false;
            if (day < 1 || day > DateTime.DaysInMonth(year, month))
                return false;

            return true;
        }

        /// <summary>
        /// Format teh date and time for use in find/ advanced find
        /// </summary>
        /// <param name="timestamp">Date time to format</param>
        /// <returns></returns>
        public static string FormatForFind(this DateTime timestamp)
        {
            // Uses culture-invariant month names, e.g. "5 Mar 2021 09:07"; hours are on a 24-hour
            // clock.
            return string.Format("{0} {1} {2} {3}:{4}", timestamp.Day,
                                timestamp.ToString("MMM", CultureInfo.InvariantCulture),
                                timestamp.Year,
                                timestamp.ToString("HH"),
                                timestamp.ToString("mm"));
        }
    }
}
