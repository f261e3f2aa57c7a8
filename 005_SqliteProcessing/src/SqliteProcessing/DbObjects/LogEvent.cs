/*
 * Maps a row of LogEvents: one message with a timestamp, grouped by log_session_id.
 * GetLatestSessions reads the events of the most recent sessions and returns them grouped into one
 * list per session id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DBWrapper;
using DBWrapper.Interfaces;
using Shared.Extensions;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("LogEvents")]
    public class LogEvent : DbObject, IDBRecord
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

        [SQLiteColumnName("log_session_id")]
        private long logSessionId = -1;
        public long LogSessionId
        {
            get
            {
                return logSessionId;
            }
            set
            {
                SetProperty(ref logSessionId, value, "logSessionId");
            }
        }

        [SQLiteColumnName("message")]
        private string message = string.Empty;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                SetProperty(ref message, value, "message");
            }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue until set. GetLatestSessions orders sessions by this
        /// column.
        /// </summary>
        [SQLiteColumnName("timestamp")]
        private DateTime timestamp = DateTime.MinValue;
        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                SetProperty(ref timestamp, value, "timestamp");
            }
        }

        /// <summary>
        /// The inner query picks up to count distinct session ids, ordered by event timestamp
        /// newest first. The outer query then returns every event of those sessions, and GroupBy
        /// builds one list per id. For example, count 2 gives a dictionary with at most two keys.
        /// The count is placed into the {0} slot of the SQL text through Apply.
        /// </summary>
        public static Dictionary<long, List<LogEvent>> GetLatestSessions(DBWrapper dbWrapper, int count)
        {
            return dbWrapper.GetObjects<LogEvent>(@"select * from logevents where log_session_id in (select distinct(log_session_id) from logevents order by timestamp desc limit {0});".Apply(count))
                            .GroupBy(x => x.LogSessionId)
                            .ToDictionary(group => group.Key, group => group.ToList());
        }
    }
}
