/*
 * Maps a row of HashStringRelations: a string value stored under an item id and tied through
 * storage_key to a HashStorageInfo row, which loads these rows through GetHashStringRelations. It
 * has the same shape as HashLongRelation except that Value is a string.
 */
using DBWrapper;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("HashStringRelations")]
    public class HashStringRelation : DbObject, IDBRecord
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
        /// DbId of the owning HashStorageInfo, or -1 until assigned.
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
        /// Defaults to an empty string rather than null. In the setter, this.value selects the
        /// field over the value parameter.
        /// </summary>
        [SQLiteColumnName("value")]
        private string value = string.Empty;
        public string Value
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
