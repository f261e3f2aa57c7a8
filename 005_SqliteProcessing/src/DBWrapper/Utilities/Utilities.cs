namespace DBWrapper.Utilities
{
    using DBWrapper.Interfaces;
    using Shared;
    using Shared.Constants;
    using SqliteProcessing.DbObjects;

    public static class DbObjectUtilities
    {
        public static void Reload(this DbObject dbObject)
        {
            dbObject.DBWrapper.ReloadObject(dbObject);
        }
    }

    public class GoogleOutlookRelationUtilities
    {
        /// <summary>
        /// A null googleItem is allowed, but outlookItem must be non-null. If both are read-only,
        /// the result is None, and a read-only Google item gives Google. If Outlook is read-only
        /// and Google is null or writable, the result is Outlook; otherwise the result is Both.
        /// </summary>
        public static CalendarSyncSource GetMergeDirection(IRelationItem googleItem, IRelationItem outlookItem)
        {
            if (googleItem != null && googleItem.IsReadOnly && outlookItem.IsReadOnly)
                return CalendarSyncSource.None;

            if (googleItem != null && googleItem.IsReadOnly)
                return CalendarSyncSource.Google;

            if (outlookItem.IsReadOnly)
                return CalendarSyncSource.Outlook;

            return CalendarSyncSource.Both;
        }
    }
}
