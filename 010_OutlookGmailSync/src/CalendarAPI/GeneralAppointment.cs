/*
 * Turns a Google Calendar event or an Outlook appointment into one shape with UTC times, so the
 * two sides can be compared, merged and written back. Each constructor reads its source item and
 * converts local times to UTC through the calendar's time zone. For a recurring master, start and
 * end are rebuilt from the recurrence pattern instead. Merge chooses each property from the Google
 * or Outlook side by their last-modified times and writes the winner into both objects, and Equals
 * compares the same set of properties. Update then writes the values onto an AppointmentItem or
 * EventEntry, and the recurrence writes its pattern last.
 */
using Google.GData.Calendar;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tray.Message;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Constants = Shared.Constants;

namespace CalendarAPI
{
    public class GeneralAppointment
    {
        /// <summary>
        /// Tells Merge and ActWithAllProperties whether this object is the Google or the Outlook
        /// side.
        /// </summary>
        public Constants.CalendarType Type { get; set; }
        /// <summary>
        /// Only the Google constructor sets this; the Outlook constructor leaves it null.
        /// </summary>
        public object OriginalAppointment { get; set; }
        public string Subject { get; set; }
        public DateTime StartUTC { get; set; }
        public DateTime EndUTC { get; set; }
        public bool AllDayEvent { get; set; }
        public string Description { get; set; }
        public DateTime LastModifiedUTC { get; set; }
        public TimeZoneInfo CalendarTimeZone { get; set; }
        public string Location { get; set; }
        public AppointmentRecurrence Recurrence { get; set; }
        public bool IsRecurrenceException { get; set; }

        #region Google
        /// <summary>
        /// Every assigned id has "/base/" rewritten to "/full/", so the two URL forms of one Google
        /// event give the same id. A null value throws inside the setter.
        /// </summary>
        public string Id {
            get
            {
                return mID;
            }
            set
            {
                mID = value.Replace("/base/", "/full/");
            }
        }
        string mID = string.Empty;

        /// <summary>
        /// Set only for a Google event that is an exception of a recurring series; it holds the
        /// series' original id.
        /// </summary>
        public string ParentId { get; set; }
        public bool ReminderIs { get; set; }
        public int ReminderMinutesBefore { get; set; }
        #endregion

        public GeneralAppointment(EventEntry calendarEvent, TimeZoneInfo calendarTimeZone)
        {
            Type = Constants.CalendarType.Google;
            IsRecurrenceException = false;

            OriginalAppointment = calendarEvent;
            CalendarTimeZone = calendarTimeZone;

            Id = calendarEvent.Id.AbsoluteUri;
            Subject = calendarEvent.Title.Text ?? string.Empty;

            // Only the first When entry is read. Without one, StartUTC and EndUTC stay at
            // default(DateTime) and AllDayEvent stays false, unless the recurrence block below
            // sets them.
            var time = calendarEvent.Times.FirstOrDefault();
            if (time != null)
            {
                AllDayEvent = time.AllDay;
                StartUTC = time.StartTime.ConvertTimeToUTC(CalendarTimeZone);
                EndUTC = time.EndTime.ConvertTimeToUTC(CalendarTimeZone);
            }

            // A non-null OriginalEvent means this entry overrides one occurrence of a series.
            if (calendarEvent.OriginalEvent != null)
            {
                IsRecurrenceException  = true;
                ParentId = calendarEvent.OriginalEvent.IdOriginal;
            }

            var location = calendarEvent.Locations.FirstOrDefault();
            if (location != null)
            {
                Location = location.ValueString ?? string.Empty;
            }

            // The update timestamp is read as local machine time, not in the calendar's time zone
            // used for the event times.
            LastModifiedUTC = calendarEvent.Updated.ConvertTimeToUTC(TimeZoneInfo.Local);
            if (calendarEvent.Recurrence != null)
            {
                Recurrence = new AppointmentRecurrence(calendarEvent, CalendarTimeZone) { LastModifiedUTC = LastModifiedUTC, Type = Type };
                // 1440 minutes is one day. A pattern that lasts exactly a day and starts at
                // midnight in its own time zone is treated as all-day. For example, a start of
                // 00:00 becomes all-day, while a start of 09:00 keeps the value read from When.
                if (Recurrence.Duration == 1440)
                {
                    var startTime = Recurrence.PatternStartDateUTC.ConvertTimeFromUTC(Recurrence.StartDateTimeZone);
                    if ((startTime - startTime.Date).Ticks == 0)
                    {
                        AllDayEvent = true;
                    }
                }

                StartUTC = Recurrence.PatternStartDateUTC;
                // The end is derived from the pattern. A start of 10:00 UTC with Duration 90 gives
                // an end of 11:30 UTC.
                EndUTC = StartUTC + new TimeSpan(0, 0, Recurrence.Duration, 0, 0);
            }

            Description = calendarEvent.Content.Content ?? string.Empty;

            ReminderIs = false;
            ReminderMinutesBefore = 0;
            // A missing Reminder counts as method none, so the minutes are read only when a real
            // reminder method exists.
            var reminder = calendarEvent.Reminder != null ? calendarEvent.Reminder.Method : Google.GData.Extensions.Reminder.ReminderMethod.none;
            if (reminder != Google.GData.Extensions.Reminder.ReminderMethod.none)
            {
                ReminderIs = true;
                ReminderMinutesBefore = calendarEvent.Reminder.Minutes;
            }
        }

        /// <summary>
        /// Outlook times are taken as local machine time. IsRecurrenceException is never set to
        /// true on this path.
        /// </summary>
        public GeneralAppointment(AppointmentItem appointment)
        {
            Type = Constants.CalendarType.Outlook;
            IsRecurrenceException = false;

            CalendarTimeZone = TimeZoneInfo.Local;

            Id = appointment.EntryID;
            Subject = appointment.Subject ?? string.Empty;
            AllDayEvent = appointment.AllDayEvent;
            Description = appointment.Body ?? string.Empty;
            StartUTC = appointment.Start.ConvertTimeToUTC(CalendarTimeZone);
            EndUTC = appointment.End.ConvertTimeToUTC(CalendarTimeZone);
            Location = appointment.Location ?? string.Empty;
            LastModifiedUTC = appointment.LastModificationTime.ConvertTimeToUTC(CalendarTimeZone);

            // Only the series master gets a Recurrence. A single occurrence or an exception of a
            // series is handled as a plain appointment.
            if (appointment.IsRecurring && appointment.RecurrenceState == OlRecurrenceState.olApptMaster)
            {
                Recurrence = new AppointmentRecurrence(appointment) { LastModifiedUTC = LastModifiedUTC, Type = Type };
                if (Recurrence.Duration == 1440)
                {
                    var startTime = Recurrence.PatternStartDateUTC.ConvertTimeFromUTC(Recurrence.StartDateTimeZone);
                    if ((startTime - startTime.Date).Ticks == 0)
                    {
                        AllDayEvent = true;
                    }
                }

                StartUTC = Recurrence.PatternStartDateUTC;
                EndUTC = StartUTC + new TimeSpan(0, 0, Recurrence.Duration, 0, 0);
            }

            ReminderIs = false;
            ReminderMinutesBefore = 0;
            if (appointment.ReminderSet)
            {
                ReminderIs = true;
                ReminderMinutesBefore = appointment.ReminderMinutesBeforeStart;
            }
        }

        #region Merge 

        /// <summary>
        /// The two timestamps are resolved by side, not by which object is this, so a.Merge(b) and
        /// b.Merge(a) pass the same values to the merge rules.
        /// </summary>
        public void Merge(GeneralAppointment appointment)
        {
            var googleModified = Type == Constants.CalendarType.Google ? this.LastModifiedUTC : appointment.LastModifiedUTC;
            var outlookModified = Type == Constants.CalendarType.Outlook ? this.LastModifiedUTC : appointment.LastModifiedUTC;
            // The lambda captures both timestamps. MergeRulesManager.MergeObjects returns the
            // value to keep for each Google/Outlook pair.
            Func<object, object, object> act = (googleProperty, outlookProperty) =>
            {
                return MergeRulesManager.MergeObjects(googleProperty, googleModified, outlookProperty, outlookModified);
            };

            ActWithAllProperties(appointment, act);
        }
        /// <summary>
        /// Each merged value is assigned to both this and the other object, so after the call both
        /// hold identical values.
        /// </summary>
        private void ActWithAllProperties(GeneralAppointment appointment, Func<object, object, object> act)
        {
            var googleAppointment = Type == Constants.CalendarType.Google ? this : appointment;
            var outlookAppointment = Type == Constants.CalendarType.Outlook ? this : appointment;

            Subject = appointment.Subject = act(googleAppointment.Subject, outlookAppointment.Subject) as string;
            StartUTC = appointment.StartUTC = (DateTime)act(googleAppointment.StartUTC, outlookAppointment.StartUTC);
            EndUTC = appointment.EndUTC = (DateTime)act(googleAppointment.EndUTC, outlookAppointment.EndUTC);
            AllDayEvent = appointment.AllDayEvent = (bool)act(googleAppointment.AllDayEvent, outlookAppointment.AllDayEvent);
            Description = appointment.Description = act(googleAppointment.Description, outlookAppointment.Description) as string;
            Location = appointment.Location = act(googleAppointment.Location, outlookAppointment.Location) as string;

            ReminderIs = appointment.ReminderIs = (bool)act(googleAppointment.ReminderIs, outlookAppointment.ReminderIs);
            ReminderMinutesBefore = appointment.ReminderMinutesBefore = (int)act(googleAppointment.ReminderMinutesBefore, outlookAppointment.ReminderMinutesBefore);

            // When both sides have a pattern, each pattern is first given its own appointment's
            // timestamp. The pattern-level merge therefore weighs the same times as the property
            // merge.
            if (Recurrence != null && appointment.Recurrence != null)
            {
                Recurrence.LastModifiedUTC = LastModifiedUTC;
                appointment.Recurrence.LastModifiedUTC = appointment.LastModifiedUTC;
                Recurrence.Merge(appointment.Recurrence);
            }
            else
            {
                // If only one side has a pattern, the merge rules pick one recurrence object,
                // which may be null. That same reference is then stored in both appointments.
                Recurrence = appointment.Recurrence = act(googleAppointment.Recurrence, outlookAppointment.Recurrence) as AppointmentRecurrence;
            }
        }

        /// <summary>
        /// This is the comparison used by Equals. It leaves out Id, type, time zone and
        /// LastModifiedUTC. Reminders count only when reminder sync is on.
        /// </summary>
        private void ActWithAllProperties(GeneralAppointment appointment, Action<object, object> act)
        {
            act(Subject, appointment.Subject);
            act(StartUTC, appointment.StartUTC);
            act(EndUTC, appointment.EndUTC);
            act(AllDayEvent, appointment.AllDayEvent);
            act(Description, appointment.Description);
            act(Location, appointment.Location);
            act(Recurrence, appointment.Recurrence);
            if (MergeRulesManager.SyncReminders)
            {
                act(ReminderIs, appointment.ReminderIs);
                act(ReminderMinutesBefore, appointment.ReminderMinutesBefore);
            }
        }

        #endregion Merge

        public override bool Equals(object obj)
        {
            var appointment = obj as GeneralAppointment;
            if (appointment == null)
            {
                return false;
            }

            // isEqual becomes false at the first differing pair and stays false. Every pair is
            // still visited.
            bool isEqual = true;
            Action<object, object> act = (o1, o2) =>
            {
                isEqual &= Utility.CompareItems(o1, o2);
            };
            ActWithAllProperties(appointment, act);
            return isEqual;
        }

        public override int GetHashCode()
        {
            // Uses object's reference-based hash, not the properties that Equals compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Similar appointments have the same subject and the same start; a restore updates the
        /// similar one already there, and find-similar-appointments offers the later ones for deletion.
        /// </summary>
        public bool IsSimilarTo(GeneralAppointment appointment)
        {
            // A null argument gives false. The subject must match exactly, case-sensitively, and
            // the start must be the same UTC instant.
            return appointment != null && Subject == appointment.Subject && StartUTC == appointment.StartUTC;
        }

        #region Update

        /// <summary>
        /// T is unconstrained. An item that is neither an AppointmentItem nor an EventEntry only
        /// reaches the Recurrence.Update call at the end.
        /// </summary>
        public void Update<T>(T item)
        {
            var appointmentOutlook = item as Microsoft.Office.Interop.Outlook.AppointmentItem;
            if (appointmentOutlook != null)
            {
                appointmentOutlook.Subject = Subject;
                appointmentOutlook.Body = Description;
                appointmentOutlook.Location = Location;
                // For a recurring Outlook item, times and the all-day flag are not written here;
                // the recurrence pattern carries them.
                if (!appointmentOutlook.IsRecurring)
                {
                    appointmentOutlook.AllDayEvent = AllDayEvent;
                    appointmentOutlook.Start = StartUTC.ConvertTimeFromUTC(CalendarTimeZone);
                    appointmentOutlook.End = EndUTC.ConvertTimeFromUTC(CalendarTimeZone);
                }

                if (MergeRulesManager.SyncReminders)
                {
                    appointmentOutlook.ReminderSet = ReminderIs;
                    appointmentOutlook.ReminderMinutesBeforeStart = ReminderMinutesBefore;
                }
            }
            else
            {
                var appointmentGoogle = item as EventEntry;
                if (appointmentGoogle != null)
                {
                    appointmentGoogle.Title.Text = Subject;
                    appointmentGoogle.Content.Content = Description;

                    // Every existing When is removed and replaced with a single one built from
                    // this object.
                    appointmentGoogle.Times.Clear();
                    var time = new Google.GData.Extensions.When() { AllDay = AllDayEvent };
                    // A recurring event gets no start or end here, because the pattern carries
                    // them.
                    if (Recurrence == null)
                    {
                        time.StartTime = StartUTC.ConvertTimeFromUTC(CalendarTimeZone);
                    }
                    // An all-day event is written with a start only.
                    if (Recurrence == null && !AllDayEvent)
                    {
                        time.EndTime = EndUTC.ConvertTimeFromUTC(CalendarTimeZone);
                    }
                    appointmentGoogle.Times.Add(time);

                    // The locations are replaced with exactly one Where, even when Location is an
                    // empty string.
                    appointmentGoogle.Locations.Clear();
                    appointmentGoogle.Locations.Add(new Google.GData.Extensions.Where() { ValueString = Location });

                    if (MergeRulesManager.SyncReminders)
                    {
                        // The single Reminder is checked, then the whole Reminders collection is
                        // cleared before exactly one reminder is added.
                        if (appointmentGoogle.Reminder != null)
                        {
                            appointmentGoogle.Reminders.Clear();
                        }
                        var reminder = new Google.GData.Extensions.Reminder();
                        reminder.Minutes = ReminderMinutesBefore;
                        // ReminderIs false still writes a reminder, with method none. The Google
                        // constructor reads that back as no reminder.
                        reminder.Method = ReminderIs ? Google.GData.Extensions.Reminder.ReminderMethod.alert : Google.GData.Extensions.Reminder.ReminderMethod.none;
                        appointmentGoogle.Reminders.Add(reminder);
                    }
                }
            }

            // This runs after the property writes for either item kind, with the final AllDayEvent
            // value.
            if (Recurrence != null)
            {
                Recurrence.Update(item, AllDayEvent);
            }
        }

        #endregion Update

        #region Debug

        /// <summary>
        /// Builds one "name - value" line per entry, for example "AllDayEvent - True", joined with
        /// Environment.NewLine.
        /// </summary>
        public string GenerateAdditionalInfo()
        {
            string endString = Environment.NewLine;
            var list = new List<Tuple<string, string>>
            {
                Tuple.Create("CalendarTimeZone.DisplayName", CalendarTimeZone.DisplayName),
                Tuple.Create("StartUTC", StartUTC.ToString()),
                Tuple.Create("EndUTC", EndUTC.ToString()),
                Tuple.Create("AllDayEvent", AllDayEvent.ToString())
            };

            var list2 = list.Select(x => string.Format("{0} - {1}", x.Item1, x.Item2));

            return string.Join(endString, list2);
        }

        #endregion Debug
    }
}
