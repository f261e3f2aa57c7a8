/*
 * Declares Google contact operations over caller-chosen contact and group types: reading, group
 * creation and batch update.
 */
using System.Collections.Generic;

namespace OutlookGmailSync.Interfaces
{
    public interface IGoogleContactsDirectWrapper<TContact, TGroup>
    {
        IEnumerable<TContact> GetRawContacts();
        TGroup CreateContactsGroup(string name);
        void BatchUpdateContacts(IEnumerable<TContact> contacts);
    }
}
