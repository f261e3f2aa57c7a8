/*
 * Keeps one Google Contacts account in step with the rest of the sync. The constructor checks the
 * credentials, then loads the account's contact groups into two title-to-id maps. Reads, searches
 * and writes each build a new request from the stored username and password, and each returned
 * contact is wrapped in a GeneralContact that gets GetGroup as its group resolver and
 * PictureHashes as its picture-hash store. Adds, updates, deletes and retrievals go through
 * DoBatchRequests in chunks of 50, which falls back to single requests when a batch is
 * interrupted; the results then update the cache inherited from CachedWrapper. CleanupGroups
 * returns group candidates keyed by group id, and passing such a dictionary back deletes the ones
 * flagged Empty.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using RalneLia;
using Shared.Core;
using Tray.Message;
using Shared;

#endregion

namespace OutlookGmailSync.Wrappers
{
    /// <summary>
    /// Instances are shared per username through the static Cache in GetWrapper. The group maps and
    /// MyContactsGroupId are only touched under GroupAccessLockObject.
    /// </summary>
    public class GmailWrapper : CachedWrapper
    {
        #region Data

        /// <summary>
        /// One group proposed for removal by CleanupGroups, stored under the group's id. When the
        /// dictionary is passed back to CleanupGroups, only entries whose Empty flag is true are
        /// deleted.
        /// </summary>
        public class GroupCandidate
        {
            /// <summary>
            /// Display text made of the group title and its contact count, for example "Friends
            /// (0)".
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Plain-text explanation: "Duplicated with System Group", "Empty Group" or "Group
            /// contains Delimiter".
            /// </summary>
            public string Reason { get; set; }
            /// <summary>
            /// Set to true for every candidate CleanupGroups creates. The delete pass checks this
            /// flag, so clearing it keeps that group.
            /// </summary>
            public bool Empty { get; set; }
            /// <summary>
            /// CleanupGroups always passes string.Empty here.
            /// </summary>
            public string DuplicatedWithID { get; set; }

            public GroupCandidate(string sTitle, string sReason, string sDuplicatedWithID, bool fEmpty)
            {
                Title = sTitle;
                Reason = sReason;
                Empty = fEmpty;
                DuplicatedWithID = sDuplicatedWithID;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Title to id for the user's own groups. GetGroup looks here first and also adds groups it
        /// creates.
        /// </summary>
        private Dictionary<string, string> NoSystemGroups = new Dictionary<string, string>();
        /// <summary>
        /// Title to id for groups Google marks as system groups, keyed without the "System Group: "
        /// prefix. LoadGoogleContactsGroups also puts user groups whose titles hold a list
        /// delimiter here, which keeps them out of GetGroups(false) while GetGroup can still
        /// resolve them by title.
        /// </summary>
        private Dictionary<string, string> SystemGroups = new Dictionary<string, string>();
        /// <summary>
        /// Guards NoSystemGroups, SystemGroups and MyContactsGroupId across loading, cleanup and
        /// lookups.
        /// </summary>
        protected Object GroupAccessLockObject = new Object();

        private SyncSettings mSettings;
        /// <summary>
        /// Username to wrapper. GetWrapper fills it, and nothing in this class removes entries.
        /// </summary>
        private static Dictionary<string, GmailWrapper> Cache = new Dictionary<string, GmailWrapper>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Maps contact id to the photo etag last written by UpdatePicture. It is handed to every
        /// GeneralContact built here as PicturesOldHash, so those contacts can tell whether their
        /// photo changed.
        /// </summary>
        public Managers.PicturesHashes PictureHashes { get; set; }
        private string Login { get; set; }
        private string Username { get; set; }

        private string Password { get; set; }

        /// <summary>
        /// Id of the system group whose SystemGroup value is "Contacts". BatchAddContacts puts a
        /// new contact into it when the contact has no other group membership. It stays empty if
        /// that group was not found.
        /// </summary>
        private string MyContactsGroupId { get; set; }
        public bool LoggedIn { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Throws AuthenticationException when CheckCredentials returns false, for example when the
        /// user closes the captcha dialog. It also passes on the wrapped exception for bad
        /// credentials. The group maps are loaded only after the check succeeds.
        /// </summary>
        public GmailWrapper(string username, string password, SyncSettings settings)
        {
            mSettings = settings;
            PictureHashes = Managers.PicturesHashes.Get(settings.SettingsFolderPath, username, Shared.Constants.ContactType.Gmail);

            // Login keeps the part before the first "@", so "name@host" becomes "name". A username
            // with no "@" is used whole.
            Login = Username = username;
            Password = password;
            if (Username.IndexOf("@") >= 0)
            {
                Login = Username.Substring(0, Username.IndexOf("@"));
            }

            if (!CheckCredentials(Username, Password))
            {
                throw new AuthenticationException();
            }

            LoadGoogleContactsGroups();
        }
        /// <summary>
        /// Sets NumberToRetrieve to 0 so the server returns no entries, then reads the group's size
        /// from the feed's TotalResults. That costs one request per group.
        /// </summary>
        private int GetGoogleGroupContactsNumber(ContactsRequest cr, string groupId)
        {
            var query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            query.NumberToRetrieve = 0;
            query.Group = groupId;
            Feed<Contact> f = cr.Get<Contact>(query);
            return f.TotalResults;
        }


        /// <summary>
        /// Sends a probe request with page size and maximum set to 0 to learn the number of groups,
        /// then fetches again with both set to that total so the whole list comes in one response.
        /// A title matches only if it is exactly equal, case included, once the "System Group: "
        /// prefix is removed. Returns string.Empty when nothing matches.
        /// </summary>
        private string GetGoogleGroupByName(string groupName, ContactsRequest cr)
        {
            cr.Settings.PageSize = 0;
            cr.Settings.Maximum = 0;
            Feed<Group> lGroupFeed = cr.GetGroups();
            int nRealTotalResults = lGroupFeed.TotalResults;

            cr.Settings.PageSize = nRealTotalResults;
            cr.Settings.Maximum = nRealTotalResults;
            lGroupFeed = cr.GetGroups();
            foreach (Group gr in lGroupFeed.Entries)
            {
                if (gr.Title.Replace("System Group: ", "").Equals(groupName))
                {
                    return gr.Id;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Rebuilds MyContactsGroupId and NoSystemGroups from the server's group list. Only the
        /// constructor calls it in the code shown.
        /// </summary>
        private void LoadGoogleContactsGroups()
        {
            lock (GroupAccessLockObject)
            {
                MyContactsGroupId = string.Empty;

                NoSystemGroups.Clear();
                // Clearing cached culture data makes the list separator reflect the current
                // regional settings rather than values read earlier.
                System.Threading.Thread.CurrentThread.CurrentCulture.ClearCachedData();
                // Only the first character of the list separator is used, typically "," or ";".
                string delimiter = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.Substring(0, 1);

                // Paging is turned off, and the first request is a 0-size probe whose TotalResults
                // sets the size of the second request. The request object is rebuilt after the
                // page size changes.
                RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
                settings.AutoPaging = false;
                settings.PageSize = 0;
                settings.Maximum = 0;
                ContactsRequest cr = new ContactsRequest(settings);


                Feed<Group> lGroupFeed = cr.GetGroups();
                int nRealTotalResults = lGroupFeed.TotalResults;

                settings.PageSize = nRealTotalResults;
                settings.Maximum = nRealTotalResults;
                cr = new ContactsRequest(settings);
                lGroupFeed = cr.GetGroups();
                foreach (var groupEntry in lGroupFeed.Entries)
                {
                    if (groupEntry.SystemGroup == "Contacts")
                    {
                        MyContactsGroupId = groupEntry.Id;
                    }
                    if (!string.IsNullOrEmpty(groupEntry.SystemGroup))
                    {
                        // A user group with the same title as a system group would make this Add
                        // throw, because the key is the title without its prefix.
                        SystemGroups.Add(groupEntry.Title.Replace("System Group: ", ""), groupEntry.Id);
                        continue;
                    }
                    // Titles holding ";", "," or the regional delimiter are filed as system groups
                    // and never reach NoSystemGroups, so a plain user-group listing leaves them
                    // out.
                    if (groupEntry.Title.Contains(";") || groupEntry.Title.Contains(",") || groupEntry.Title.Contains(delimiter))
                    {
                        SystemGroups.Add(groupEntry.Title.Replace("System Group: ", ""), groupEntry.Id);
                        continue;
                    }
                    // Groups with a blank title or blank id are dropped from both maps.
                    if (string.IsNullOrWhiteSpace(groupEntry.Title) || string.IsNullOrWhiteSpace(groupEntry.Id))
                    {
                        continue;
                    }
                    // When a title repeats, newCount is for the id already stored and oldCount is
                    // for the current entry. Stored 0 and current 5 makes the map point at the
                    // current group. In every case the entry is skipped, and the stored id stays
                    // unless it was just replaced.
                    if (NoSystemGroups.ContainsKey(groupEntry.Title))
                    {
                        // Costs two extra count requests for every repeated title.
                        int newCount = GetGoogleGroupContactsNumber(cr, NoSystemGroups[groupEntry.Title]);
                        int oldCount = GetGoogleGroupContactsNumber(cr, groupEntry.Id);
                        if (newCount == 0 && oldCount > 0)
                        {
                            NoSystemGroups[groupEntry.Title] = groupEntry.Id;
                        }
                        continue;
                    }
                    // The ContainsKey check above rules out duplicate keys, so this catch only
                    // wraps other failures. The message includes every group loaded so far.
                    try
                    {
                        NoSystemGroups.Add(groupEntry.Title, groupEntry.Id);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(String.Format("Failed to add group: {0}({1})\r\nList of Groups:\r\n{2}", groupEntry.Title, groupEntry.Id, String.Join("\r\n", NoSystemGroups.Select(x => String.Format("{0}\t{1}\r\n", x.Key, x.Value))), e));
                    }
                }
            }
        }

        /// <summary>
        /// Runs in one of two modes. With a dictionary it deletes the groups flagged Empty and
        /// returns null. Without one it counts the contacts in every group and returns candidates
        /// keyed by group id. Both maps are cleared at the start, and only the scan mode adds
        /// system groups back. It writes a sync log named "Groups-AC" after deleting and
        /// "Groups-BC" after scanning.
        /// </summary>
        public Dictionary<string, GroupCandidate> CleanupGroups(Dictionary<string, GroupCandidate> GroupsToDelete = null)
        {
            lock (GroupAccessLockObject)
            {
                Dictionary<string, GroupCandidate> ret = new Dictionary<string, GroupCandidate>();
                string sDebug = string.Empty;

                NoSystemGroups.Clear();
                SystemGroups.Clear();

                RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
                settings.AutoPaging = false;
                settings.PageSize = 0;
                settings.Maximum = 0;
                ContactsRequest cr = new ContactsRequest(settings);

                // The same two-step fetch as LoadGoogleContactsGroups: a 0-size probe gives the
                // total, then one request of that size returns all groups.
                Feed<Group> lGroupFeed = cr.GetGroups();
                int nRealTotalResults = lGroupFeed.TotalResults;

                settings.PageSize = nRealTotalResults;
                settings.Maximum = nRealTotalResults;
                cr = new ContactsRequest(settings);
                lGroupFeed = cr.GetGroups();

                #region Check groups for deleting

                // Matching is by group id, which is the key the scan mode uses for its results.
                if (GroupsToDelete != null)
                {
                    List<Group> ReallyGroupsToDelete = new List<Group>();
                    sDebug += string.Format("Selected Groups to Delete: {0}{1}", GroupsToDelete.Count, Environment.NewLine);
                    foreach (var groupEntry in lGroupFeed.Entries)
                    {
                        if (GroupsToDelete.ContainsKey(groupEntry.Id))
                        {
                            if (GroupsToDelete[groupEntry.Id].Empty)
                            {
                                ReallyGroupsToDelete.Add(groupEntry);
                            }
                        }
                    }

                    sDebug += string.Format("Found Groups to Delete: {0}{1}", ReallyGroupsToDelete.Count, Environment.NewLine);

                    if (ReallyGroupsToDelete.Count > 0)
                    {
                        List<Group> BatchList = new List<Group>();
                        int nItemCounter = 0;
                        int nRoundCounter = 0;
                        // Sends batches of 50, and a partial batch when the last group is reached.
                        // For example, 120 groups go out as rounds of 50, 50 and 20.
                        foreach (Group gr in ReallyGroupsToDelete)
                        {
                            nItemCounter++;
                            BatchList.Add(gr);
                            if (BatchList.Count >= 50 || nItemCounter >= ReallyGroupsToDelete.Count)
                            {
                                nRoundCounter++;

                                sDebug += string.Format("{2}Batch Delete Groups: Round - {0}, Count - {1}{2}", nRoundCounter, BatchList.Count, Environment.NewLine);
                                // The full group feed is passed as the batch target.
                                Feed<Group> feedRes = cr.Batch<Group>(BatchList, lGroupFeed, GDataBatchOperationType.delete);

                                int nRealSuccessCount = 0;
                                string sExtReasonDefect = string.Empty;
                                // Counts result entries until the first entry whose interrupt
                                // reports zero successes. That entry's reason is kept for the log.
                                foreach (Group entry in feedRes.Entries)
                                {
                                    if (entry.BatchData.Interrupt != null)
                                    {
                                        if (entry.BatchData.Interrupt.Successes == 0)
                                        {
                                            sExtReasonDefect = entry.BatchData.Interrupt.Reason;
                                            break;
                                        }
                                    }
                                    nRealSuccessCount++;
                                }
                                sDebug += string.Format("Batch Deleted Groups: Round - {0}, Deleted {1} from {2} {3}", nRoundCounter, nRealSuccessCount, BatchList.Count, Environment.NewLine);

                                //Verification of deleting
                                if (nRealSuccessCount != BatchList.Count)
                                {
                                    // When the counts differ, it tries a single Delete for every
                                    // group in the whole selection, not just the current round. It
                                    // stops after the fifth failure. Each failure is logged with
                                    // the batch interrupt reason.
                                    int nMaxTryFailed = 0;
                                    foreach (Group failedEntry in ReallyGroupsToDelete)
                                    {
                                        try
                                        {
                                            cr.Delete(failedEntry);
                                        }
                                        catch (Exception delException)
                                        {
                                            nMaxTryFailed++;

                                            sDebug += String.Format("{3}Group \"{0}\" failed to delete: {1}, ext reason is \"{2}\"{3}", failedEntry.Title, delException.Message, sExtReasonDefect, Environment.NewLine);
                                            Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, delException);

                                            if (nMaxTryFailed >= 5)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Reuses the list for the next round of 50.
                                BatchList.Clear();
                            }
                        }
                    }

                    Utility.WriteSyncLogsToFile(mSettings.SettingsFolderPath, "Groups-AC", sDebug);

                    return null;
                }

                #endregion

                #region Check all groups and what is empty and fill "SystemGroups" and "NoSystemGroups"

                // Makes one count request per group, and adds a debug line such as "0001 - Family
                // (12)".
                int nCounter = 0;
                foreach (var groupEntry in lGroupFeed.Entries)
                {
                    int nGroupContactsNumber = GetGoogleGroupContactsNumber(cr, groupEntry.Id);
                    nCounter++;
                    string sGroupDisplayTitle = string.Format("{0} ({1})", groupEntry.Title, nGroupContactsNumber);
                    sDebug = string.Format("{0}{1}{3} - {2}", sDebug, Environment.NewLine, sGroupDisplayTitle, nCounter.ToString("D4"));
                    if (!string.IsNullOrWhiteSpace(groupEntry.Id))
                    {
                        if (!string.IsNullOrEmpty(groupEntry.SystemGroup))
                        {
                            SystemGroups.Add(groupEntry.Title.Replace("System Group: ", ""), groupEntry.Id);
                        }
                        else
                        {
                            string sCardTitle = string.Format("{0} ({1})", groupEntry.Title, nGroupContactsNumber);
                            // Only system groups that came earlier in the feed are in SystemGroups
                            // here, so a user group listed before its same-named system group is
                            // not caught by this check.
                            if (SystemGroups.ContainsKey(groupEntry.Title))
                            {
                                if (!ret.ContainsKey(groupEntry.Id))
                                {
                                    ret.Add(groupEntry.Id, new GroupCandidate(sCardTitle, "Duplicated with System Group", string.Empty, true));
                                }
                            }
                            else
                            {
                                // A group is checked for ";" only when it has contacts; an empty
                                // group is already reported as "Empty Group". Commas and the
                                // regional delimiter are not checked here.
                                if (nGroupContactsNumber == 0)
                                {
                                    if (!ret.ContainsKey(groupEntry.Id))
                                    {
                                        ret.Add(groupEntry.Id, new GroupCandidate(sCardTitle, "Empty Group", string.Empty, true));
                                    }
                                }
                                else if (groupEntry.Title.Contains(";"))
                                {
                                    if (!ret.ContainsKey(groupEntry.Id))
                                    {
                                        ret.Add(groupEntry.Id, new GroupCandidate(sCardTitle, "Group contains Delimiter", string.Empty, true));
                                    }
                                }
                            }
                        }
                    }
                }

                Utility.WriteSyncLogsToFile(mSettings.SettingsFolderPath, "Groups-BC", sDebug);

                #endregion

                return ret;
            }
        }

        /// <summary>
        /// Lookup order is: id to title via NoSystemGroups; title to id via NoSystemGroups, then
        /// SystemGroups, then a server search by name. As a last resort a new group is created. If
        /// both arguments are empty, or only an unknown id is given, it returns an empty string.
        /// </summary>
        /// <summary>
        /// The groups loaded at sign-in, title to id: Google's system groups and the user's own.
        /// </summary>
        public Dictionary<string, string> GetGroups(bool fSystemGroups)
        {
            // Returns a copy, so callers can change it without touching the shared map or holding
            // the lock.
            lock (GroupAccessLockObject)
            {
                return new Dictionary<string, string>(fSystemGroups ? SystemGroups : NoSystemGroups);
            }
        }

        /// <summary>
        /// Passing an id returns the matching title, not an id; the first entry with that value
        /// wins. Passing a title returns an id. An id found through the server search is not
        /// stored, so the same title searches again next time. A group created here is stored under
        /// the title the server returns. GeneralContact receives this method as its group resolver.
        /// </summary>
        public string GetGroup(string id = null, string title = null)
        {
            lock (GroupAccessLockObject)
            {
                if (!string.IsNullOrEmpty(id) && NoSystemGroups.ContainsValue(id))
                {
                    return NoSystemGroups.FirstOrDefault(x => x.Value == id).Key;
                }
                if (!string.IsNullOrEmpty(title) && NoSystemGroups.ContainsKey(title))
                {
                    return NoSystemGroups[title];
                }
                if (!string.IsNullOrEmpty(title) && !NoSystemGroups.ContainsKey(title) && SystemGroups.ContainsKey(title))
                {
                    return SystemGroups[title];
                }

                if (!string.IsNullOrEmpty(title) && !NoSystemGroups.ContainsKey(title) && !SystemGroups.ContainsKey(title))
                {
                    RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
                    settings.AutoPaging = false;
                    ContactsRequest cr = new ContactsRequest(settings);

                    // Fetches the full group list, with the two-step page-size probe, on every
                    // unknown title.
                    string sGroupIdByName = GetGoogleGroupByName(title, cr);
                    if (!string.IsNullOrEmpty(sGroupIdByName))
                    {
                        return sGroupIdByName;
                    }

                    Group entry = new Group();
                    entry.Title = title;
                    // Inserts into the feed returned by GetGroups and gets back the server's
                    // entry, which carries the new id.
                    Group newEntry = cr.Insert(cr.GetGroups(), entry);
                    NoSystemGroups.Add(newEntry.Title, newEntry.Id);
                    return newEntry.Id;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// ShowDeleted makes the feed include deleted entries. Auto-paging is on and each query
        /// asks for up to 10000 entries. With no date, no start filter is set.
        /// </summary>
        public override List<GeneralContact> GetDeletedContacts(DateTime? updatedDatetime = null)
        {
            List<GeneralContact> lstContacts = new List<GeneralContact>();
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            settings.AutoPaging = true;
            ContactsRequest cr = new ContactsRequest(settings);
            ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            query.ShowDeleted = true;

            query.NumberToRetrieve = 10000;
            if (updatedDatetime != null)
            {
                query.StartDate = updatedDatetime ?? DateTime.MinValue;
            }

            Feed<Contact> feed = cr.Get<Contact>(query);

            foreach (Contact currentEntry in feed.Entries)
            {
                lstContacts.Add(new GeneralContact(currentEntry, cr.Service.Query, GetGroup)
                {
                    PicturesOldHash = PictureHashes
                });
            }
            return lstContacts;
        }

        /// <summary>
        /// Returns null when no photo etag is recorded for the id.
        /// </summary>
        public string FirstOrDefaultPictureHash(string id)
        {
            if (PictureHashes.IdToHash.ContainsKey(id))
            {
                return PictureHashes.IdToHash[id];
            }
            return null;
        }

        /// <summary>
        /// Runs one full-text query for the name, unless it is blank, and one for each email.
        /// Contacts that IsTheSameContactComparer sees as the same are kept once. With no name and
        /// no emails it returns an empty list without any request.
        /// </summary>
        public List<GeneralContact> FindContact(string fullName = null, List<string> emails = null)
        {
            List<GeneralContact> result = new List<GeneralContact>();

            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            settings.AutoPaging = true;
            ContactsRequest cr = new ContactsRequest(settings);
            Action<string> search = delegate(string wordsForSearch)
            {
                ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
                query.Query = wordsForSearch;
                Feed<Contact> feed = cr.Get<Contact>(query);

                foreach (Contact currentEntry in feed.Entries)
                {
                    result.Add(new GeneralContact(currentEntry, cr.Service.Query, GetGroup)
                    {
                        PicturesOldHash = PictureHashes
                    });
                }
            };
            if (!string.IsNullOrWhiteSpace(fullName))
            {
                search(fullName);
            }
            if (emails != null && emails.Count > 0)
            {
                foreach (string str in emails)
                {
                    search(str);
                }
            }
            return result.Distinct(new IsTheSameContactComparer()).ToList();
        }



        /// <summary>
        /// StartDate limits the feed to entries changed since the given time. Auto-paging is on and
        /// each query asks for up to 10000 entries.
        /// </summary>
        public override List<GeneralContact> GetContactsByUpdatedDateTime(DateTime updatedDateTime)
        {
            List<GeneralContact> lstContacts = new List<GeneralContact>();
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            settings.AutoPaging = true;
            ContactsRequest cr = new ContactsRequest(settings);
            ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            query.StartDate = updatedDateTime;

            query.NumberToRetrieve = 10000;

            Feed<Contact> feed = cr.Get<Contact>(query);

            foreach (Contact currentEntry in feed.Entries)
            {
                lstContacts.Add(new GeneralContact(currentEntry, cr.Service.Query, GetGroup)
                {
                    PicturesOldHash = PictureHashes
                });
            }
            return lstContacts;
        }

        /// <summary>
        /// Tries a single request for every contact first, then paged requests. The error text
        /// builds up across both, so the thrown GDataRequestException describes both failed
        /// attempts. A credentials failure in either one is thrown at once.
        /// </summary>
        public override List<GeneralContact> GetAllContacts()
        {
            bool fRes = false;
            string sDebug = string.Empty;
            List<GeneralContact> z1 = new List<GeneralContact>();
            z1 = GetContactsInOnePass(ref fRes, ref sDebug);
            if (fRes)
            {
                return z1;
            }

            z1 = GetContactsByPages(ref fRes, ref sDebug);
            if (fRes)
            {
                return z1;
            }
            throw new GDataRequestException(sDebug);

        }

        /// <summary>
        /// Makes up to five attempts. The first attempt probes with page size 0 to learn
        /// TotalResults, then requests that many in one page. The size is kept, so later attempts
        /// skip the probe. After a failure it sleeps 2^n ms plus 10 to 999 ms, where n is the
        /// attempt number: about 2 to 1001 ms after the first failure. After the fifth failure it
        /// adds to the error text, leaves fSuccess false and returns an empty list.
        /// </summary>
        private List<GeneralContact> GetContactsInOnePass(ref bool fSuccess, ref string sExceptionMessage)
        {
            List<GeneralContact> lstContacts = new List<GeneralContact>();
            bool bTryAgain = true;
            int nTryCounter = 0;
            fSuccess = false;
            int bTryPages = 0;
            do
            {
                try
                {
                    lstContacts.Clear();
                    bTryAgain = true;

                    RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
                    settings.AutoPaging = false;
                    settings.PageSize = bTryPages;
                    ContactsRequest cr = new ContactsRequest(settings);

                    Feed<Contact> lContactFeed = cr.GetContacts();
                    if (bTryPages == 0)
                    {
                        bTryPages = lContactFeed.TotalResults;
                        settings.PageSize = bTryPages;
                        lContactFeed = cr.GetContacts();
                    }

                    GetContactFromFeed(ref lContactFeed, ref cr, ref lstContacts);

                    fSuccess = true;
                    return lstContacts;
                }
                catch (InvalidCredentialsException e1)
                {
                    // Invalid credentials are not retried. The exception is wrapped and thrown to
                    // the caller.
                    nTryCounter = 10;
                    lstContacts.Clear();
                    throw new InvalidCredentialsException("Invalid Credentials error from Google on get Contacts.   ", e1);
                }
                catch (Exception e1)
                {
                    nTryCounter++;
                    if (nTryCounter < 5)
                    {
                        Random random = new Random();
                        System.Threading.Thread.Sleep((int)Math.Pow(2, nTryCounter) + random.Next(10, 1000));
                        continue;
                    }
                    // The format argument order is newline, attempt count, message, inner
                    // exception. For example, "attempts - 5" comes from {1}.
                    sExceptionMessage += string.Format("Get all Google Contacts with One Pass failed, attempts - {1}" 
                        + "{0}Message: {2}" 
                        + "{0}Inner: {3}" 
                        + "{0}{0}",
                         Environment.NewLine, nTryCounter, e1.Message, e1.InnerException != null ? e1.InnerException.ToString() : string.Empty);
                    lstContacts.Clear();
                    return lstContacts;
                }
            }
            while (bTryAgain);
            return lstContacts;
        }

        ///<summary>
        /// Get contacts with paging results
        ///</summary>
        private List<GeneralContact> GetContactsByPages(ref bool fSuccess, ref string sExceptionMessage)
        {
            List<GeneralContact> lstContacts = new List<GeneralContact>();
            bool bTryAgain = true;
            int nTryCounter = 0;
            fSuccess = false;
            // Starts at 100 per page and adds 150 after each failed attempt, so attempts use 100,
            // 250, 400, 550 and 700. The final error text reports 700, because the fifth failure
            // does not add more.
            int bTryPages = 100;
            do
            {
                try
                {
                    lstContacts.Clear();
                    bTryAgain = true;

                    RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
                    settings.AutoPaging = false;
                    settings.PageSize = bTryPages;
                    ContactsRequest cr = new ContactsRequest(settings);

                    Feed<Contact> lContactFeed = cr.GetContacts();

                    GetContactFromFeed(ref lContactFeed, ref cr, ref lstContacts);

                    fSuccess = true;
                    return lstContacts;
                }
                catch (InvalidCredentialsException e1)
                {
                    nTryCounter = 10;
                    lstContacts.Clear();
                    throw new InvalidCredentialsException("Invalid Credentials error from Google on get Contacts.   ", e1);
                }
                catch (Exception e1)
                {
                    nTryCounter++;
                    if (nTryCounter < 5)
                    {
                        // Besides the larger page, it waits with the same 2^n ms plus random delay
                        // as GetContactsInOnePass.
                        bTryPages += 150;
                        Random random = new Random();
                        System.Threading.Thread.Sleep((int)Math.Pow(2, nTryCounter) + random.Next(10, 1000));
                        continue;
                    }
                    sExceptionMessage += string.Format("Get all Google Contacts with Paging Request ({4}) failed, attempts - {1}"
                        + "{0}Message: {2}" 
                        + "{0}Inner: {3}" 
                        + "{0}{0}",
                         Environment.NewLine, nTryCounter, e1.Message, e1.InnerException != null ? e1.InnerException.ToString() : string.Empty, bTryPages);
                    lstContacts.Clear();
                    return lstContacts;
                }
            }
            while (bTryAgain);
            return lstContacts;
        }

        /// <summary>
        /// Fills lstContacts from the entries of one feed, keeping only those that
        /// GeneralContact.IsContact accepts under the current settings. The progress counter runs
        /// over all entries, including those dropped.
        /// </summary>
        private void GetContactFromFeed(ref Feed<Contact> lContactFeed, ref ContactsRequest lContactsRequest, ref List<GeneralContact> lstContacts)
        {
            LogCurrentState("Google account authorization...");
            // Cancellation is checked before the loop and after each entry. It empties the list
            // and returns normally, so the caller still sets fSuccess and returns the empty list.
            if (ActionCanceled())
            {
                lstContacts.Clear();
                return;
            }

            int nTotalEntries = lContactFeed.TotalResults;
            int nOrderCounter = 1;

            foreach (Contact currentEntry in lContactFeed.Entries)
            {

                GeneralContact ncontact = new GeneralContact(currentEntry, lContactsRequest.Service.Query, GetGroup)
                {
                    PicturesOldHash = PictureHashes
                };

                if (ncontact.IsContact(mSettings))
                {
                    lstContacts.Add(ncontact);
                }
                LogCurrentState(String.Format("Retrieving accounts from Gmail {0}/{1}", nOrderCounter, nTotalEntries));
                if (ActionCanceled())
                {
                    lstContacts.Clear();
                    return;
                }
                nOrderCounter++;
            }
        }

        /// <summary>
        /// Add a picture to a newly added google account.
        /// Google doesn't allow adding a picture at the time of creation so we must add a picture
        /// to a contact after we create it.
        /// </summary>
        public void AddPictureForNewGmailAccount(GeneralContact googleContact)
        {
            // Contacts whose OriginalContact is not a Google Contact are skipped.
            Contact contact = googleContact.OriginalContact as Contact;
            if (contact != null)
            {
                var settings = new RequestSettings("RalneLia", Username, Password);
                var cr = new ContactsRequest(settings);

                // Passing true skips the NeedUpdatePicture check, so a new contact's picture is
                // always sent.
                this.UpdatePicture(cr, contact, googleContact, true);
            }
        }


        /// <summary>
        /// Either update an existing picture or add a new one
        /// </summary>
        /// <param name="isNewContact"> Specify when a picture will be uploaded to a newly created google account. </param>
        private void UpdatePicture(ContactsRequest cr, Contact contactItem, GeneralContact contact, bool isNewContact = false)
        {
            // Does nothing when picture sync is off, or when there is neither a local picture nor
            // a server photo etag. For existing contacts it also stops when NeedUpdatePicture is
            // false.
            if (MergeRulesManager.SyncPictures)
            {
                if (contact.Picture != null || !string.IsNullOrEmpty(contactItem.PhotoEtag))
                {
                    //if pictures are not equal, replace one
                    if (!isNewContact && !contact.NeedUpdatePicture)
                    {
                        return;
                    }
                    // Any existing server photo is deleted first. If there is no local picture,
                    // the deletion is the whole update and the stored hash is left as it was.
                    if (!string.IsNullOrEmpty(contactItem.PhotoEtag))
                    {
                        cr.Delete(contactItem.PhotoUri, contactItem.PhotoEtag);
                        if (contact.Picture == null)
                        {
                            return;
                        }
                    }
                    MemoryStream ms = new MemoryStream();

                    // The picture is written into the stream as BMP data, and the position is
                    // reset so SetPhoto reads from the start.
                    Bitmap btmp = new Bitmap(contact.Picture);
                    btmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    ms.Position = 0;
                    Contact fcontact;
                    try
                    {
                        // If the first upload throws, it reloads the contact by ID and uploads
                        // again from the rewound stream. A second failure is logged and shown in
                        // the tray, and is not thrown.
                        cr.SetPhoto(contactItem, ms);
                    }
                    catch
                    {
                        try
                        {
                            ms.Position = 0;
                            fcontact = cr.Retrieve<Contact>(new Uri(contact.ID));
                            cr.SetPhoto(fcontact, ms);
                        }
                        catch (Exception exc)
                        {
                            Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, new Exception("Updating picture failed", exc));
                            TrayMessageWindow.Instance.AddContactMessage(
                                string.Format("Updating picture for \"{0}\" failed. Please see errors log for more details.", contact.DisplayName));
                        }
                    }
                    //refresh photo etag after update
                    fcontact = cr.Retrieve<Contact>(new Uri(contact.ID));
                    // After a reload by contact ID, the server's new photo etag is recorded, even
                    // when both uploads failed.
                    PictureHashes.AddUpdateRelation(contact.ID, fcontact.PhotoEtag);
                }
            }
        }

        /// <summary>
        /// Sends contacts in batches of 50 and returns the server's result entries as
        /// GeneralContacts that pass IsContact. Each entry's BatchData.Type sets the operation.
        /// When an entry reports an interrupt with zero successes, the results gathered from that
        /// batch are dropped and every item in it is sent on its own. Items that still fail are
        /// logged and reported through SendCallback, and are left out of the result.
        /// </summary>
        private List<GeneralContact> DoBatchRequests(IEnumerable<Contact> allRequests, string message = null)
        {
            List<Contact> result = new List<Contact>();
            List<Contact> resultFailed = new List<Contact>();
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            ContactsRequest cr = new ContactsRequest(settings);

            // process requests every 50;
            List<Contact> request = new List<Contact>();
            int totalContactsCount = allRequests.Count();
            int currentContactNumber = 0;
            Action FlushRequest = delegate
            {
                // Keeps the first entry for each distinct feed and each distinct id. Each flag is
                // true only when all entries share one null value. For example, 50 new inserts
                // with no id give IdsNull = true.
                var batchFeeds = request.GroupBy(x => x.AtomEntry.Feed).Select(g => g.First()).ToList();
                var batchIds = request.GroupBy(x => x.Id).Select(g => g.First()).ToList();

                bool FeedsNull = batchFeeds.Count == 1 && batchFeeds[0].AtomEntry.Feed == null;
                bool IdsNull = batchIds.Count == 1 && batchIds[0].Id == null;

                // If both groupings have real values but there are more distinct feeds than ids,
                // the id grouping is used instead.
                if (!FeedsNull && !IdsNull && batchFeeds.Count > batchIds.Count)
                {//Entry without ID implicitly not existing: go on batchFeeds
                    FeedsNull = true;
                }

                // The list is shortened to one entry per distinct id, or per distinct feed, so
                // repeats of the same contact go out once. When both flags are true, the list is
                // sent unchanged. The replaced list is the one that gets cleared after the flush.
                if (!IdsNull)
                {
                    request = batchIds;
                }
                else if (!FeedsNull)
                {
                    request = batchFeeds;
                }
                
                Feed<Contact> feed = cr.Batch(request,
                        new System.Uri("https://www.google.com/m8/feeds/contacts/default/full/batch"), GDataBatchOperationType.Default);
                if (feed != null)
                {
                    // Marks where this batch's results start, so an interrupted batch can drop
                    // exactly its own entries.
                    int nResultStart = result.Count;
                    foreach (Contact entry in feed.Entries)
                    {
                        if (entry.BatchData.Interrupt != null)
                        {
                            if (entry.BatchData.Interrupt.Successes == 0)
                            {
                                result.RemoveRange(nResultStart, result.Count - nResultStart);
                                // Progress continues from the count of contacts already flushed,
                                // for example 51/120 for the first item of the second batch.
                                int nChildCounter = currentContactNumber;
                                foreach (Contact cntItem in request)
                                {
                                    nChildCounter++;
                                    if (!string.IsNullOrWhiteSpace(message))
                                    {
                                        LogCurrentState(string.Format("{0} {1}/{2}", message, nChildCounter, totalContactsCount));
                                    }
                                    try
                                    {
                                        switch (cntItem.BatchData.Type)
                                        {
                                            case GDataBatchOperationType.update:
                                                // Single-request fallback for each operation type.
                                                // For deletes, the request entry is added to the
                                                // result, since there is no response entry.
                                                result.Add(cr.Update<Contact>(cntItem));
                                                break;
                                            case GDataBatchOperationType.delete:
                                                cr.Delete<Contact>(cntItem);
                                                result.Add(cntItem);
                                                break;
                                            case GDataBatchOperationType.insert:
                                                result.Add(cr.Insert<Contact>(cr.GetContacts(), cntItem));
                                                break;
                                            case GDataBatchOperationType.query:
                                                result.Add(cr.Retrieve<Contact>(cntItem));
                                                break;
                                            // Types not handled above are recorded as failed
                                            // without any request.
                                            default:
                                                resultFailed.Add(cntItem);
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // When FullName is null, the display name is built from
                                        // the given and family names with a space between them.
                                        string sBatchDefect = string.Format("Batch request failed. Defect in contact \"{0}\". Reason:\"{1}\". Error message:\"{2}\"",
                                            cntItem.Name.FullName ?? (cntItem.Name.GivenName ?? "") + (string.IsNullOrEmpty(cntItem.Name.FamilyName) ? "" : " ") + (cntItem.Name.FamilyName ?? ""),
                                            entry.BatchData.Interrupt.Reason,
                                            ex.Message);
                                        AddErrorDetail(sBatchDefect, ex.StackTrace);
                                        SendCallback(sBatchDefect);
                                        resultFailed.Add(cntItem);
                                        Utility.WriteExceptionLogFile(mSettings.SettingsFolderPath, ex);
                                    }
                                }
                                // Stops reading the response, since every item in the batch has
                                // now been handled one by one.
                                break;
                            }
                        }

                        // Entries whose interrupt reports some successes are kept like normal
                        // results.
                        result.Add(entry);
                    }
                }
            };

            currentContactNumber = 0;

            foreach (Contact hell in allRequests)
            {
                request.Add(hell);
                int bRequestsMax = 50;
                // After each full batch, the progress count goes up by 50. The last partial batch
                // does not add to the count.
                if (request.Count == bRequestsMax)
                {
                    FlushRequest();
                    request.Clear();
                    currentContactNumber += bRequestsMax;
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        LogCurrentState(string.Format("{0} {1}/{2}", message, currentContactNumber, totalContactsCount));
                    }
                }
            }
            if (request.Count > 0)
            {
                FlushRequest();
            }
            // Result entries are wrapped without a query delegate and filtered through IsContact,
            // so the count may be lower than the number of contacts sent.
            return
                (from i in result
                 let contact = new GeneralContact(i, null, GetGroup)
                 {
                     PicturesOldHash = PictureHashes
                 }
                 where contact.IsContact(mSettings)
                 select contact).ToList();
        }

        /// <summary>
        /// Only contacts backed by a Google Contact are sent. Picture hashes and cache entries are
        /// removed only for the contacts that come back from the batch.
        /// </summary>
        public void BatchDeleteContacts(IEnumerable<GeneralContact> contacts)
        {
            List<Contact> googleRequests = new List<Contact>();
            foreach (var contact in contacts)
            {
                Contact gContact = contact.OriginalContact as Contact;
                if (gContact != null)
                {
                    gContact.BatchData = new GDataBatchEntryData("delete", GDataBatchOperationType.delete);
                    googleRequests.Add(gContact);
                }
            }
            var result = DoBatchRequests(googleRequests, "Gmail delete contacts");
            foreach (var contact in result)
            {
                this.PictureHashes.RemoveRelationsById(new List<string> { contact.ID });
                this.DeleteContactFromCache(contact);
            }
        }

        public void BatchUpdateContacts(IEnumerable<GeneralContact> contacts)
        {
            List<Contact> googleRequests = new List<Contact>();
            foreach (var contact in contacts)
            {
                Contact gContact = contact.OriginalContact as Contact;
                if (gContact != null)
                {
                    // The photo is sent through its own request before the batch, because the
                    // batch carries only the contact entry.
                    if (!string.IsNullOrWhiteSpace(gContact.PhotoEtag) || (contact.Picture != null))
                    {
                        RequestSettings settings =
                            new RequestSettings("RalneLia", Username, Password);
                        ContactsRequest cr = new ContactsRequest(settings);

                        this.UpdatePicture(cr, gContact, contact);
                    }
                    // Copies the local fields and group names, resolved through GetGroup, into the
                    // Google entry before it is queued.
                    contact.UpdateContact(gContact, GetGroup);
                    gContact.BatchData = new GDataBatchEntryData("update", GDataBatchOperationType.update);
                    googleRequests.Add(gContact);
                }
            }
            var result = DoBatchRequests(googleRequests, "Gmail update contacts");
            foreach (var contact in result)
            {
                AddUpdateContactInCache(contact);
            }
        }

        /// <summary>
        /// Each id becomes an empty Contact marked as a query. Replacing "/base/" with "/full/"
        /// asks for the full projection of the same entry. The results come back as GeneralContacts
        /// filtered by IsContact.
        /// </summary>
        public List<GeneralContact> BatchRetrieveContacts(IEnumerable<string> contactsIds)
        {
            List<Contact> googleRequests = new List<Contact>();
            foreach (var contactId in contactsIds)
            {
                Contact gContact = new Contact();
                gContact.Id = contactId.Replace("/base/", "/full/");
                gContact.BatchData = new GDataBatchEntryData("retrieve", GDataBatchOperationType.query);
                googleRequests.Add(gContact);
            }
            return DoBatchRequests(googleRequests, "Gmail retrieve contacts");
        }

        public List<GeneralContact> BatchAddContacts(IEnumerable<GeneralContact> contacts)
        {
            List<Contact> googleRequests = new List<Contact>();
            foreach (var contact in contacts)
            {
                Contact gContact = new Contact();
                contact.UpdateContact(gContact, GetGroup);
                // A new contact with no group from UpdateContact is placed in the "Contacts"
                // system group when that id was loaded.
                if (!string.IsNullOrWhiteSpace(MyContactsGroupId))
                {
                    if (gContact.GroupMembership.Count == 0)
                    {
                        gContact.GroupMembership.Add(
                            new GroupMembership
                            {
                                HRef = MyContactsGroupId
                            });
                    }
                }
                gContact.BatchData = new GDataBatchEntryData("create", GDataBatchOperationType.insert);
                googleRequests.Add(gContact);
            }
            var result = DoBatchRequests(googleRequests, "Gmail add contacts");
            foreach (var contact in result)
            {
                AddUpdateContactInCache(contact);
            }
            return result;
        }

        /// <summary>
        /// Loops only while a captcha answer is waiting. A successful token request ends the loop
        /// with true. A captcha challenge shows CaptchaForm; OK sends the token and answer on the
        /// next pass, while cancel ends with false. An authentication failure is wrapped and
        /// thrown. Any other exception goes to the caller. This method shows a dialog, so it must
        /// run where a UI dialog can open.
        /// </summary>
        public static bool CheckCredentials(string username, string password)
        {
            bool fRes = false;
            bool complete = false;
            string captchaToken = null;
            string captcha = null;

            do
            {
                try
                {
                    var aservice = new ContactsService("google-ContactsClient");
                    ((GDataRequestFactory)aservice.RequestFactory).KeepAlive = true;
                    aservice.setUserCredentials(username, password);
                    if (complete)
                    {
                        // Clearing the flag first means a successful retry leaves the loop, and
                        // only a new captcha sets it again.
                        complete = false;
                        aservice.Credentials.CaptchaToken = captchaToken;
                        aservice.Credentials.CaptchaAnswer = captcha;
                    }
                    else
                    {
                        aservice.Credentials.CaptchaToken = null;
                        aservice.Credentials.CaptchaAnswer = null;
                    }
                    aservice.QueryClientLoginToken();
                    fRes = true;
                }
                catch (CaptchaRequiredException ex)
                {
                    CaptchaForm captchaForm = new CaptchaForm();
                    captchaForm.LoadImage(ex.Url);
                    captchaToken = ex.Token;
                    if (captchaForm.ShowDialog() == DialogResult.OK)
                    {
                        complete = true;
                        captcha = captchaForm.Answer;
                    }
                    else
                    {
                        complete = false;
                        fRes = false;
                    }
                }
                catch (AuthenticationException ex)
                {
                    fRes = false;
                    throw new AuthenticationException("Invalid Credentials error from Google on User login.   ", ex);
                }
            }
            while (complete);
            return fRes;
        }

        /// <summary>
        /// The address of the Google account that the token belongs to: the id of the contacts feed
        /// that Google gives for the token (GoogleAuthDialog's getUserEmail).
        /// </summary>
        public static string GetUserEmail(string refreshToken)
        {
            var service = new ContactsService("google-ContactsClient");
            service.SetAuthenticationToken(refreshToken);
            // Sends one query for the default contacts feed and returns the feed id as an absolute
            // URI string.
            return service.Query(new ContactsQuery(ContactsQuery.CreateContactsUri("default"))).Id.AbsoluteUri;
        }

        /// <summary>
        /// A later call with a username that is already cached returns the first wrapper and
        /// ignores the password and settings passed in. A new wrapper checks credentials and loads
        /// groups, so a failure here throws and caches nothing.
        /// </summary>
        public static GmailWrapper GetWrapper(string username, string password, SyncSettings settings)
        {
            if (!Cache.ContainsKey(username))
            {
                Cache.Add(username, new GmailWrapper(username, password, settings));
            }
            return Cache[username];
        }

        public Contact GetContactById(string contactUrl)
        {
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            ContactsRequest cr = new ContactsRequest(settings);
            // Switches a "/base/" contact URL to the "/full/" projection before retrieving it.
            // Other URLs are used as given.
            string feedUrl = contactUrl.Replace("/base/", "/full/");
            return cr.Retrieve<Contact>(new System.Uri(feedUrl));
        }

        /// <summary>
        /// Sends a single delete without touching the cache or picture hashes, unlike
        /// BatchDeleteContacts.
        /// </summary>
        public void DeleteContact(Contact contact)
        {
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            ContactsRequest cr = new ContactsRequest(settings);
            cr.Delete(contact);
        }

        /// <summary>
        /// Sends a single update and returns the server's copy. The cache and photo are left alone.
        /// </summary>
        public Contact UpdateContact(Contact contact)
        {
            RequestSettings settings = new RequestSettings("RalneLia", Username, Password);
            ContactsRequest cr = new ContactsRequest(settings);
            return cr.Update(contact);
        }

        #endregion Methods
    }
}
