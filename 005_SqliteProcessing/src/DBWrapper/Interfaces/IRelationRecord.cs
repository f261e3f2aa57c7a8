/*
 * Contract for a stored link between two items: its row id, an enabled flag, a merge direction,
 * the display names of both sides, three read-only flags for the enabled merge directions, and a
 * way to delete its own row.
 */
using Shared.Constants;
using System.Data.SQLite;

namespace DBWrapper.Interfaces
{
    public interface IRelationRecord
    {
        long DbId { get; set; }
        bool IsEnabled { get; set; }
        CalendarSyncSource MergeDirection { get; set; }
        string RightItemDisplayName { get; set; }
        string LeftItemDisplayName { get; set; }
        bool IsEnabledBothMergeDirection {get;}
        bool IsEnabledToOutlookMergeDirection {get;}
        bool IsEnabledToGoogleMergeDirection {get;}

        void DeleteFromDB();
   }
}
