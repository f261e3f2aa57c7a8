/*
 * Maps one row of GoogleOutlookCalendarRelations, which pairs a Google account and Google calendar
 * with an Outlook calendar and stores a merge direction, an enabled flag and cached display names.
 * Persisted columns live in attributed private fields, and each public setter passes through
 * SetProperty from DbObject. LoadAssociations fills the three public navigation fields for a batch
 * of relations and filters that batch; nothing else in this class sets those fields. The
 * display-name getters and the direction checks read those fields, so their answers depend on that
 * step having run.
 */
using System.Collections.Generic;
using System.Linq;
using DBWrapper.Interfaces;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("GoogleOutlookCalendarRelations")]
    public class GoogleOutlookCalendarRelation : DbObject, IDBRecord, IRelationRecord
    {
        /// <summary>
        /// -1 marks a relation without a stored id; the DbId setter drops every write, so code
        /// going through DbId can't change this field.
        /// </summary>
        [SQLiteColumnName("id")]
        private long dbId = -1;

        [SQLiteColumnName("is_enabled")]
        private bool isEnabled = true;

        [SQLiteColumnName("google_account_id")]
        private long googleAccountId = -1;

        [SQLiteColumnName("outlook_calendar_id")]
        private long outlookCalendarId = -1;

        [SQLiteColumnName("google_calendar_id")]
        private long googleCalendarId = -1;

        /// <summary>
        /// Kept as a long for the column; MergeDirection casts it to and from CalendarSyncSource,
        /// so the default 4 becomes whichever member has that value.
        /// </summary>
        [SQLiteColumnName("merge_direction")]
        private long mergeDirection = 4;

        [SQLiteColumnName("is_initial_backup_performed")]
        private bool isInitialBackupPerformed = false;

        [SQLiteColumnName("left_item_display_name")]
        private string leftItemDisplayName = "";

        [SQLiteColumnName("right_item_display_name")]
        private string rightItemDisplayName = "";

        /// <summary>
        /// These navigation fields are not columns; LoadAssociations fills them from the stored ids
        /// and leaves null for any id it could not resolve.
        /// </summary>
        public GoogleAccount GoogleAccount;

        public GoogleCalendar GoogleCalendar;

        public OutlookCalendar OutlookCalendar;

        #region Properties
        public long DbId
        {
            get { return dbId; }
            // Empty setter: assignments through DbId are silently discarded.
            set{}
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value, "isEnabled"); }
        }

        public long GoogleAccountId
        {
            get { return googleAccountId; }
            set { SetProperty(ref googleAccountId, value, "googleAccountId"); }
        }

        public long OutlookCalendarId
        {
            get { return outlookCalendarId; }
            set { SetProperty(ref outlookCalendarId, value, "outlookCalendarId"); }
        }

        public long GoogleCalendarId
        {
            get { return googleCalendarId; }
            set { SetProperty(ref googleCalendarId, value, "googleCalendarId"); }
        }

        public Shared.Constants.CalendarSyncSource MergeDirection
        {
            get { return (Shared.Constants.CalendarSyncSource)mergeDirection; }
            set { SetProperty(ref mergeDirection, (long)value, "mergeDirection"); }
        }

        public bool IsInitialBackupPerformed
        {
            get { return isInitialBackupPerformed; }
            set { SetProperty(ref isInitialBackupPerformed, value, "isInitialBackupPerformed"); }
        }

        public string LeftItemDisplayName
        {
            get
            {
                // Falls back to translated text only when the Google calendar is unresolved and no
                // name is cached; e.g. after UpdateItemsDisplayNames ran with GoogleCalendar null,
                // the stored name is empty and this returns the translation of calendar-not-found.
                // The fallback is never written back to the field.
                if (GoogleCalendar == null && string.IsNullOrEmpty(leftItemDisplayName))
                    return "calendar-not-found".Translate();

                return leftItemDisplayName;
            }
            set { SetProperty(ref leftItemDisplayName, value, "leftItemDisplayName"); }
        }

        public string RightItemDisplayName
        {
            get
            {
                // Same fallback for the Outlook side, keyed on OutlookCalendar and the cached
                // right-hand name.
                if (OutlookCalendar == null && string.IsNullOrEmpty(rightItemDisplayName))
                    return "outlook-calendar-not-found".Translate();

                return rightItemDisplayName;
            }
            set { SetProperty(ref rightItemDisplayName, value, "rightItemDisplayName"); }
        }

        public static List<GoogleOutlookCalendarRelation> LoadAssociations(DBWrapper dbWrapper,
            List<GoogleOutlookCalendarRelation> relations, bool includeBrokenRules = false)
        {
            // Each table is read once for the whole batch using distinct ids; ToDictionary throws
            // if two returned objects share a DbId.
            var calendars = dbWrapper.GetObjects<GoogleCalendar>(relations.Select(x => x.GoogleCalendarId).Distinct().ToList());
            var accountsDict = dbWrapper.GetObjects<GoogleAccount>(relations.Select(x => x.googleAccountId).Distinct().ToList())
                .ToDictionary(x => x.DbId, x => x);
            var calendarsDict = calendars.ToDictionary(x => x.DbId, x => x);
            var outlookCalendarsDict = dbWrapper.GetObjects<OutlookCalendar>(relations.Select(x => x.OutlookCalendarId).Distinct().ToList())
                .ToDictionary(x => x.DbId, x => x);

            var retRelations = new List<GoogleOutlookCalendarRelation>();
            foreach (var relation in relations)
            {
                // TryGetValue writes null into a navigation field when the id is missing, and this
                // runs for every input relation, including ones dropped below, because the input
                // objects are modified in place.
                calendarsDict.TryGetValue(relation.GoogleCalendarId, out relation.GoogleCalendar);
                outlookCalendarsDict.TryGetValue(relation.OutlookCalendarId, out relation.OutlookCalendar);
                accountsDict.TryGetValue(relation.googleAccountId, out relation.GoogleAccount);

                // Effective rule: the account must resolve, and if the Google calendar resolved it
                // must belong to that account. Example: account 3 with calendar 5 whose
                // GoogleAccountId is 2 is dropped even when includeBrokenRules is true.
                if (relation.GoogleAccount != null && (relation.GoogleAccount == null || relation.GoogleCalendar == null
                    ||
                    relation.GoogleCalendar.GoogleAccountId == relation.GoogleAccount.DbId))
                {
                    // Without includeBrokenRules both calendars must resolve; with it, a relation
                    // with missing calendars is still returned once the account check has passed.
                    if(includeBrokenRules || (relation.GoogleCalendar != null && relation.OutlookCalendar != null))
                    {
                        // Gives the calendar object the same account instance the relation holds.
                        if (relation.GoogleCalendar!=null) relation.GoogleCalendar.GoogleAccount = relation.GoogleAccount;
                        retRelations.Add(relation);
                    }
                }
            }
            return retRelations;
        }

        public bool IsEnabledBothMergeDirection
        {
            get
            {
                return IsEnabledToOutlookMergeDirection && IsEnabledToGoogleMergeDirection;
            }
        }

        public bool IsEnabledToOutlookMergeDirection
        {
            // An unresolved calendar counts as writable; only a resolved read-only Outlook
            // calendar blocks syncing toward Outlook.
            get { return OutlookCalendar == null || !OutlookCalendar.IsReadOnly; }
        }

        public bool IsEnabledToGoogleMergeDirection
        {
            get { return GoogleCalendar == null || !GoogleCalendar.IsReadOnly; }
        }
        #endregion

        #region Methods
        public void DeleteFromDB()
        {
            Delete();
        }

        public bool IsExistsForOutlookFolder(OutlookCalendar folder)
        {
            // Loads every relation and compares in memory; a saved record checking its own Outlook
            // calendar matches itself.
            return dbWrapper.GetObjects<GoogleOutlookCalendarRelation>().Any(x => x.GoogleCalendarId == GoogleCalendarId 
                && x.outlookCalendarId == folder.DbId);
        }

        public void UpdateItemsDisplayNames()
        {
            // Stores empty strings for missing sides, which makes the getters show the translated
            // not-found text.
            LeftItemDisplayName = GoogleCalendar == null ? string.Empty : GoogleCalendar.DisplayName;
            RightItemDisplayName = OutlookCalendar == null ? string.Empty : OutlookCalendar.DisplayName;
        }
        #endregion
    }
}
