/*
 * Wraps either a Google calendar entry or an Outlook calendar folder in one form: title, color,
 * access level, time zone and a list of GeneralAppointment objects. The Google constructor gets
 * its appointments from a caller-supplied function. The Outlook constructor walks the folder items
 * itself, converting each one, logging and recording failures, and releasing COM objects as it
 * goes. Merge reconciles only Title and Color by last-modified time, while Equals also compares
 * the appointment lists. Update copies the appointments into an Outlook folder, and
 * ToGoogleCalendarInfo reduces the access level to a read-only flag.
 */
using Google.GData.Calendar;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Constants;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Tray.Message;
using Constants = Shared.Constants;

namespace CalendarAPI
{
    public class GeneralCalendar
    {
        public Constants.CalendarType Type { get; set; }
        public object OriginalCalendar { get; set; }
        public CalendarAccessLevel AccessLevel { get; set; }
        public string Title { get; set; }
        public string Color { get; set; }
        public List<GeneralAppointment> Appointments { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public DateTime LastModifiedUTC { get; set; }
        public string Id
        {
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
        /// Holds the EntryIDs of Outlook items that could not be converted. The Google constructor
        /// never adds to it.
        /// </summary>
        public List<string> FailedToParse = new List<string>();

        /// <summary>
        /// getAppointments is called before TimeZone, AccessLevel and LastModifiedUTC are assigned.
        /// The callback sees Title, Id and Color set, but those three still at their defaults.
        /// </summary>
        public GeneralCalendar(CalendarEntry calendar, Func<CalendarEntry, GeneralCalendar, List<GeneralAppointment>> getAppointments)
        {
            Type = Constants.CalendarType.Google;
            OriginalCalendar = calendar;

            Title = calendar.Title.Text;
            Id = calendar.Id.AbsoluteUri;
            Color = calendar.Color;
            Appointments = getAppointments(calendar, this);
            TimeZone = TimeZoneUtility.Instance.GetTimeZoneByName(calendar.TimeZone);
            // Any unlisted or null access string falls through to NONE.
            switch (calendar.AccessLevel)
            {
                case "editor":
                    AccessLevel = CalendarAccessLevel.EDITOR;
                    break;
                case "freebusy":
                    AccessLevel = CalendarAccessLevel.FREEBUSY;
                    break;
                case "owner":
                    AccessLevel = CalendarAccessLevel.OWNER;
                    break;
                case "read":
                    AccessLevel = CalendarAccessLevel.READ;
                    break;
                case "root":
                    AccessLevel = CalendarAccessLevel.ROOT;
                    break;
                default:
                    AccessLevel = CalendarAccessLevel.NONE;
                    break;
            }

            LastModifiedUTC = calendar.Updated.ConvertTimeToUTC(TimeZoneInfo.Local);
        }

        /// <summary>
        /// With loadAppointments false, the list stays empty and LastModifiedUTC ends up as
        /// DateTime.MinValue.
        /// </summary>
        public GeneralCalendar(MAPIFolder calendar, SyncSettings settings, bool loadAppointments = true)
        {
            Type = Constants.CalendarType.Outlook;

            AccessLevel = CalendarAccessLevel.OWNER;
            TimeZone = TimeZoneInfo.Local;
            Title = calendar.Name;
            Id = calendar.EntryID;
            Appointments = new List<GeneralAppointment>();

            if (loadAppointments)
            {
                var apointmentList = calendar.Items;
                apointmentList.Sort("[Start]"); // From first to last
                // Recurring series come back once each, as their master item, rather than as
                // expanded occurrences.
                apointmentList.IncludeRecurrences = false;
                // OfType drops folder items that are not AppointmentItem.
                foreach (AppointmentItem appointment in apointmentList.OfType<AppointmentItem>())
                {
                    var generalAppointment = Utility.SafeCreate<GeneralAppointment>(new Object[] { appointment }, settings.SettingsFolderPath);
                    // A null result from SafeCreate is treated as a failed conversion.
                    if (generalAppointment != null)
                    {
                        Appointments.Add(generalAppointment);
                    }
                    else
                    {
                        TrayMessageWindow.Instance.AddCalendarMessage(string.Format("Outlook appointment parsing failed\r\nSubject: {0}\r\nSee errors logs for details", appointment.Subject));
                        FailedToParse.Add(appointment.EntryID);
                    }
                    // The COM item can be released right away, because the Outlook
                    // GeneralAppointment constructor keeps no reference to it.
                    OutlookCalendarWrapper.ReleaseComObject(appointment);
                }
                OutlookCalendarWrapper.ReleaseComObject(apointmentList);
            }

            if (Appointments.Count > 0)
            {
                // Takes the latest appointment time. An empty calendar gets
                // DateTime.MinValue.
                LastModifiedUTC = Appointments.OrderByDescending(x => x.LastModifiedUTC).First().LastModifiedUTC;
            }
            else
            {
                LastModifiedUTC = DateTime.MinValue;
            }
        }

        #region Merge

        /// <summary>
        /// Appointments are not merged here; only Title and Color go through the merge rules.
        /// </summary>
        public void Merge(GeneralCalendar calendar)
        {
            var googleModified = Type == Constants.CalendarType.Google ? this.LastModifiedUTC : calendar.LastModifiedUTC;
            var outlookModified = Type == Constants.CalendarType.Outlook ? this.LastModifiedUTC : calendar.LastModifiedUTC;
            Func<object, object, object> act = (googleProperty, outlookProperty) =>
            {
                return MergeRulesManager.MergeObjects(googleProperty, googleModified, outlookProperty, outlookModified);
            };

            ActWithAllProperties(calendar, act);
        }
        private void ActWithAllProperties(GeneralCalendar calendar, Func<object, object, object> act)
        {
            var googleCalendar = Type == Constants.CalendarType.Google ? this : calendar;
            var outlookCalendar = Type == Constants.CalendarType.Outlook ? this : calendar;

            Title = calendar.Title = act(googleCalendar.Title, outlookCalendar.Title) as string;
            Color = calendar.Color = act(googleCalendar.Color, outlookCalendar.Color) as string;
        }

        /// <summary>
        /// Unlike the merge overload, the equality check also compares the Appointments lists.
        /// </summary>
        private void ActWithAllProperties(GeneralCalendar calendar, Action<object, object> act)
        {
            act(Title, calendar.Title);
            act(Color, calendar.Color);
            act(Appointments, calendar.Appointments);
        }

        #endregion Merge

        public override bool Equals(object obj)
        {
            var calendar = obj as GeneralCalendar;
            if (calendar == null)
            {
                return false;
            }

            bool isEqual = true;
            Action<object, object> act = (o1, o2) =>
            {
                isEqual &= Utility.CompareItems(o1, o2);
            };
            ActWithAllProperties(calendar, act);
            return isEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region Update

        /// <summary>
        /// Only a MAPIFolder is handled. Each call adds one new Outlook item per appointment,
        /// without looking for existing ones.
        /// </summary>
        public void Update<T>(T item)
        {
            if (item is MAPIFolder)
            {
                var folderOutlook = item as MAPIFolder;
                foreach (var generalAppointment in Appointments)
                {
                    var appointmentOutlook = (AppointmentItem)folderOutlook.Items.Add(OlItemType.olAppointmentItem);
                    generalAppointment.Update(appointmentOutlook);
                    appointmentOutlook.Save();
                }
            }
        }

        #endregion Update

        #region GoogleCalendarInfo

        public GoogleCalendarInfo ToGoogleCalendarInfo()
        {
            var ci = new GoogleCalendarInfo();
            ci.Name = Title;
            ci.Id = Id;
            // Only OWNER and EDITOR allow edits. For example, READ, FREEBUSY, ROOT or NONE all
            // give IsReadOnly true.
            ci.IsReadOnly = !allowedEditStatuses.Contains(AccessLevel);

            return ci;
        }

        private static List<CalendarAccessLevel> allowedEditStatuses = new List<CalendarAccessLevel>
        {
            CalendarAccessLevel.OWNER,
            CalendarAccessLevel.EDITOR
        };

        #endregion GoogleCalendarInfo
    }
}
