/*
 * Maps a row of OutlookContactFolders: an Outlook contacts folder with a name, an Outlook folder
 * id, a folder path and a read-only flag. DisplayName marks read-only folders. The columns are the
 * same as OutlookTasksFolder's, but this class has its own table.
 */
using DBWrapper;
using DBWrapper.Interfaces;
 using Shared;
 using Shared.Extensions;
using SqliteProcessing.RestoreObjects;

namespace SqliteProcessing.DbObjects
{
	[SQLiteTable("OutlookContactFolders")]
	public class OutlookContactFolder : DbObject, IDBRecord, IRelationItem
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

        [SQLiteColumnName("outlook_folder_id")]
        private string outlookFolderId = "";
        public string OutlookFolderId
        {
            get
            {
                return outlookFolderId;
            }
            set
            {
                SetProperty(ref outlookFolderId, value, "outlookFolderId");
            }
        }

        [SQLiteColumnName("outlook_folder_path")]
        private string outlookFolderPath = "";
        public string OutlookFolderPath
        {
            get
            {
                return outlookFolderPath;
            }
            set
            {
                SetProperty(ref outlookFolderPath, value, "outlookFolderPath");
            }
        }

        /// <summary>
        /// Defaults to false, unlike the calendar and tasks-list classes, so a new folder is
        /// writable unless set.
        /// </summary>
        [SQLiteColumnName("is_read_only")]
        private bool isReadOnly = false;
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

	    public string DisplayName
	    {
	        get
	        {
	            // For example, Name "Contacts" with IsReadOnly true gives "Contacts (x)", where x
	            // is the lower-cased text Translate() returns for "read-only". A writable folder
	            // returns the bare Name.
	            return IsReadOnly ? string.Format("{0} ({1})", Name, "read-only".Translate().ToLower()) : Name;
	        }
	    }
	}
}
