/*
 * Represents a Google calendar row linked to its account through google_account_id and identified
 * by the calendar's string id. GetOrCreate looks a calendar up by account and string id together
 * and inserts one built from restore data when none matches. Lookups by account go through
 * CleanUpDuplicates, which keeps one record per calendar id. On a stored calendar, each changed
 * setter value is written to its column at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBWrapper.Interfaces;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("GoogleCalendars")]
    public class GoogleCalendar : DbObject, IDBRecord, ICalendar, IRelationItem
    {
        [SQLiteColumnName("id")]
        private long dbId = -1;

        [SQLiteColumnName("google_account_id")]
        private long googleAccountId = -1;

        [SQLiteColumnName("name")]
        private string name = "";

        [SQLiteColumnName("google_calendar_id")]
        private string googleCalendarIdString = "";

        [SQLiteColumnName("is_readonly")]
        private bool isReadonly = true;

        [SQLiteColumnName("font_weight")]
        private string fontWeight = "";

        public long DbId
        {
            get
            {
                return dbId;
            }
            set
            {
            }
        }

        public long GoogleAccountId
        {
            get
            {
                return googleAccountId;
            }
            set
            {
                this.SetProperty(ref googleAccountId, value, "googleAccountId");
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.SetProperty(ref name, value, "name");
            }
        }

        public string GoogleCalendarIdString
        {
            get
            {
                return googleCalendarIdString;
            }
            set
            {
                this.SetProperty(ref googleCalendarIdString, value, "googleCalendarIdString");
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return isReadonly;
            }
            set
            {
                this.SetProperty(ref isReadonly, value, "isReadonly");
            }
        }

        public string FontWeight
        {
            get
            {
                return fontWeight;
            }
            set
            {
                this.SetProperty(ref fontWeight, value, "fontWeight");
            }
        }

        public string DisplayName 
        { 
            get 
            { 
                // Adds the translated, lower-cased "read-only" in parentheses, so "Work" becomes
                // "Work (read-only)" when the translation returns the text unchanged.
                return this.IsReadOnly ? string.Format("{0} ({1})", this.Name, "read-only".Translate().ToLower()) : this.Name;
            } 
        }

        /// <summary>
        /// Public and without a column attribute, so GetAllFields does not list it; nothing in this
        /// class fills it.
        /// </summary>
        public GoogleAccount GoogleAccount;

        public override bool Equals(object obj)
        {
            GoogleCalendar otherCalendar = obj as GoogleCalendar;
            // DbObject does not override Equals, so a non-calendar argument falls back to
            // reference equality.
            if (otherCalendar == null) return base.Equals(obj);

            // Two calendars are equal when both DbId and Name match, even if other columns differ.
            return
                ((DbId == otherCalendar.DbId) &&
                (Name == otherCalendar.Name));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the name, read-only flag and calendar id string but leaves font weight and
        /// account id alone; on a stored calendar each changed value is a separate write.
        /// </summary>
        public void Update(GoogleCalendar calendar)
        {
            Name = calendar.Name;
            IsReadOnly = calendar.IsReadOnly;
            GoogleCalendarIdString = calendar.GoogleCalendarIdString;
        }

        public static GoogleCalendar GetOrCreate(DBWrapper dbWrapper, RestoreObjects.GoogleCalendarInfo calendar, GoogleAccount googleAccount)
        {
            // Matching on both ids means the same calendar id under another account is not reused.
            GoogleCalendar result = GetCalendarForAccount(dbWrapper, calendar.Id, googleAccount.DbId);
            if (result == null)
            {
                // The initializer's setters run while the id is -1, so nothing is written until
                // InsertObject; the result is the copy Add reads back.
                result = DbObject.Add(dbWrapper, new GoogleCalendar()
                {
                    FontWeight = calendar.FontWeight,
                    GoogleAccountId = googleAccount.DbId,
                    GoogleCalendarIdString = calendar.Id,
                    IsReadOnly = calendar.IsReadOnly,
                    Name = calendar.Name
                });
            }

            return result;
        }

        public static GoogleCalendar GetCalendarById(DBWrapper dbWrapper, string calendarId)
        {
            // Filters on the calendar id only, so when several accounts share that id it returns
            // whichever match the wrapper yields first.
            return dbWrapper.GetObjects<GoogleCalendar>(null, new Dictionary<string, object>() { { "google_calendar_id", calendarId } }).FirstOrDefault();
        }

        public static GoogleCalendar GetCalendarForAccount(DBWrapper dbWrapper, string calendarId, long googleAccountId)
        {
            return dbWrapper.GetObjects<GoogleCalendar>(null, new Dictionary<string, object>() { 
                { "google_account_id", googleAccountId }, 
                { "google_calendar_id", calendarId } }).FirstOrDefault();
        }

        public static List<GoogleCalendar> GetCalendarsForAccount(DBWrapper dbWrapper, long googleAccountId)
        {
            return CleanUpDuplicates(
                dbWrapper.GetObjects<GoogleCalendar>(null, new Dictionary<string, object>() { { "google_account_id", googleAccountId } })
                );
        }

        /// <summary>
        /// Groups calendars by GoogleCalendarIdString and orders each group by DbId descending.
        /// Every member after the first is dropped, so the highest id survives: ids 3, 7 and 5
        /// sharing one calendar id leave only 7. The remaining calendars keep their input order,
        /// and empty input gives an empty list.
        /// </summary>
        public static List<GoogleCalendar> CleanUpDuplicates(IEnumerable<GoogleCalendar> lCalendars)
        {
            List<GoogleCalendar> iCalendars = lCalendars.ToList();

            foreach (KeyValuePair<string, List<GoogleCalendar>> lDuplicates in iCalendars.GroupBy(group => group.GoogleCalendarIdString)
                .ToDictionary(
                    group => group.Key,
                    group => group.OrderByDescending(o => o.DbId).ToList())
                .Where(x => x.Value.Count > 1)
                .ToList())
            {
                for (int i = 1; i < lDuplicates.Value.Count; i++)
                {
                    // Removes by reference, so another instance that Equals would match because it
                    // has the same DbId and Name is not dropped.
                    iCalendars.RemoveAll(x => ReferenceEquals(x, lDuplicates.Value[i]));
                }
            }

            return iCalendars;
        }
    }
}
