/*
 * Maps one row of the GoogleAccounts table onto private fields named by SQLiteColumnName, whose
 * initial values serve as defaults until a row is loaded. Each public setter goes through
 * SetProperty, so changing a value on a stored account writes that column at once. The DbId setter
 * discards its value, so the id changes only when the field itself is written. Name is a read-only
 * alias for UserName, and ActualGoogleGroups carries no column attribute.
 */
using System.Collections.Generic;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    [SQLiteTable("GoogleAccounts")]
    public class GoogleAccount : DbObject, IDBRecord
    {
        /// <summary>
        /// -1 marks an account that is not stored yet; SetProperty writes nothing while the id is
        /// not above zero.
        /// </summary>
        [SQLiteColumnName("id")]
        private long dbId = -1;

        [SQLiteColumnName("username")]
        private string userName = "";

        [SQLiteColumnName("refresh_token")]
        private string refreshToken = "";

        [SQLiteColumnName("is_lite_rules")]
        private bool isLiteRules = true;

        [SQLiteColumnName("is_verified")]
        private bool isVerified = true;

        [SQLiteColumnName("is_new")]
        private bool isNew = false;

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

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                // The name passed is the field name "userName", which differs from the column name
                // "username".
                this.SetProperty(ref userName, value, "userName");
            }
        }

        public string RefreshToken
        {
            get
            {
                return refreshToken;
            }
            set
            {
                this.SetProperty(ref refreshToken, value, "refreshToken");
            }
        }

        public bool IsLiteRules
        {
            get
            {
                return isLiteRules;
            }
            set
            {
                this.SetProperty(ref isLiteRules, value, "isLiteRules");
            }
        }

        public bool IsVerified
        {
            get
            {
                return isVerified;
            }
            set
            {
                this.SetProperty(ref isVerified, value, "isVerified");
            }
        }

        public bool IsNew
        {
            get
            {
                return isNew;
            }
            set
            {
                this.SetProperty(ref isNew, value, "isNew");
            }
        }

        public string Name 
        { 
            get 
            { 
                return UserName; 
            } 
        }

        /// <summary>
        /// Public, so GetAllFields, which collects only non-public instance fields, does not list
        /// it.
        /// </summary>
        public List<object> ActualGoogleGroups;
    }
}
