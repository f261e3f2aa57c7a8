/*
 * Stores one link between a Google tasks list and an Outlook tasks folder under a Google account,
 * together with an enabled flag, a merge direction, an initial-backup flag and cached display
 * names for both sides. Rows read from the table hold only ids. LoadAssociations must run on them
 * to fill the GoogleAccount, GoogleTasksList and OutlookTasksFolder fields, which the display-name
 * fallbacks and the IsEnabled...MergeDirection properties read. UpdateItemsDisplayNames copies the
 * current names of the linked items into the stored name columns.
 */
using System.Collections.Generic;
using System.Linq;
using DBWrapper;
using DBWrapper.Interfaces;
using Shared;
using Constants = Shared.Constants;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
	[SQLiteTable("GoogleOutlookTasksRelations")]
	public class GoogleOutlookTasksRelation : DbObject, IDBRecord, IRelationRecord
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

		[SQLiteColumnName("is_enabled")]
        private bool isEnabled = true;
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				SetProperty(ref isEnabled, value, "isEnabled");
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

		[SQLiteColumnName("outlook_tasks_folder_id")] 
		private long outlookTasksFolderId = -1;
		public long OutlookTasksFolderId
		{
			get
			{
				return outlookTasksFolderId;
			}
			set
			{
				SetProperty(ref outlookTasksFolderId, value, "outlookTasksFolderId");
			}
		}

		[SQLiteColumnName("google_tasks_list_id")]
		private long googleTasksListId = -1;
		public long GoogleTasksListId
		{
			get
			{
				return googleTasksListId;
			}
			set
			{
				SetProperty(ref googleTasksListId, value, "googleTasksListId");
			}
		}

		/// <summary>
		/// Kept as a raw long column defaulting to 4. MergeDirection casts it to and from
		/// Constants.CalendarSyncSource, so a number with no matching enum member comes back as an
		/// unnamed enum value and does not throw.
		/// </summary>
		[SQLiteColumnName("merge_direction")]
		private long mergeDirection = 4;
		public Constants.CalendarSyncSource MergeDirection
		{
			get
			{
				return (Constants.CalendarSyncSource)mergeDirection;
			}
			set
			{
				SetProperty(ref mergeDirection, (long)value, "mergeDirection");
			}
		}

		[SQLiteColumnName("is_initial_backup_performed")] 
		private bool isInitialBackupPerformed = false;
		public bool IsInitialBackupPerformed
		{
			get
			{
				return isInitialBackupPerformed;
			}
			set
			{
				SetProperty(ref isInitialBackupPerformed, value, "isInitialBackupPerformed");
			}
		}

		[SQLiteColumnName("left_item_display_name")]
		private string leftItemDisplayName = string.Empty;
		public string LeftItemDisplayName
		{
			get
			{
				// The text Translate() returns for "tasks-list-not-found" is shown only when the
				// list is unresolved and no name is stored. A stored name is shown even after the
				// list is gone. Before LoadAssociations runs, GoogleTasksList is null, so an empty
				// stored name always yields the fallback.
				return (GoogleTasksList == null && string.IsNullOrEmpty(leftItemDisplayName)) ? "tasks-list-not-found".Translate() : leftItemDisplayName;
			}
			set
			{
				SetProperty(ref leftItemDisplayName, value, "leftItemDisplayName");
			}
		}

		[SQLiteColumnName("right_item_display_name")]
		private string rightItemDisplayName = string.Empty;
		public string RightItemDisplayName
		{
			get
			{
				// Same rule as LeftItemDisplayName, applied to the Outlook folder side with the
				// "outlook-task-not-found" key.
				return (OutlookTasksFolder == null && string.IsNullOrEmpty(rightItemDisplayName)) ? "outlook-task-not-found".Translate() : rightItemDisplayName;
			}
			set
			{
				SetProperty(ref rightItemDisplayName, value, "rightItemDisplayName");
			}
		}

		/// <summary>
		/// These three fields are not columns. LoadAssociations fills them from the id columns, and
		/// they stay null until then or when no row has the id.
		/// </summary>
		public GoogleAccount GoogleAccount;
		public GoogleTasksList GoogleTasksList;
		public OutlookTasksFolder OutlookTasksFolder;

		/// <summary>
		/// Resolves the linked objects for a whole batch with one GetObjects call per table on
		/// distinct ids, then filters. For example, list ids 5, 5, 7 are queried once as [5, 7]. A
		/// relation is dropped when its account is missing or when its list belongs to a different
		/// account. With includeBrokenRules false, it is also dropped when the list or the folder
		/// is missing. Kept relations keep their input order.
		/// </summary>
		public static List<GoogleOutlookTasksRelation> LoadAssociations(DBWrapper dbWrapper, List<GoogleOutlookTasksRelation> relations, bool includeBrokenRules = false)
		{
			var googleTasksLists = dbWrapper.GetObjects<GoogleTasksList>(relations.Select(x => x.GoogleTasksListId).Distinct().ToList());
			var googleAccounts = dbWrapper.GetObjects<GoogleAccount>(relations.Select(x => x.googleAccountId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);

			// ToDictionary throws if two returned objects share a DbId.
			var tasksLists = googleTasksLists.ToDictionary(x => x.DbId, x => x);
			var folders = dbWrapper.GetObjects<OutlookTasksFolder>(relations.Select(x => x.OutlookTasksFolderId).Distinct().ToList()).ToDictionary(x => x.DbId, x => x);

			var result = new List<GoogleOutlookTasksRelation>();
			foreach (var relation in relations)
			{
				// TryGetValue writes null into the public field when the id is absent, so values
				// from any earlier load are overwritten.
				tasksLists.TryGetValue(relation.GoogleTasksListId, out relation.GoogleTasksList);
				folders.TryGetValue(relation.OutlookTasksFolderId, out relation.OutlookTasksFolder);

				googleAccounts.TryGetValue(relation.googleAccountId, out relation.GoogleAccount);

			    if (relation.GoogleAccount == null) continue;
			    // A list whose GoogleAccountId differs from the relation's account is rejected
			    // even when includeBrokenRules is true.
			    if (relation.GoogleAccount != null &&
                    relation.GoogleTasksList != null && relation.GoogleTasksList.GoogleAccountId != relation.GoogleAccount.DbId) 
                            continue;
			    if (!includeBrokenRules && (relation.GoogleTasksList == null || relation.OutlookTasksFolder == null))
			        continue;

			    if (relation.GoogleTasksList != null)
			    {
			        // Shares the resolved account object with the list so that callers can reach
			        // the account from the list.
			        relation.GoogleTasksList.GoogleAccount = relation.GoogleAccount;
			    }

			    result.Add(relation);
			}

			return result;
		}

		public bool IsEnabledBothMergeDirection
		{
			get
			{
				return IsEnabledToOutlookMergeDirection && IsEnabledToGoogleMergeDirection;
			}
		}

		/// <summary>
		/// An unresolved folder (null) counts as writable, so before LoadAssociations both
		/// directions report enabled.
		/// </summary>
		public bool IsEnabledToOutlookMergeDirection
		{
			get
			{
				return OutlookTasksFolder == null || !OutlookTasksFolder.IsReadOnly;
			}
		}

		public bool IsEnabledToGoogleMergeDirection
		{
			get
			{
				return GoogleTasksList == null || !GoogleTasksList.IsReadOnly;
			}
		}

		public void DeleteFromDB()
		{
			Delete();
		}

        /// <summary>
        /// Loads every relation row and checks in memory for one that pairs this relation's tasks
        /// list id with the given folder's DbId. This row itself matches if it already points at
        /// that folder.
        /// </summary>
        public bool IsExistsForOutlookFolder(OutlookTasksFolder outlookFolder)
        {
            var all = dbWrapper.GetObjects<GoogleOutlookTasksRelation>();
            return all.Any(x => x.GoogleTasksListId == GoogleTasksListId
                                && x.OutlookTasksFolderId == outlookFolder.DbId);
        }

	    public void UpdateItemsDisplayNames()
	    {
            // Empty names are written for unresolved sides, which makes the getters above return
            // their not-found text.
            LeftItemDisplayName = GoogleTasksList == null ? string.Empty : GoogleTasksList.DisplayName;
            RightItemDisplayName = OutlookTasksFolder == null ? string.Empty : OutlookTasksFolder.DisplayName;
	    }
	}


}
