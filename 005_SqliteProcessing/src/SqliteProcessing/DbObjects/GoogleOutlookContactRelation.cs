/*
 * Maps one row of GoogleOutlookContactRelations, which links a Google account, optionally narrowed
 * to a Google group, with an Outlook contact folder, together with per-relation sync options such
 * as merge direction, conflict resolution, and the birthday, picture, group and filter flags.
 * Columns are attributed private fields whose public setters pass through SetProperty from
 * DbObject, and the two enum properties convert to and from stored longs. LoadAssociations
 * resolves the account, folder and group for a batch of relations and drops those without an
 * account; the display-name and direction properties read the navigation fields it fills.
 * IsExistsForOutlookFolder looks up rows by column values to detect an existing relation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using DBWrapper.Interfaces;
using Shared;
using Shared.Extensions;

using Constants = Shared.Constants;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("GoogleOutlookContactRelations")]
    public class GoogleOutlookContactRelation : DbObject, IDBRecord, IRelationRecord
    {
        /// <summary>
        /// -1 marks a relation without a stored id; the DbId setter discards writes, so code going
        /// through DbId can't change it.
        /// </summary>
        [SQLiteColumnName("id")]
        private long dbId = -1;

        [SQLiteColumnName("is_enabled")]
        private bool isEnabled = true;

        [SQLiteColumnName("outlook_folder_id")]
        private long outlookFolderId = -1;

        [SQLiteColumnName("google_account_id")]
        private long googleAccountId = -1;

        /// <summary>
        /// Stored as a long; MergeDirection casts it to CalendarSyncSource, so the default 4 is
        /// whichever member has that value.
        /// </summary>
        [SQLiteColumnName("merge_direction")]
        private long mergeDirection = 4;

        /// <summary>
        /// Stored as a long; ConflictResolutionType casts it to EnumConflictTypes, starting from 2.
        /// </summary>
        [SQLiteColumnName("conflict_resolve_type")]
        private long conflictResolveType = 2;

        [SQLiteColumnName("is_birthday_anniversary_sync")]
        private bool isBirthdayAnniversarySync = true;

        /// <summary>
        /// Mapped to its own prevsync column, separate from isBirthdayAnniversarySync; both start
        /// true and are exposed through different properties.
        /// </summary>
        [SQLiteColumnName("prevsync_is_birthday_anniversary")]
        private bool isPrevSyncBirthdayAnniversary = true;
        
        [SQLiteColumnName("is_picture_sync")]
        private bool isPictureSync = false;

        [SQLiteColumnName("is_starred_group_first_sync")]
        private bool isStarredGroupFirstSync = true;

        [SQLiteColumnName("is_group_sync")]
        private bool isGroupSync = false;

        [SQLiteColumnName("is_group_cleaning")]
        private bool isGroupCleaning = false;

        [SQLiteColumnName("is_email_filter")]
        private bool isEmailFilter = true;

        [SQLiteColumnName("is_phone_filter")]
        private bool isPhoneFilter = true;

        [SQLiteColumnName("bypass_phone_type")]
        private bool bypassPhoneType = false;

        [SQLiteColumnName("is_initial_backup_performed")]
        private bool isInitialBackupPerformed = false;

        [SQLiteColumnName("sync_only_google_my_contacts")]
        private bool syncOnlyGoogleMyContacts = true;

        /// <summary>
        /// -1 means no group; UpdateItemsDisplayNames treats any value not above zero as
        /// account-wide, and LoadAssociations still looks up -1, which leaves GoogleGroup null
        /// unless a group has that id.
        /// </summary>
        [SQLiteColumnName("google_group_id")]
        private long googleGroupId = -1;

        [SQLiteColumnName("delete_google_contact_when_removing_from_group")]
        private bool deleteGoogleContactWhenRemovingFromGroup = false;

        [SQLiteColumnName("left_item_display_name")]
        private string leftItemDisplayName = "";

        [SQLiteColumnName("right_item_display_name")]
        private string rightItemDisplayName = "";

        /// <summary>
        /// Not columns; LoadAssociations fills these from the stored ids, leaving null where an id
        /// did not resolve.
        /// </summary>
        public GoogleAccount GoogleAccount;

        public GoogleGroup GoogleGroup;

        public OutlookContactFolder OutlookContactFolder;

        #region Properties
        public long DbId
        {
            get { return dbId; }
            // Empty setter: writes through DbId are silently dropped.
            set { }
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value, "isEnabled"); }
        }

        public long OutlookFolderId
        {
            get { return outlookFolderId; }
            set { SetProperty(ref outlookFolderId, value, "outlookFolderId"); }
        }

        public long GoogleAccountId
        {
            get { return googleAccountId; }
            set { SetProperty(ref googleAccountId, value, "googleAccountId"); }
        }

        public Shared.Constants.CalendarSyncSource MergeDirection
        {
            // Casts the stored long to the enum without checking that the value is a defined
            // member.
            get { return (Constants.CalendarSyncSource)mergeDirection; }
            set { SetProperty(ref mergeDirection, (long)value, "mergeDirection"); }
        }

        public Shared.Constants.EnumConflictTypes ConflictResolutionType
        {
            get { return (Constants.EnumConflictTypes)conflictResolveType; }
            set { SetProperty(ref conflictResolveType, (long)value, "conflictResolveType"); }
        }

        public bool IsPictureSync
        {
            get { return isPictureSync; }
            set { SetProperty(ref isPictureSync, value, "isPictureSync"); }
        }

        public bool IsBirthdaysSync
        {
            get { return isBirthdayAnniversarySync; }
            set { SetProperty(ref isBirthdayAnniversarySync, value, "isBirthdayAnniversarySync"); }
        }

        public bool IsPrevSyncBirthdays
        {
            get { return isPrevSyncBirthdayAnniversary; }
            set { SetProperty(ref isPrevSyncBirthdayAnniversary, value, "isPrevSyncBirthdayAnniversary"); }
        }

        public bool IsStarredGroupFirstSync
        {
            get { return isStarredGroupFirstSync; }
            set { SetProperty(ref isStarredGroupFirstSync, value, "isStarredGroupFirstSync"); }
        }

        public bool IsGroupSync
        {
            get { return isGroupSync; }
            set { SetProperty(ref isGroupSync, value, "isGroupSync"); }
        }

        public bool IsGroupCleaning
        {
            get { return isGroupCleaning; }
            set { SetProperty(ref isGroupCleaning, value, "isGroupCleaning"); }
        }

        public bool IsEmailFilter
        {
            get { return isEmailFilter; }
            set { SetProperty(ref isEmailFilter, value, "isEmailFilter"); }
        }

        public bool IsPhoneFilter
        {
            get { return isPhoneFilter; }
            set { SetProperty(ref isPhoneFilter, value, "isPhoneFilter"); }
        }

        public bool BypassPhoneType
        {
            get { return bypassPhoneType; }
            set { SetProperty(ref bypassPhoneType, value, "bypassPhoneType"); }
        }

        public bool IsInitialBackupPerformed
        {
            get { return isInitialBackupPerformed; }
            set { SetProperty(ref isInitialBackupPerformed, value, "isInitialBackupPerformed"); }
        }

        public bool SyncOnlyGoogleMyContacts
        {
            get { return syncOnlyGoogleMyContacts; }
            set { SetProperty(ref syncOnlyGoogleMyContacts, value, "syncOnlyGoogleMyContacts"); }
        }

        public long GoogleGroupId
        {
            get { return googleGroupId; }
            set { SetProperty(ref googleGroupId, value, "googleGroupId"); }
        }

        public bool DeleteGoogleContactWhenRemovingFromGroup
        {
            get { return deleteGoogleContactWhenRemovingFromGroup; }
            set { SetProperty(ref deleteGoogleContactWhenRemovingFromGroup, value, "deleteGoogleContactWhenRemovingFromGroup"); }
        }

        public string LeftItemDisplayName
        {
            get
            {
                // Used when the group is unresolved and no name is cached; e.g. GoogleGroupId -1
                // with no account makes UpdateItemsDisplayNames store an empty string, so this
                // returns the translation of group-not-found. The fallback is never saved to the
                // field.
                if (GoogleGroup == null && string.IsNullOrEmpty(leftItemDisplayName))
                    return "group-not-found".Translate();

                return leftItemDisplayName;
            }
            set { SetProperty(ref leftItemDisplayName, value, "leftItemDisplayName"); }
        }

        public string RightItemDisplayName
        {
            get
            {
                // Same fallback for the Outlook side, keyed on OutlookContactFolder and the cached
                // right-hand name.
                if (OutlookContactFolder == null && string.IsNullOrEmpty(rightItemDisplayName))
                    return "outlook-folder-not-found".Translate();

                return rightItemDisplayName;
            }
            set { SetProperty(ref rightItemDisplayName, value, "rightItemDisplayName"); }
        }

        public static List<GoogleOutlookContactRelation> LoadAssociations(DBWrapper dbWrapper,
            List<GoogleOutlookContactRelation> relations, bool includeEmptyContactFolder = false)
        {
            // Each table is read once for the batch using distinct ids; ToDictionary throws if two
            // returned objects share a DbId.
            var accountsDict = dbWrapper.GetObjects<GoogleAccount>(relations.Select(x => x.googleAccountId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);
            var foldersDict = dbWrapper.GetObjects<OutlookContactFolder>(relations.Select(x => x.outlookFolderId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);
            var groups = dbWrapper.GetObjects<GoogleGroup>(relations.Select(x => x.GoogleGroupId).Distinct().ToList());
            var groupsDict = groups.ToDictionary(x => x.DbId, x => x);

            var returnRelations = new List<GoogleOutlookContactRelation>();

            foreach (var relation in relations)
            {
                // TryGetValue stores null when an id is missing; the input relations are modified
                // in place, including those later filtered out.
                accountsDict.TryGetValue(relation.googleAccountId, out relation.GoogleAccount);
                foldersDict.TryGetValue(relation.outlookFolderId, out relation.OutlookContactFolder);
                groupsDict.TryGetValue(relation.GoogleGroupId, out relation.GoogleGroup);

                // The folder is required unless includeEmptyContactFolder is true, and the account
                // is always required; the group is never checked. Example: account found and
                // folder missing gives a dropped relation when the flag is false and a kept one
                // when it is true.
                if(includeEmptyContactFolder || relation.OutlookContactFolder != null)
                {
                    if (relation.GoogleAccount != null)
                        returnRelations.Add(relation);
                }
                
            }

            return returnRelations;
        }


        public bool IsEnabledBothMergeDirection
        {
            get { return IsEnabledToOutlookMergeDirection && IsEnabledToGoogleMergeDirection; }
        }

        public bool IsEnabledToOutlookMergeDirection
        {
            // An unresolved folder counts as writable; only a resolved read-only folder blocks
            // syncing toward Outlook.
            get { return OutlookContactFolder == null || !OutlookContactFolder.IsReadOnly; }
        }

        public bool IsEnabledToGoogleMergeDirection
        {
            // With no resolved group, including every account-wide relation, the Google side
            // counts as writable.
            get { return GoogleGroup == null || !GoogleGroup.IsReadOnly; }
        }
        #endregion

        #region Methods
        public void DeleteFromDB()
        {
            Delete();
        }

        public void UpdateItemsDisplayNames()
        {
            // A positive GoogleGroupId means the relation targets one group, so the left name is
            // that group's name, or empty if it did not resolve; otherwise it is the account's
            // user name. Example: GoogleGroupId -1 with the account resolved stores UserName.
            if (GoogleGroupId > 0)                
                LeftItemDisplayName = GoogleGroup != null ? GoogleGroup.DisplayName : string.Empty;
            else
                LeftItemDisplayName = GoogleAccount == null ? string.Empty : GoogleAccount.UserName;

            // An empty string here makes RightItemDisplayName fall back to the translated
            // not-found text.
            RightItemDisplayName = OutlookContactFolder == null ? string.Empty : OutlookContactFolder.DisplayName;
        }

        public bool IsExistsForOutlookFolder(OutlookContactFolder folder, long accountId)
        {
            // Uses the account id supplied by the caller rather than this relation's
            // GoogleAccountId, together with this relation's group id; keys are the column names
            // from the field attributes.
            var parameters = new Dictionary<string, object>()
            {
                {"google_account_id", accountId}, 
                {"outlook_folder_id", folder.DbId},
                {"google_group_id", GoogleGroupId}
            };
            // Any matching row counts, so a saved relation queried with its own values finds
            // itself.
            return dbWrapper.GetObjects<GoogleOutlookContactRelation>(null, parameters).Count > 0;
        }
        #endregion
    }
}
