/*
 * Maps a GoogleGroups row the way GoogleCalendar maps calendars, adding system-group and root
 * flags and an unmapped SubItems list for building a tree. DatabaseID returns an override id once
 * one is set to zero or more, and otherwise the stored id. GoogleID takes the last slash-separated
 * segment of the stored Google id. CleanUpDuplicates keeps the highest-id group for each Google id
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBWrapper.Interfaces;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("GoogleGroups")]
    public class GoogleGroup : DbObject, IDBRecord, IRelationItem
    {
        [SQLiteColumnName("id")]
        private long dbId = -1;

        [SQLiteColumnName("google_account_id")]
        private long googleAccountId = -1;

        [SQLiteColumnName("name")]
        private string name = "";

        [SQLiteColumnName("google_id")]
        private string googleIdString = "";

        [SQLiteColumnName("system_group")]
        private string systemGroup = "";

        [SQLiteColumnName("is_root")]
        private bool isRoot = false;

        [SQLiteColumnName("is_readonly")]
        private bool isReadOnly = true;

        [SQLiteColumnName("font_weight")]
        private string fontWeight = "";

        /// <summary>
        /// Has no column attribute; -1 means no override has been set.
        /// </summary>
        private long lDatabaseID = -1;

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

        public long DatabaseID
        {
            get
            {
                // With dbId 12 and no override this returns 12; after DatabaseID = 40 it returns
                // 40; assigning any negative value makes it return dbId again.
                return lDatabaseID < 0 ? dbId : lDatabaseID;
            }
            set
            {
                lDatabaseID = value;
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

        public string GoogleIdString
        {
            get
            {
                return googleIdString;
            }
            set
            {
                this.SetProperty(ref googleIdString, value, "googleIdString");
            }
        }

        public string SystemGroup
        {
            get
            {
                return systemGroup;
            }
            set
            {
                this.SetProperty(ref systemGroup, value, "systemGroup");
            }
        }

        public bool IsRoot
        {
            get
            {
                return isRoot;
            }
            set
            {
                this.SetProperty(ref isRoot, value, "isRoot");
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                this.SetProperty(ref isReadOnly, value, "isReadOnly");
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
                return this.IsReadOnly ? string.Format("{0} ({1})", this.Name, "read-only".Translate().ToLower()) : this.Name;
            }
        }

        public string GoogleID
        {
            get
            {
                // "groups/abc" gives "abc"; a string without a slash comes back whole, and ""
                // gives "".
                return this.GoogleIdString.Split('/').LastOrDefault();
            }
        }

        public bool IsOtherContacts { get; set; }
        public GoogleAccount GoogleAccount;
        /// <summary>
        /// Not initialized here, so it is null until a caller assigns it.
        /// </summary>
        public List<GoogleGroup> SubItems { get; set; }

        public override bool Equals(object obj)
        {
            GoogleGroup otherGroup = obj as GoogleGroup;
            // Non-group arguments fall back to reference equality; groups are equal when DbId and
            // Name both match.
            if (otherGroup == null) return base.Equals(obj);

            return
                ((DbId == otherGroup.DbId) &&
                (Name == otherGroup.Name));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the name, read-only, system-group and root values and the Google id; font weight,
        /// account id and DatabaseID stay as they were.
        /// </summary>
        public void Update(GoogleGroup group)
        {
            Name = group.Name;
            IsReadOnly = group.IsReadOnly;
            SystemGroup = group.SystemGroup;
            IsRoot = group.IsRoot;
            if (!GoogleIdString.Equals(group.GoogleIdString))
            {
                GoogleIdString = group.GoogleIdString;
            }
        }

        /// <summary>
        /// Same rule as GoogleCalendar.CleanUpDuplicates, keyed on GoogleIdString: in each group
        /// only the entry with the highest DbId stays, and the surviving groups keep their input
        /// order.
        /// </summary>
        public static List<GoogleGroup> CleanUpDuplicates(IEnumerable<GoogleGroup> lGroups)
        {
            List<GoogleGroup> iGroups = lGroups.ToList();

            foreach (KeyValuePair<string, List<GoogleGroup>> lDuplicates in iGroups.GroupBy(group => group.GoogleIdString)
                .ToDictionary(
                    group => group.Key,
                    group => group.OrderByDescending(o => o.DbId).ToList())
                .Where(x => x.Value.Count > 1)
                .ToList())
            {
                for (int i = 1; i < lDuplicates.Value.Count; i++)
                {
                    // Matching by reference leaves other instances alone even when Equals would
                    // call them equal.
                    iGroups.RemoveAll(x => ReferenceEquals(x, lDuplicates.Value[i]));
                }
            }

            return iGroups;
        }
    }
}
