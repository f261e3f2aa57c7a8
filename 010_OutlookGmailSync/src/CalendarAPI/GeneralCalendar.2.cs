/*
 * Wraps a Google Calendar entry or an Outlook calendar folder in one shape holding the calendar's
 * title, colour, access level, time zone and appointments. The Google constructor gets its
 * appointments from a caller-supplied delegate, while the Outlook constructor reads them from the
 * folder's items. Merge reconciles only the title and colour, using the two last-modified times.
 * Equals also compares the appointment lists. Update copies the appointments into an Outlook
 * folder, and ToGoogleCalendarInfo reduces the calendar to a name, an id and a read-only flag.
 */
using Google.GData.Calendar;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalendarAPI
{
    public class GeneralCalendar
    {
        public CalendarType Type { get; set; }

        public object OriginalCalendar { get; set; }

        private string mID = string.Empty;
        /// <summary>
        /// As with appointments, "/base/" in an assigned id becomes "/full/", and assigning null
        /// throws.
        /// </summary>
        public string Id
        {
            get { return mID; }
            set { mID = value.Replace("/base/", "/full/"); }
        }
        public CalendarAccessLevel AccessLevel { get; set; }
        public string Title { get; set; }
        public string Color { get; set; }
        public List<GeneralAppointment> Appointments { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public DateTime LastModifiedUTC { get; set; }

        /// <summary>
        /// The appointment list comes entirely from the delegate, and the zone is looked up by the
        /// calendar's zone name.
        /// </summary>
        public GeneralCalendar(CalendarEntry calendar, Func<CalendarEntry, List<GeneralAppointment>> getAppointments)
        {
            Type = CalendarType.Google;
            OriginalCalendar = calendar;

            Title = calendar.Title.Text;
            Id = calendar.Id.AbsoluteUri;
            Color = calendar.Color;
            Appointments = getAppointments(calendar);
            TimeZone = TimeZoneUtility.Instance.GetTimeZoneByName(calendar.TimeZone);

            // Access strings are matched exactly. An unrecognised or differently cased value maps
            // to None, which ToGoogleCalendarInfo treats as read-only.
            switch (calendar.AccessLevel)
            {
                case "editor":
                    AccessLevel = CalendarAccessLevel.Editor;
                    break;
                case "freebusy":
                    AccessLevel = CalendarAccessLevel.FreeBusy;
                    break;
                case "owner":
                    AccessLevel = CalendarAccessLevel.Owner;
                    break;
                case "read":
                    AccessLevel = CalendarAccessLevel.Read;
                    break;
                case "root":
                    AccessLevel = CalendarAccessLevel.Root;
                    break;
                default:
                    AccessLevel = CalendarAccessLevel.None;
                    break;
            }

            // Uses the zone's base offset with no daylight adjustment; Updated 10:00 in a zone
            // with base +03:00 gives 07:00.
            LastModifiedUTC = calendar.Updated.Subtract(TimeZone.BaseUtcOffset);
        }

        /// <summary>
        /// An Outlook calendar is always treated as owned and in the local zone. With
        /// loadAppointments false, the list stays empty and LastModifiedUTC is MinValue.
        /// </summary>
        public GeneralCalendar(MAPIFolder calendar, bool loadAppointments = true)
        {
            Type = CalendarType.Outlook;
            AccessLevel = CalendarAccessLevel.Owner;
            TimeZone = TimeZoneInfo.Local;

            Title = calendar.Name;
            Id = calendar.EntryID;
            Appointments = new List<GeneralAppointment>();

            if (loadAppointments)
            {
                Items items = calendar.Items;
                // With IncludeRecurrences false, a recurring series is listed once as its master
                // instead of being expanded into occurrences.
                items.Sort("[Start]");
                items.IncludeRecurrences = false;
                foreach (AppointmentItem appointment in items.OfType<AppointmentItem>())
                {
                    Appointments.Add(new GeneralAppointment(appointment));

                    // Each COM item is released as soon as its values have been read into a
                    // GeneralAppointment, and the collection is released after the loop.
                    OutlookCalendarWrapper.ReleaseComObject(appointment);
                }
                OutlookCalendarWrapper.ReleaseComObject(items);
            }
            if (Appointments.Count > 0)
            {
                // The calendar's time is the latest appointment change; with no
                // appointments it is MinValue, so the other side wins every merge.
                LastModifiedUTC = Appointments.OrderByDescending(x => x.LastModifiedUTC).First().LastModifiedUTC;
            }
            else
            {
                LastModifiedUTC = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Only Title and Color are merged; the Appointments lists are left as they are, and
        /// appointments are merged one by one through GeneralAppointment.Merge.
        /// </summary>
        public void Merge(GeneralCalendar calendar)
        {
            Func<object, object, object> mergeFunc = (googleProperty, outlookProperty) =>
            {
                return MergeRulesManager.MergeObjects(
                    googleProperty, Type == CalendarType.Google ? LastModifiedUTC : calendar.LastModifiedUTC,
                    outlookProperty, Type == CalendarType.Google ? calendar.LastModifiedUTC : LastModifiedUTC);
            };
            ActWithAllProperties(calendar, mergeFunc);
        }

        /// <summary>
        /// As with appointments, the pair is ordered by this calendar's Type, and the chosen value
        /// is written into both calendars.
        /// </summary>
        private void ActWithAllProperties(GeneralCalendar calendar, Func<object, object, object> act)
        {
            var googleCalendar = Type == CalendarType.Google ? this : calendar;
            var outlookCalendar = Type == CalendarType.Outlook ? this : calendar;

            Title = calendar.Title = act(googleCalendar.Title, outlookCalendar.Title) as string;
            Color = calendar.Color = act(googleCalendar.Color, outlookCalendar.Color) as string;
        }

        /// <summary>
        /// Appointments is passed as a whole list, so the result depends on how
        /// Utility.CompareItems treats lists.
        /// </summary>
        private void ActWithAllProperties(GeneralCalendar calendar, Action<object, object> act)
        {
            act(Title, calendar.Title);
            act(Color, calendar.Color);
            act(Appointments, calendar.Appointments);
        }

        /// <summary>
        /// False for null or any non-calendar object; otherwise Title, Color and Appointments must
        /// all match.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            var appointment = obj as GeneralCalendar;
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
            return base.GetHashCode();
        }

        /// <summary>
        /// Only Owner and Editor count as writable; every other level, including None, makes a
        /// calendar read-only.
        /// </summary>
        static List<CalendarAccessLevel> allowedEditStatuses = new List<CalendarAccessLevel>() { CalendarAccessLevel.Owner, CalendarAccessLevel.Editor };
        /// <summary>
        /// Only a MAPIFolder target is handled. Each appointment is added as a new item and saved,
        /// and existing folder items are neither matched nor removed, so a second call adds every
        /// appointment again.
        /// </summary>
        public void Update<T>(T item)
        {
            if (item is MAPIFolder)
            {
                var folder = item as MAPIFolder;

                foreach (var appointment in Appointments)
                {
                    var folderAppointment = (AppointmentItem)folder.Items.Add(OlItemType.olAppointmentItem);
                    appointment.Update(folderAppointment);
                    folderAppointment.Save();
                }
            }
        }

        /// <summary>
        /// For example, a Google access level of "read" maps to Read, which is not in the allowed
        /// list, so IsReadOnly is true.
        /// </summary>
        public Shared.Core.GoogleCalendarInfo ToGoogleCalendarInfo()
        {
            var result = new Shared.Core.GoogleCalendarInfo()
            {
                Name = Title,
                Id = Id,
                IsReadOnly = !allowedEditStatuses.Contains(AccessLevel)
            };
            return result;
        }
    }
}
