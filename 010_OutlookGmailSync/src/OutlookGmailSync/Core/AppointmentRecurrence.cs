/*
 * Converts a recurring appointment's repeat rule between an Outlook RecurrencePattern and the
 * iCalendar text that Google Calendar events carry, holding it as one set of properties with UTC
 * dates. Both constructors end in InitializeFromPattern. An Outlook item's pattern is read
 * directly. A Google event's DTSTART, DTEND and RRULE lines are first applied to a scratch Outlook
 * pattern, so the result passes through the same pattern rules. Update writes the properties back,
 * either onto an Outlook appointment's pattern or as new recurrence text on a Google event. Equals
 * and Merge walk the same property list through the two ActWithAllProperties overloads, and the
 * running Outlook major version decides whether yearly intervals are counted in months or years.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Outlook = Microsoft.Office.Interop.Outlook;
using Google.GData.Calendar;
using Google.GData.Extensions;
using CalendarAPI;
using InstallHelpers;
using OutlookGmailSync.Managers;
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// Holds one recurrence rule in a form both calendars can be compared and merged on. Which
    /// calendar an instance stands for is kept in Type, which neither constructor sets.
    /// </summary>
    public class AppointmentRecurrence
    {
        /// <summary>
        /// Shared by every instance; only its MajorVersion is read, to choose between month-based
        /// and year-based yearly intervals.
        /// </summary>
        static OutlookInfo OlInfo = new OutlookInfo();
        /// <summary>
        /// The three timestamp layouts ParseGoogleDateTime tries, in this order: local date-time,
        /// bare date for all-day events, and date-time with a trailing UTC marker as used in UNTIL.
        /// Update writes with the first two.
        /// </summary>
        const string googleDateWithoutTimeFormat = "yyyyMMdd";
        const string googleDateFormat = "yyyyMMddTHHmmss";
        const string googleUntilDateFormat = "yyyyMMddTHHmmssZ";

        /// <summary>
        /// Maps an RRULE FREQ value to an Outlook recurrence type. Sub-daily frequencies collapse
        /// to daily because OlRecurrenceType has no finer unit. A FREQ not listed here leaves the
        /// scratch pattern's type unchanged.
        /// </summary>
        static Dictionary<string, Microsoft.Office.Interop.Outlook.OlRecurrenceType> recurrenceTypes = new Dictionary<string, Outlook.OlRecurrenceType>() {
            {"SECONDLY", Outlook.OlRecurrenceType.olRecursDaily},
            {"MINUTELY", Outlook.OlRecurrenceType.olRecursDaily},
            {"HOURLY", Outlook.OlRecurrenceType.olRecursDaily},
            {"DAILY", Outlook.OlRecurrenceType.olRecursDaily},
            {"WEEKLY", Outlook.OlRecurrenceType.olRecursWeekly},
            {"MONTHLY", Outlook.OlRecurrenceType.olRecursMonthly},
            {"YEARLY", Outlook.OlRecurrenceType.olRecursYearly}
        };
        /// <summary>
        /// Two-letter RRULE day codes and their Outlook day flags, used both to read BYDAY and to
        /// build it in GetDaysOfWeekString. An unknown code raises KeyNotFoundException wherever
        /// the indexer is used.
        /// </summary>
        static Dictionary<string, Microsoft.Office.Interop.Outlook.OlDaysOfWeek> daysOfWeekDefinitions = new Dictionary<string, Microsoft.Office.Interop.Outlook.OlDaysOfWeek>() {
            {"MO", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olMonday },
            {"TU", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olTuesday },
            {"WE", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olWednesday },
            {"TH", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olThursday },
            {"FR", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olFriday },
            {"SA", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olSaturday },
            {"SU", Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olSunday },
        };
        
        /// <summary>
        /// Which of the following fields are meaningful depends on RecurrenceType, as
        /// InitializeFromPattern reads them. Weekly uses DayOfWeekMask, monthly uses DayOfMonth,
        /// monthly-Nth uses Instance plus the mask, yearly uses Month plus DayOfMonth, and
        /// yearly-Nth uses Instance, Month and the mask. Fields a type does not use keep their
        /// Initialize defaults.
        /// </summary>
        public Outlook.OlRecurrenceType RecurrenceType { get; set; }
        /// <summary>
        /// For yearly types this is in months when Outlook's major version is 14 or later, so every
        /// two years is stored as 24. YearlyInterval converts it back.
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// Length of each occurrence in minutes, copied from the pattern's Duration.
        /// </summary>
        public int Duration { get; set; }
        public Outlook.OlDaysOfWeek DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        /// <summary>
        /// Week-of-month ordinal. When reading RRULE, -1 (last) is stored as 5, and Update writes 5
        /// back as -1.
        /// </summary>
        public int Instance { get; set; }
        public int Month { get; set; }

        /// <summary>
        /// The pattern's first date combined with the occurrence start time, stored in UTC.
        /// StartDateTimeZone is the zone it was converted from; InitializeFromPattern sets it to
        /// the local zone.
        /// </summary>
        public DateTime PatternStartDateUTC { get; set; }
        public TimeZoneInfo StartDateTimeZone { get; set; }
        /// <summary>
        /// Converted from the pattern's end date in the local zone. It is only written back to a
        /// pattern when NoEndDate is false.
        /// </summary>
        public DateTime PatternEndDateUTC { get; set; }
        public TimeZoneInfo EndDateTimeZone { get; set; }

        /// <summary>
        /// Occurrence count copied from the pattern. Update sends it as COUNT whenever NoEndDate is
        /// false.
        /// </summary>
        public int Occurences { get; set; }
        public bool NoEndDate { get; set; }
        /// <summary>
        /// Timestamp that Merge passes to MergeRulesManager for this object's side; the
        /// constructors leave it unset.
        /// </summary>
        public DateTime LastModifiedUTC { get; set; }

        /// <summary>
        /// Only this instance's Type is read when deciding which object supplies the Google value
        /// and which the Outlook value.
        /// </summary>
        public CalendarType Type { get; set; }

        public List<GeneralAppointment> RecurrenceExceptions { get; set; }

        /// <summary>
        /// Resets the pattern fields before a constructor fills them. Interval starts at 1 rather
        /// than 0, so a type that never sets it still repeats every unit.
        /// </summary>
        void Initialize()
        {
            DayOfWeekMask = default(Outlook.OlDaysOfWeek);
            DayOfMonth = 0;
            Instance = 0;
            Month = 0;
            Interval = 1;
            PatternStartDateUTC = DateTime.MinValue;
            PatternEndDateUTC = DateTime.MinValue;
            Occurences = 0;
            NoEndDate = false;
        }

        /// <summary>
        /// Reads the recurrence of an existing Outlook appointment. The pattern COM object is
        /// released once its values are copied, so this instance keeps no reference to it.
        /// </summary>
        public AppointmentRecurrence(Outlook.AppointmentItem appointment)
        {
            this.Initialize();

            var pattern = appointment.GetRecurrencePattern();
            InitializeFromPattern(pattern);
            OutlookCalendarWrapper.ReleaseComObject(pattern);
        }

        /// <summary>
        /// Copies a live Outlook pattern into the properties, ending with UTC dates. Only the
        /// fields that matter for the pattern's type are read, so the switch also decides which
        /// properties keep their Initialize defaults. RecurrenceExceptions is replaced with a new
        /// empty list on each call.
        /// </summary>
        void InitializeFromPattern(Outlook.RecurrencePattern pattern)
        {
            RecurrenceExceptions = new List<GeneralAppointment>();

            Occurences = pattern.Occurrences;

            StartDateTimeZone = TimeZoneInfo.Local;
            // PatternStartDate supplies the first day and StartTime the clock time, so the two are
            // combined. For example, a start date of 15 March with a start time of 10:00 gives 15
            // March 10:00 local, which is then converted to UTC.
            PatternStartDateUTC = new DateTime(
                                        pattern.PatternStartDate.Year,
                                        pattern.PatternStartDate.Month,
                                        pattern.PatternStartDate.Day,

                                        pattern.StartTime.Hour,
                                        pattern.StartTime.Minute,
                                        pattern.StartTime.Second);
            PatternStartDateUTC = PatternStartDateUTC.ConvertTimeToUTC(StartDateTimeZone);

            EndDateTimeZone = TimeZoneInfo.Local;
            // Converted as it stands, time part included, from the local zone.
            PatternEndDateUTC = pattern.PatternEndDate.ConvertTimeToUTC(EndDateTimeZone);
            NoEndDate = pattern.NoEndDate;

            Duration = pattern.Duration;
            RecurrenceType = pattern.RecurrenceType;

            // Any type not listed here leaves Interval, DayOfWeekMask, DayOfMonth, Instance and
            // Month at the values Initialize set.
            switch (pattern.RecurrenceType)
            {
                case Outlook.OlRecurrenceType.olRecursDaily:
                    {
                        Interval = pattern.Interval;
                    } break;

                case Outlook.OlRecurrenceType.olRecursWeekly:
                    {
                        Interval = pattern.Interval;
                        DayOfWeekMask = pattern.DayOfWeekMask;
                    } break;
                case Outlook.OlRecurrenceType.olRecursMonthly:
                    {
                        DayOfMonth = pattern.DayOfMonth;
                        Interval = pattern.Interval;
                    } break;

                // Nth-weekday monthly: Instance picks the week, so 2 with a Tuesday mask means the
                // second Tuesday.
                case Outlook.OlRecurrenceType.olRecursMonthNth:
                    {
                        Instance = pattern.Instance;

                        Interval = pattern.Interval;
                        DayOfWeekMask = pattern.DayOfWeekMask;
                    } break;

                case Outlook.OlRecurrenceType.olRecursYearly:
                    {
                        Interval = pattern.Interval;

                        Month = pattern.MonthOfYear;
                        DayOfMonth = pattern.DayOfMonth;
                    } break;

                case Outlook.OlRecurrenceType.olRecursYearNth:
                    {
                        Interval = pattern.Interval;

                        Instance = pattern.Instance;
                        Month = pattern.MonthOfYear;
                        DayOfWeekMask = pattern.DayOfWeekMask;
                    } break;
            }
        }

        /// <summary>
        /// Splits an RRULE body into a key/value map. "FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE" gives
        /// FREQ→WEEKLY, INTERVAL→2 and BYDAY→MO,WE. Empty segments and segments without '=' are
        /// dropped, and the value is only the text between the first and second '='. A repeated key
        /// makes ToDictionary throw ArgumentException, which the Google constructor wraps.
        /// </summary>
        Dictionary<string, string> GetParametersFromString(string parameters)
        {
            return parameters.Split(';')
                             .Where(x => x.Length > 0 && x.Contains("="))
                             .Select(x => x.Split('='))
                             .Where(x => x.Length > 1)
                             .ToDictionary(x => x[0], x => x[1]);
        }

        /// <summary>
        /// Splits a DTSTART or DTEND value on ':' into an optional TZID part and the timestamp,
        /// which is always taken from the last part. "TZID=Europe/Berlin:20140315T100000" yields
        /// that zone and 15 March 10:00. A bare "20140315T100000" has no TZID, so the zone comes
        /// back null and the caller falls back to its own zone.
        /// </summary>
        Tuple<TimeZoneInfo, DateTime> GetDateTimeWithTimeZoneFromString(string datetimeString)
        {
            var datetimeStringParts = datetimeString.Split(':');
            DateTime datetime = ParseGoogleDateTime(datetimeStringParts.Last());

            if (!datetimeStringParts[0].Contains("TZID="))
            {
                return new Tuple<TimeZoneInfo, DateTime>(null, datetime);
            }

            // The name is looked up after stripping the TZID= prefix. Update writes names back
            // with the same helper's GetTimeZoneName.
            var timeZone = TimeZoneUtility.Instance.GetTimeZoneByName(datetimeStringParts[0].Replace("TZID=", ""));
            return new Tuple<TimeZoneInfo, DateTime>(timeZone, datetime);
        }
        
        /// <summary>
        /// Tries the three layouts in order and keeps the first that parses, using the current
        /// culture because no provider is passed. "20140315" fails the first layout and succeeds on
        /// the second. "20140315T100000Z" fails the first two and matches the third. If the value
        /// is still MinValue after all three tries, the method throws.
        /// </summary>
        DateTime ParseGoogleDateTime(string timestamp)
        {
            DateTime datetime = DateTime.MinValue;

            // An attempt runs only while nothing has parsed, so a later layout never overwrites an
            // earlier success. FormatException is swallowed so the next layout gets its turn.
            Action<string> ParseAttempt = format =>
            {
                if (datetime == DateTime.MinValue)
                {
                    try
                    {
                        datetime = DateTime.ParseExact(timestamp, format, null);
                    }
                    catch (FormatException)
                    { }
                }
            };

            ParseAttempt(googleDateFormat);
            ParseAttempt(googleDateWithoutTimeFormat);
            ParseAttempt(googleUntilDateFormat);

            if (datetime == DateTime.MinValue)
            {
                throw new Exception($"Parsing timestamp(\"{timestamp}\") for recurrence failed");
            }

            return datetime;
        }

        /// <summary>
        /// Looks up a FREQ value directly, so an unknown value raises KeyNotFoundException instead
        /// of being ignored.
        /// </summary>
        void SetRecurrenceTypeFromString(string recurrenceType)
        {
            RecurrenceType = recurrenceTypes[recurrenceType];
        }

        /// <summary>
        /// Builds a comma-separated BYDAY list by keeping each day whose bit is set in the mask, so
        /// Monday|Wednesday gives "MO,WE". An empty mask gives an empty string, because every day
        /// flag is non-zero.
        /// </summary>
        string GetDaysOfWeekString(Outlook.OlDaysOfWeek daysOfWeekMask)
        {
            return string.Join(",", daysOfWeekDefinitions.Where(x => ((x.Value & daysOfWeekMask) == x.Value))
                                                        .Select(x => x.Key));
        }

        /// <summary>
        /// Turns "MO,FR" into Monday|Friday and stores it in DayOfWeekMask. Tokens other than the
        /// seven plain codes, such as "2TU", add nothing.
        /// </summary>
        void SetDaysOfWeekFromString(string daysOfWeekString)
        {
            Outlook.OlDaysOfWeek daysOfWeekMask = default(Outlook.OlDaysOfWeek);

            foreach (var dayDefinition in daysOfWeekString.Split((',')))
            {
                switch (dayDefinition)
                {
                    case "MO":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olMonday;
                        break;
                    case "TU":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olTuesday;
                        break;
                    case "WE":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olWednesday;
                        break;
                    case "TH":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olThursday;
                        break;
                    case "FR":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olFriday;
                        break;
                    case "SA":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olSaturday;
                        break;
                    case "SU":
                        daysOfWeekMask |= Outlook.OlDaysOfWeek.olSunday;
                        break;
                }
            }

            DayOfWeekMask = daysOfWeekMask;
        }

        /// <summary>
        /// Reads a Google event's recurrence text by applying its DTSTART, DTEND and RRULE lines to
        /// a scratch Outlook pattern, then copying that pattern through InitializeFromPattern.
        /// calendarTimeZone is the fallback zone for timestamps without a TZID. Any failure inside
        /// the line loop is rethrown with the recurrence text attached. Recurrence is read before
        /// that block, so it must not be null.
        /// </summary>
        public AppointmentRecurrence(EventEntry calendarEvent, TimeZoneInfo calendarTimeZone)
        {
            this.Initialize();
            
            var lineSeparators = new string[] { "\r\n" };            
            // Only the first RRULE line is applied; any later ones are skipped.
            bool rruleReaded = false;
            var tzid = calendarTimeZone;

            // The appointment exists only to obtain a pattern object. Its reference is released at
            // once, while the pattern is kept until InitializeFromPattern has copied it.
            Outlook.AppointmentItem olAppointment = OutlookCalendarWrapper.CreateAppointment();
            var pattern = olAppointment.GetRecurrencePattern();
            OutlookCalendarWrapper.ReleaseComObject(olAppointment);

            string recurrenceString = calendarEvent.Recurrence.Value;
            // Actually the recurrence data "contains the raw recurring event description, encoded
            // in the iCalendar definition of recurrence data": http://groups.google.com/support/forum/#!topic/k-9-mail/rpFse72pQaI
            int pos = recurrenceString.IndexOf("BEGIN:");
            // Everything from the first BEGIN: onward is dropped, leaving only the property lines
            // that precede it.
            if (pos >= 0)
            {
                recurrenceString = recurrenceString.Substring(0, pos);
            }

            try
            {
                foreach (string line in recurrenceString.Split(lineSeparators, StringSplitOptions.RemoveEmptyEntries))
                {
                    if(line.StartsWith("DTSTART"))
                    {
                        // Skips the fixed 8-character prefix. For "DTSTART;TZID=X:20140315T100000"
                        // this leaves "TZID=X:20140315T100000". For "DTSTART:20140315T100000" it
                        // also skips the colon, leaving just the timestamp.
                        string datetimeString = line.Substring("DTSTART;".Length, line.Length - "DTSTART;".Length);
                        var additionalInformations = GetDateTimeWithTimeZoneFromString(datetimeString);
                        var datetime = additionalInformations.Item2;

                        // A TZID on DTSTART replaces the fallback zone for the rest of the text,
                        // so DTEND and a non-UTC UNTIL are read in the same zone.
                        if (additionalInformations.Item1 != null)
                        {
                            tzid = additionalInformations.Item1;
                        }
                        else
                        {
                            // Marking the kind Unspecified lets ConvertTime treat the value as a
                            // time in tzid. ConvertTime throws ArgumentException when a value's
                            // Kind disagrees with the source zone.
                            datetime = DateTime.SpecifyKind(datetime, DateTimeKind.Unspecified);
                        }

                        // The start is converted from the event's zone to the local zone and used
                        // both as the first date and as the daily start time.
                        pattern.PatternStartDate = pattern.StartTime = TimeZoneInfo.ConvertTime(datetime, tzid, TimeZoneInfo.Local);
                    }
                    else if (line.StartsWith("DTEND"))
                    {
                        string datetimeString = line.Substring("DTEND;".Length, line.Length - "DTEND;".Length);
                        var additionalInformations = GetDateTimeWithTimeZoneFromString(datetimeString);

                        // Both ends are taken to UTC so that differing zones on DTSTART and DTEND
                        // still subtract correctly. DTSTART 10:00 and DTEND 11:30 in the same zone
                        // give 90. The cast drops fractions of a minute.
                        pattern.Duration = (int)(additionalInformations.Item2.ConvertTimeToUTC(additionalInformations.Item1 ?? tzid) - pattern.PatternStartDate.ConvertTimeToUTC(TimeZoneInfo.Local)).TotalMinutes;
                        // EndTime is derived from the start plus Duration, so it agrees with
                        // Duration rather than with DTEND's own clock time.
                        pattern.EndTime = pattern.PatternStartDate + new TimeSpan(0, 0, pattern.Duration, 0, 0);  // https://support.google.com/calendar/thread/7726403?hl=en
                    }
                    else if (line.StartsWith("RRULE:") && !rruleReaded)
                    {
                        rruleReaded = true;

                        string ruleString = line.Substring("RRULE:".Length, line.Length - "RRULE:".Length);
                        var ruleParameters = GetParametersFromString(ruleString);

                        // An absent or unlisted FREQ keeps whatever type the scratch pattern
                        // already had. FREQ is handled first because the INTERVAL, BYDAY and
                        // BYMONTHDAY steps below branch on the type.
                        if (ruleParameters.ContainsKey("FREQ") && recurrenceTypes.ContainsKey(ruleParameters["FREQ"]))
                        {
                            pattern.RecurrenceType = recurrenceTypes[ruleParameters["FREQ"]];
                        }
                        if (ruleParameters.ContainsKey("INTERVAL"))
                        {
                            // TryParse sets interval to 0 on a non-numeric value, and zero or
                            // negative values fall back to 1.
                            int interval = 1;
                            Int32.TryParse(ruleParameters["INTERVAL"], out interval);
                            if (interval <= 0)
                            {
                                interval = 1;
                            }
                            // For yearly rules on an Outlook major version below 14, the interval
                            // is not applied and the pattern keeps its own value. From 14 on, a
                            // yearly interval is written in months, so INTERVAL=2 becomes 24.
                            // Other types take the interval as given.
                            if (OlInfo.MajorVersion >= 14 || pattern.RecurrenceType != Outlook.OlRecurrenceType.olRecursYearly)
                            {
                                if (OlInfo.MajorVersion >= 14 && pattern.RecurrenceType == Outlook.OlRecurrenceType.olRecursYearly)
                                {
                                    var interval_months = interval * 12;
                                    if (interval_months < 100)
                                    {
                                        pattern.Interval = interval_months;
                                    }
                                    else
                                    {
                                        pattern.Interval = interval_months;
                                    }
                                }
                                else if (interval > 0)
                                {
                                    pattern.Interval = interval;
                                }
                            }
                        }
                        if (ruleParameters.ContainsKey("BYDAY"))
                        {
                            // Splits each BYDAY item into an optional signed ordinal and the day
                            // code: "-1SU" gives -1 and SU, "2TU" gives 2 and TU, and "MO" gives
                            // an empty ordinal.
                            Regex daysOfWeekParser = new Regex(@"^(?<instance>[-\d]*)(?<day>\w+)");
                            Outlook.OlDaysOfWeek daysOfWeekMask = default(Outlook.OlDaysOfWeek);

                            foreach (var daysOfWeekString in ruleParameters["BYDAY"].Split(','))
                            {
                                Match m = daysOfWeekParser.Match(daysOfWeekString);
                                if (!string.IsNullOrWhiteSpace(m.Groups["instance"].Value))
                                {
                                    int instance = Int32.MinValue;
                                    Int32.TryParse(m.Groups["instance"].Value, out instance);
                                    if (instance > Int32.MinValue)
                                    {
                                        // An ordinal only changes monthly or yearly rules, which
                                        // switch to their Nth-weekday variants. A weekly rule
                                        // ignores it and keeps collecting days below.
                                        if (pattern.RecurrenceType == Outlook.OlRecurrenceType.olRecursMonthly || pattern.RecurrenceType == Outlook.OlRecurrenceType.olRecursYearly)
                                        {
                                            // The interval is saved and assigned again after the
                                            // type change, so the new type keeps the value set
                                            // earlier.
                                            var interval = pattern.Interval;
                                            pattern.RecurrenceType = (pattern.RecurrenceType == Outlook.OlRecurrenceType.olRecursMonthly) ? Outlook.OlRecurrenceType.olRecursMonthNth : Outlook.OlRecurrenceType.olRecursYearNth;
                                            pattern.Interval = interval;
                                            // Negative ordinals count from the end: -1 becomes 6 +
                                            // -1 = 5, the value Update writes back as -1. Positive
                                            // ordinals are used as they are.
                                            pattern.Instance = instance > 0 ? instance : 6 + instance;
                                            daysOfWeekMask = daysOfWeekDefinitions[m.Groups["day"].Value];
                                            // Only the first day that carries an ordinal is used;
                                            // the loop stops here.
                                            break;
                                            /*Note: Sometimes the recurrence pattern (BYDAY=5TU) doesn't match with the actual date.
                                             * But what google says is right (or perhaps create/update in google time?)
                                             *  and with Outlook new all day event dialog it is also right.
                                             * Also this way (Google's wrong) patern could mean peoples birthday,
                                             * that should always be synced at actual weekday (example: 15.3.2014) and not monday (10.3.2014)
                                             * or tuesday (11.3.2014). */
                                        }
                                    }
                                }
                                // Weekly rules combine all listed days into one mask. Other types
                                // keep just the first day seen.
                                if (pattern.RecurrenceType == Outlook.OlRecurrenceType.olRecursWeekly)
                                {
                                    daysOfWeekMask |= daysOfWeekDefinitions[m.Groups["day"].Value];
                                }
                                else if ((int)daysOfWeekMask == 0)
                                {
                                    daysOfWeekMask = daysOfWeekDefinitions[m.Groups["day"].Value];
                                }
                            }

                            // A plain monthly rule repeats by day of month, so the day mask is
                            // applied only once an ordinal has made it an Nth rule.
                            if (pattern.RecurrenceType != Outlook.OlRecurrenceType.olRecursMonthly || pattern.Instance != 0)
                            {
                                pattern.DayOfWeekMask = daysOfWeekMask;
                            }
                        }
                        if (ruleParameters.ContainsKey("BYMONTHDAY"))
                        {
                            int day = 0;
                            Int32.TryParse(ruleParameters["BYMONTHDAY"], out day);
                            // BYMONTHDAY=-1 together with BYMONTH means the last day of that
                            // month, worked out for the current year. BYMONTH=2 gives 29 in a leap
                            // year and 28 otherwise. A month outside 1 to 12 makes DaysInMonth
                            // throw ArgumentOutOfRangeException, which the catch below wraps.
                            if (day == -1 && ruleParameters.ContainsKey("BYMONTH"))
                            {
                                int month = 0;
                                Int32.TryParse(ruleParameters["BYMONTH"], out month);
                                pattern.DayOfMonth = DateTime.DaysInMonth(DateTime.Now.Year, month);
                            }
                            else if (pattern.DayOfMonth != day)
                            {
                                //Outlook.exe 14.0.7113.5003, if the day is set to 29 or more,
                                //error is thrown "the day must be between 1 and X".
                                pattern.DayOfMonth = day;
                            }
                        }
                        if (ruleParameters.ContainsKey("BYMONTH"))
                        {
                            int monthOfYear = 0;
                            Int32.TryParse(ruleParameters["BYMONTH"], out monthOfYear);
                            // The month must agree with the start date, so a BYMONTH other than
                            // the start month is replaced by the start month. BYMONTH=5 with a
                            // start in March gives 3.
                            int validMonthOfYear = (monthOfYear == pattern.PatternStartDate.Month) ? monthOfYear : pattern.PatternStartDate.Month;
                            //To prevent "Invalid MonthOfYear" exception.
                            if (pattern.MonthOfYear != validMonthOfYear)
                            {
                                pattern.MonthOfYear = validMonthOfYear;
                            }
                        }
                        if (ruleParameters.ContainsKey("COUNT"))
                        {
                            int count = 1;
                            Int32.TryParse(ruleParameters["COUNT"], out count);
                            // The count is capped at 999, so COUNT=1500 is stored as 999.
                            pattern.Occurrences = count > 999 ? 999 : count; // https://msdn.microsoft.com/en-us/library/bb149174(office.12).aspx
                        }
                        else if (ruleParameters.ContainsKey("UNTIL"))
                        {
                            var until = ParseGoogleDateTime(ruleParameters["UNTIL"]);
                            // UNTIL without a trailing Z is a time in the event's zone and is
                            // converted from tzid. With a Z it is UTC. Either way it ends up in
                            // local time, matching the pattern.
                            if(!ruleParameters["UNTIL"].EndsWith("Z"))
                            {
                                until = TimeZoneInfo.ConvertTime(until, tzid, TimeZoneInfo.Local);
                            }
                            else
                            {
                                until = until.ConvertTimeFromUTC(TimeZoneInfo.Local);
                            }

                            // The end of the first occurrence; an UNTIL earlier than this is
                            // raised to it below.
                            DateTime startTime = pattern.PatternStartDate + new TimeSpan(0, 0, pattern.Duration, 0, 0);;
                            // An UNTIL after the start of year 4499 is treated as unbounded and
                            // sets NoEndDate instead of an end date.
                            if (until > new DateTime(4499, 1, 1))
                            {
                                /* Google:
                                    UNTIL is optional and cannot be present if COUNT is present.
                                    If the date or date-time value specified is not equal to any instance of the recurring event,
                                    the interval of recurring events bounded by the UNTIL x-vrecur value is inclusive of the temporally last instance of the event. */
                                pattern.NoEndDate = true;
                            }
                            else if (until < startTime)
                            {
                                //Outlook.exe 14.0.7113.5003, if end is before start crashes the outlook.
                                //It sets enddate to every first day in month. When all days are set (8 weeks),
                                //then the crash happens. But only if recurringUnit is set to DAILY!!!
                                pattern.PatternEndDate = startTime;
                            }
                            else
                            {
                                pattern.PatternEndDate = until;
                            }
                        }
                        else
                        {
                            // Without COUNT or UNTIL, the rule repeats with no end.
                            pattern.NoEndDate = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, and the message carries
                // the trimmed recurrence text.
                throw new Exception($"Failed to parse recurrence:\r\n\"{recurrenceString}\"", e);
            }

            // Reading the filled pattern back gives the same properties and UTC conversion that an
            // instance built from an Outlook item gets.
            InitializeFromPattern(pattern);
            OutlookCalendarWrapper.ReleaseComObject(pattern);
        }

        /// <summary>
        /// Compares the pattern fields pairwise with Utility.CompareItems and returns true only if
        /// every compared pair matches. LastModifiedUTC, Type and RecurrenceExceptions take no
        /// part. A null or non-AppointmentRecurrence argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var r = obj as AppointmentRecurrence;
            if (r == null)
            {
                return false;
            }

            bool IsEqual = true;
            Action<object, object> ActionForAllProperties = (o1, o2) =>
            {
                IsEqual &= Utility.CompareItems(o1, o2);
            };

            this.ActWithAllProperties(r, ActionForAllProperties);

            return IsEqual;
        }

        /// <summary>
        /// Reconciles two copies of the same rule. Each property pair is passed, with its side's
        /// last-modified time, to MergeRulesManager.MergeObjects, and the returned value is stored
        /// in both objects, so afterwards they hold identical values. The Google and Outlook
        /// timestamps are chosen by this instance's Type; if it is neither, both come from the
        /// argument.
        /// </summary>
        public void Merge(AppointmentRecurrence appointmentRecurrence)
        {
            var googleLastModifiedUTC = (Type == CalendarType.Google) ? this.LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
            var outlookLastModifiedUTC = (Type == CalendarType.Outlook) ? this.LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
            Func<object, object, object> ActionForAllProperties = (googleProperty, outlookProperty) =>
            {
                return MergeRulesManager.MergeObjects(googleProperty, googleLastModifiedUTC,
                                                              outlookProperty, outlookLastModifiedUTC);
            };

            this.ActWithAllProperties(appointmentRecurrence, ActionForAllProperties);
        }

        public static CalendarRelations GetRecurrenceExceptionsRelations()
        {
            return CalendarRelations.Get(SyncCalendarsManager.SettingsFolderPath, "Recurrence Exceptions Relations");
        }

        /// <summary>
        /// Applies a merge function to each property as a (Google value, Outlook value) pair and
        /// writes the result into both this and the argument. The pairing depends only on this
        /// instance's Type: when it is Google the argument is taken as the Outlook side, and vice
        /// versa. The results are cast back to each property's type, so act must return a value of
        /// the type it was given.
        /// </summary>
        void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Func<object, object, object> act)
        {
            AppointmentRecurrence googleAppointmentRecurrence = (Type == CalendarType.Google) ? this : appointmentRecurrence;
            AppointmentRecurrence outlookAppointmentRecurrence = (Type == CalendarType.Outlook) ? this : appointmentRecurrence;

            this.RecurrenceType = appointmentRecurrence.RecurrenceType = (Outlook.OlRecurrenceType)act(googleAppointmentRecurrence.RecurrenceType, outlookAppointmentRecurrence.RecurrenceType);
            this.Interval = appointmentRecurrence.Interval = (int)act(googleAppointmentRecurrence.Interval, outlookAppointmentRecurrence.Interval);
            this.Duration = appointmentRecurrence.Duration = (int)act(googleAppointmentRecurrence.Duration, outlookAppointmentRecurrence.Duration);
            this.DayOfWeekMask = appointmentRecurrence.DayOfWeekMask = (Outlook.OlDaysOfWeek)act(googleAppointmentRecurrence.DayOfWeekMask, outlookAppointmentRecurrence.DayOfWeekMask);
            this.DayOfMonth = appointmentRecurrence.DayOfMonth = (int)act(googleAppointmentRecurrence.DayOfMonth, outlookAppointmentRecurrence.DayOfMonth);
            this.Instance = appointmentRecurrence.Instance = (int)act(googleAppointmentRecurrence.Instance, outlookAppointmentRecurrence.Instance);
            this.Month = appointmentRecurrence.Month = (int)act(googleAppointmentRecurrence.Month, outlookAppointmentRecurrence.Month);
            this.PatternStartDateUTC = appointmentRecurrence.PatternStartDateUTC = (DateTime)act(googleAppointmentRecurrence.PatternStartDateUTC, outlookAppointmentRecurrence.PatternStartDateUTC);
            this.PatternEndDateUTC = appointmentRecurrence.PatternEndDateUTC = (DateTime)act(googleAppointmentRecurrence.PatternEndDateUTC, outlookAppointmentRecurrence.PatternEndDateUTC);
            this.Occurences = appointmentRecurrence.Occurences = (int)act(googleAppointmentRecurrence.Occurences, outlookAppointmentRecurrence.Occurences);
            this.NoEndDate = appointmentRecurrence.NoEndDate = (bool)act(googleAppointmentRecurrence.NoEndDate, outlookAppointmentRecurrence.NoEndDate);
        }

        /// <summary>
        /// Read-only counterpart used by Equals. It passes this object's value first and the
        /// argument's second, and writes nothing back.
        /// </summary>
        void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Action<object, object> act)
        {
            act(RecurrenceType, appointmentRecurrence.RecurrenceType);
            act(Interval, appointmentRecurrence.Interval);
            act(Duration, appointmentRecurrence.Duration);
            act(DayOfWeekMask, appointmentRecurrence.DayOfWeekMask);
            act(DayOfMonth, appointmentRecurrence.DayOfMonth);
            act(Instance, appointmentRecurrence.Instance);
            act(Month, appointmentRecurrence.Month);
            act(PatternStartDateUTC, appointmentRecurrence.PatternStartDateUTC);
            act(Occurences, appointmentRecurrence.Occurences);
            act(NoEndDate, appointmentRecurrence.NoEndDate);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the yearly interval as an RRULE INTERVAL value, matching how the Google
        /// constructor stored it for the running Outlook version.
        /// </summary>
        string YearlyInterval()
        {
            return (OlInfo.MajorVersion >= 14 ? Interval / 12 : Interval).ToString();
        }

        /// <summary>
        /// Writes the properties into a target calendar item. An Outlook AppointmentItem has its
        /// recurrence pattern edited in place, and a Google EventEntry gets newly built recurrence
        /// text. Any other T is left untouched. fAllDayEvent only affects the Google text.
        /// </summary>
        public void Update<T>(T item, bool fAllDayEvent)
        {
            if (item is Outlook.AppointmentItem)
            {
                var outlookAppointment = item as Outlook.AppointmentItem;
                var pattern = outlookAppointment.GetRecurrencePattern();

                //https://support.google.com/calendar/thread/7726403?hl=en
                DateTime patternStart = PatternStartDateUTC.ConvertTimeFromUTC(TimeZoneInfo.Local);

                // The type is assigned before the type-specific fields, so those fields are set on
                // a pattern of the final type.
                pattern.RecurrenceType = RecurrenceType;
                switch (RecurrenceType)
                {
                    case Outlook.OlRecurrenceType.olRecursDaily:
                        {
                            pattern.Interval = Interval;
                        } break;

                    case Outlook.OlRecurrenceType.olRecursWeekly:
                        {
                            pattern.Interval = Interval;
                            pattern.DayOfWeekMask = DayOfWeekMask;
                        } break;

                    case Outlook.OlRecurrenceType.olRecursMonthly:
                        {
                            pattern.DayOfMonth = DayOfMonth;
                            pattern.Interval = Interval;
                        } break;

                    case Outlook.OlRecurrenceType.olRecursMonthNth:
                        {
                            pattern.Instance = Instance;
                            pattern.DayOfWeekMask = DayOfWeekMask;
                            pattern.Interval = Interval;
                        } break;

                    case Outlook.OlRecurrenceType.olRecursYearly:
                        {
                            pattern.Interval = Interval;
                            // A yearly pattern takes its day from the start date rather than from
                            // DayOfMonth, and the day is written only when it differs from the
                            // current one.
                            if (pattern.DayOfMonth != patternStart.Day)
                            {
                                pattern.DayOfMonth = patternStart.Day;
                            }
                        } break;

                    case Outlook.OlRecurrenceType.olRecursYearNth:
                        {
                            pattern.Instance = Instance;
                            pattern.MonthOfYear = Month;
                            pattern.DayOfWeekMask = DayOfWeekMask;
                            pattern.Interval = Interval;
                        } break;
                }

                pattern.NoEndDate = NoEndDate;
                pattern.Duration = Duration;
                // Both StartTime and PatternStartDate take the same local value, and EndTime adds
                // Duration minutes, so a 10:00 start with Duration 90 ends at 11:30.
                pattern.StartTime = pattern.PatternStartDate = patternStart;
                pattern.EndTime = patternStart + new TimeSpan(0, 0, Duration, 0, 0);

                // End settings are written only for bounded rules; otherwise only NoEndDate is
                // set.
                if (!NoEndDate)
                {
                    pattern.Occurrences = Occurences;
                    pattern.PatternEndDate = PatternEndDateUTC.ConvertTimeFromUTC(TimeZoneInfo.Local);
                }
            }
            else if (item is EventEntry)
            {
                var googleEvent = item as EventEntry;
                // RRULE parts are collected by key, then joined at the end as KEY=VALUE pairs
                // separated by semicolons.
                var rule = new Dictionary<string, string>();

                switch (RecurrenceType)
                {
                    case Outlook.OlRecurrenceType.olRecursDaily:
                        {
                            rule["FREQ"] = "DAILY";
                            rule["INTERVAL"] = Interval.ToString();
                        } break;

                    case Outlook.OlRecurrenceType.olRecursWeekly:
                        {
                            rule["FREQ"] = "WEEKLY";
                            rule["INTERVAL"] = Interval.ToString();
                            rule["BYDAY"] = GetDaysOfWeekString(DayOfWeekMask);
                        } break;

                    case Outlook.OlRecurrenceType.olRecursMonthly:
                        {
                            rule["FREQ"] = "MONTHLY";
                            rule["INTERVAL"] = Interval.ToString();
                            rule["BYMONTHDAY"] = DayOfMonth.ToString();

                        } break;

                    case Outlook.OlRecurrenceType.olRecursMonthNth:
                        {
                            rule["FREQ"] = "MONTHLY";
                            rule["INTERVAL"] = Interval.ToString();
                            // Instance 5 is written as -1, the reverse of the 6 + n mapping on
                            // read. Instance 5 with a Tuesday mask gives "-1TU", and Instance 2
                            // gives "2TU".
                            rule["BYDAY"] = string.Format("{0}{1}", Instance == 5 ? -1 : Instance, GetDaysOfWeekString(DayOfWeekMask));
                        } break;

                    case Outlook.OlRecurrenceType.olRecursYearly:
                        {
                            rule["FREQ"] = "YEARLY";
                            // Month and day come from the stored fields here, whereas the Outlook
                            // branch takes the day from the start date.
                            rule["BYMONTH"] = Month.ToString();
                            rule["BYMONTHDAY"] = DayOfMonth.ToString();
                            // The reverse of the month conversion on read: an Interval of 24
                            // becomes INTERVAL=2. The division is integer division. Before
                            // version 14 the interval is kept in years, as on read.
                            rule["INTERVAL"] = YearlyInterval();
                        } break;

                    case Outlook.OlRecurrenceType.olRecursYearNth:
                        {
                            rule["FREQ"] = "YEARLY";
                            rule["BYDAY"] = string.Format("{0}{1}", Instance == 5 ? -1 : Instance, GetDaysOfWeekString(DayOfWeekMask));
                            rule["BYMONTH"] = Month.ToString();
                            rule["INTERVAL"] = YearlyInterval();

                        } break;
                }

                // A bounded rule is sent as COUNT, never as UNTIL, so PatternEndDateUTC does not
                // appear in the Google text.
                if (!NoEndDate)
                {
                    rule["COUNT"] = Occurences.ToString();
                }

                //https://support.google.com/calendar/thread/7726403?hl=en
                string format = (fAllDayEvent == false) ? googleDateFormat : googleDateWithoutTimeFormat;
                string rulePattern = "";
                rulePattern += "DTSTART;TZID={0}:{1}\r\n";
                // All-day events use the date-only layout and get no DTEND line. string.Format
                // then ignores the unused third and fourth arguments.
                if (fAllDayEvent == false)
                {
                    rulePattern += "DTEND;TZID={2}:{3}\r\n";
                }
                rulePattern += "RRULE:{4}";

                googleEvent.Recurrence = new Recurrence();
                // Both TZIDs name StartDateTimeZone, and both times are clock times in that zone.
                // With a 10:00 start and Duration 90, the lines read
                // "DTSTART;TZID=zone:20140315T100000" and "DTEND;TZID=zone:20140315T113000". They
                // are followed by an RRULE line with pairs such as FREQ=WEEKLY, INTERVAL=1,
                // BYDAY=MO,WE and COUNT=10, all separated by CRLF.
                googleEvent.Recurrence.Value = string.Format(rulePattern,
                    TimeZoneUtility.Instance.GetTimeZoneName(StartDateTimeZone),          // Start Time Zone (TZID)
                    PatternStartDateUTC.ConvertTimeFromUTC(StartDateTimeZone).ToString(format),    // Start Time
                    TimeZoneUtility.Instance.GetTimeZoneName(StartDateTimeZone),          // End Time Zone (TZID)
                    (PatternStartDateUTC.ConvertTimeFromUTC(StartDateTimeZone) + new TimeSpan(0, 0, Duration, 0, 0)).ToString(format),   // End Time
                    string.Join(";", rule.Select(x => string.Format("{0}={1}", x.Key, x.Value)))
                );
            }
        }
    }
}
