/*
 * Wraps an Outlook Interop application to list, search, add, update and delete contacts in one
 * MAPI contacts folder, turning each ContactItem into a GeneralContact. The constructor starts
 * Outlook and can pin a folder by ID; otherwise GetCurrentContactsFolder falls back to the default
 * contacts folder. Reads go through GetContacts or FindContacts. Writes copy fields with
 * GeneralContact.UpdateContact, then UpdatePicture, then Save. Successful writes and deletes are
 * mirrored into the inherited cache and the PictureHashes store. COM objects are handed back with
 * ReleaseComObject as soon as each step is done with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

using Tray.Message;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

using Shared.Core;
using Shared.Constants;
using Shared.Managers;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Core;
using LogManager = OutlookGmailSync.Managers.LogManager;
using FileManager = OutlookGmailSync.Managers.FileManager;

namespace OutlookGmailSync.Wrappers
{
    public class OutlookWrapper : CachedWrapper
    {
        /// <summary>
        /// Outlook application instance; most methods do nothing and return empty or null results
        /// when it is null.
        /// </summary>
        private Application         Outlook;
        /// <summary>
        /// Folder picked by the caller; when null, GetCurrentContactsFolder looks up the default
        /// contacts folder on each call.
        /// </summary>
        private MAPIFolder          mFolder;
        private SyncSettings        mSettings;

        /// <summary>
        /// Maps contact IDs to picture hashes; it is attached to every GeneralContact built here as
        /// PicturesOldHash and updated after pictures are written.
        /// </summary>
        public PicturesHashes  PictureHashes { get; set; }

        public OutlookWrapper(SyncSettings settings, OutlookFolderInfo folder = null)
        {
            mSettings = settings;
            PictureHashes = PicturesHashes.Get(settings.SettingsFolderPath, "Outlook", ContactType.Outlook);

            LogManager.Log("Outlook creating application");
            Outlook = new Application();

            if (folder != null)
            {
                mFolder = Outlook.Session.GetFolderFromID(folder.FolderId);
            }
        }
        /// <summary>
        /// Finalizer releases the pinned folder first, then the application object.
        /// </summary>
        ~OutlookWrapper()
        {
            ReleaseComObject(mFolder);
            ReleaseComObject(Outlook);
        }
        #region PUBLIC
        /// <summary>
        /// Ignores the date and always returns an empty list; deleted Outlook contacts are read
        /// only through the parameterless overload.
        /// </summary>
        public override List<GeneralContact> GetDeletedContacts(DateTime? updatedDatetime = null)
        {
            return new List<GeneralContact>();
        }
        /// <summary>
        /// Reads the Deleted Items folder of the MAPI namespace; OfType skips non-contact items,
        /// and unlike GetContacts no IsContact filter is applied.
        /// </summary>
        public List<GeneralContact> GetDeletedContacts()
        {
            List<GeneralContact> contacts = new List<GeneralContact>();
            if (Outlook != null)
            {
                LogManager.Log("Outlook get contacts folder");
                MAPIFolder deletedFolder = Outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);

                LogManager.Log("Outlook generate contacts list");
                foreach (ContactItem c in deletedFolder.Items.OfType<ContactItem>())
                {
                    contacts.Add(new GeneralContact(c) { PicturesOldHash = PictureHashes });
                    ReleaseComObject(c);
                }
                ReleaseComObject(deletedFolder);
            }
            return contacts;
        }
        public override List<GeneralContact> GetAllContacts()
        {
            return GetContacts((x) => true);
        }
        public override List<GeneralContact> GetContactsByUpdatedDateTime(DateTime updatedDateTime)
        {
            // Inclusive: items modified exactly at updatedDateTime are returned.
            return GetContacts((x) => x.LastModificationTime >= updatedDateTime);
        }
        /// <summary>
        /// Walks Items.Find then FindNext until null; matches that are not ContactItem are released
        /// and skipped. A blank query returns an empty list without touching Outlook.
        /// </summary>
        private List<GeneralContact> FindContacts(string query)
        {
            List<GeneralContact> contacts = new List<GeneralContact>();

            if (string.IsNullOrWhiteSpace(query)) { return contacts; }

            MAPIFolder contactsfolder = GetCurrentContactsFolder();

            Items addressitems = contactsfolder.Items;
            object o = addressitems.Find(query);

            while (o != null)
            {
                if (o is ContactItem)
                {
                    contacts.Add(new GeneralContact(o as ContactItem) { PicturesOldHash = PictureHashes });
                }

                ReleaseComObject(o);
                o = addressitems.FindNext();
            }

            ReleaseComObject(addressitems);
            return contacts;
        }
        /// <summary>
        /// Returns an empty list when neither a name nor any email is given. Apostrophes are
        /// doubled to escape them inside the quoted filter values, and null emails become empty
        /// strings.
        /// </summary>
        public List<GeneralContact> FindContact(string fullName = null, List<string> emails = null)
        {
            List<GeneralContact> contacts = new List<GeneralContact>();

            if (String.IsNullOrWhiteSpace(fullName))
            {
                if (emails == null || emails.Count == 0) { return contacts; }
            }
            if (Outlook != null)
            {
                string query = !String.IsNullOrWhiteSpace(fullName) ? "[FullName]='" + fullName.Replace("'", "''") + "'" : String.Empty;
                if (emails != null && emails.Count > 0)
                {
                    // Each email is tested against all three email fields. For fullName "O'Neil"
                    // and one email "a@b", the query is [FullName]='O''Neil' or
                    // [Email1Address]='a@b' or [Email2Address]='a@b' or [Email3Address]='a@b'. The
                    // leading " or " is added only when a name clause already exists.
                    query += string.Format(string.IsNullOrWhiteSpace(query) ? "{0}" : " or {0}",
                                           string.Join(" or ", emails.Select(x => (x ?? string.Empty).Replace("'", "''")).Select(x => "[Email1Address]='" + x + "' or [Email2Address]='" + x + "' or [Email3Address]='" + x + "'")));
                }

                if (!String.IsNullOrWhiteSpace(query))
                {
                    return FindContacts(query);
                }
            }
            return contacts;
        }
        /// <summary>
        /// The caller's predicate selects items, and IsContact(mSettings) then decides which ones
        /// are kept. Cancellation is checked before the folder lookup, before the scan and after
        /// every item, returning whatever has been collected so far.
        /// </summary>
        private List<GeneralContact> GetContacts(Func<ContactItem, bool> dateTimeFilter)
        {
            List<GeneralContact> contacts = new List<GeneralContact>();

            if (Outlook != null)
            {
                LogCurrentState("Outlook get contacts folder");
                if (ActionCanceled())
                {
                    return contacts;
                }
                MAPIFolder contactsfolder = GetCurrentContactsFolder();

                LogCurrentState("Outlook generate contacts list");
                if (ActionCanceled())
                {
                    return contacts;
                }
                // Lazy query: the predicate runs item by item inside the foreach below.
                IEnumerable<ContactItem> contactItems = contactsfolder.Items.OfType<ContactItem>().Where(x => dateTimeFilter(x));
                // The denominator counts every item in the folder, including non-contacts and
                // filtered-out ones. With 100 items and 10 matches, progress goes 1/100 through
                // 10/100.
                int totalItems = contactsfolder.Items.Count;
                int count = 1;
                foreach (ContactItem c in contactItems)
                {
                    GeneralContact gc = new GeneralContact(c) { PicturesOldHash = PictureHashes };
                    if (gc.IsContact(mSettings))
                    {
                        contacts.Add(gc);
                    }

                    LogCurrentState(string.Format("Retrieving accounts from Outlook {0}/{1}", count, totalItems));
                    if (ActionCanceled())
                    {
                        return contacts;
                    }
                    ++count;
                    ReleaseComObject(c);
                }
            }
            return contacts;
        }
        /// <summary>
        /// Does nothing unless picture sync is enabled. Existing contacts are skipped unless
        /// NeedUpdatePicture is set, while new contacts are always handled. Any old picture is
        /// removed first, so a null Picture clears it; the caller's Save then stores that.
        /// </summary>
        private void UpdatePicture(ContactItem contactItem, GeneralContact contact, bool isNewContact = false)
        {
            if (MergeRulesManager.SyncPictures)
            {
                if (!isNewContact && !contact.NeedUpdatePicture)
                {
                    return;
                }
                if (contactItem.HasPicture)
                {
                    contactItem.RemovePicture();
                }
                if (contact.Picture == null)
                {
                    return;
                }
                string tempFileName = FileManager.GetTempFileName();
                // The picture is written only when nothing exists yet at the temp path, and
                // AddPicture runs only if the file is present afterwards.
                if (!File.Exists(tempFileName))
                {
                    contact.Picture.Save(tempFileName);
                }
                if (File.Exists(tempFileName))
                {
                    contactItem.AddPicture(tempFileName);
                }
                contactItem.Save();
                // Reading the picture back means the stored hash is taken from what Outlook now
                // holds, not from the source image.
                contact.Picture = contactItem.GetPicture();
                if (contact.Picture != null)
                {
                    PictureHashes.AddUpdateRelation(contact.ID, Utility.CreateSHA512Hash(contact.Picture));
                }
            }
        }
        /// <summary>
        /// Opens a contact file as a shared item. The cast fails if the file is not a contact. The
        /// caller owns the returned COM object.
        /// </summary>
        public ContactItem GetContact(string filePath)
        {
            if (Outlook != null && File.Exists(filePath))
            {
                return (ContactItem)Outlook.Session.OpenSharedItem(filePath);
            }
            return null;
        }
        /// <summary>
        /// Opens a contact file, saves it and releases it; a missing file is ignored.
        /// </summary>
        public void AddContact(string filePath)
        {
            if (Outlook != null && File.Exists(filePath))
            {
                ContactItem contactItem = (ContactItem)Outlook.Session.OpenSharedItem(filePath);
                contactItem.Save();
                ReleaseComObject(contactItem);
            }
        }
        /// <summary>
        /// Returns the new item's EntryID, or an empty string when Outlook is null or any step
        /// throws; exceptions are logged rather than rethrown. EntryID is read only after Save, and
        /// the cache is updated only once the save has succeeded.
        /// </summary>
        public string AddContact(GeneralContact contact)
        {
            string result = string.Empty;
            if (Outlook != null)
            {
                Items addressitems = null;
                LogManager.Log(string.Format("Outlook add contact {0} {1}", contact.NameFirst, contact.NameLast));
                try
                {
                    addressitems = GetCurrentContactsFolder().Items;
                    

                    ContactItem contactItem = addressitems.Add(OlItemType.olContactItem) as ContactItem;
                    contact.UpdateContact(contactItem);
                    UpdatePicture(contactItem, contact, true);
                    contactItem.Save();
                    result = contactItem.EntryID;

                    AddUpdateContactInCache(contact);

                    ReleaseComObject(contactItem);
                }
                catch (Exception exc)
                {
                    LogManager.Log(exc);
                }
            }
            return result;
        }
        /// <summary>
        /// Only Outlook-typed contacts are handled. The hash relation and the cache entry are
        /// removed even when no item is found for the ID.
        /// </summary>
        public void DeleteContact(GeneralContact contact)
        {
			LogManager.Log(string.Format("Outlook delete contact {0} {1}", contact.NameFirst, contact.NameLast));
			if (contact.Type == ContactType.Outlook)
            {
                ContactItem contactItem = GetContactById(contact.ID);
                if (contactItem != null)
                {
                    contactItem.Delete();
                }
                PictureHashes.RemoveRelationsById(new List<string> { contact.ID });
                DeleteContactFromCache(contact);
                ReleaseComObject(contactItem);
            }
        }
        /// <summary>
        /// Looks up the entry ID in the store of the current contacts folder. A COMException is
        /// logged and yields null. The namespace is released in all cases, and the caller must
        /// release the returned item.
        /// </summary>
        public ContactItem GetContactById(string entryId)
        {
            ContactItem c = null;
            NameSpace nameSpace = null;
            if (Outlook != null)
            {
                try
                {
                    nameSpace = Outlook.Session;
                    MAPIFolder contactsFolder = GetCurrentContactsFolder();
                    c = nameSpace.GetItemFromID(entryId, contactsFolder.StoreID) as ContactItem;
                }
                catch (COMException exc)
                {
                    LogManager.Log(exc);
                    c = null;
                }
                finally { ReleaseComObject(nameSpace); }
            }
            return c;
        }
        /// <summary>
        /// Only Outlook-typed contacts that still resolve by ID are written. Failures are logged to
        /// the settings folder and shown in the tray window instead of being thrown, and the cache
        /// changes only when the whole sequence succeeds.
        /// </summary>
        public void UpdateContact(GeneralContact contact)
        {
			LogManager.Log(string.Format("Outlook update contact {0} {1} [{2}]", contact.NameFirst, contact.NameLast, string.Join(", ", contact.Emails)));

			if (contact.Type == ContactType.Outlook)
            {
                ContactItem con = GetContactById(contact.ID);
                if (con != null)
                {
                    bool isSuccess = false;
                    try
                    {
                        contact.UpdateContact(con);
                        isSuccess = true;
                        UpdatePicture(con, contact);
                        con.Save();

                        AddUpdateContactInCache(contact);
                    }
                    catch (Exception exc)
                    {
                        // isSuccess is set after the property copy, so it tells a property failure
                        // apart from a later picture or save failure.
                        string message = isSuccess ? "Updating contact's picture failed" : "Updating contact's properties failed";
                        Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, new Exception(message, exc));
                        TrayMessageWindow.Instance.AddContactMessage(string.Format("Saving contact (\"{0}\") to Outlook failed. Please see errors log for more details.", contact.DisplayName));
                    }
                }
                ReleaseComObject(con);
            }
        }
        /// <summary>
        /// Calls the action with the item, a 1-based index and the folder's total item count, which
        /// includes non-contact items. Each item is released right after the action returns, and
        /// cancellation is checked after every item.
        /// </summary>
        public void DoActionForAllContacts(Action<ContactItem, int, int> action)
        {
            if (Outlook != null)
            {
                MAPIFolder contactsfolder = GetCurrentContactsFolder();
                IEnumerable<ContactItem> contactItems = contactsfolder.Items.OfType<ContactItem>();
                int count = contactsfolder.Items.Count;
                int iter = 1;
                foreach (ContactItem c in contactItems)
                {
                    action(c, iter++, count);
                    ReleaseComObject(c);
                    if (ActionCanceled())
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The pinned folder is returned as is; otherwise a fresh default-folder lookup is done,
        /// and callers do not release it.
        /// </summary>
        public MAPIFolder GetCurrentContactsFolder()
        {
            if (mFolder != null) { return mFolder; }
            return Outlook.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
        }
        /// <summary>
        /// Any exception from Marshal.ReleaseComObject is swallowed. Setting o to null only clears
        /// the local parameter, not the caller's reference.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null)
            {
                try
                {
                    Marshal.ReleaseComObject(o);
                    o = null;
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
