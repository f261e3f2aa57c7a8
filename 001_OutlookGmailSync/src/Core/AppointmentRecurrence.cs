/*
 * Holds a calendar recurrence rule in one shared form so that one series can be compared, merged
 * and written between Outlook and Google Calendar. Each constructor first resets the defaults. It
 * then fills an Outlook RecurrencePattern, either the item's own pattern or a scratch one built
 * from a Google RRULE, and reads it through InitializeFromPattern, so both sides end up in
 * Outlook's terms with the pattern start and end kept in UTC. Merge pairs a Google-side instance
 * with an Outlook-side one, writes the merged values into both and stores the split of recurrence
 * exceptions. ProcessGoogleRecurrenceExceptions and ProcessOutlookRecurrenceExceptions later apply
 * that split to each calendar. Update writes the values back into an Outlook pattern or into a
 * Google RRULE line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using CalendarAPI;
using System.Security;
using DbTransactions;
using System.ComponentModel;
using System.Windows.Forms;
using Google.Apis.Services;
using Shared.Constants;
using Shared.Interfaces;
using Shared.ExtMAPI;
using System.Windows;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Oauth2.v2;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;
using Factory.Outlook;
using Google.Apis.Calendar.v3;
using Google.Apis.Requests;

using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

using Shared;
using Shared.Core;
using Shared.Extensions;
using OutlookGmailSync.Controls;
using OutlookGmailSync.Core.Windows;
using UIControls;
using Shared.Managers;
using OutlookGmailSync.Scheduling;
using OutlookGmailSync.Controls.Account_Settings;
using OutlookGmailSync.Core;
using GlobalHotKeys;
using OutlookGmailSync.Extensions;
using OutlookGmailSync.Managers;
using Google.Apis.Calendar.v3.Data;
using Exception = System.Exception;

namespace OutlookGmailSync.Core
{
    public class AppointmentRecurrence : SyncObject, Shared.Core.Compare.IExtendedEqual
    {
        /// <summary>
        /// Shared by every instance. Its MajorVersion decides whether the item's own time zone is
        /// read and which start time a pattern uses, both here and in Update.
        /// </summary>
        private static InstallHelpers.OutlookInfo OlInfo = new InstallHelpers.OutlookInfo();

        public CalendarAPI.GeneralAppointment Parent { get; set; }

        public OlRecurrenceType RecurrenceType { get; set; }
        public int Interval { get; set; }
        public int Duration { get; set; }

        public OlDaysOfWeek DayOfWeekMask { get; set; } //weekly - pattern, monthly - nth
        public int DayOfMonth { get; set; } //monthly - pattern, yearly pattern

        public int Instance { get; set; } //monthly - nth
        public int Month { get; set; } //yearly - nth

        public DateTime OriginalDateOfStart { get; set; }
        public bool AllDayEvent { get; set; }

        public DateTime PatternStartDateUTC { get; set; }
        public TimeZoneInfo StartDateTimeZone { get; set; }
        public DateTime PatternEndDateUTC { get; set; }
        public TimeZoneInfo EndDateTimeZone { get; set; }

        public int Occurrences { get; set; }
        public bool NoEndDate { get; set; }

        public DateTime LastModifiedUTC { get; set; }
        public CalendarType Type { get; set; }

        public List<GeneralAppointment> RecurrenceExceptions { get; set; }
        public SplittedResult<GeneralAppointment> SplittedRecurrenceExceptions { get; set; }
        /// <summary>
        /// Every line of the Google Recurrence list joined by newlines, set only by the Google
        /// constructor. Lines other than RRULE are kept here even though only RRULE lines are
        /// parsed.
        /// </summary>
        public string originalGoogleReccurenceRule { get; set; }

        public string ParentId { get; set; }

        /// <summary>
        /// Set only by the Outlook constructor from the pattern's start time. It stays false for
        /// Google-built instances, so the duration check at the end of InitializeFromPattern can
        /// mark only Outlook series as all-day.
        /// </summary>
        bool isStartsAtMidnight = false;

        /// <summary>
        /// Resets every pattern field before a constructor fills it, so fields that a recurrence
        /// type doesn't use stay at 0 and compare equal across calendars. For example, a daily
        /// series keeps DayOfWeekMask and Month at 0. Interval starts at 1 and both pattern dates
        /// start at DateTime.MinValue.
        /// </summary>
        private void Initialize()
        {
            DayOfWeekMask = (OlDaysOfWeek)0;
            DayOfMonth = Instance = 0;
            Month = 0;
            Interval = 1;
            PatternStartDateUTC = DateTime.MinValue;
            PatternEndDateUTC = DateTime.MinValue;
            Occurrences = 0;
            NoEndDate = false;
            AllDayEvent = false;
            RecurrenceExceptions = new List<GeneralAppointment>();
        }
        
        /// <summary>
        /// Builds the recurrence from an Outlook series item. When fGetWithMAPI is set and a MAPI
        /// profile is connected, exception descriptions are also fetched for lOutlookProfileName.
        /// </summary>
        public AppointmentRecurrence(AppointmentItem appointment, bool allDayEvent, GeneralAppointment lParentAppointment, bool fGetWithMAPI = false, string lOutlookProfileName = null)
        {
            Initialize();
            
            AllDayEvent = allDayEvent;
            var pattern = appointment.GetRecurrencePattern();
            // Parent must be set before InitializeFromPattern runs, because that method falls back
            // to Parent.Description for exceptions whose MAPI body is null.
            Parent = lParentAppointment;
            ParentId = appointment.EntryID;
            // Only the time of day is tested, so a start at 00:00 counts as midnight whatever the
            // date.
            isStartsAtMidnight = pattern.StartTime.TimeOfDay.Ticks == 0;

            // Below Outlook major version 12 the item's StartTimeZone is not read and the local
            // zone is used. Start and end always share one zone.
            EndDateTimeZone = StartDateTimeZone = OlInfo.MajorVersion < 12 ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(appointment.StartTimeZone.ID);
            
            // The pattern COM object is read fully inside InitializeFromPattern and released once
            // that call returns.
            InitializeFromPattern(pattern, appointment, fGetWithMAPI, lOutlookProfileName);
            InteropMarshal.FinalReleaseComObject(ref pattern);
        }

        /// <summary>
        /// Copies an Outlook pattern into this object. When an item is given, it first builds
        /// RecurrenceExceptions, optionally with MAPI descriptions. Without an item (the Google
        /// path) exceptions are skipped and the pattern's own start is used. Only the fields that
        /// the recurrence type uses are copied, and a midnight start whose duration is a whole
        /// number of days turns AllDayEvent on.
        /// </summary>
        private void InitializeFromPattern(RecurrencePattern pattern, AppointmentItem appointment = null, bool fGetWithMAPI = false, string lOutlookProfileName = null)
        {
            if (appointment != null)
            {
                var exceptions = pattern.Exceptions;
                Dictionary<DateTime, ExtMAPIWrapper.ExceptionalStruct> exceptionsBodies = null;
                Dictionary<DateTime, string> startTimeMap = new Dictionary<DateTime, string>();
                // Counts only exceptions that are not deletions. This is the number of
                // descriptions expected back from MAPI, and it stays 0 when no MAPI profile is
                // connected.
                int notDeletedCount = 0;
                if (ExtMAPIWrapper.ConnectedWithProfile)
                {
                    foreach (Microsoft.Office.Interop.Outlook.Exception ex in exceptions)
                    {
                        if (!ex.Deleted)
                        {
                            notDeletedCount++;
                        }
                    }
                }

                if (fGetWithMAPI && ExtMAPIWrapper.ConnectedWithProfile)
                {
                    // The MAPI call is made only when the series has exceptions. Otherwise
                    // exceptionsBodies stays null and each exception is built without a MAPI
                    // description.
                    if (exceptions.Count > 0)
                    {
                        exceptionsBodies = ExtMAPIWrapper.GetExceptBodyByAppointmentId(appointment, lOutlookProfileName);

                        // A null result and a count that differs from notDeletedCount are each
                        // logged. In both cases exceptionsBodies is left exactly as returned and
                        // startTimeMap stays empty.
                        if (exceptionsBodies == null)
                        {
                            ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new ExceptionAgregator.AppointmentBodiesException(string.Format("Failed to get recurrence exception descriptions ({2}, MAPI return NULL) for appointment \"{0}\"(at \"{1}\")", appointment.Subject, appointment.Start, notDeletedCount))));
                        }
                        else if (exceptionsBodies.Count != notDeletedCount)
                        {
                            ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new ExceptionAgregator.AppointmentBodiesException(string.Format("Failed to get recurrence exception descriptions ({2}, MAPI return {3}) for appointment \"{0}\"(at \"{1}\")", appointment.Subject, appointment.Start, notDeletedCount, exceptionsBodies.Count))));
                        }
                        else
                        {
                            // When the counts match, each body goes into startTimeMap keyed by the
                            // exception's StartTime, and a null body is replaced by the parent's
                            // description.
                            string parentBody = Parent.Description;
                            int NullBodiesCount = 0;
                            // The keys are copied with ToList because the loop replaces entries in
                            // exceptionsBodies, which would otherwise invalidate the enumeration.
                            foreach (DateTime key in exceptionsBodies.Keys.ToList())
                            {
                                string body = exceptionsBodies[key].Body == null ? parentBody : exceptionsBodies[key].Body;
                                startTimeMap.Add(exceptionsBodies[key].StartTime, body);

                                // Null bodies are counted only when the parent has a description.
                                // For example, three null bodies under a parent with an empty
                                // description give a count of 0 and no log entry.
                                if (exceptionsBodies[key].Body == null && !string.IsNullOrEmpty(parentBody))
                                {
                                    NullBodiesCount++;
                                }

                                if (exceptionsBodies[key].Body == null)
                                {
                                    // The replacement keeps StartTime and OriginalStartTime and
                                    // swaps in only the parent body, so later lookups by these
                                    // times find a usable description.
                                    ExtMAPIWrapper.ExceptionalStruct newValue = new ExtMAPIWrapper.ExceptionalStruct();
                                    newValue.Body = parentBody;
                                    newValue.StartTime = exceptionsBodies[key].StartTime;
                                    newValue.OriginalStartTime = exceptionsBodies[key].OriginalStartTime;
                                    exceptionsBodies[key] = newValue; //if mapi property is null change it to actual parenta body.
                                }
                            }
                            if (NullBodiesCount > 0)
                            {
                                //fbody = true There is useful information - It's not an exception (operations on calendar folder is done on someone else profile)
                                ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new ExceptionAgregator.AppointmentBodiesException(string.Format("Failed to get recurrence exception descriptions ({2}, MAPI return {3}, Null descriptions count {4}) for appointment \"{0}\"(at \"{1}\")", appointment.Subject, appointment.Start, notDeletedCount, exceptionsBodies.Count, NullBodiesCount))));
                            }
                        }

                        if (ExtMAPIWrapper.ConnectedWithProfile)
                        {
                            // If MAPI returned nothing or the wrong number of bodies for a series
                            // with changed occurrences, the MAPI log lines are collected into one
                            // aggregated error, each line indented and on its own line.
                            if (exceptionsBodies == null || exceptionsBodies.Count != notDeletedCount)
                            {
                                if (notDeletedCount > 0)
                                {
                                    Array mapi_log = ExtMAPIWrapper.GetMapiLogArray() as Array;
                                    if (mapi_log != null && ExtMAPIWrapper.ConnectedWithProfile)
                                    {
                                        string strLog = string.Empty;

                                        foreach (string strMapiLog in mapi_log)
                                        {
                                            strLog += string.Format("   {0}{1}", strMapiLog, Environment.NewLine);
                                        }
                                        ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(new ExceptionAgregator.AppointmentExceptionOccurrence(string.Format("{0}GetExceptBodyByAppointmentId failed{0}MAPI log: {0}{1}{0}", Environment.NewLine, strLog))));
                                    }
                                }
                            }
                        }
                    }
                }

                // Outlook collections are 1-based, so i runs from 1 to Count. Every exception,
                // deleted or not, becomes a GeneralAppointment, and each COM object is released as
                // soon as it has been converted.
                for (int i = 1; i <= exceptions.Count; i++)
                {
                    var exception = exceptions[i];

                    RecurrenceExceptions.Add(GeneralAppointment.CreateOutlookRecurrenceException(exception, appointment, pattern, exceptionsBodies, startTimeMap));
                    InteropMarshal.FinalReleaseComObject(ref exception);
                }
                InteropMarshal.FinalReleaseComObject(ref exceptions);
            }

            // Occurrences is read for every series, whatever its end type. Update and
            // GenerateGoogleRRULE use it only when NoEndDate is false.
            Occurrences = pattern.Occurrences;
            // PatternStartDate carries only the date, so the time of day from StartTime is added.
            // For example, a date at 00:00 plus a 09:30 start gives 09:30 on that day.
            var startDate = pattern.PatternStartDate.Add(pattern.StartTime.TimeOfDay); //StartDate 00:00

            //Hack!!! - OlInfo.MajorVersion > 12 && AppointmentItem.MeetingStatus != olNonMeeting
            //          OlInfo.MajorVersion < 12
            if ((OlInfo.MajorVersion > 12 && appointment != null && appointment.MeetingStatus != OlMeetingStatus.olNonMeeting) ||
                (OlInfo.MajorVersion < 12 && appointment != null))
            {
                // The item's own Start replaces the pattern-derived start for meetings on Outlook
                // above major version 12 and for every item below 12. Major version 12 keeps the
                // pattern start, as does the Google path, which passes no item.
                startDate = appointment.Start;
            }

            // Keeps the local date only. All-day comparisons and Update use this date instead of
            // PatternStartDateUTC, which for a local midnight start can fall on the previous or
            // the next UTC day.
            OriginalDateOfStart = startDate.Date;
            PatternStartDateUTC = startDate.ConvertTimeToUTC(StartDateTimeZone);
            // The end date is converted with EndDateTimeZone, which both constructors set to the
            // same zone as the start.
            PatternEndDateUTC = pattern.PatternEndDate.ConvertTimeToUTC(EndDateTimeZone);

            NoEndDate = pattern.NoEndDate;
            Duration = pattern.Duration;

            // Only the properties meaningful for the type are copied, and the rest keep their
            // Initialize defaults. Yearly types keep Outlook's Interval, which counts months.
            RecurrenceType = pattern.RecurrenceType;
            switch (pattern.RecurrenceType)
            {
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

            // Duration is in minutes, with 1440 per day. A 2880-minute series starting at 00:00
            // counts as all-day, while one starting at 00:00 with 1500 minutes does not. This
            // check only turns AllDayEvent on and never turns it off.
            if (Duration % 1440 == 0 && isStartsAtMidnight) //All-day event check
            {
                AllDayEvent = true;
            }
        }
        /// <summary>
        /// Joins, with commas, the keys of every DaysOfWeekDefinitions entry whose bits are all set
        /// in the mask, giving the BYDAY value.
        /// </summary>
        private string GetDaysOfWeekString(OlDaysOfWeek daysOfWeekMask)
        {
            return string.Join(",", RecurrencePatternExtensions.DaysOfWeekDefinitions.Where(x => (x.Value & daysOfWeekMask) == x.Value).Select(x => x.Key));
        }
        /// <summary>
        /// Parses a comma-separated list of two-letter day codes into DayOfWeekMask, ORing one flag
        /// per code; for example, "MO,FR" gives Monday|Friday. Unknown codes are skipped, and the
        /// mask is replaced rather than added to.
        /// </summary>
        private void SetDaysOfWeekFromString(string daysOfWeekString)
        {
            OlDaysOfWeek res = 0;
            foreach (string day in daysOfWeekString.Split(','))
            {
                switch (day)
                {
                    case "MO": res |= OlDaysOfWeek.olMonday; break;
                    case "TU": res |= OlDaysOfWeek.olTuesday; break;
                    case "WE": res |= OlDaysOfWeek.olWednesday; break;
                    case "TH": res |= OlDaysOfWeek.olThursday; break;
                    case "FR": res |= OlDaysOfWeek.olFriday; break;
                    case "SA": res |= OlDaysOfWeek.olSaturday; break;
                    case "SU": res |= OlDaysOfWeek.olSunday; break;
                }
            }
            DayOfWeekMask = res;
        }
        /// <summary>
        /// Builds the recurrence from a Google event by filling a scratch Outlook pattern and then
        /// reading it back like an Outlook series. appointment supplies the start, end and
        /// duration, and calendarTimeZone is passed to ApplyRRULE.
        /// </summary>
        public AppointmentRecurrence(Google.Apis.Calendar.v3.Data.Event calendarEvent, CalendarAPI.GeneralAppointment appointment, TimeZoneInfo calendarTimeZone, bool allDayEvent)
        {
            Initialize();
            ParentId = calendarEvent.Id;
            AllDayEvent = allDayEvent;
            var googleCalendarTimeZone = calendarTimeZone;

            // The scratch appointment is used only to obtain a RecurrencePattern object. It is
            // released at once, and only the pattern is used after that.
            var tempOutlookAppointment = CalendarAPI.OutlookCalendarWrapper.CreateAppointment();
            var pattern = tempOutlookAppointment.GetRecurrencePattern();
            InteropMarshal.FinalReleaseComObject(ref tempOutlookAppointment);

            // All-day events take StartDate and EndDate unchanged, while timed events are
            // converted from UTC to the local zone. This matches the Local zone that is set on
            // this object below.
            if (allDayEvent)
            {
                pattern.PatternStartDate = pattern.StartTime = appointment.StartDate;
                pattern.EndTime = appointment.EndDate;
            }
            else
            {
                pattern.PatternStartDate = pattern.StartTime = appointment.StartUTC.ConvertTimeFromUTC(TimeZoneInfo.Local);
                pattern.EndTime = appointment.EndUTC.ConvertTimeFromUTC(TimeZoneInfo.Local);
            }
            // Duration is always the UTC difference in minutes for both all-day and timed events;
            // for example, 09:00 to 10:30 gives 90.
            pattern.Duration = (int)(appointment.EndUTC - appointment.StartUTC).TotalMinutes;

            try
            {
                // A null Recurrence list throws here and is reported through the same wrapped
                // parse error as a bad rule.
                originalGoogleReccurenceRule = string.Join(Environment.NewLine, calendarEvent.Recurrence); //Save original
                foreach (string rule in calendarEvent.Recurrence)
                {
                    // Only lines starting with RRULE are applied, so lines such as EXDATE or RDATE
                    // remain only in originalGoogleReccurenceRule. If there are several RRULE
                    // lines, each one is applied in turn to the same pattern.
                    if (rule.StartsWith("RRULE")) //Recurrence rule
                    {
                        pattern.ApplyRRULE(rule, googleCalendarTimeZone);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside ApplyRRULE, is rethrown with the full original
                // rule text and with the cause as the inner exception.
                throw new Exception(string.Format("Failed to parse recurrence:\r\n\"{0}\"", originalGoogleReccurenceRule), ex);
            }

            // Set after the pattern has been filled in local time, so that InitializeFromPattern
            // converts its start and end back to UTC with the same zone.
            EndDateTimeZone = StartDateTimeZone = TimeZoneInfo.Local;

            // No item is passed, so exceptions are not built and the pattern start is kept.
            // isStartsAtMidnight stays false, so AllDayEvent comes only from the allDayEvent
            // argument.
            InitializeFromPattern(pattern);
            InteropMarshal.FinalReleaseComObject(ref pattern);
        }
        public override bool Equals(object obj)
        {
            return CheckEquals(obj);
        }
        /// <summary>
        /// Returns false for any object that is not an AppointmentRecurrence. Otherwise each
        /// property pair is compared with Compare.CompareItems and the results are ANDed, so one
        /// mismatch makes the result false. weakCompare skips the exception lists.
        /// allowDifferentStartTimeRange replaces the exact start and duration checks with a
        /// four-day window.
        /// </summary>
        public bool CheckEquals(object obj, bool weakCompare = false, bool allowDifferentStartTimeRange = false)
        {
            AppointmentRecurrence target = obj as AppointmentRecurrence;
            if (target == null)
            {
                return false;
            }

            bool IsEqual = true;
            Action<object, object> act = (o1, o2) => { IsEqual &= Shared.Core.Compare.CompareItems(o1, o2, weakCompare, allowDifferentStartTimeRange); };

            ActWithAllProperties(target, act, weakCompare, allowDifferentStartTimeRange);

            return IsEqual;
        }
        /// <summary>
        /// Merges two recurrences, one per calendar, property by property. Each merged value is
        /// written into both objects, and every change is recorded on each side. Both objects need
        /// a Parent, whose MergeChanges receive the recorded changes once all properties are done.
        /// </summary>
        public void Merge(AppointmentRecurrence appointmentRecurrence)
        {
            // The last-modified times are assigned by calendar type rather than by argument order,
            // so the merge rules receive each side's own timestamp whichever object Merge is
            // called on.
            var googleLastModifiedUTC = (Type == CalendarType.GoogleCalendar) ? this.LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
            var outlookLastModifiedUTC = (Type == CalendarType.OutlookCalendar) ? this.LastModifiedUTC : appointmentRecurrence.LastModifiedUTC;
            Func<string, dynamic, dynamic, dynamic> act = (propertyName, googleProperty, outlookProperty) =>
            {
                // MergeRulesManager picks the merged value from the two properties and their
                // sides' timestamps. The old Google value and the old Outlook value are each
                // logged against the same merged value.
                dynamic mergedValue = MergeRulesManager.MergeObjects(googleProperty, googleLastModifiedUTC, outlookProperty, outlookLastModifiedUTC);

                this.AddChange("Recurrence - " + propertyName, googleProperty, mergedValue);
                appointmentRecurrence.AddChange("Recurrence - " + propertyName, outlookProperty, mergedValue);

                return mergedValue;
            };
            ActWithAllProperties(appointmentRecurrence, act);
            Parent.MergeChanges.AddRange(MergeChanges);
            appointmentRecurrence.Parent.MergeChanges.AddRange(appointmentRecurrence.MergeChanges);
        }
        /// <summary>
        /// Relations for a pair of series are stored under the settings folder with a name built
        /// from key. ActWithAllProperties passes the Google ParentId followed by the Outlook
        /// ParentId.
        /// </summary>
        public static CalendarRelations GetRecurrenceExceptionsRelations(string key)
        {
            return CalendarRelations.Get(SyncCalendarsManager.SettingsFolderPath, string.Format("Recurrence Exceptions Relations - {0}", key));
        }
        /// <summary>
        /// Merge variant. For a Google object paired with an Outlook one, the Google side is target
        /// and the Outlook side is sender, and act receives them in that order. Each result is
        /// assigned to both objects, so afterwards they hold identical pattern fields.
        /// </summary>
        private void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Func<string, dynamic, dynamic, dynamic> act)
        {
            var target = this.Type == CalendarType.GoogleCalendar ? this : appointmentRecurrence;
            var sender = this.Type == CalendarType.OutlookCalendar ? this : appointmentRecurrence;

            RecurrenceType = appointmentRecurrence.RecurrenceType = act("RecurrenceType", target.RecurrenceType, sender.RecurrenceType);
            Interval = appointmentRecurrence.Interval = act("Interval", target.Interval, sender.Interval);
            Duration = appointmentRecurrence.Duration = act("Duration", target.Duration, sender.Duration);

            DayOfWeekMask = appointmentRecurrence.DayOfWeekMask = act("DayOfWeekMask", target.DayOfWeekMask, sender.DayOfWeekMask);
            DayOfMonth = appointmentRecurrence.DayOfMonth = act("DayOfMonth", target.DayOfMonth, sender.DayOfMonth);

            Instance = appointmentRecurrence.Instance = act("Instance", target.Instance, sender.Instance);
            Month = appointmentRecurrence.Month = act("Month", target.Month, sender.Month);

            PatternStartDateUTC = appointmentRecurrence.PatternStartDateUTC = act("PatternStartDateUTC", target.PatternStartDateUTC, sender.PatternStartDateUTC);
            OriginalDateOfStart = appointmentRecurrence.OriginalDateOfStart = act("OriginalDateOfStart", target.OriginalDateOfStart, sender.OriginalDateOfStart);
            PatternEndDateUTC = appointmentRecurrence.PatternEndDateUTC = act("PatternEndDateUTC", target.PatternEndDateUTC, sender.PatternEndDateUTC);

            Occurrences = appointmentRecurrence.Occurrences = act("Occurrences", target.Occurrences, sender.Occurrences);
            NoEndDate = appointmentRecurrence.NoEndDate = act("NoEndDate", target.NoEndDate, sender.NoEndDate);

            // Exceptions are split only when the settings folder path is set and exists. Otherwise
            // SplittedRecurrenceExceptions is not assigned here, and while it is null the Process
            // methods treat every exception as new.
            if (!string.IsNullOrWhiteSpace(SyncCalendarsManager.SettingsFolderPath) && Directory.Exists(SyncCalendarsManager.SettingsFolderPath))
            {
                // Exceptions from both sides are paired by their original start in UTC, using the
                // stored relations for this series pair, and sorted into add, update and delete
                // lists for each calendar.
                SplittedResult<GeneralAppointment> sr = SyncCalendarsManager.SplitAppointments(
                    GetRecurrenceExceptionsRelations(string.Format("{0}{1}", target.ParentId, sender.ParentId)),
                        target.RecurrenceExceptions.ToList(), sender.RecurrenceExceptions.ToList(),
                        (event1, event2) => { return event1.ReccurenceExceptionOriginalStartInUTC == event2.ReccurenceExceptionOriginalStartInUTC; }
                );

                target.Parent.AddChange("Recurrence Exceptions", target.RecurrenceExceptions, new object[] { sr.AddToGoogleList, sr.UpdateGoogleList, sr.DeleteFromGoogleList });
                sender.Parent.AddChange("Recurrence Exceptions", sender.RecurrenceExceptions, new object[] { sr.AddToOutlookList, sr.UpdateOutlookList, sr.DeleteFromOutlookList });

                // Both objects share one split result. ProcessGoogleRecurrenceExceptions reads its
                // Google lists and ProcessOutlookRecurrenceExceptions reads its Outlook lists.
                sender.SplittedRecurrenceExceptions = target.SplittedRecurrenceExceptions = sr;
            }
        }

        /// <summary>
        /// Comparison variant. For each field in turn, act is called with this object's value first
        /// and the other's value second, and some pairs are skipped or reshaped according to the
        /// flags.
        /// </summary>
        private void ActWithAllProperties(AppointmentRecurrence appointmentRecurrence, Action<dynamic, dynamic> act, bool weakCompare = false, bool allowDifferentStartTimeRange = false)
        {
            act(this.RecurrenceType, appointmentRecurrence.RecurrenceType);
            act(this.Interval, appointmentRecurrence.Interval);
            
            act(this.DayOfWeekMask, appointmentRecurrence.DayOfWeekMask);
            act(this.DayOfMonth, appointmentRecurrence.DayOfMonth);

            act(this.Instance, appointmentRecurrence.Instance);
            act(this.Month, appointmentRecurrence.Month);

            if (!allowDifferentStartTimeRange)
            {
                // All-day series compare durations rounded to whole days, so 1435 and 1440 minutes
                // both round to 1. They compare the local start date rather than the UTC start.
                if (AllDayEvent)
                {
                    //Compare durations for all-day events in days
                    act(Math.Round(this.Duration * 1.0 / 1440), Math.Round(appointmentRecurrence.Duration * 1.0 / 1440));
                    act(this.OriginalDateOfStart, appointmentRecurrence.OriginalDateOfStart);
                }
                else
                {
                    act(this.PatternStartDateUTC, appointmentRecurrence.PatternStartDateUTC);
                    act(this.Duration, appointmentRecurrence.Duration);
                }
            }
            else
            {
                // With allowDifferentStartTimeRange, the starts may differ by up to four days in
                // either direction and durations are not compared. A larger gap is reported by
                // passing the unequal pair true and false.
                TimeSpan allowedDifferenceSpan = TimeSpan.FromDays(4);

                //Day offset or calendar transfering
                if ((this.PatternStartDateUTC - appointmentRecurrence.PatternStartDateUTC).Duration() > allowedDifferenceSpan.Duration())
                {
                    act(true, false);
                }
            }

            act(this.NoEndDate, appointmentRecurrence.NoEndDate);
            // Occurrences are compared only when both series have an end date. If either has none,
            // the NoEndDate comparison has already decided.
            if (!this.NoEndDate && !appointmentRecurrence.NoEndDate)
            {
                act(this.Occurrences, appointmentRecurrence.Occurrences);
            }

            // Exception lists are compared only in a full compare; weakCompare ignores them.
            if (weakCompare == false)
            {
                act(this.RecurrenceExceptions, appointmentRecurrence.RecurrenceExceptions);
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes this recurrence into a target item. An Outlook AppointmentItem gets its
        /// RecurrencePattern set field by field, and a Google Event gets its RRULE line replaced.
        /// Other item types are left unchanged.
        /// </summary>
        public void Update<T>(T item, bool fAllDayEvent)
        {
            if (item is AppointmentItem)
            {
                var outlookItem = item as AppointmentItem;
                // The pattern start is converted from UTC into the item's own zone, or into the
                // local zone below major version 12, matching how the Outlook constructor read it.
                TimeZoneInfo outlookTimeZone = OlInfo.MajorVersion < 12 ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(outlookItem.StartTimeZone.ID);
                var pattern = outlookItem.GetRecurrencePattern();

                DateTime start = this.PatternStartDateUTC.ConvertTimeFromUTC(outlookTimeZone);
                // RecurrenceType is set before the fields specific to that type.
                pattern.RecurrenceType = this.RecurrenceType;
                switch (this.RecurrenceType)
                {
                    case OlRecurrenceType.olRecursDaily:
                        // On Outlook major version 11 a daily series is written as weekly, keeping
                        // the same interval.
                        if (OlInfo.MajorVersion == 11)
                        {
                            pattern.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                        }
                        pattern.Interval = this.Interval;
                        break;
                    case OlRecurrenceType.olRecursWeekly:
                        pattern.Interval = this.Interval;
                        pattern.DayOfWeekMask = this.DayOfWeekMask;
                        break;
                    case OlRecurrenceType.olRecursMonthly:
                        pattern.DayOfMonth = this.DayOfMonth;
                        pattern.Interval = this.Interval;
                        break;
                    case OlRecurrenceType.olRecursMonthNth:
                        pattern.Instance = this.Instance;
                        pattern.DayOfWeekMask = this.DayOfWeekMask;
                        pattern.Interval = this.Interval;
                        break;
                    case OlRecurrenceType.olRecursYearly:
                        // Yearly series set the interval through SafeSetInterval and realign
                        // DayOfMonth to the start day. For example, if the start now falls on the
                        // 15th while the pattern says 10, DayOfMonth becomes 15.
                        pattern.SafeSetInterval(this.Interval);
                        //If month in PatternStartDate was changed
                        if (pattern.DayOfMonth != start.Day)
                        {
                            pattern.DayOfMonth = start.Day;
                        }
                        break;
                    case OlRecurrenceType.olRecursYearNth:
                        pattern.Instance = this.Instance;
                        pattern.MonthOfYear = this.Month;
                        pattern.DayOfWeekMask = this.DayOfWeekMask;
                        pattern.Interval = this.Interval;
                        break;
                }
                pattern.NoEndDate = NoEndDate;
                pattern.Duration = Duration;
                // Timed series start at the converted UTC start, and all-day series start at
                // midnight of the local OriginalDateOfStart. In both cases EndTime is the start
                // plus Duration minutes, for example 1440 for a one-day all-day event.
                if (!fAllDayEvent)
                {
                    pattern.PatternStartDate = pattern.StartTime = start;
                    pattern.EndTime = start + new TimeSpan(0, 0, Duration, 0);
                }
                else
                {
                    pattern.PatternStartDate = pattern.StartTime = this.OriginalDateOfStart.Date;
                    pattern.EndTime = this.OriginalDateOfStart.Date + new TimeSpan(0, 0, Duration, 0);
                }
                // When the series has an end, Occurrences is copied only if it lies between 1 and
                // 999, and PatternEndDate is then set from the UTC end converted to the item's
                // zone.
                if (!NoEndDate)
                {
                    //Range: 0 - 1000 00:00 -> 00:00
                    if (this.Occurrences > 0 && this.Occurrences < 1000)
                    {
                        pattern.Occurrences = this.Occurrences;
                    }
                    pattern.PatternEndDate = PatternEndDateUTC.ConvertTimeFromUTC(outlookTimeZone);
                }
            }
            else if (item is Google.Apis.Calendar.v3.Data.Event)
            {
                var googleItem = item as Google.Apis.Calendar.v3.Data.Event; 
                // A null Recurrence is replaced by an empty list. Existing RRULE lines are removed
                // while other lines such as EXDATE are kept, and then the generated RRULE is
                // appended.
                if (googleItem.Recurrence == null)
                {
                    googleItem.Recurrence = new List<string>();
                }
                // The matching lines are gathered into a separate list before removal, because
                // removing items from Recurrence while enumerating it would fail.
                if (googleItem.Recurrence.Count > 0)
                {
                    (from recurrenceEntry in googleItem.Recurrence
                     where recurrenceEntry.StartsWith("RRULE") //Already required to save this entry correctly
                     select recurrenceEntry).ToList().ForEach(line => googleItem.Recurrence.Remove(line));
                }
                googleItem.Recurrence.Add(GenerateGoogleRRULE());
            }
        }

        /// <summary>
        /// Builds one RRULE line from the pattern fields as KEY=VALUE pairs joined by semicolons.
        /// Only the keys for the recurrence type are added, and COUNT comes from Occurrences
        /// whenever the series has an end date.
        /// </summary>
        private string GenerateGoogleRRULE()
        {
            Dictionary<string, string> rules = new Dictionary<string, string>();

            switch (this.RecurrenceType)
            {
                case OlRecurrenceType.olRecursDaily:
                    rules["FREQ"] = "DAILY";
                    rules["INTERVAL"] = Interval.ToString();
                    break;
                    
                case OlRecurrenceType.olRecursWeekly:
                    rules["FREQ"] = "WEEKLY";
                    rules["INTERVAL"] = Interval.ToString();
                    rules["BYDAY"] = GetDaysOfWeekString(DayOfWeekMask);
                    break;

                case OlRecurrenceType.olRecursMonthly:
                    rules["FREQ"] = "MONTHLY";
                    rules["INTERVAL"] = Interval.ToString();
                    rules["BYMONTHDAY"] = DayOfMonth.ToString();
                    break;
                    
                case OlRecurrenceType.olRecursMonthNth:
                    rules["FREQ"] = "MONTHLY";
                    rules["INTERVAL"] = Interval.ToString();
                    // Outlook marks the last weekday of the period with Instance 5, which becomes
                    // BYSETPOS=-1; any other Instance, such as 2, is kept as it is.
                    rules["BYSETPOS"] = (Instance == 5 ? -1 : Instance).ToString();
                    rules["BYDAY"] = GetDaysOfWeekString(DayOfWeekMask);
                    break;

                case OlRecurrenceType.olRecursYearly:
                    rules["FREQ"] = "YEARLY";
                    rules["BYMONTH"] = Month.ToString();
                    rules["BYMONTHDAY"] = DayOfMonth.ToString();
                    // Yearly intervals are held in months on the Outlook side, so they are divided
                    // by 12; for example, Interval 24 gives INTERVAL=2.
                    rules["INTERVAL"] = (Interval / 12).ToString();
                    break;

                case OlRecurrenceType.olRecursYearNth:
                    rules["FREQ"] = "YEARLY";
                    rules["BYSETPOS"] = (Instance == 5 ? -1 : Instance).ToString();
                    rules["BYDAY"] = GetDaysOfWeekString(DayOfWeekMask);
                    rules["BYMONTH"] = Month.ToString();
                    rules["INTERVAL"] = (Interval / 12).ToString();
                    break;
            }

            
            // With an end date, COUNT carries Occurrences and PatternEndDate is not used. A series
            // without an end date gets no COUNT.
            if (!NoEndDate)
            {
                rules["COUNT"] = Occurrences.ToString();
            }

            string rrule = string.Format("RRULE:{0}", string.Join(";", rules.Select(x => string.Format("{0}={1}", x.Key, x.Value))));

            return rrule;
        }

        /// <summary>
        /// Applies this series' exceptions to the Google event item in calendar, passing one update
        /// request per exception found to addRequest; the requests are not run here. Failures are
        /// collected in ExceptionAgregator, tagged with their position, and also written through
        /// WriteToLogFile when the aggregator is not initialized.
        /// </summary>
        public List<IClientServiceRequest> ProcessGoogleRecurrenceExceptions(Google.Apis.Calendar.v3.Data.Event item, GeneralCalendar calendar, CalendarService service, Action<IClientServiceRequest> addRequest, Action<Exception> WriteToLogFile, bool parentAppointmentWasReplaced)
        {
            List<IClientServiceRequest> result = new List<IClientServiceRequest>();
            // A snapshot of RecurrenceExceptions, used when there is no split result and for the
            // replaced-parent pass.
            List<GeneralAppointment> clonedAppointments = RecurrenceExceptions.ToList();

            // Counts the exceptions processed, starting at 1 for the first, so each logged failure
            // carries its position in processing order.
            int nCurrCount = 0;
            Action<GeneralAppointment, bool> ProcessCalendarEvent = (appointmentException, findById) =>
            {
                try
                {
                    Google.Apis.Calendar.v3.Data.Event exception = null;
                    // Updates look the exception up on Google by its RealId. Additions look up the
                    // series instance at the exception's original start.
                    if (findById)
                    {
                        //user error prevention - No such entity) on google.Should never happen since app deletes duplicates primarily.
                        exception = service.Events.Get(calendar.Id, appointmentException.RealId).Execute();
                    }
                    else
                    {
                        Google.Apis.Calendar.v3.EventsResource.InstancesRequest exceptionsRequest = service.Events.Instances(calendar.Id, item.Id);
                        // All-day instances are matched by date only, taken from the original
                        // start converted to local time. Timed instances are matched by the UTC
                        // timestamp with a Z suffix.
                        if (this.Parent.AllDayEvent) //Fixed - DayOffset issue - all-day events transfer - ProcessGoogleRecurrenceExceptions
                        {
                            exceptionsRequest.OriginalStart = appointmentException.ReccurenceExceptionOriginalStartInUTC.ConvertTimeFromUTC(TimeZoneInfo.Local).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            exceptionsRequest.OriginalStart = appointmentException.ReccurenceExceptionOriginalStartInUTC.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        }

                        exception = exceptionsRequest.Execute().Items.FirstOrDefault();
                        // An instance already cancelled on Google is not returned by default, so
                        // the query is repeated with ShowDeleted. An instance found that way gets
                        // RecurringEventId set to the series id.
                        if (exception == null)
                        {
                            exceptionsRequest.ShowDeleted = true; //http://stackoverflow.com/questions/25323436/google-calendar-api-multiple-instances-for-same-recurring-event-with-changed
                            exception = exceptionsRequest.Execute().Items.FirstOrDefault();
                            if (exception != null)
                            {
                                exception.RecurringEventId = item.Id;
                            }
                        }
                    }

                    if (exception != null)
                    {
                        // A deleted exception cancels the instance through its status, while any
                        // other exception copies its fields into the instance. In both cases the
                        // change is sent as an update of that instance.
                        if (appointmentException.IsDeleted)
                        {
                            exception.Status = "cancelled";
                        }
                        else
                        {
                            appointmentException.Update(exception);
                        }
                        addRequest(service.Events.Update(exception, calendar.Id, exception.Id));
                    }
                    else
                    {
                        // A missing instance is not thrown. It is recorded like a failure, with
                        // the exception's fields in the message.
                        Exception ex = new SystemException("Event recurrence exception was not found\r\n" + appointmentException.AsDictionary().GenerateString());
                        ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(ex, nCurrCount));
                        if (WriteToLogFile != null && !ExceptionAgregator.Initialized)
                        {
                            WriteToLogFile(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Exception exception = new SystemException(appointmentException.AsDictionary().GenerateString(), ex);
                    ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(exception, nCurrCount));
                    if (WriteToLogFile != null && !ExceptionAgregator.Initialized)
                    {
                        WriteToLogFile(exception);
                    }
                }
            };

            // With a split, additions are looked up by original start and updates by id. Without
            // one, every exception is treated as an addition.
            if (SplittedRecurrenceExceptions != null)
            {
                foreach (GeneralAppointment appointmentException in SplittedRecurrenceExceptions.AddToGoogleList)
                {
                    nCurrCount++;
                    ProcessCalendarEvent(appointmentException, false);
                }
                foreach (GeneralAppointment appointmentException in SplittedRecurrenceExceptions.UpdateGoogleList)
                {
                    nCurrCount++;
                    ProcessCalendarEvent(appointmentException, true);
                }
                // After the parent was replaced, every exception that is not on the Google delete
                // list is sent again and looked up by id.
                if (parentAppointmentWasReplaced)
                {
                    foreach (GeneralAppointment appointmentException in (from x in clonedAppointments where (SplittedRecurrenceExceptions == null || !SplittedRecurrenceExceptions.DeleteFromGoogleList.Contains(x)) select x))
                    {
                        nCurrCount++;
                        ProcessCalendarEvent(appointmentException, true);
                    }
                }
            }
            else
            {
                if (clonedAppointments.Count > 0)
                {
                    foreach (GeneralAppointment appointmentException in clonedAppointments)
                    {
                        nCurrCount++;
                        ProcessCalendarEvent(appointmentException, false);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Applies this series' exceptions to the Outlook item's occurrences. Each occurrence is
        /// found with GetOccurrence in local time and is then deleted, or updated and saved, at
        /// once. Errors are collected the same way as on the Google side, and every occurrence and
        /// the pattern are released.
        /// </summary>
        public void ProcessOutlookRecurrenceExceptions(AppointmentItem item, Action<Exception> WriteToLogFile, bool parentAppointmentWasUpdated)
        {
            RecurrencePattern pattern = item.GetRecurrencePattern();
            List<GeneralAppointment> clonedAppointments = RecurrenceExceptions.ToList();
            
            int nCurrCount = 0;
            Action<GeneralAppointment, bool> ProcessCalendarEvent = (appointmentException, findByOriginalStartTime) =>
            {
                AppointmentItem outlookEvent = null;
                try
                {
                    // Additions, and every exception after the parent was updated, are found at
                    // their original start. Plain updates are found at
                    // ReccurenceExceptionOldStartUTC instead.
                    if (findByOriginalStartTime || parentAppointmentWasUpdated)
                    {
                        outlookEvent = pattern.GetOccurrence(appointmentException.ReccurenceExceptionOriginalStartInUTC.ConvertTimeFromUTC(TimeZoneInfo.Local));
                    }
                    else
                    {
                        outlookEvent = pattern.GetOccurrence(appointmentException.ReccurenceExceptionOldStartUTC.ConvertTimeFromUTC(TimeZoneInfo.Local));
                    }
                    // A null occurrence is skipped without a log entry. A GetOccurrence call that
                    // throws is logged by the catch below.
                    if (outlookEvent != null)
                    {
                        if (appointmentException.IsDeleted)
                        {
                            outlookEvent.Delete();
                        }
                        else
                        {
                            appointmentException.Update(outlookEvent);
                            outlookEvent.Save();
                        }
                    }
                }
                catch (Exception ex) //Convert into new not found exception, this way allows to exclude some not critical exceptions and collect actual exceptions
                {
                    Exception exception = new SystemException(appointmentException.AsDictionary().GenerateString(), ex);
                    ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(exception, nCurrCount));
                    if (WriteToLogFile != null && !ExceptionAgregator.Initialized)
                    {
                        WriteToLogFile(exception);
                    }
                }
                finally
                {
                    // Released on every path, including failures, so no occurrence COM object is
                    // left open after its exception is handled.
                    InteropMarshal.FinalReleaseComObject(ref outlookEvent);
                }
            };

            if (SplittedRecurrenceExceptions != null)
            {
                foreach (GeneralAppointment appointmentException in SplittedRecurrenceExceptions.AddToOutlookList)
                {
                    nCurrCount++;
                    ProcessCalendarEvent(appointmentException, true);
                    // Each processed exception is removed from the snapshot by Id, so the
                    // parent-updated pass below touches only exceptions that were not already
                    // added or updated.
                    clonedAppointments.RemoveAll(x => x.Id == appointmentException.Id);
                }
                foreach (GeneralAppointment appointmentException in SplittedRecurrenceExceptions.UpdateOutlookList)
                {
                    nCurrCount++;
                    ProcessCalendarEvent(appointmentException, false);
                    clonedAppointments.RemoveAll(x => x.Id == appointmentException.Id);
                }
                if (parentAppointmentWasUpdated)
                {
                    foreach (GeneralAppointment appointmentException in (from x in clonedAppointments where (SplittedRecurrenceExceptions == null || !SplittedRecurrenceExceptions.DeleteFromOutlookList.Contains(x)) select x))
                    {
                        nCurrCount++;
                        ProcessCalendarEvent(appointmentException, false);
                    }
                }
            }
            else
            {
                // Without a split, every exception is located by its original start.
                if (clonedAppointments.Count > 0)
                {
                    foreach (GeneralAppointment appointmentException in clonedAppointments)
                    {
                        nCurrCount++;
                        ProcessCalendarEvent(appointmentException, true);
                    }
                }
            }
            // The pattern is released only after all exceptions are done, because each
            // GetOccurrence call goes through it.
            InteropMarshal.FinalReleaseComObject(ref pattern);
        }

        /// <summary>
        /// Returns the same RRULE line that Update writes to Google events.
        /// </summary>
        public override string ToString()
        {
            return GenerateGoogleRRULE();
        }
    }
}
