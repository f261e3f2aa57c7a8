/*
 * Keeps an in-memory list of contacts that subclasses fill by overriding the three virtual fetch
 * methods, whose base versions return empty lists. With the cache off or no LastUpdateDate set,
 * GetContacts reloads everything; otherwise it fetches only contacts changed or deleted since
 * LastUpdateDate and merges them into the list by ID. LastUpdateDate is not advanced anywhere in
 * this class, and the add and delete methods let the caller patch the cache directly.
 */
using OutlookGmailSync.Core;
using Shared.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OutlookGmailSync.Wrappers
{
    public class CachedWrapper : Logger
    {
        public bool IsChacheEnabled { get; set; }
        public Func<bool> ActionCanceled { get; set; }
        public DateTime LastUpdateDate { get; set; }

        private List<GeneralContact> mContacts = new List<GeneralContact>();
                
        public CachedWrapper()
            : base()
        {
            IsChacheEnabled = false;
            LastUpdateDate = DateTime.MinValue;
        }
                
        public List<GeneralContact> GetContacts()
        {

            // DateTime.MinValue marks that no baseline exists yet, so a full load is needed.
            if (LastUpdateDate == DateTime.MinValue ||
                !IsChacheEnabled)
            {
                mContacts = GetAllContacts();
            }
            else
            {
                List<GeneralContact> updatedContactsArray = GetContactsByUpdatedDateTime(LastUpdateDate);
                List<GeneralContact> deletedContactsArray = GetDeletedContacts(LastUpdateDate);
                Dictionary<string, GeneralContact> checkListOfContacts = new Dictionary<string, GeneralContact>();
                // The lookup is built only when there is something to merge; ToDictionary throws
                // ArgumentException if two cached contacts share an ID.
                if (updatedContactsArray.Count > 0 || deletedContactsArray.Count > 0)
                {
                    //This step is needed to capture updates that happened 
                    //after the previous GetContacts occurred, even though they happened in the same time interval of LastUpdateDate.
                    //At the cost of retrieving some Contacts twice, 
                    //a dictionary is created to check agains when delete
                    
                    checkListOfContacts = this.mContacts.ToDictionary(x => x.ID, x => x);
                }

                // An updated contact replaces the cached one with the same ID or is appended if
                // new; the lookup reflects the list as it was before merging.
                foreach (GeneralContact contact in updatedContactsArray)
                {
                    if (checkListOfContacts.ContainsKey(contact.ID))
                    {
                        mContacts.Remove(checkListOfContacts[contact.ID]);
                        mContacts.Add(contact);
                    }
                    else
                    {
                        mContacts.Add(contact);
                    }
                }
                foreach (GeneralContact contact in deletedContactsArray)
                {
                    if (checkListOfContacts.ContainsKey(contact.ID))
                        mContacts.Remove(checkListOfContacts[contact.ID]);
                }
            }
            // A copy is returned, so callers changing the list do not alter the cache.
            return mContacts.ToList();
        }

        public void DeleteContactFromCache(GeneralContact contact)
        {
            if (!IsChacheEnabled)
                return;
            var p = mContacts.FirstOrDefault(x => x.ID == contact.ID);
            if (p != null)
                mContacts.Remove(p);
        }

        /// <summary>
        /// Removes the first cached entry with this ID, then appends the new one.
        /// </summary>
        public void AddUpdateContactInCache(GeneralContact contact)
        {
            if (!IsChacheEnabled)
                return;

            DeleteContactFromCache(contact);

            mContacts.Add(contact);
        }

        public virtual List<GeneralContact> GetAllContacts()
        {
            return new List<GeneralContact>();

        }

        public virtual List<GeneralContact> GetContactsByUpdatedDateTime(DateTime updatedDateTime)
        {
            return new List<GeneralContact>();
        }

        public virtual List<GeneralContact> GetDeletedContacts(DateTime? updatedDatetime = null)
        {
            return new List<GeneralContact>();
        }
    }
}
