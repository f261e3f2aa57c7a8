/*
 * Wraps either a Google Calendar event entry or an Outlook appointment item in one common shape
 * with UTC times, so that a pair from the two sides can be compared, merged and written back. Each
 * constructor copies the source's fields. The Google constructor converts local times to UTC using
 * the calendar's zone offset on each date. For a recurring series, start and end come from the
 * recurrence pattern. Merge picks each property through MergeRulesManager using the two sides'
 * last-modified times and stores the result in both objects. Update then pushes the values onto a
 * native item and lets the recurrence write its pattern.
 */
using Google.GData.Calendar;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Constants;
using System;
using System.Linq;

namespace CalendarAPI
{
    public class GeneralAppointment
    {
        public CalendarType Type { get; set; }
        public object OriginalAppointment { get; set; }

        private string mID = string.Empty;
        /// <summary>
        /// Every assigned id has its "/base/" segments replaced by "/full/", so an id read in the
        /// /base/ form is stored in the /full/ form; assigning null throws.
        /// </summary>
        public string Id
        {
            get { return mID; }
            set { mID = value.Replace("/base/", "/full/"); }
        }
        public string Subject { get; set; }
        public DateTime StartUTC { get; set; }
        public DateTime EndUTC { get; set; }
        public Boolean AllDayEvent { get; set; }
        public string Description { get; set; }
        public DateTime LastModifiedUTC { get; set; }
        public TimeZoneInfo CalendarTimeZone { get; set; }
        public string Location { get; set; }
        public AppointmentRecurrence Recurrence { get; set; }
        public bool IsRecurrenceException { get; set; }
        public string ParentId { get; set; }

        /// <summary>
        /// Times come from the first When entry only; if the event has none, StartUTC and EndUTC
        /// keep their default value.
        /// </summary>
        public GeneralAppointment(EventEntry calendarEvent, TimeZoneInfo calendarTimeZone)
        {
            Type = CalendarType.Google;
            IsRecurrenceException = false;
            OriginalAppointment = calendarEvent;
            CalendarTimeZone = calendarTimeZone;

            Id = calendarEvent.Id.AbsoluteUri;
            Subject = calendarEvent.Title.Text;
            var when = calendarEvent.Times.FirstOrDefault();

            if (when != null)
            {
                AllDayEvent = when.AllDay;
                // The offset in force on each date is removed, so daylight saving is taken into account.
                StartUTC = when.StartTime.Subtract(CalendarTimeZone.GetUtcOffset(DateTime.SpecifyKind(when.StartTime, DateTimeKind.Unspecified)));
                // SpecifyKind Unspecified makes GetUtcOffset read the value as a time in
                // CalendarTimeZone; an end of 11:00 on a date where that zone is at +02:00 gives
                // 09:00 UTC.
                EndUTC = when.EndTime.Subtract(CalendarTimeZone.GetUtcOffset(DateTime.SpecifyKind(when.EndTime, DateTimeKind.Unspecified)));
            }

            // An event that points back to an original event is a changed instance of a series;
            // ParentId keeps the original's id so the instance can be matched to it.
            if (calendarEvent.OriginalEvent != null)
            {
                IsRecurrenceException = true;
                ParentId = calendarEvent.OriginalEvent.IdOriginal;
            }

            var where = calendarEvent.Locations.FirstOrDefault();
            if (where != null)
            {
                Location = where.ValueString ?? string.Empty;
            }
            if (calendarEvent.Recurrence != null)
            {
                Recurrence = new AppointmentRecurrence(calendarEvent)
                {
                    LastModifiedUTC = LastModifiedUTC,
                    Type = Type
                };

                // For a series, the span is rebuilt from the pattern: Duration is used as minutes,
                // so a pattern start of 09:00 with Duration 90 gives an end of 10:30.
                StartUTC = Recurrence.PatternStartDateUTC;
                EndUTC = StartUTC + new TimeSpan(0, 0, Recurrence.Duration, 0, 0);
            }

            // Unlike start and end, this uses the zone's base offset with no daylight adjustment;
            // Updated 12:00 with a base offset of +01:00 gives 11:00.
            LastModifiedUTC = calendarEvent.Updated.Subtract(calendarTimeZone.BaseUtcOffset);

            // A missing description or location becomes an empty string, so merge and compare
            // never see null for those two fields.
            Description = calendarEvent.Content.Content ?? string.Empty;
        }

        /// <summary>
        /// Outlook supplies UTC start and end directly, so no zone conversion is needed; the local
        /// machine's zone is recorded for later writes.
        /// </summary>
        public GeneralAppointment(AppointmentItem appointment)
        {
            Type = CalendarType.Outlook;
            IsRecurrenceException = false;

            CalendarTimeZone = TimeZoneInfo.Local;

            Id = appointment.EntryID;
            Subject = appointment.Subject;
            AllDayEvent = appointment.AllDayEvent;
            Description = appointment.Body ?? string.Empty;
            StartUTC = appointment.StartUTC;
            EndUTC = appointment.EndUTC;
            Location = appointment.Location ?? string.Empty;

            // Only the master of a recurring series gets a Recurrence; single occurrences and
            // exceptions keep their own start and end.
            if (appointment.IsRecurring && appointment.RecurrenceState == OlRecurrenceState.olApptMaster)
            {
                Recurrence = new AppointmentRecurrence(appointment)
                {
                    LastModifiedUTC = LastModifiedUTC,
                    Type = Type
                };

                StartUTC = Recurrence.PatternStartDateUTC;
                EndUTC = StartUTC + new TimeSpan(0, 0, Recurrence.Duration, 0, 0);
            }

            // LastModificationTime is taken as local time and shifted by the local zone's base
            // offset.
            LastModifiedUTC = appointment.LastModificationTime.Subtract(CalendarTimeZone.BaseUtcOffset);
        }

        /// <summary>
        /// Each side's last-modified time is assigned by Type, so MergeObjects always receives the
        /// Google value first and the Outlook value second, whichever object Merge is called on.
        /// </summary>
        public void Merge(GeneralAppointment appointment)
        {
            var googleModifiedUTC = Type == CalendarType.Google ? LastModifiedUTC : appointment.LastModifiedUTC;
            var outlookModifiedUTC = Type == CalendarType.Outlook ? LastModifiedUTC : appointment.LastModifiedUTC;
            Func<object, object, object> mergeFunc = (googleProperty, outlookProperty) =>
            {
                return MergeRulesManager.MergeObjects(
                    googleProperty, googleModifiedUTC,
                    outlookProperty, outlookModifiedUTC);
            };
            ActWithAllProperties(appointment, mergeFunc);
        }

        private void ActWithAllProperties(GeneralAppointment appointment, Func<object, object, object> act)
        {
            // The order of the pair follows this object's Type: for a Google object the argument
            // is used as the Outlook side, and for an Outlook object it is used as the Google
            // side.
            var googleAppointment = Type == CalendarType.Google ? this : appointment;
            var outlookAppointment = Type == CalendarType.Outlook ? this : appointment;

            // Each chained assignment stores the chosen value in both objects. The `as string`
            // casts give null for a non-string result, and the DateTime and Boolean casts throw if
            // the result is null.
            Subject = appointment.Subject = act(googleAppointment.Subject, outlookAppointment.Subject) as string;
            StartUTC = appointment.StartUTC = (DateTime)act(googleAppointment.StartUTC, outlookAppointment.StartUTC);
            EndUTC = appointment.EndUTC = (DateTime)act(googleAppointment.EndUTC, outlookAppointment.EndUTC);
            AllDayEvent = appointment.AllDayEvent = (Boolean)act(googleAppointment.AllDayEvent, outlookAppointment.AllDayEvent);
            Description = appointment.Description = act(googleAppointment.Description, outlookAppointment.Description) as string;
            Location = appointment.Location = act(googleAppointment.Location, outlookAppointment.Location) as string;

            // When both sides have a pattern, the patterns are merged field by field after each is
            // stamped with its owner's time. Otherwise, the whole recurrence from one side is
            // chosen, which may be null.
            if (Recurrence != null && appointment.Recurrence != null)
            {
                Recurrence.LastModifiedUTC = LastModifiedUTC;
                appointment.Recurrence.LastModifiedUTC = appointment.LastModifiedUTC;

                Recurrence.Merge(appointment.Recurrence);
            }
            else
            {
                Recurrence = appointment.Recurrence = act(googleAppointment.Recurrence, outlookAppointment.Recurrence) as AppointmentRecurrence;
            }
        }

        /// <summary>
        /// This comparison overload visits the same properties as the merge overload, plus
        /// Recurrence, and passes this object's value first with no reordering by side.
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
        }

        /// <summary>
        /// Returns true only when all seven visited properties match under Utility.CompareItems.
        /// Id, Type, LastModifiedUTC and the time zone are not compared, so one event read from
        /// both calendars can be equal.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            var appointment = obj as GeneralAppointment;
            if (appointment == null)
            {
                return false;
            }
            bool IsEqual = true;
            Action<object, object> comparerAct = (o1, o2) => { IsEqual &= Utility.CompareItems(o1, o2); };
            ActWithAllProperties(appointment, comparerAct);
            return IsEqual;
        }

        public override int GetHashCode()
        {
            // The hash comes from object identity, not from the properties that Equals compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Dispatches on the runtime type of the item. An item of any other type is only passed to
        /// the recurrence step.
        /// </summary>
        public void Update<T>(T item)
        {
            if (item is AppointmentItem)
            {
                var appointmentItem = item as AppointmentItem;
                appointmentItem.Subject = this.Subject;
                appointmentItem.Body = this.Description;
                appointmentItem.Location = this.Location;

                // For a recurring Outlook item, the all-day flag and times are left for the
                // recurrence update to set.
                if (!appointmentItem.IsRecurring)
                {
                    appointmentItem.AllDayEvent = AllDayEvent;
                    appointmentItem.StartUTC = StartUTC;
                    appointmentItem.EndUTC = EndUTC;
                }
            }
            else if (item is EventEntry)
            {
                var calendarEvent = item as EventEntry;
                calendarEvent.Title.Text = this.Subject;
                calendarEvent.Content.Content = this.Description;
                // Times are cleared first. With a recurrence, no When is added, because the
                // pattern step writes the times. Without one, a start of 08:00 UTC in a zone at
                // +02:00 on that instant is written as 10:00.
                calendarEvent.Times.Clear();

                if (Recurrence == null)
                {
                    calendarEvent.Times.Add(new When()
                    {
                        AllDay = AllDayEvent,
                        StartTime = StartUTC.Add(CalendarTimeZone.GetUtcOffset(DateTime.SpecifyKind(StartUTC, DateTimeKind.Utc))),
                        EndTime = EndUTC.Add(CalendarTimeZone.GetUtcOffset(DateTime.SpecifyKind(EndUTC, DateTimeKind.Utc))),
                    });
                }
                // Any existing locations are replaced by exactly one entry holding the merged
                // location.
                calendarEvent.Locations.Clear();
                calendarEvent.Locations.Add(new Where() { ValueString = this.Location });
            }
            // Runs after the type-specific copy, so the pattern is written on top of the fields
            // set above.
            if (Recurrence != null)
            {
                Recurrence.Update<T>(item);
            }
        }
    }
}
