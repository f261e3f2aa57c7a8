/*
 * Maps a row of LogSessions: an action string and its timestamp, which default to an empty string
 * and DateTime.MinValue until set.
 */
using System;
using System.Data.SQLite;
using DBWrapper;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("LogSessions")]
    public class LogSession : DbObject, IDBRecord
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
        /// DateTime.MinValue is the value until a time is assigned.
        /// </summary>
        [SQLiteColumnName("action_timestamp")]
        private DateTime actionTimestamp = DateTime.MinValue;
        public DateTime ActionTimestamp
        {
            get
            {
                return actionTimestamp;
            }
            set
            {
                SetProperty(ref actionTimestamp, value, "actionTimestamp");
            }
        }

        [SQLiteColumnName("action")]
        private string action = "";
        public string Action
        {
            get
            {
                return action;
            }
            set
            {
                SetProperty(ref action, value, "action");
            }
        }
    }
}
