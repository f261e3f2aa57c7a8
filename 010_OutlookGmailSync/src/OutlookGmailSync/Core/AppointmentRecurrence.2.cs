/*
 * Translates a calendar recurrence rule between an Outlook RecurrencePattern and the recurrence
 * text of a Google EventEntry, keeping the rule in properties whose start and end are shifted to
 * UTC by the local zone's base offset. Both constructors end in InitializeFromPattern: the Outlook
 * one reads the appointment's own pattern, while the Google one parses DTSTART, DTEND and the
 * first RRULE line into a scratch Outlook pattern first. Update writes the stored values back onto
 * an AppointmentItem or an EventEntry, choosing fields by RecurrenceType. Equals and Merge both go
 * through ActWithAllProperties. Type and LastModifiedUTC are not set by the constructors, yet
 * Merge reads them to decide which side is Google and which is Outlook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Google.GData.Calendar;
using OutlookGmailSync.Managers;
using CalendarAPI;
using Google.GData.Extensions;
using System.Text.RegularExpressions;

namespace OutlookGmailSync.Core {
  public class AppointmentRecurrence {
    public OlRecurrenceType RecurrenceType { get; set; }
    public int Interval { get; set; }
    public int Duration { get; set; }
    public OlDaysOfWeek DayOfWeekMask { get; set; }
    public int DayOfMonth { get; set; }
    public int Instance { get; set; }
    public int Month { get; set; }
    /// <summary>
    /// Filled by subtracting TimeZoneInfo.BaseUtcOffset, which is the zone's standard offset with
    /// no daylight adjustment.
    /// </summary>
    public DateTime PatternStartDateUTC { get; set; }
    public TimeZoneInfo StartDateTimeZone { get; set; }
    public DateTime PatternEndDateUTC { get; set; }
    public TimeZoneInfo EndDateTimeZone { get; set; }
    /// <summary>
    /// Copied from the Outlook pattern's Occurrences; Update sends it to Google as COUNT whenever
    /// NoEndDate is false.
    /// </summary>
    public int Occurences { get; set; }
    public bool NoEndDate { get; set; }
    public DateTime LastModifiedUTC { get; set; }
    public Shared.Constants.CalendarType Type { get; set; }
    public List<GeneralAppointment> RecurrenceExceptions { get; set; }

    /// <summary>
    /// Custom format with a literal "T"; a trailing "Z" is not a specifier in the second format, so
    /// it is matched as a literal character and the parsed value carries no zone.
    /// </summary>
    const string googleDateFormat = "yyyyMMddTHHmmss";
    const string googleUntilDateFormat = "yyyyMMddTHHmmssZ";

    /// <summary>
    /// Resets the fields that InitializeFromPattern sets only for some recurrence types, so a
    /// weekly rule, for example, keeps DayOfMonth, Instance and Month at zero and compares
    /// consistently in Equals.
    /// </summary>
    private void Initialize() {
      DayOfWeekMask = (OlDaysOfWeek)0;
      DayOfMonth = Instance = 0;
      Month = 0;
      Interval = 1;
      PatternStartDateUTC = PatternEndDateUTC = DateTime.MinValue;
      Occurences = 0;
      NoEndDate = false;
    }

    /// <summary>
    /// Maps RRULE FREQ values to Outlook types for parsing only. The Nth variants have no key; they
    /// come from a numbered BYDAY entry.
    /// </summary>
    private Dictionary<string, OlRecurrenceType> recurrenceTypes = new Dictionary<string, OlRecurrenceType> {
        { "DAILY", OlRecurrenceType.olRecursDaily },
        { "WEEKLY", OlRecurrenceType.olRecursWeekly },
        { "MONTHLY", OlRecurrenceType.olRecursMonthly },
        { "YEARLY", OlRecurrenceType.olRecursYearly },
      };

    /// <summary>
    /// Serves both directions: GetDaysOfWeekString joins the keys whose flags are set, and the
    /// Google constructor looks up BYDAY codes here, so an unknown code throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<string, OlDaysOfWeek> daysOfWeekDefinitions = new Dictionary<string, OlDaysOfWeek> {
        { "MO", OlDaysOfWeek.olMonday },
        { "TU", OlDaysOfWeek.olTuesday },
        { "WE", OlDaysOfWeek.olWednesday },
        { "TH", OlDaysOfWeek.olThursday },
        { "FR", OlDaysOfWeek.olFriday },
        { "SA", OlDaysOfWeek.olSaturday },
        { "SU", OlDaysOfWeek.olSunday },
      };

    /// <summary>
    /// The pattern is a COM object, so it is released once its values have been copied into this
    /// instance.
    /// </summary>
    public AppointmentRecurrence(AppointmentItem appointment) {
      Initialize();
      var recurrencePattern = appointment.GetRecurrencePattern();
      InitializeFromPattern(recurrencePattern);
      OutlookCalendarWrapper.ReleaseComObject(recurrencePattern);
    }

    /// <summary>
    /// Takes the date from PatternStartDate and the time of day from StartTime, then shifts to UTC.
    /// Example: a 09:30 start in a zone with base offset +02:00 becomes 07:30 in
    /// PatternStartDateUTC. Every case copies Interval; the other fields are copied only where that
    /// recurrence type uses them.
    /// </summary>
    private void InitializeFromPattern(RecurrencePattern pattern) {
      RecurrenceExceptions = new List<GeneralAppointment>();
      Occurences = pattern.Occurrences;
      StartDateTimeZone = TimeZoneInfo.Local;
      PatternStartDateUTC = new DateTime(pattern.PatternStartDate.Year, pattern.PatternStartDate.Month, pattern.PatternStartDate.Day, pattern.StartTime.Hour, pattern.StartTime.Minute, pattern.StartTime.Second);
      PatternStartDateUTC -= StartDateTimeZone.BaseUtcOffset;
      EndDateTimeZone = TimeZoneInfo.Local;
      PatternEndDateUTC = pattern.PatternEndDate - EndDateTimeZone.BaseUtcOffset;
      NoEndDate = pattern.NoEndDate;
      Duration = pattern.Duration;

      RecurrenceType = pattern.RecurrenceType;
      switch (pattern.RecurrenceType) {
        case OlRecurrenceType.olRecursDaily:
          Interval = pattern.Interval;
          break;
        case OlRecurrenceType.olRecursWeekly:
          Interval = pattern.Interval;
          DayOfWeekMask = pattern.DayOfWeekMask;
          break;
        case OlRecurrenceType.olRecursMonthly:
          DayOfMonth = pattern.DayOfMonth;
          Interval = pattern.Interval;
          break;
        case OlRecurrenceType.olRecursMonthNth:
          Instance = pattern.Instance;
          Interval = pattern.Interval;
          DayOfWeekMask = pattern.DayOfWeekMask;
          break;
        case OlRecurrenceType.olRecursYearly:
          Interval = pattern.Interval;
          Month = pattern.MonthOfYear;
          DayOfMonth = pattern.DayOfMonth;
          break;
        case OlRecurrenceType.olRecursYearNth:
          Interval = pattern.Interval;
          Instance = pattern.Instance;
          Month = pattern.MonthOfYear;
          DayOfWeekMask = pattern.DayOfWeekMask;
          break;
      }
    }

    /// <summary>
    /// Example: "FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE" gives three entries. Segments without "=" are
    /// skipped, text after a second "=" is dropped, and a repeated key makes ToDictionary throw
    /// ArgumentException.
    /// </summary>
    private Dictionary<string, string> GetParametersFromString(string parameters) {
      return parameters
        .Split(';')
        .Where(x => x.Length > 0 && x.Contains("="))
        .Select(x => x.Split('='))
        .Where(x => x.Length > 1)
        .ToDictionary(x => x[0], x => x[1]);
    }

    /// <summary>
    /// Expects "TZID=name:timestamp"; the part before the first colon, with "TZID=" stripped, is
    /// the zone name, and the part after it is the timestamp. Input with no colon throws
    /// IndexOutOfRangeException.
    /// </summary>
    private Tuple<TimeZoneInfo, DateTime> GetDateTimeWithTimeZoneFromString(string datetimeString) {
      string[] parts = datetimeString.Split(':');
      var datetime = ParseGoogleDateTime(parts[1]);
      return new Tuple<TimeZoneInfo, DateTime>(TimeZoneUtility.Instance.GetTimeZoneByName(parts[0].Replace("TZID=", "")), datetime);
    }

    /// <summary>
    /// DateTime.MinValue serves as the "not parsed yet" marker: the plain format is tried first,
    /// and a value ending in "Z" fails it and is retried with the until format. If both fail, a
    /// general Exception naming the timestamp is thrown.
    /// </summary>
    private DateTime ParseGoogleDateTime(string timestamp) {
      var datetime = DateTime.MinValue;
      try {
        datetime = DateTime.ParseExact(timestamp, googleDateFormat, null);
      } catch(System.FormatException) {
        
      }

      if (datetime == DateTime.MinValue) {
        try {
          datetime = DateTime.ParseExact(timestamp, googleUntilDateFormat, null);
        } catch(System.FormatException) {
          
        }
      }

      if (datetime == DateTime.MinValue) {
        throw new Exception(String.Format(@"Parsing timestamp(""{0}"") for recurrence failed", timestamp));
      }

      return datetime;
    }

    /// <summary>
    /// Throws KeyNotFoundException for any value other than the four FREQ keys.
    /// </summary>
    private void SetRecurrenceTypeFromString(string recurrenceType) {
      RecurrenceType = recurrenceTypes[recurrenceType];
    }

    /// <summary>
    /// Example: a mask of Monday and Wednesday gives "MO,WE". A zero mask gives an empty string,
    /// since no nonzero flag survives the AND.
    /// </summary>
    private string GetDaysOfWeekString(OlDaysOfWeek daysOfWeekMask) {
      return string.Join(",", daysOfWeekDefinitions
        .Where(x => (x.Value & daysOfWeekMask) == x.Value)
        .Select(x => x.Key));
    }

    /// <summary>
    /// Codes not in the switch are ignored, and the result replaces DayOfWeekMask rather than
    /// adding to it.
    /// </summary>
    private void SetDaysOfWeekFromString(string daysOfWeekString) {
      OlDaysOfWeek value = 0;
      foreach (var day in daysOfWeekString.Split(',')) {
        switch (day) {
          case "MO":
            value |= OlDaysOfWeek.olMonday;
            break;
          case "TU":
            value |= OlDaysOfWeek.olTuesday;
            break;
          case "WE":
            value |= OlDaysOfWeek.olWednesday;
            break;
          case "TH":
            value |= OlDaysOfWeek.olThursday;
            break;
          case "FR":
            value |= OlDaysOfWeek.olFriday;
            break;
          case "SA":
            value |= OlDaysOfWeek.olSaturday;
            break;
          case "SU":
            value |= OlDaysOfWeek.olSunday;
            break;
        };
      }
      DayOfWeekMask = value;
    }

    /// <summary>
    /// A throwaway Outlook appointment is created only to obtain a RecurrencePattern to fill; the
    /// appointment is released at once and the pattern after its values are copied. Lines are
    /// handled in order, so DTEND uses the start set by an earlier DTSTART, and only the first
    /// RRULE line counts.
    /// </summary>
    public AppointmentRecurrence(EventEntry calendarEvent) {
      Initialize();
      var rrules = calendarEvent.Recurrence.Value.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
      var rruleSet = false;
      var timeZone = TimeZoneInfo.Local;
      AppointmentItem outlookAppointment = OutlookCalendarWrapper.CreateAppointment();
      RecurrencePattern recurrencePattern = outlookAppointment.GetRecurrencePattern();
      OutlookCalendarWrapper.ReleaseComObject(outlookAppointment);
      foreach (var line in rrules) {
        if (line.StartsWith("DTSTART;")) {
          var originalDateTime = line.Substring("DTSTART;".Length, line.Length - "DTSTART;".Length);
          var result = GetDateTimeWithTimeZoneFromString(originalDateTime);
          timeZone = result.Item1;
          // Converts from the event's zone to local time: subtract that zone's base offset to
          // reach UTC, then add the local one. Example: 10:00 in +01:00 with local +03:00 becomes
          // 12:00.
          recurrencePattern.PatternStartDate = recurrencePattern.StartTime = result.Item2 - timeZone.BaseUtcOffset + TimeZoneInfo.Local.BaseUtcOffset;
        }
        else if (line.StartsWith("DTEND;")) {
          var end = line.Substring("DTEND;".Length, line.Length - "DTEND;".Length);
          var endResult = GetDateTimeWithTimeZoneFromString(end);
          // Duration is the gap in minutes between end and start, both brought to UTC. Example:
          // start 10:00 and end 11:30 in the same zone give 90.
          recurrencePattern.Duration = (int)(endResult.Item2 - endResult.Item1.BaseUtcOffset - (recurrencePattern.PatternStartDate.Date + recurrencePattern.StartTime.TimeOfDay - TimeZoneInfo.Local.BaseUtcOffset)).TotalMinutes;
          recurrencePattern.EndTime = recurrencePattern.PatternStartDate.Date + recurrencePattern.StartTime.TimeOfDay + new TimeSpan(0, 0, recurrencePattern.Duration, 0, 0);
        }
        else if (line.StartsWith("RRULE:") && !rruleSet) {
          rruleSet = true;
          var rruleValue = line.Substring("RRULE:".Length, line.Length - "RRULE:".Length);

          var ruleParameters = GetParametersFromString(rruleValue);
          // An absent or unknown FREQ leaves the scratch pattern's own default type.
          if (ruleParameters.ContainsKey("FREQ") && recurrenceTypes.ContainsKey(ruleParameters["FREQ"])) {
            recurrencePattern.RecurrenceType = recurrenceTypes[ruleParameters["FREQ"]];
          }

          if (ruleParameters.ContainsKey("INTERVAL")) {
            var interval = 1;
            int.TryParse(ruleParameters["INTERVAL"], out interval);
            // Outlook counts yearly intervals in months, so INTERVAL=2 on a yearly rule is stored
            // as 24; Update divides by 12 again. A non-numeric value yields 0, because TryParse
            // resets its out value on failure.
            recurrencePattern.Interval = recurrencePattern.RecurrenceType == OlRecurrenceType.olRecursYearly ? interval * 12 : interval;
          }

          if (ruleParameters.ContainsKey("BYDAY")) {
            // Splits an entry into an optional signed number and a day code: "2TU" gives instance
            // 2 and TU, "-1FR" gives -1 and FR, "MO" gives an empty instance.
            var regex = new Regex(@"^(?<instance>-?\d*)(?<day>\w+)");
            OlDaysOfWeek days = 0;
            foreach (var day in ruleParameters["BYDAY"].Split(',')) {
              var groups = regex.Match(day);
              if (!String.IsNullOrWhiteSpace(groups.Groups["instance"].Value)) {
                var instance = 0;
                int.TryParse(groups.Groups["instance"].Value, out instance);
                // Outlook uses instance 5 for "last", so -1 is mapped to it; Update maps 5 back to
                // -1.
                if (instance == -1) {
                  instance = 5;
                }
                if (instance > 0) {
                  // A positive instance turns a Monthly type into MonthNth and any other type into
                  // YearNth; with several numbered entries, the last one's instance is kept.
                  recurrencePattern.RecurrenceType = recurrencePattern.RecurrenceType == OlRecurrenceType.olRecursMonthly ? OlRecurrenceType.olRecursMonthNth : OlRecurrenceType.olRecursYearNth;
                  recurrencePattern.Instance = instance;
                }
              }
              days |= daysOfWeekDefinitions[groups.Groups["day"].Value];
            }
            // For a plain Monthly rule with no instance the collected days are not applied.
            if (recurrencePattern.RecurrenceType != OlRecurrenceType.olRecursMonthly || recurrencePattern.Instance != 0) {
              recurrencePattern.DayOfWeekMask = days;
            }
          }

          if (ruleParameters.ContainsKey("BYMONTHDAY")) {
            var dayOfMonth = 0;
            // A single number is expected; a list such as "1,15" fails to parse and gives 0.
            int.TryParse(ruleParameters["BYMONTHDAY"], out dayOfMonth);
            recurrencePattern.DayOfMonth = dayOfMonth;
          }

          if (ruleParameters.ContainsKey("BYMONTH")) {
            var month = 0;
            int.TryParse(ruleParameters["BYMONTH"], out month);
            recurrencePattern.MonthOfYear = month;
          }

          // COUNT takes priority over UNTIL; a rule with neither becomes open-ended.
          if (ruleParameters.ContainsKey("COUNT")) {
            var count = 1;
            int.TryParse(ruleParameters["COUNT"], out count);
            recurrencePattern.Occurrences = count;
          } else if (ruleParameters.ContainsKey("UNTIL")) {
            // An UNTIL ending in "Z" is already UTC; otherwise it is read in the DTSTART zone,
            // then either way shifted to local time.
            recurrencePattern.PatternEndDate = ParseGoogleDateTime(ruleParameters["UNTIL"]) - (ruleParameters["UNTIL"].EndsWith("Z") ? new TimeSpan() : timeZone.BaseUtcOffset) + TimeZoneInfo.Local.BaseUtcOffset;
          } else {
            recurrencePattern.NoEndDate = true;
          }
        }
      }
      // Feeding the filled pattern through the same path as an Outlook appointment leaves both
      // constructors with the same field layout, with both time zones set to local because the
      // pattern already holds local times.
      InitializeFromPattern(recurrencePattern);
      OutlookCalendarWrapper.ReleaseComObject(recurrencePattern);
    }

    /// <summary>
    /// Uses &amp;= so every pair is checked. The pairs are those in the Action overload, which
    /// leaves out PatternEndDateUTC, the time zones, LastModifiedUTC and RecurrenceExceptions.
    /// </summary>
    public override bool Equals(object obj) {
      if (!(obj is AppointmentRecurrence)) {
        return false;
      }
      bool isEqual = true;
      Action<object, object> CompareProperties = (o1, o2) => {
        isEqual &= Utility.CompareItems(o1, o2);
      };
      ActWithAllProperties(obj as AppointmentRecurrence, CompareProperties);
      return isEqual;
    }

    public void Merge(AppointmentRecurrence appointmentRecurrence) {
      // Picks each side's modification time by Type: if this instance is the Google one, its own
      // LastModifiedUTC is the Google time and the other's is the Outlook time, and the reverse
      // for Outlook.
      var googleModifiedUTC = Type == Shared.Constants.CalendarType.GOOGLE ? LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
      var outlookModifiedUTC = Type == Shared.Constants.CalendarType.OUTLOOK ? LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
      // MergeRulesManager.MergeObjects gets each Google value and Outlook value with its side's
      // time, and its result is written into both instances.
      Func<object, object, object> MergeProperty = (googleProperty, outlookProperty) => {
        return MergeRulesManager.MergeObjects(googleProperty, googleModifiedUTC, outlookProperty, outlookModifiedUTC);
      };
      ActWithAllProperties(appointmentRecurrence, MergeProperty);
    }

    /// <summary>
    /// Loads the relations kept under the settings folder with the name "Recurrence Exceptions
    /// Relations".
    /// </summary>
    public static CalendarRelations GetRecurrenceExceptionsRelations() {
      return CalendarRelations.Get(SyncCalendarsManager.SettingsFolderPath, "Recurrence Exceptions Relations");
    }

    /// <summary>
    /// Passes values in fixed Google-then-Outlook order by Type and assigns each result to both
    /// this instance and the argument, so after Merge the two hold identical values.
    /// </summary>
    private void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Func<object, object, object> act) {
      var googleRecurrence = Type == Shared.Constants.CalendarType.GOOGLE ? this : appointmentRecurrence;
      var outlookRecurrence = Type == Shared.Constants.CalendarType.OUTLOOK ? this : appointmentRecurrence;
      RecurrenceType = appointmentRecurrence.RecurrenceType = (OlRecurrenceType)act(googleRecurrence.RecurrenceType, outlookRecurrence.RecurrenceType);
      Interval = appointmentRecurrence.Interval = (int)act(googleRecurrence.Interval, outlookRecurrence.Interval);
      Duration = appointmentRecurrence.Duration = (int)act(googleRecurrence.Duration, outlookRecurrence.Duration);
      DayOfWeekMask = appointmentRecurrence.DayOfWeekMask = (OlDaysOfWeek)act(googleRecurrence.DayOfWeekMask, outlookRecurrence.DayOfWeekMask);
      DayOfMonth = appointmentRecurrence.DayOfMonth = (int)act(googleRecurrence.DayOfMonth, outlookRecurrence.DayOfMonth);
      Instance = appointmentRecurrence.Instance = (int)act(googleRecurrence.Instance, outlookRecurrence.Instance);
      Month = appointmentRecurrence.Month = (int)act(googleRecurrence.Month, outlookRecurrence.Month);
      PatternStartDateUTC = appointmentRecurrence.PatternStartDateUTC = (DateTime)act(googleRecurrence.PatternStartDateUTC, outlookRecurrence.PatternStartDateUTC);
      PatternEndDateUTC = appointmentRecurrence.PatternEndDateUTC = (DateTime)act(googleRecurrence.PatternEndDateUTC, outlookRecurrence.PatternEndDateUTC);
      Occurences = appointmentRecurrence.Occurences = (int)act(googleRecurrence.Occurences, outlookRecurrence.Occurences);
      NoEndDate = appointmentRecurrence.NoEndDate = (bool)act(googleRecurrence.NoEndDate, outlookRecurrence.NoEndDate);
    }

    /// <summary>
    /// Passes this instance's value first and the argument's second, with no Google or Outlook
    /// ordering, and writes nothing back.
    /// </summary>
    private void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Action<object, object> act) {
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

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    /// <summary>
    /// Dispatches on the runtime type of item; anything that is neither an AppointmentItem nor an
    /// EventEntry is left untouched.
    /// </summary>
    public void Update<T>(T item) {
      if (item is AppointmentItem) {
        var appointment = item as AppointmentItem;
        var pattern = appointment.GetRecurrencePattern();
        // Converts back to local wall-clock time with the same base offset used when reading, so a
        // read followed by an update keeps the start unchanged.
        var startTime = PatternStartDateUTC + TimeZoneInfo.Local.BaseUtcOffset;//EndTime = StartTime + Duration
        pattern.RecurrenceType = RecurrenceType;
        switch (RecurrenceType) {
          case OlRecurrenceType.olRecursDaily:
            pattern.Interval = Interval;
            break;
          case OlRecurrenceType.olRecursWeekly:
            pattern.Interval = Interval;
            pattern.DayOfWeekMask = DayOfWeekMask;
            break;
          case OlRecurrenceType.olRecursMonthly:
            pattern.DayOfMonth = DayOfMonth;
            pattern.Interval = Interval;
            break;
          case OlRecurrenceType.olRecursMonthNth:
            pattern.Instance = Instance;
            pattern.Interval = Interval;
            pattern.DayOfWeekMask = DayOfWeekMask;
            break;
          case OlRecurrenceType.olRecursYearly:
            // The yearly day is taken from the start date rather than from DayOfMonth, and
            // MonthOfYear is not set in this branch.
            pattern.DayOfMonth = startTime.Day;
            pattern.Interval = Interval;
            break;
          case OlRecurrenceType.olRecursYearNth:
            pattern.Instance = Instance;
            pattern.DayOfWeekMask = DayOfWeekMask;
            pattern.MonthOfYear = Month;
            pattern.Interval = Interval;
            break;
        }
        pattern.NoEndDate = NoEndDate;
        pattern.Duration = Duration;
        pattern.StartTime = pattern.PatternStartDate = startTime;
        pattern.EndTime = pattern.StartTime + new TimeSpan(0, 0, Duration, 0, 0);
        pattern.Occurrences = Occurences;
        // PatternEndDate is written only for rules that end; an open-ended rule relies on
        // NoEndDate set above.
        if (!NoEndDate) {
          pattern.PatternEndDate = PatternEndDateUTC + TimeZoneInfo.Local.BaseUtcOffset;
        }
      } else if (item is EventEntry) {
        var calendarEvent = item as EventEntry;
        var properties = new Dictionary<string, string>();
        switch (RecurrenceType) {
          case OlRecurrenceType.olRecursDaily:
            properties["FREQ"] = "DAILY";
            properties["INTERVAL"] = Interval.ToString();
            break;
          case OlRecurrenceType.olRecursWeekly:
            properties["FREQ"] = "WEEKLY";
            properties["INTERVAL"] = Interval.ToString();
            properties["BYDAY"] = GetDaysOfWeekString(DayOfWeekMask);
            break;
          case OlRecurrenceType.olRecursMonthly:
            properties["FREQ"] = "MONTHLY";
            properties["INTERVAL"] = Interval.ToString();
            properties["BYMONTHDAY"] = DayOfMonth.ToString();
            break;
          case OlRecurrenceType.olRecursMonthNth:
            properties["FREQ"] = "MONTHLY";
            properties["INTERVAL"] = Interval.ToString();
            // Instance 5 is written as -1. Example: Instance 2 with Tuesday gives "2TU".
            properties["BYDAY"] = string.Format(@"{0}{1}", Instance == 5 ? -1 : Instance, GetDaysOfWeekString(DayOfWeekMask));
            break;
          case OlRecurrenceType.olRecursYearly:
            properties["FREQ"] = "YEARLY";
            properties["BYMONTHDAY"] = DayOfMonth.ToString();
            // Reverses the month-based yearly interval: 24 becomes "2".
            properties["INTERVAL"] = (Interval / 12).ToString();
            break;
          case OlRecurrenceType.olRecursYearNth:
            properties["FREQ"] = "YEARLY";
            properties["BYDAY"] = string.Format(@"{0}{1}", Instance == 5 ? -1 : Instance, GetDaysOfWeekString(DayOfWeekMask));
            properties["BYMONTH"] = Month.ToString();
            properties["INTERVAL"] = (Interval / 12).ToString();
            break;
        };
        // The end is always sent as COUNT, never as UNTIL.
        if (!NoEndDate) {
          properties["COUNT"] = Occurences.ToString();
        }
        // Both DTSTART and DTEND use StartDateTimeZone and local wall-clock times. Example:
        // PatternStartDateUTC at 07:30, a zone with base offset +02:00 and a Duration of 60 give
        // times of 093000 and 103000. The RRULE joins the collected pairs with ";", e.g.
        // "FREQ=WEEKLY;INTERVAL=1;BYDAY=MO,WE".
        calendarEvent.Recurrence = new Recurrence() {
          Value = string.Format("DTSTART;TZID={0}:{1}\r\nDTEND;TZID={2}:{3}\r\nRRULE:{4}",
            TimeZoneUtility.Instance.GetTimeZoneName(StartDateTimeZone),
            (PatternStartDateUTC + StartDateTimeZone.BaseUtcOffset).ToString(googleDateFormat),
            TimeZoneUtility.Instance.GetTimeZoneName(StartDateTimeZone),
            (PatternStartDateUTC + StartDateTimeZone.BaseUtcOffset + new TimeSpan(0, 0, Duration, 0, 0)).ToString(googleDateFormat),
            string.Join(";", properties.Select(x => string.Format(@"{0}={1}", x.Key, x.Value)))
          )
        };
      }
    }
  }
}
