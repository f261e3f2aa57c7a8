/*
 * Keeps an in-memory list of contacts and refreshes it in one of two ways. It does a full reload,
 * or, when caching is enabled and a last-update date is set, it merges only the contacts changed
 * or deleted since that date. Subclasses supply the three virtual fetch methods, which return
 * empty lists here. AddUpdateContactInCache and DeleteContactFromCache let callers keep the list
 * in step with their own writes. GetContacts never changes LastUpdateDate, so callers must set it
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Core;

namespace OutlookGmailSync.Wrappers
{
    public class CachedWrapper : Logger
    {
        public bool IsChacheEnabled { get; set; }
        public DateTime LastUpdateDate { get; set; }
        /// <summary>
        /// Replaced as a whole on a full reload and edited in place during incremental merges.
        /// </summary>
        private List<GeneralContact> mContacts = new List<GeneralContact>();

        public CachedWrapper()
        {
            IsChacheEnabled = false;
            LastUpdateDate = DateTime.MinValue;
        }

        public List<GeneralContact> GetContacts()
        {
            // With the constructor's defaults (cache off, MinValue date), every call does a full
            // reload.
            if (LastUpdateDate == DateTime.MinValue || !IsChacheEnabled)
            {
                mContacts = GetAllContacts();
            }
            else
            {
                var knownContacts = GetContactsByUpdatedDateTime(LastUpdateDate);
                var deletedContacts = GetDeletedContacts(LastUpdateDate);

                var updateContactsDict = new Dictionary<string, GeneralContact>();

                // The ID lookup is built only when there is something to merge. ToDictionary
                // throws if two cached contacts share an ID.
                if (knownContacts.Count > 0 || deletedContacts.Count > 0)
                {
                    updateContactsDict = mContacts.ToDictionary(x => x.ID, x => x);
                }

                foreach (var contact in knownContacts)
                {
                    // A changed contact replaces the cached instance with the same ID and moves it
                    // to the end of the list. Unknown IDs are appended.
                    if (updateContactsDict.ContainsKey(contact.ID))
                    {
                        mContacts.Remove(updateContactsDict[contact.ID]);
                        mContacts.Add(contact);
                    }
                    else
                    {
                        mContacts.Add(contact);
                    }
                }

                foreach (var contact in deletedContacts)
                {
                    // Deletions whose IDs are not cached are ignored.
                    if (updateContactsDict.ContainsKey(contact.ID))
                    {
                        mContacts.Remove(updateContactsDict[contact.ID]);
                    }
                }
            }

            // Returns a new list, so callers cannot add to or remove from the cache. The contact
            // objects themselves are shared.
            return mContacts.ToList();
        }

        public void DeleteContactFromCache(GeneralContact contact)
        {
            if (IsChacheEnabled)
            {
                var cachedContact = mContacts.FirstOrDefault(x => x.ID == contact.ID);
                if (cachedContact != null)
                {
                    mContacts.Remove(cachedContact);
                }
            }
        }

        /// <summary>
        /// Works as an upsert keyed by ID: any cached entry with the same ID is removed before the
        /// new one is added. Does nothing while caching is disabled.
        /// </summary>
        public void AddUpdateContactInCache(GeneralContact contact)
        {
            if (IsChacheEnabled)
            {
                DeleteContactFromCache(contact);
                mContacts.Add(contact);
            }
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
