/*
 * Maps a row of HashStorageInfo, a keyed store that owns HashStringRelation and HashLongRelation
 * rows through their storage_key column. GetByKey finds a store by its key, and GetOrInsertByKey
 * adds one with the given source when none exists. The two relation getters query through the
 * object's dbWrapper for child rows whose storage_key equals this row's DbId.
 */
using System.Collections.Generic;
using System.Linq;
using DBWrapper;
using DBWrapper.Interfaces;
using Shared;
using Constants = Shared.Constants;

namespace SqliteProcessing.DbObjects
{
	[SQLiteTable("HashStorageInfo")]
	public class HashStorageInfo : DbObject, IDBRecord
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

        [SQLiteColumnName("key")]
        private string key = "";
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                SetProperty(ref key, value, "key");
            }
        }

        [SQLiteColumnName("source")]
        private string source = "";
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                SetProperty(ref source, value, "source");
            }
        }

        /// <summary>
        /// Stored as a long defaulting to 1 and cast to Constants.ContactType on read, and back to
        /// long on write.
        /// </summary>
        [SQLiteColumnName("type")]
        private long type = 1;
        public Constants.ContactType Type
        {
            get
            {
                return (Constants.ContactType)type;
            }
            set
            {
                SetProperty(ref type, (long)value, "type");
            }
        }


	    /// <summary>
	    /// Filters on the key column and returns the first match, or null when no row has that key.
	    /// </summary>
	    public static HashStorageInfo GetByKey(DBWrapper dbWrapper, string key)
	    {
	        return dbWrapper.GetObjects<HashStorageInfo>(conditions: new Dictionary<string, object>
	        {
	            {"key", key}
	        }).FirstOrDefault();
	    }

        public static HashStorageInfo GetOrInsertByKey(DBWrapper dbWrapper, string key, string source)
	    {
	        var result = GetByKey(dbWrapper, key);
	        // The lookup and the insert are separate steps. The new object gets DBWrapper set so
	        // that its relation getters can query, and the object Add returns is what the caller
	        // receives.
	        return result == null ? Add(dbWrapper, new HashStorageInfo { DBWrapper = dbWrapper, Key = key, Source = source }) : result;
	    }

	    /// <summary>
	    /// Returns an empty list when no child rows carry this DbId.
	    /// </summary>
	    public List<HashStringRelation> GetHashStringRelations()
	    {
	        return
	            dbWrapper.GetObjects<HashStringRelation>(conditions: new Dictionary<string, object>
	            {
	                {"storage_key", DbId}
	            }).ToList();
	    }

        public List<HashLongRelation> GetHashLongRelations()
        {
            return
                dbWrapper.GetObjects<HashLongRelation>(conditions: new Dictionary<string, object>
                {
                    {"storage_key", DbId}
                }).ToList();
        }
    }
}
