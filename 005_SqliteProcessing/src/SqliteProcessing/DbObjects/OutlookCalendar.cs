/*
 * Maps a row of OutlookCalendars: an Outlook calendar with a profile name, a name, an Outlook id
 * string, a read-only flag and a font weight. GetOrCreate looks the calendar up by its Outlook id
 * through GetCalendarByOutlookId and inserts a row from an OutlookCalendarInfo only when none is
 * found, so repeated calls with the same id reuse the stored row. Update copies the name and
 * read-only state from another instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBWrapper;
using DBWrapper.Interfaces;
using Shared;
using Shared.Extensions;
using SqliteProcessing.RestoreObjects;

namespace SqliteProcessing.DbObjects
{
	[SQLiteTable("OutlookCalendars")]
	public class OutlookCalendar : DbObject, IDBRecord, ICalendar, IRelationItem
	{
        [SQLiteColumnName("id")] 
		private long dbId = -1;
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

		[SQLiteColumnName("outlook_profile_name")]
		private string outlookProfileName = "";
		public string OutlookProfileName
		{
			get
			{
				return outlookProfileName;
			}
			set
			{
				SetProperty(ref outlookProfileName, value, "outlookProfileName");
			}
		}

		[SQLiteColumnName("name")]
		private string name = "";
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				SetProperty(ref name, value, "name");
			}
		}

		[SQLiteColumnName("outlook_calendar_id")]
		private string outlookCalendarIdString = "";
		public string OutlookCalendarIdString
		{
			get
			{
				return outlookCalendarIdString;
			}
			set
			{
				SetProperty(ref outlookCalendarIdString, value, "outlookCalendarIdString");
			}
		}

		/// <summary>
		/// Defaults to true, so a calendar counts as read-only until set otherwise.
		/// </summary>
		[SQLiteColumnName("is_readonly")]
		private bool isReadonly = true;
		public bool IsReadOnly
		{
			get
			{
				return isReadonly;
			}
			set
			{
				SetProperty(ref isReadonly, value, "isReadonly");
			}
		}

		[SQLiteColumnName("font_weight")]
		private string fontWeight = "";
		public string FontWeight
		{
			get
			{
				return fontWeight;
			}
			set
			{
				SetProperty(ref fontWeight, value, "fontWeight");
			}
		}

	    public string DisplayName
	    {
	        get
	        {
                // For example, Name "Main" with IsReadOnly true gives "Main (x)", where x is the
                // lower-cased text Translate() returns for "read-only".
                return IsReadOnly ? string.Format("{0} ({1})", Name, "read-only".Translate().ToLower()) : Name;
	        }
	    }

	    /// <summary>
	    /// Copies only Name and IsReadOnly. The Outlook id, profile name and font weight are left
	    /// untouched.
	    /// </summary>
	    public void Update(OutlookCalendar calendar)
        {
            Name = calendar.Name;
            IsReadOnly = calendar.IsReadOnly;
        }

        /// <summary>
        /// An existing row is returned as stored: the info's name, read-only flag and font weight
        /// are not applied to it, so fresh values need a separate Update. A newly added row leaves
        /// OutlookProfileName empty.
        /// </summary>
        public static OutlookCalendar GetOrCreate(DBWrapper dbWrapper, OutlookCalendarInfo calendar)
        {
            var outlookCalendar = GetCalendarByOutlookId(dbWrapper, calendar.Id);
            if (outlookCalendar == null)
                outlookCalendar = Add(dbWrapper, new OutlookCalendar
                {
                    FontWeight = calendar.FontWeight,
                    IsReadOnly = calendar.IsReadOnly,
                    Name = calendar.Name,
                    OutlookCalendarIdString = calendar.Id
                });
            return outlookCalendar;
        }

        /// <summary>
        /// Matches the outlook_calendar_id column exactly and returns null when no row has that id.
        /// </summary>
        public static OutlookCalendar GetCalendarByOutlookId(DBWrapper dbWrapper, string calendarId)
        {
            return
                dbWrapper.GetObjects<OutlookCalendar>(conditions: new Dictionary<string, object>
                {
                    {"outlook_calendar_id", calendarId}
                })
                         .FirstOrDefault();
        }
	}
}
