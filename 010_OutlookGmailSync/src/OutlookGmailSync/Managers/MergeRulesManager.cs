using System;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Decides which side a sync may write to and which value wins. With SourceType Both, a
    /// conflict type other than a winner lets both sides be written.
    /// </summary>
    public static class MergeRulesManager
    {
        public static Shared.Constants.EnumContactsSourceTypes SourceType { get; set; }
        public static Shared.Constants.EnumConflictTypes ConflictResolutionType { get; set; }
        public static bool SyncPictures { get; set; }
        public static bool SyncCategories { get; set; }
        public static bool SyncReminders { get; set; }

        /// <summary>
        /// A calendar relation's direction: its source side wins, and Both lets the newest change win.
        /// </summary>
        public static void InitializeByCalendarSyncSource(Shared.Constants.CalendarSyncSource mergeDirection)
        {
            SourceType = Shared.Constants.EnumExtensions.ToContactsSourceType(mergeDirection);
            ConflictResolutionType = Shared.Constants.EnumConflictTypes.NewestAlwaysWins;
        }

        /// <summary> Indicate that the GMail contact can be updated based on specified settings. </summary>
        public static bool CanUpdateGoogle
        {
            get
            {
                // For example, Both with OutlookWins allows Gmail to be updated but not Outlook.
                return SourceType == Shared.Constants.EnumContactsSourceTypes.Outlook || (SourceType == Shared.Constants.EnumContactsSourceTypes.Both && ConflictResolutionType != Shared.Constants.EnumConflictTypes.GmailWins);
            }
        }
        
        /// <summary> Indicate that the Outlook contact can be updated based on specified settings. </summary>
        public static bool CanUpdateOutlook
        {
            get
            {
                return SourceType == Shared.Constants.EnumContactsSourceTypes.Gmail || (SourceType == Shared.Constants.EnumContactsSourceTypes.Both && ConflictResolutionType != Shared.Constants.EnumConflictTypes.OutlookWins);
            }
        }

        /// <summary> Merge objects basing on specified settings and object property changes times. </summary>
        public static Object MergeObjects(Object gmailProperty, DateTime gmailTime, Object outlookProperty, DateTime outlookTime)
        {
            if (SourceType == Shared.Constants.EnumContactsSourceTypes.Gmail || (SourceType == Shared.Constants.EnumContactsSourceTypes.Both && ConflictResolutionType == Shared.Constants.EnumConflictTypes.GmailWins))
                return gmailProperty;
            if (SourceType == Shared.Constants.EnumContactsSourceTypes.Outlook || (SourceType == Shared.Constants.EnumContactsSourceTypes.Both && ConflictResolutionType == Shared.Constants.EnumConflictTypes.OutlookWins))
                return outlookProperty;
            // Reached only for Both when neither side is set to win. The newer change wins, and
            // equal times favour Outlook.
            return gmailTime <= outlookTime ? outlookProperty : gmailProperty;
        }
    }
}
