/*
 * Reads and writes contacts in an Outlook contacts folder through the Outlook COM object model. It
 * plugs into CachedWrapper by overriding the full fetch and the modified-since fetch. The folder
 * is the one whose ID was given at construction, or else the default Contacts folder. Long-running
 * reads poll the ActionCanceled callback, which is invoked without a null check and must be
 * assigned first. Adds and updates also refresh the inherited cache, and the COM objects obtained
 * along the way are passed to ReleaseComObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using Shared.Constants;
using Exception = System.Exception;
using Items = Microsoft.Office.Interop.Outlook.Items;
using Constants = OutlookGmailSync.Core.Constants;
using CommunicationCore;
using CommunicationCore.Core;
using System.Drawing.Imaging;
using Shared.Core;

using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookGmailSync.Wrappers
{
    public class OutlookWrapper : CachedWrapper
    {
        private Application Outlook;
        private MAPIFolder mFolder;
        private SyncSettings mSettings;

        /// <summary>
        /// Polled between steps and items; returning true stops the loop and keeps whatever has
        /// been gathered so far.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }

        public OutlookWrapper(SyncSettings settings, ContactsFolderInfo folder = null)
        {
            mSettings = settings;

            LogManager.Log("Outlook creating application", LogMessageType.Success);
            Outlook = new Application();
            if (folder != null)
            {
                // Resolved once by entry ID. Every later folder lookup reuses this object instead
                // of the default Contacts folder.
                mFolder = (MAPIFolder)Outlook.Session.GetFolderFromID(folder.Id);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread at a time chosen by the garbage collector, not when the
        /// caller finishes with the wrapper.
        /// </summary>
        ~OutlookWrapper()
        {
            ReleaseComObject(mFolder);
            ReleaseComObject(Outlook);
        }

        /// <summary>
        /// Always empty, so incremental merges in CachedWrapper only add or replace contacts. The
        /// parameterless overload below is a separate method that reads the Deleted Items folder.
        /// </summary>
        public override List<GeneralContact> GetDeletedContacts(DateTime? updatedDatetime = null)
        {
            return new List<GeneralContact>();
        }

        #region Outlook
        /// <summary>
        /// Collects every contact item in Outlook's Deleted Items folder, whichever folder it came
        /// from. OfType skips items that are not contacts.
        /// </summary>
        public List<GeneralContact> GetDeletedContacts()
        {
            var result = new List<GeneralContact>();

            if (Outlook != null)
            {
                LogManager.Log("Outlook get contacts folder", LogMessageType.Success);
                var contactsFolder = Outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                LogManager.Log("Outlook generate contacts list", LogMessageType.Success);

                foreach (ContactItem contact in contactsFolder.Items.OfType<ContactItem>())
                {
                    result.Add(new GeneralContact(contact));
                    ReleaseComObject(contact);
                }

                ReleaseComObject(contactsFolder);
            }
            return result;
        }

        public override List<GeneralContact> GetAllContacts()
        {
            return GetContacts(x => true);
        }

        public override List<GeneralContact> GetContactsByUpdatedDateTime(DateTime updatedDateTime)
        {
            // The comparison is inclusive, so an item modified exactly at updatedDateTime is
            // returned again.
            return GetContacts(x => x.LastModificationTime >= updatedDateTime);
        }

        /// <summary>
        /// Walks an Outlook filter with Items.Find and FindNext until no further match is returned.
        /// Non-contact matches are released without being collected.
        /// </summary>
        private List<GeneralContact> FindContacts(string query)
        {
            var contacts = new List<GeneralContact>();

            if (string.IsNullOrWhiteSpace(query))
            {
                return contacts;
            }

            var CurrentContactsFolder = GetCurrentContactsFolder();
            var items = CurrentContactsFolder.Items;

            var result = items.Find(query);
            while (result != null)
            {
                if (result is ContactItem)
                {
                    contacts.Add(new GeneralContact(result as ContactItem));
                }
                ReleaseComObject(result);

                result = items.FindNext();
            }
            ReleaseComObject(items);

            return contacts;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted filter literal. For
            // example, O'Brien becomes O''Brien. Null passes through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one OR filter that matches the full name or any of the three email slots. It
        /// returns an empty list when neither a name nor any email is given.
        /// </summary>
        public List<GeneralContact> FindContact(string fullName = null, List<string> emails = null)
        {
            var contacts = new List<GeneralContact>();

            if (string.IsNullOrWhiteSpace(fullName) && (emails == null || emails.Count == 0))
            {
                return contacts;
            }

            if (Outlook != null)
            {
                var query = !string.IsNullOrWhiteSpace(fullName) ? string.Format("[FullName]='{0}'", EscapeFilterValue(fullName)) : string.Empty;
                if (emails != null && emails.Count > 0)
                {
                    // Each email adds three OR'd slot comparisons. For example, the name "Ann Lee"
                    // plus one email gives "[FullName]='Ann Lee' or" followed by that email's
                    // three comparisons. Without a name, the leading " or " is omitted.
                    query += string.Format(string.IsNullOrWhiteSpace(query) ? "{0}" : " or {0}", string.Join(" or ", emails.Select(x => string.Format(@"[Email1Address]='{0}' or [Email2Address]='{0}' or [Email3Address]='{0}'", EscapeFilterValue(x)))));
                }

                if (!string.IsNullOrWhiteSpace(query))
                {
                    return FindContacts(query);
                }
            }

            return contacts;
        }

        /// <summary>
        /// Cancellation is checked before the folder lookup, before enumeration and after each
        /// item. Only items that pass dateTimeFilter and GeneralContact.IsContact under the current
        /// settings are kept.
        /// </summary>
        private List<GeneralContact> GetContacts(Func<ContactItem, bool> dateTimeFilter)
        {
            var contacts = new List<GeneralContact>();

            if (Outlook != null)
            {
                LogCurrentState("Outlook get contacts folder");
                if (ActionCanceled())
                {
                    return contacts;
                }

                var contactsFolder = GetCurrentContactsFolder();
                LogCurrentState("Outlook generate contacts list");
                if (ActionCanceled())
                {
                    return contacts;
                }


                // The query is lazy, so the filter runs item by item during the foreach below.
                var itemsOnServer = contactsFolder.Items.OfType<ContactItem>().Where(x => dateTimeFilter(x));

                // Counts every item in the folder, including non-contacts and filtered-out items.
                // For example, the log may stop at 12/40 when only 12 items pass the filter.
                int countAll = contactsFolder.Items.Count;
                int count = 1;
                foreach (var contact in itemsOnServer)
                {
                    var newContact = new GeneralContact(contact);
                    if (newContact.IsContact(mSettings))
                    {
                        contacts.Add(newContact);
                    }
                    
                    LogCurrentState(string.Format("Retrieving accounts from Outlook {0}/{1}", count, countAll));

                    if (ActionCanceled())
                    {
                        return contacts;
                    }

                    count++;
                    ReleaseComObject(contact);
                }
            }

            return contacts;
        }

        /// <summary>
        /// Writes the picture to a temporary path as JPEG and attaches that file. If a file already
        /// exists at the path, it is attached without being overwritten.
        /// </summary>
        private void UpdatePicture(ContactItem contactItem, GeneralContact contact)
        {
            if (contact.Picture != null)
            {
                var fileName = FileManager.GetTempFileName(null, null);
                if (!File.Exists(fileName))
                {
                    contact.Picture.Save(fileName, ImageFormat.Jpeg);
                }

                if (File.Exists(fileName))
                {
                    contactItem.AddPicture(fileName);
                }
            }
        }

        /// <summary>
        /// Returns null when Outlook is unavailable or the file is missing; the caller then holds
        /// the returned COM item.
        /// </summary>
        public ContactItem GetContact(string filePath)
        {
            if (Outlook != null && File.Exists(filePath))
            {
                return (ContactItem)Outlook.Session.OpenSharedItem(filePath);
            }

            return null;
        }

        public void AddContact(string filePath)
        {
            if (Outlook != null && File.Exists(filePath))
            {
                var contactItem = (ContactItem)Outlook.Session.OpenSharedItem(filePath);

                contactItem.Save();
                ReleaseComObject(contactItem);
            }
        }

        /// <summary>
        /// Returns the new item's EntryID. It returns an empty string when Outlook is unavailable
        /// or when any exception is thrown, which is logged rather than rethrown.
        /// </summary>
        public string AddContact(GeneralContact contact)
        {
            string id = string.Empty;

            if (Outlook != null)
            {
                Items contactItems = null;
                LogManager.Log(string.Format("Outlook add contact {0} {1}", contact.NameFirst, contact.NameLast), LogMessageType.Success);
                try
                {
                    contactItems = GetCurrentContactsFolder().Items;
                    var contactItem = contactItems.Add(OlItemType.olContactItem) as ContactItem;
                    contact.UpdateContact(contactItem);
                    contactItem.Save();

                    // Read after Save, because Outlook assigns an EntryID only when the item is
                    // saved.
                    id = contactItem.EntryID;

                    AddUpdateContactInCache(contact);

                    ReleaseComObject(contactItem);
                }
                catch (Exception exc)
                {
                    LogManager.Log(exc);
                }
            }

            return id;
        }

        public void DeleteContact(GeneralContact contact)
        {
            LogManager.Log(string.Format("Outlook delete contact {0} {1}", contact.NameFirst, contact.NameLast), LogMessageType.Success);

            // Only OnServer contacts are touched, and their ID is treated as an Outlook entry ID.
            // Other contact types are ignored.
            if (contact.Type == ContactType.OnServer)
            {
                var deletedContact = GetContactById(contact.ID);
                if (deletedContact != null)
                {
                    deletedContact.Delete();
                }
                DeleteContactFromCache(contact);
                ReleaseComObject(deletedContact);
            }
        }

        /// <summary>
        /// Looks the item up by entry ID in the store that holds the current contacts folder. A
        /// COMException is logged and yields null, while other exceptions propagate.
        /// </summary>
        public ContactItem GetContactById(string entryId)
        {
            ContactItem cachedItem = null;
            NameSpace oNS = null;

            if (Outlook != null)
            {
                try
                {
                    oNS = Outlook.Session;

                    var CurrentContactsFolder = GetCurrentContactsFolder();
                    cachedItem = oNS.GetItemFromID(entryId, CurrentContactsFolder.StoreID);
                }
                catch (System.Runtime.InteropServices.COMException exc)
                {
                    LogManager.Log(exc);
                    cachedItem = null;
                }
                finally
                {
                    ReleaseComObject(oNS);
                }
            }
            return cachedItem;
        }

        public void UpdateContact(GeneralContact contact)
        {
            LogManager.Log(string.Format("Outlook update contact {0} {1} [{2}]", contact.NameFirst, contact.NameLast, string.Join(", ", contact.Emails)), LogMessageType.Success);

            // Contacts not marked OnServer, or whose item cannot be found, are left unchanged, and
            // the cache is not touched.
            if (contact.Type == ContactType.OnServer)
            {
                var contactItem = GetContactById(contact.ID);
                if (contactItem != null)
                {
                    contact.UpdateContact(contactItem);
                    contactItem.Save();

                    AddUpdateContactInCache(contact);
                }

                ReleaseComObject(contactItem);
            }
        }

        /// <summary>
        /// Passes each contact item to the action with a 1-based index and the folder's total item
        /// count. The item is released right after the action, so the action must not keep it.
        /// Cancellation is checked after each item.
        /// </summary>
        public void DoActionForAllContacts(Action<ContactItem, int, int> action)
        {
            if (Outlook != null)
            {
                var contactsFolder = GetCurrentContactsFolder();

                var itemsFromFolder = contactsFolder.Items.OfType<ContactItem>();

                int countAll = contactsFolder.Items.Count;
                int count = 1;
                foreach (var item in itemsFromFolder)
                {
                    action(item, count++, countAll);
                    ReleaseComObject(item);

                    if (ActionCanceled())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Without a folder ID from construction, each call asks Outlook for the default Contacts
        /// folder again.
        /// </summary>
        public MAPIFolder GetCurrentContactsFolder()
        {
            if (mFolder != null)
            {
                return mFolder;
            }
            else
            {
                return Outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            }
        }

        /// <summary>
        /// Null is ignored and release errors are swallowed, so cleanup steps never throw.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
                    o = null;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
