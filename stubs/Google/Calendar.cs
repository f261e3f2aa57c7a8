// Stand-in for Google's GData .NET client (see the README); not the real library. Google.GData.Calendar:
// the calendar service that lists, creates and deletes the signed-in user's calendars and queries,
// inserts, updates and deletes their events in the stand-in store (Store.cs). Addresses are Google-style:
// a calendar's id is https://www.google.com/calendar/feeds/default/allcalendars/full/<calendar id>, its
// events' feed https://www.google.com/calendar/feeds/<calendar id>/private/full ("default" is the user's
// primary calendar), and an event's id that feed's address followed by /<event id>.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public class CalendarQuery : FeedQuery
    {
    }

    public class EventQuery : FeedQuery
    {
        public EventQuery(string queryUri) : base(queryUri) { }
    }

    public class CalendarFeed : AtomFeed
    {
    }

    public class EventFeed : AtomFeed
    {
    }

    public class CalendarEntry : AtomEntry
    {
        /// <summary>The time zone's name, e.g. "Europe/Berlin".</summary>
        public string TimeZone { get; set; }
        public string Color { get; set; }
        /// <summary>The user's access: "owner", "editor", "read", "freebusy", "root" or "none".</summary>
        public string AccessLevel { get; internal set; }
    }

    public class EventEntry : AtomEntry
    {
        public List<When> Times { get; } = new List<When>();
        public List<Where> Locations { get; } = new List<Where>();
        public List<Reminder> Reminders { get; } = new List<Reminder>();
        /// <summary>The first reminder; null when there is none.</summary>
        public Reminder Reminder => Reminders.FirstOrDefault();
        /// <summary>The rule of a series; null for a single event.</summary>
        public Recurrence Recurrence { get; set; }
        /// <summary>For a changed instance of a series, that series; null otherwise.</summary>
        public OriginalEvent OriginalEvent { get; internal set; }
        /// <summary>Who may see the event: "default" (the calendar's sharing), "public", "private" or "confidential".</summary>
        public string Visibility { get; set; } = "default";
    }

    public class CalendarService : Service
    {
        private const string Feeds = "https://www.google.com/calendar/feeds/";

        public CalendarService(string applicationName) : base(applicationName) { }

        /// <summary>The user's calendars: every one for allcalendars, the owned ones for owncalendars.</summary>
        public CalendarFeed Query(CalendarQuery query)
        {
            var ownOnly = GoogleStore.PathOf(query.Uri.AbsoluteUri).Contains("owncalendars");
            var feed = new CalendarFeed();
            feed.Fill(GoogleStore.Read(User, account => account.Calendars
                .Where(c => (!ownOnly || c.AccessLevel == "owner") && query.UpdatedSince(c.Updated))
                .Select(c => (AtomEntry)ToCalendar(c)).ToList()), query.NumberToRetrieve);
            return feed;
        }

        /// <summary>The events of the calendar that the query's address names.</summary>
        public EventFeed Query(EventQuery query)
        {
            var feed = new EventFeed();
            feed.Fill(GoogleStore.Read(User, account =>
            {
                var calendar = FindCalendar(account, GoogleStore.PathOf(query.Uri.AbsoluteUri)[2]);
                return calendar.Events
                    .Where(e => query.UpdatedSince(e.Updated) && FeedQuery.Matches(query.Query, new[] { e.Title, e.Content }))
                    .Select(e => (AtomEntry)ToEvent(calendar, e)).ToList();
            }), query.NumberToRetrieve);
            return feed;
        }

        /// <summary>A calendar entry makes a calendar that the user owns; an event entry an event of the feed's calendar.</summary>
        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            return (TEntry)GoogleStore.Change(User, account =>
            {
                if (entry is CalendarEntry calendarEntry)
                {
                    var made = new StoredCalendar
                    {
                        Id = GoogleStore.NewId() + "@group.calendar.google.com",
                        Title = calendarEntry.Title.Text,
                        TimeZone = calendarEntry.TimeZone,
                        Color = calendarEntry.Color,
                        AccessLevel = "owner",
                        Updated = GoogleStore.Now(),
                    };
                    account.Calendars.Add(made);
                    return (AtomEntry)ToCalendar(made);
                }
                var calendar = FindCalendar(account, GoogleStore.PathOf(feedUri.AbsoluteUri)[2]);
                var added = new StoredEvent { Id = GoogleStore.NewId() };
                CopyInto((EventEntry)(AtomEntry)entry, added);
                added.Updated = GoogleStore.Now();
                calendar.Events.Add(added);
                return ToEvent(calendar, added);
            });
        }

        internal override AtomEntry UpdateEntry(AtomEntry entry)
        {
            var eventEntry = entry as EventEntry ?? throw new NotSupportedException("Only events are updated one by one.");
            return GoogleStore.Change(User, account =>
            {
                var path = GoogleStore.PathOf(entry.Id.AbsoluteUri);
                var calendar = FindCalendar(account, path[2]);
                var stored = FindEvent(calendar, path.Last());
                CopyInto(eventEntry, stored);
                stored.Updated = GoogleStore.Now();
                return ToEvent(calendar, stored);
            });
        }

        /// <summary>Deletes a calendar with its events, or an event (a series with its changed instances).</summary>
        internal override void DeleteEntry(AtomEntry entry)
        {
            GoogleStore.Change(User, account =>
            {
                var path = GoogleStore.PathOf(entry.Id.AbsoluteUri);
                if (entry is CalendarEntry)
                {
                    return account.Calendars.Remove(FindCalendar(account, path.Last()));
                }
                var calendar = FindCalendar(account, path[2]);
                var stored = FindEvent(calendar, path.Last());
                return calendar.Events.RemoveAll(e => e == stored || e.OriginalEvent == stored.Id) > 0;
            });
        }

        private static StoredCalendar FindCalendar(StoredAccount account, string id)
        {
            id = id == "default" ? account.User : id;
            return account.Calendars.FirstOrDefault(c => c.Id == id) ?? throw GoogleStore.Refused("404 Not Found", "no calendar " + id);
        }

        private static StoredEvent FindEvent(StoredCalendar calendar, string id) =>
            calendar.Events.FirstOrDefault(e => e.Id == id) ?? throw GoogleStore.Refused("404 Not Found", "no event " + id + " in calendar " + calendar.Id);

        private CalendarEntry ToCalendar(StoredCalendar stored)
        {
            var entry = new CalendarEntry
            {
                Id = new AtomId(Feeds + "default/allcalendars/full/" + GoogleStore.Escape(stored.Id)),
                TimeZone = stored.TimeZone,
                Color = stored.Color,
                AccessLevel = stored.AccessLevel,
                Updated = stored.Updated.ToLocalTime(),
                Service = this,
            };
            entry.Title.Text = stored.Title;
            return entry;
        }

        private EventEntry ToEvent(StoredCalendar calendar, StoredEvent stored)
        {
            var entry = new EventEntry
            {
                Id = new AtomId(Feeds + GoogleStore.Escape(calendar.Id) + "/private/full/" + stored.Id),
                Recurrence = stored.Recurrence == null ? null : new Recurrence { Value = stored.Recurrence },
                OriginalEvent = stored.OriginalEvent == null ? null : new OriginalEvent { IdOriginal = stored.OriginalEvent },
                Visibility = stored.Visibility ?? "default",
                Updated = stored.Updated.ToLocalTime(),
                Service = this,
            };
            entry.Title.Text = stored.Title;
            entry.Content.Content = stored.Content;
            entry.Times.AddRange(GoogleStore.CloneAll(stored.Times));
            entry.Locations.AddRange(GoogleStore.CloneAll(stored.Locations));
            entry.Reminders.AddRange(GoogleStore.CloneAll(stored.Reminders));
            return entry;
        }

        private static void CopyInto(EventEntry entry, StoredEvent stored)
        {
            stored.Title = entry.Title?.Text;
            stored.Content = entry.Content?.Content;
            stored.Times = GoogleStore.CloneAll(entry.Times);
            stored.Times.ForEach(GoogleStore.AsWallTimes);
            stored.Locations = GoogleStore.CloneAll(entry.Locations);
            stored.Reminders = GoogleStore.CloneAll(entry.Reminders);
            stored.Recurrence = entry.Recurrence?.Value;
            stored.OriginalEvent = entry.OriginalEvent?.IdOriginal;
            stored.Visibility = entry.Visibility == "default" ? null : entry.Visibility;
        }
    }
}
