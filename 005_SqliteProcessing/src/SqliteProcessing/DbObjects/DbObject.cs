/*
 * Base for the mapped record classes. Their property setters call SetProperty, which stores the
 * new value. Once the object has a database id above zero, SetProperty also asks the wrapper held
 * in dbWrapper to write that one property back. The static helpers take a wrapper as an argument
 * and insert, delete or count records through it. Add returns the object read back after
 * insertion, not the one passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    public class DbObject
    {
        /// <summary>
        /// Used for property write-back and by the instance Delete; while it is null, SetProperty
        /// changes only the in-memory field.
        /// </summary>
        protected DBWrapper dbWrapper;

        public DBWrapper DBWrapper
        {
            set
            {
                dbWrapper = value;
            }
            get
            {
                return dbWrapper;
            }
        }

        protected void SetProperty<T>(ref T oldValue, T newValue, string propertyName)
        {
            // Values count as different when exactly one is null or Equals reports a mismatch, so
            // setting "a" over "a" writes nothing while setting null over "a" writes.
            if (((oldValue == null && newValue != null) ||
                (oldValue != null && newValue == null) ||
                (oldValue != null && (!oldValue.Equals(newValue))) ||
                (newValue != null && (!newValue.Equals(oldValue)))))
            {
                long objectId = -1;
                
                IDBRecord self = this as IDBRecord;
                if (self != null)
                {
                    objectId = self.DbId;
                }

                // The field is updated before the write so the object handed to
                // WriteObjectProperty already holds the new value.
                oldValue = newValue;

                // Objects not yet stored keep the id -1, so their setters change fields without
                // touching the database.
                if (objectId > 0)
                {
                    dbWrapper?.WriteObjectProperty(this, propertyName, objectId);
                }
            }
        }

        public static T Add<T>(DBWrapper dbWrapper, T item) where T : class
        {
            if (item == null)
            {
                return null;
            }

            long objectId = dbWrapper.InsertObject(item);

            // The item is looked up again by the id InsertObject returned, so callers get the
            // stored copy, with its id, or null if none comes back.
            return dbWrapper.GetObjects<T>(new List<long>() { objectId }).FirstOrDefault();
        }

        public static void Delete<T>(DBWrapper dbWrapper, T item) where T : class, IDBRecord
        {
            dbWrapper.DeleteObjectById<T>(item.DbId);
        }

        public void Delete()
        {
            if (this is IDBRecord)
            {
                dbWrapper.DeleteObjectById((this as IDBRecord).DbId, this.GetType());
            }
        }

        public static long Count<T>(DBWrapper dbWrapper)
        {
            return dbWrapper.GetCount<T>();
        }
    }
}
