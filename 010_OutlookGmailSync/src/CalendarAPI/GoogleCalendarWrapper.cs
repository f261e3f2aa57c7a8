/*
 * Wraps the Google Calendar GData service to read and write calendars and events for the sync. The
 * constructor builds one CalendarService with the user's credentials, and every later call shares
 * it. GetCalendars reads the full calendar list and wraps each entry in a GeneralCalendar with a
 * loader delegate. That delegate is either LoadEvents, which fetches and converts the calendar's
 * events, or LoadEventsFake, which yields none. The two read paths retry a failed request up to
 * five times with a randomised pause. The add, update and delete methods keep going past single
 * item failures, log them under Settings.SettingsFolderPath, show them in the tray and give up
 * after the fifth.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Google.GData.Calendar;
using Google.GData.Extensions;
using Google.GData.Client;

using Shared.Core;
using Shared.Constants;

namespace CalendarAPI
{
    public class GoogleCalendarWrapper : OutlookGmailSync.Wrappers.CachedWrapper
    {
        #region Fields
        /// <summary>
        /// Passed to the CalendarService constructor, so changing it after construction does not
        /// reach the existing service.
        /// </summary>
        public String ApplicationName = "RalneLia";
        ///<summary>Gets the calendar's service.</summary>
        private CalendarService CalendarService { get; set; }
        ///<summary>Gets the calendar's settings.</summary>
        public SyncSettings Settings { get; set; }
        #endregion

        #region Methods
        ///<summary>Calls the constructor of this class.</summary>
        ///<param name="settings">The settings for the calendar.</param>
        ///<param name="username">The username of the calendar to be loaded.</param>
        ///<param name="password">The password for the calendar.</param>
        public GoogleCalendarWrapper(SyncSettings settings, string username = "", string password = "")
        {
            Settings = settings;
            // The service and its credentials are set once here, and every query, insert, update
            // and delete in this class goes through it. Empty username and password defaults are
            // passed on as given.
            CalendarService = new CalendarService(ApplicationName);
            CalendarService.setUserCredentials(username, password);
        }

        /// <summary>
        /// Event loader for calendars built without events: GetCalendars with loadEvents false and
        /// CreateCalendar use it, and it returns a new empty list whatever the arguments.
        /// </summary>
        private List<GeneralAppointment> LoadEventsFake(CalendarEntry calendar, GeneralCalendar generalCalendar)
        {
            return new List<GeneralAppointment>();
        }

        ///<summary>Loads events from a calendar.</summary>
        ///<param name="calendar">TThe calendar to be loaded from.</param>
        ///<returns>A calendar of the specified events.</returns>
        private List<GeneralAppointment> LoadEvents(CalendarEntry calendar, GeneralCalendar generalCalendar)
        {
            // Retry state: repeat drives the do-while loop and attempt counts failed tries. Each
            // pass either returns the list, rethrows on bad credentials, sleeps and continues
            // after a general failure, or throws once attempt reaches 5, so at most five tries are
            // made.
            bool repeat = true;
            int attempt = 0;
            var result = new List<GeneralAppointment>();
            // The calendar's time zone is resolved once, outside the retry loop, and is handed to
            // every appointment built from this calendar's events.
            var timeZone = TimeZoneUtility.Instance.GetTimeZoneByName(calendar.TimeZone);

            do
            {
                try
                {
                    // Cleared at the start of each try so a retry after a partial pass does not
                    // keep appointments from the failed one.
                    result.Clear();
                    repeat = true;

                    /// Retrieve all (limited by default to 25 records)
                    var evQuery = new EventQuery(GetCalendarFeedUrl(calendar));
                    // A query with a count of zero only reads TotalResults, and the second query
                    // asks for that many. Math.Max keeps the larger of the reported total and the
                    // entries actually returned, e.g. TotalResults 40 with 25 entries gives 40.
                    evQuery.NumberToRetrieve = 0;
                    var query = evQuery;
                    var feed = CalendarService.Query(query);
                    var total = Math.Max(feed.TotalResults, feed.Entries.Count);
                    query.NumberToRetrieve = total;
                    feed = CalendarService.Query(query);
                    feed.ItemsPerPage = total;

                    foreach (EventEntry eventEntry in feed.Entries)
                    {
                        // The entry and the calendar's time zone go in as constructor arguments. A
                        // null result counts as a parse failure: the event is reported in the
                        // tray, its URI is recorded in generalCalendar.FailedToParse, and loading
                        // goes on with the next event.
                        var appointment = OutlookGmailSync.Managers.Utility.SafeCreate<GeneralAppointment>(new Object[2] { eventEntry, timeZone },
                            Settings.SettingsFolderPath);
                        if (appointment != null)
                        {
                            result.Add(appointment);
                        }
                        else
                        {
                            var message = "Google appointment parsing failed\r\n" +
                                "Subject: " + eventEntry.Title.Text + "\r\n" +
                                "See errors logs for details";
                            Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage(message);
                            generalCalendar.FailedToParse.Add(eventEntry.Id.AbsoluteUri);
                        }
                    }

                    // A recurrence exception is dropped when a loaded recurring appointment's Id
                    // contains the exception's ParentId, so only the series is kept. Exceptions
                    // whose parent is not in the list stay. The candidates are copied to a list
                    // first because result is changed inside the loop.
                    var recExceptions = result.Where(x => x.IsRecurrenceException).ToList();
                    foreach (var recException in recExceptions)
                    {
                        var parent = result.FirstOrDefault(x => x.Recurrence != null && x.Id.Contains(recException.ParentId));
                        if (parent != null)
                        {
                            result.Remove(recException);
                        }
                    }

                    repeat = false;

                    return result;
                }
                catch (InvalidCredentialsException e)
                {
                    // Bad credentials are not retried; the error is rethrown at once, wrapped with
                    // a message naming this request.
                    attempt = 10;
                    result.Clear();
                    throw new InvalidCredentialsException(
                        "Invalid Credentials error from Google on get Appointments.   ", e);
                }
                catch (Exception e)
                {
                    // Back-off before the next try is 2^attempt milliseconds plus a random 10–999
                    // ms, e.g. the second failure waits 4 ms plus the random part. The fifth
                    // failure skips the wait and throws GDataRequestException with the calendar
                    // title and the attempt count.
                    attempt++;
                    if (attempt < 5)
                    {
                        var r = new Random();
                        System.Threading.Thread.Sleep((int)Math.Pow(2, attempt) + r.Next(10, 1000)); ///Using an exponential backoff strategy
                        continue;
                    }
                    var error = string.Format("Get all Google Appointments for Calendar ({1}) with One Pass failed, attempts - {0}",
                        attempt, calendar.Title);
                    result.Clear();
                    throw new GDataRequestException(error, e);
                }
            } while(repeat);
            
            return result;
        }
        private static string GetCalendarFeedUrl(AtomEntry calendarEntry)
        {
            return GetCalendarFeedUrl(calendarEntry.Id.AbsoluteUri);
        }

        ///<summary>Gets the calendar's Google feed URL.</summary>
        ///<param name="calendarUriId">The calendar's URI id.</param>
        ///<returns>The calendar's Google feed URL.</returns>
        private static string GetCalendarFeedUrl(String calendarUriId)
        {
            if (calendarUriId.LastOrDefault() == '/')
            {
                calendarUriId = calendarUriId.Substring(0, calendarUriId.Length - 1);
            }
            var calendarId = calendarUriId.Split(new char[1] { '/' }).LastOrDefault();
            return String.Format("https://www.google.com/calendar/feeds/{0}/private/full", calendarId);
        }

        /// <summary>
        /// Wraps one calendar entry with LoadEvents as its loader, as GetCalendars does when
        /// loadEvents is true.
        /// </summary>
        public GeneralCalendar LoadCalendarEvents(CalendarEntry calendarEntry)
        {
            return new GeneralCalendar(calendarEntry, LoadEvents);
        }

        ///<summary>Loads all the calendars of a specific username and password.</summary>
        ///<param name="loadEvents">Whether the events should be loaded.</param>
        ///<param name="filter">Used to filter the calendars that are loaded.</param>
        ///<returns>A list of the calendars loaded.</returns>
        public List<GeneralCalendar> GetCalendars(bool loadEvents = true, Func<CalendarEntry, bool> filter = null)
        {
            // Uses the same retry scheme as LoadEvents: up to five tries with a randomised
            // back-off, and no retry on invalid credentials.
            bool repeat = true;
            int attempt = 0;
            var result = new List<GeneralCalendar>();
            
            do
            {
                try
                {
                    result.Clear();
                    repeat = true;

                    var query = new CalendarQuery();
                    // As in LoadEvents, a zero-count query reads the total before the full list is
                    // requested from the allcalendars feed.
                    query.NumberToRetrieve = 0;
                    query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
                    var feed = CalendarService.Query(query);
                    var total = Math.Max(feed.TotalResults, feed.Entries.Count);
                    query.NumberToRetrieve = total;
                    feed = CalendarService.Query(query);
                    feed.ItemsPerPage = total;
                    var count = 0;

                    foreach (CalendarEntry entry in feed.Entries)
                    {
                        // A null filter accepts every entry. count still rises for entries the
                        // filter rejects, so the progress message shows the position in the feed,
                        // not the number of calendars kept.
                        if ((filter == null) || filter(entry))
                        {
                            var calendar = loadEvents ? new GeneralCalendar(entry, LoadEvents) : new GeneralCalendar(entry, LoadEventsFake);
                            result.Add(calendar);
                        }
                        ++count;

                        LogCurrentState(String.Format("Retrieving Google calendars {0}/{1}", count, total));

                        // On cancellation the calendars gathered so far are returned as a normal
                        // result, with no exception.
                        if (ActionCanceled())
                        {
                            return result;
                        }
                    }
                    
                    repeat = false;
                    
                    return result;
                }
                catch (InvalidCredentialsException e)
                {
                    attempt = 10;
                    result.Clear();
                    throw new InvalidCredentialsException(
                        "Invalid Credentials error from Google on get Calendars.   ", e);
                }
                catch (Exception e)
                {
                    attempt++;
                    if (attempt < 5)
                    {
                        var r = new Random();
                        System.Threading.Thread.Sleep((int)Math.Pow(2, attempt) + r.Next(10, 1000)); //Using an exponential backoff strategy 
                        continue;
                    }
                    var error = string.Format("Get all Google Calendars with One Pass failed, attempts - {0}", attempt);
                    result.Clear();
                    throw new GDataRequestException(error, e);
                }
            } while (repeat);            

            return result;
        }
        ///<summary>Adds a list of calendars.</summary>
        ///<param name="calendars">A list containing the calendars.</param>
        public void AddCalendars(List<GeneralCalendar> calendars)
        {
            // Each calendar is inserted separately, so a failure in AddCalendar propagates and
            // leaves the later calendars unadded.
            foreach(GeneralCalendar calendar in calendars)
            {
                AddCalendar(calendar);
            }
        }
        ///<summary>Adds a single calendar.</summary>
        ///<param name="calendar">A calendar.</param>
        public void AddCalendar(GeneralCalendar calendar)
        {
            // Only the title and the time zone name are copied to the new entry, and the entry
            // returned by Insert is not kept.
            CalendarEntry newCalendar = new CalendarEntry();
            newCalendar.Title.Text = calendar.Title;
            newCalendar.TimeZone = TimeZoneUtility.Instance.GetTimeZoneName(calendar.TimeZone);
            
            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");            

            CalendarService.Insert(postUri, newCalendar);
        }

        public GeneralCalendar CreateCalendar(string calendarName)
        {
            // Same insert as AddCalendar but with the local time zone. The result wraps the entry
            // returned by the server rather than the one posted, so it carries the id the server
            // assigned.
            CalendarEntry newCalendar = new CalendarEntry();
            newCalendar.Title.Text = calendarName;
            newCalendar.TimeZone = TimeZoneUtility.Instance.GetTimeZoneName(TimeZoneInfo.Local);

            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");

            return new GeneralCalendar(CalendarService.Insert(postUri, newCalendar), LoadEventsFake);
        }

        ///<summary>Adds events to an existing calendar.</summary>
        ///<param name="calendar">TThe calendar to add the events to.</param>
        ///<param name="events">A list containing the new events.</param>
        public void AddEventsToCalendar(GeneralCalendar calendar, List<GeneralAppointment> events, Action<string, string> processAddedEvent = null)
        {
            // Failures are counted over the whole list, not in a row: the fifth throws, and the
            // remaining events are not tried.
            var errorCounter = 0;//if error counter is too big we must stop adding appointments
            foreach (GeneralAppointment ev in events)
            {
                try
                {
                    EventEntry newEvent = new EventEntry();
                    // The appointment fills a fresh entry, which is posted to the calendar's event
                    // feed. The callback receives the source appointment's Id first and the new
                    // Google entry URI second.
                    ev.Update(newEvent);

                    Uri postUri = new Uri(GetCalendarFeedUrl(calendar.Id));

                    var addedEvent = CalendarService.Insert(postUri, newEvent);
                    processAddedEvent?.Invoke(ev.Id, ((EventEntry)addedEvent).Id.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    OutlookGmailSync.Managers.Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, ev.GenerateAdditionalInfo());

                    Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage(
                        "Can't add google appointment\r\n" +
                        "Subject: " + ev.Subject + "\r\n" +
                        "See errors logs for details");

                    errorCounter++;
                    if (errorCounter >= 5)
                    {
                        throw new Exception("Too many errors when adding google appointments");
                    }
                }
            }
        }

        public void UpdateCalendarAppointments(GeneralCalendar calendar, List<GeneralAppointment> appointments)
        {
            var errorCounter = 0;
            foreach (GeneralAppointment ev in appointments)
            {
                try
                {
                    // Only appointments whose original object is an EventEntry are touched, and
                    // others are skipped without error. That entry is changed in place and written
                    // back with Update.
                    var originalAPp = ev.OriginalAppointment as EventEntry;
                    if (originalAPp != null)
                    {
                        ev.Update(originalAPp);
                        originalAPp.Update();
                    }
                }
                catch (Exception ex)
                {
                    OutlookGmailSync.Managers.Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, ev.GenerateAdditionalInfo());

                    Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage(
                        "Can't update google appointment\r\n" +
                        "Subject: " + ev.Subject + "\r\n" +
                        "See errors logs for details");
                    
                    errorCounter++;
                    if (errorCounter >= 5)
                    {
                        throw new Exception("Too many errors when updating google appointments");
                    }
                }
            }
        }

        public void DeleteCalendar(IEnumerable<GeneralCalendar> calendars)
        {
            foreach (var gCalendar in calendars)
            {
                // Calendars whose original object is not a CalendarEntry are skipped. There is no
                // catch here, so the first failed delete stops the loop.
                var googleCalendar = gCalendar.OriginalCalendar as CalendarEntry;
                if (googleCalendar != null)
                {
                    googleCalendar.Delete();
                }
            }
        }

        /// <summary>
        /// Sets every public event of the calendar (a series' changed instances too) back to the
        /// calendar's default visibility; returns how many were changed.
        /// </summary>
        public int ResetPublicEventsToDefault(string calendarId)
        {
            // Unlike LoadEvents, this read has no retry, so a failed query or update propagates to
            // the caller and no count is returned.
            var query = new EventQuery(GetCalendarFeedUrl(calendarId));
            // As in LoadEvents: the first query learns the count, the second asks for all events.
            query.NumberToRetrieve = 0;
            var feed = CalendarService.Query(query);
            query.NumberToRetrieve = Math.Max(feed.TotalResults, feed.Entries.Count);
            feed = CalendarService.Query(query);

            // Visibility is compared with the exact string "public". The list is built before any
            // update, so entries are not re-read while they change.
            var publicEvents = feed.Entries.OfType<EventEntry>().Where(x => x.Visibility == "public").ToList();
            foreach (var publicEvent in publicEvents)
            {
                publicEvent.Visibility = "default";
                publicEvent.Update();
            }
            return publicEvents.Count;
        }

        public void DeleteCalendarAppointments(IEnumerable<GeneralAppointment> appointments)
        {
            var errorCounter = 0;
            foreach (var ev in appointments)
            {
                try
                {
                    // Only appointments backed by an EventEntry are deleted. Errors are logged
                    // with a wrapping message instead of the appointment's extra info, and the
                    // fifth failure throws, leaving the rest undeleted.
                    var evGoogle = ev.OriginalAppointment as EventEntry;
                    if (evGoogle != null)
                    {
                        evGoogle.Delete();
                    }
                }
                catch (Exception e)
                {
                    OutlookGmailSync.Managers.Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, new Exception("Deleting appointment failed", e), null);
                    Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage($"Deleting appointment \"{ev.Subject}\" failed. Please see errors log for more details.");

                    errorCounter++;
                    if (errorCounter >= 5)
                    {
                        throw new Exception("Too many errors when deleting google appointments");
                    }
                }
            }
        }
        #endregion
    }
}
