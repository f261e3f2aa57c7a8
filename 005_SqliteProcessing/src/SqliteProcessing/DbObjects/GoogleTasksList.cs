/*
 * Maps a row of GoogleTasksLists: a Google tasks list owned by a Google account, with a name, a
 * list id string, a read-only flag and a font weight. DisplayName appends a translated read-only
 * marker. Equals compares id and name, and Update copies the name and read-only state from another
 * instance.
 */
using System;
using DBWrapper;
using DBWrapper.Interfaces;
using Shared;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
	[SQLiteTable("GoogleTasksLists")]
	public class GoogleTasksList : DbObject, IDBRecord, ICalendar, IRelationItem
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

		[SQLiteColumnName("google_account_id")]
		private long googleAccountId = -1;
		public long GoogleAccountId
		{
			get
			{
				return googleAccountId;
			}
			set
			{
				SetProperty(ref googleAccountId, value, "googleAccountId");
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

		[SQLiteColumnName("google_tasks_list_id")]
		private string googleTasksListIdString = "";
		public string GoogleTasksListIdString
		{
			get
			{
				return googleTasksListIdString;
			}
			set
			{
				SetProperty(ref googleTasksListIdString, value, "googleTasksListIdString");
			}
		}

		/// <summary>
		/// Defaults to true, so a new list counts as read-only until set.
		/// GoogleOutlookTasksRelation reads it to decide whether writing towards Google is enabled.
		/// </summary>
		[SQLiteColumnName("is_readonly")]
		private bool isReadOnly = true;
		public bool IsReadOnly
		{
			get
			{
				return isReadOnly;
			}
			set
			{
				SetProperty(ref isReadOnly, value, "isReadOnly");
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


		/// <summary>
		/// Not a column. GoogleOutlookTasksRelation.LoadAssociations sets it on the lists it keeps.
		/// </summary>
		public GoogleAccount GoogleAccount;

		public string DisplayName
		{
			get
			{
				// For example, Name "Work" with IsReadOnly true gives "Work (x)", where x is the
				// lower-cased text Translate() returns for "read-only". Otherwise the bare Name is
				// returned.
				return IsReadOnly ? string.Format("{0} ({1})", Name, "read-only".Translate().ToLower()) : Name;
			}
		}

		/// <summary>
		/// Two GoogleTasksList instances are equal when both DbId and Name match. Any other object
		/// falls back to base equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			var item = obj as GoogleTasksList;
			if (item == null) return base.Equals(obj);

			var result = true;
			result = result && DbId == item.DbId;
			result = result && Name == item.Name;
			return result;
		}

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies only Name and IsReadOnly. The ids, the account and the font weight stay as they
        /// were.
        /// </summary>
        public void Update(GoogleTasksList tasksList)
        {
            Name = tasksList.Name;
            IsReadOnly = tasksList.IsReadOnly;
        }
	}
}
