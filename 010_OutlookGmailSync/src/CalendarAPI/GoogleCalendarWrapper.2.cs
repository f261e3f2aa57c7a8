/*
 * Wraps the Google Calendar GData service, with a single CalendarService built and signed in by
 * the constructor and used by every query, insert, update and delete. Calendars come from the
 * all-calendars feed and become GeneralCalendar objects. Each one is given a loader delegate:
 * LoadEvents, or one that returns an empty list. LoadEvents maps a calendar's event feed to
 * GeneralAppointment objects. Writes go the other way, copying GeneralCalendar and
 * GeneralAppointment values into new GData entries that are posted to feed URLs built from
 * calendar ids. Updates and deletes act on the GData entry held in each object's original-entry
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Calendar;
using OutlookGmailSync.Wrappers;
using Google.GData.Client;
using Shared.ExtensionMethods;
namespace CalendarAPI
{
    public class GoogleCalendarWrapper : CachedWrapper
    {
        private CalendarService CalendarService { get; set; }
        /// <summary>
        /// This initializer runs before the constructor body, so this value is the name handed to
        /// the CalendarService there; changing it after construction does not reach the service.
        /// </summary>
        public string ApplicationName = "RalneLia";
        /// <summary>
        /// Both parameters default to empty strings, so a parameterless call signs in with no
        /// credentials rather than failing.
        /// </summary>
        public GoogleCalendarWrapper(string username = "", string password = "") 
        {
            CalendarService = new CalendarService(ApplicationName);
            // Every later Query, Insert, Update and Delete on this service goes out with these
            // credentials.
            CalendarService.setUserCredentials(username, password);
        }
        
        private List<GeneralAppointment> LoadEvents(CalendarEntry calendar)
        { 
            List<GeneralAppointment> appointments = new List<GeneralAppointment>();
            // Asks for up to 60000 events in one request; no further pages are fetched, so only
            // what this single feed response holds is loaded.
            EventQuery query = new EventQuery(GetCalendarFeedUrl(calendar)) { NumberToRetrieve = 60000 };

            EventFeed calFeed = CalendarService.Query(query); 

            // Each event's times are read in the calendar's own zone, looked up by the zone name
            // stored on the calendar entry.
            var timeZone = TimeZoneUtility.Instance.GetTimeZoneByName(calendar.TimeZone);
            
            foreach (EventEntry entry in calFeed.Entries)
            {
                appointments.Add(new GeneralAppointment(entry,timeZone));
            }
            // ToList takes a snapshot so that removing items from appointments inside the loop
            // does not alter the sequence being enumerated.
            var exceptions = appointments.Where(x => x.IsRecurrenceException).ToList();
            foreach (var recException in exceptions)
            {
                // An exception is dropped when any recurring appointment (non-null Recurrence) has
                // an Id containing the exception's ParentId; e.g. parent Id "a/b/xyz" contains
                // ParentId "xyz", so the exception is removed, while an exception with no such
                // parent stays in the list.
                var toRemove = appointments.FirstOrDefault(x => x.Recurrence != null && x.Id.Contains(recException.ParentId));
                if (toRemove != null)
                {
                    appointments.Remove(recException);
                }
            }
            return appointments; 
        }
        private static string GetCalendarFeedUrl(AtomEntry calendarEntry)
        {
            return GetCalendarFeedUrl(calendarEntry.Id.AbsoluteUri);
        }
        private static string GetCalendarFeedUrl(string calendarUriId)
        {
            // Trims one trailing slash so the last Split segment is not empty: "a/b/xyz/" becomes
            // "a/b/xyz", and the segment taken is "xyz".
            if (calendarUriId.LastOrDefault() == '/')
            {
                calendarUriId = calendarUriId.Substring(0, calendarUriId.Length - 1);
            }
            var calendarId = calendarUriId.Split('/').LastOrDefault();

            // The result is the private, full event feed for that calendar id, used both for
            // reading events and for posting new ones.
            return string.Format("https://www.google.com/calendar/feeds/{0}/private/full", calendarId);
        }
        
        public GeneralCalendar LoadCalendarEvents(CalendarEntry calendarEntry)
        {
            return new GeneralCalendar(calendarEntry, LoadEvents);
        }
        public List<GeneralCalendar> GetCalendars(bool loadEvents = true, Func<CalendarEntry, bool> filter = null)
        {
            CalendarQuery query = new CalendarQuery();
            query.NumberToRetrieve = 60000;
            // https://developers.google.com/google-apps/calendar/v2/developers_guide_protocol#RetrievingCalendarList
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");

            CalendarFeed calFeed = CalendarService.Query(query);

            var calendars = new List<GeneralCalendar>();
            // Used when loadEvents is false, so each calendar gets an empty appointment list and
            // no event feed is queried.
            Func<CalendarEntry, List<GeneralAppointment>> noLoadEvents = c => new List<GeneralAppointment>();
            var listLength = calFeed.Entries.Count;
            var processed = 0;
            foreach (CalendarEntry entry in calFeed.Entries)
            {
                // A null filter keeps every calendar entry.
                if (filter == null || filter(entry))
                {
                    var calendar = new GeneralCalendar(entry, loadEvents ? LoadEvents : noLoadEvents);
                    calendars.Add(calendar);
                }
                // Counts every entry, including ones the filter rejected, so with 5 entries the
                // last message reads "Retrieving Google calendars 5/5".
                processed++;
                LogCurrentState(string.Format("Retrieving Google calendars {0}/{1}", processed, listLength));
                // On cancellation the calendars gathered so far are returned, so callers can
                // receive a partial list.
                if (ActionCanceled()) { return calendars; }
            }
            return calendars;
        }
        public void AddCalendars(List<GeneralCalendar> calendars)
        {
            foreach (var calendar in calendars)
            {
                AddCalendar(calendar);
            }
        }
        public void AddCalendar(GeneralCalendar calendar)
        {
            CalendarEntry entry = new CalendarEntry();
            entry.Title.Text = calendar.Title;
            // Converts the calendar's time zone back to the zone name string the GData entry
            // stores.
            entry.TimeZone = TimeZoneUtility.Instance.GetTimeZoneName(calendar.TimeZone);
            // post to new calendars

            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");
            // The entry returned by Insert is not kept, so the passed GeneralCalendar gains no
            // server id from this call.
            CalendarService.Insert(postUri, entry);
        }
        public GeneralCalendar CreateCalendar(string calendarName)
        {
            CalendarEntry entry = new CalendarEntry();
            entry.Title.Text = calendarName;
            entry.TimeZone = TimeZoneUtility.Instance.GetTimeZoneName(TimeZoneInfo.Local);
            // post to new calendars
            
            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");
            // The new calendar is wrapped with a loader that returns an empty list, since it has
            // just been created.
            return new GeneralCalendar(CalendarService.Insert(postUri, entry), c => new List<GeneralAppointment>());
        }
        public void AddEventsToCalendar(GeneralCalendar calendar, List<GeneralAppointment> events, Action<GeneralAppointment,GeneralAppointment> processAddedEvent = null)
        {
            foreach (GeneralAppointment gevent in events)
            {
                EventEntry entry = new EventEntry();
                // Copies the appointment's fields into the fresh entry before it is posted.
                gevent.Update(entry);
                Uri postUri = new Uri(GetCalendarFeedUrl(calendar.Id));
                var added = CalendarService.Insert(postUri, entry);
                if (processAddedEvent != null)
                {
                    // The callback receives the source appointment first, then a wrapper around
                    // the entry the server returned, read in the calendar's time zone, so callers
                    // can pair each source appointment with its created copy.
                    processAddedEvent(gevent,new GeneralAppointment((EventEntry) added, calendar.TimeZone));
                }
            }
        }
        public void UpdateCalendarAppointments(GeneralCalendar calendar, List<GeneralAppointment> appointments)
        {
            foreach (GeneralAppointment appointment in appointments)
            {
                // Only appointments that were read from Google carry an EventEntry here; any other
                // appointment is skipped.
                var entry = appointment.OriginalAppointment as EventEntry;
                if (entry != null)
                {
                    appointment.Update(entry);
                    // Sends the modified entry back to the server.
                    entry.Update();    
                }
            }
        }
        public void DeleteCalendar(IEnumerable<GeneralCalendar> calendars)
        {
            foreach (var calendar in calendars)
            {
                // Calendars whose original object is not a GData CalendarEntry are skipped.
                var entry = calendar.OriginalCalendar as CalendarEntry;
                if (entry != null)
                {
                    entry.Delete();
                }
            }
        }
        public void DeleteCalendarAppointments(IEnumerable<GeneralAppointment> appointments)
        {
            foreach (var appointment in appointments)
            {
                // Appointments without a GData EventEntry behind them are skipped.
                var entry = appointment.OriginalAppointment as EventEntry;
                if (entry != null)
                {
                    entry.Delete();
                }
            }
        }
    }
}
