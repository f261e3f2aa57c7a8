/*
 * Maps a row of HashLongRelations: a long value stored under an item id and tied through
 * storage_key to a HashStorageInfo row. HashStorageInfo.GetHashLongRelations loads these rows by
 * matching storage_key against its own DbId.
 */
using DBWrapper;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("HashLongRelations")]
    public class HashLongRelation : DbObject, IDBRecord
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

        /// <summary>
        /// Holds the DbId of the owning HashStorageInfo and starts at -1 before one is assigned.
        /// </summary>
        [SQLiteColumnName("storage_key")]
        private long storageKey = -1;
        public long StorageKey
        {
            get
            {
                return storageKey;
            }
            set
            {
                SetProperty(ref storageKey, value, "storageKey");
            }
        }

        [SQLiteColumnName("item_id")]
        private string itemId = string.Empty;
        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                SetProperty(ref itemId, value, "itemId");
            }
        }

        /// <summary>
        /// Defaults to 0. The setter writes this.value because the field and the setter's value
        /// parameter share a name.
        /// </summary>
        [SQLiteColumnName("value")]
        private long value;
        public long Value
        {
            get
            {
                return value;
            }
            set
            {
                SetProperty(ref this.value, value, "value");
            }
        }

    }
}
