/*
 * Synchronizes contacts between a Gmail account and an Outlook folder, either fully through
 * SyncAll or for one contact at a time through the real-time methods. SyncAll loads both sides
 * through the wrappers and pairs them with GeneralContact.AddRelations. ProcessGmailContacts then
 * merges, adds or queues deletions, ProcessOutlookContacts does the same for the Outlook side, and
 * DeleteSelectedContacts confirms and removes what was queued. The passes share
 * mContactsListForDelete, the counters and the static MergeRulesManager settings, which must be
 * assigned before any pass runs. The persisted AccountContactsRelations map of Outlook IDs to
 * Gmail IDs tells whether an unpaired contact is new or lost its partner.
 */
using Google.Contacts;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Core;
using OutlookGmailSync.Dialogs;
using OutlookGmailSync.Wrappers;
using Shared.Constants;
using Shared.EventsArgs;
using Shared.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using CommunicationCore.Core;
using CommunicationCore.Extensions;
using Shared.Core;

namespace OutlookGmailSync.Managers
{
    public class SyncContactsManager : Logger
    {
        /// <summary>
        /// Polled between steps and handed to both wrappers. The default delegate returns false, so
        /// nothing is cancelled unless a caller replaces it.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }

        /// <summary>
        /// When true, DeleteSelectedContacts shows the prompt. The prompt's ShowAgain overwrites
        /// this flag, so after the user opts out, later runs reuse the last DeleteDialogResult
        /// without asking.
        /// </summary>
        public bool ShowDeleteDialog { get; set; }

        /// <summary>
        /// Decides whether queued deletions go ahead. Once the prompt is suppressed, this
        /// remembered answer applies to every queue.
        /// </summary>
        public bool DeleteDialogResult { get; set; }

        /// <summary>
        /// Filled by both process passes and drained by DeleteSelectedContacts. It can hold Gmail
        /// and Outlook contacts together, and DeleteContacts tells them apart by Type.
        /// </summary>
        private List<GeneralContact> mContactsListForDelete = new List<GeneralContact>();
        /// <summary>
        /// Counters reported at the end of SyncAll and reset at its start. ProcessNewGmailContacts
        /// replaces the Gmail-add count with the number of contacts the batch add returned.
        /// </summary>
        private int mAddedNewToGmailItemsCount;
        private int mAddedNewToOutlookItemsCount;
        private int mUpdatedItemsCount;

        public SyncContactsManager()
        {
            ShowDeleteDialog = true;
            DeleteDialogResult = true;
            ActionCanceled = () =>
            {
                return false;
            };
        }

        public void SyncAll(GmailAccount account, SyncSettings settings)
        {
            // The relation map is loaded first and is updated in place by every pass below.
            var accountRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);
            var profiler = new Profiler();

            SendCallback(
                String.Format(
                    "Start synchronization Gmail account(\"{0}\") and Outlook folder(\"{1}\")",
                    account.Username,
                    account.FolderName));

            // Each cancellation check returns at once. That skips the final report and the
            // LastUpdateDate stamp, but changes already written stay written.
            if (ActionCanceled())
            {
                return;
            }

            LogCurrentState(0, "Process Gmail accounts");
            if (ActionCanceled())
            {
                return;
            }

            // The wrapper reports progress, callbacks, errors and cancellation through this
            // manager's own delegates.
            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            {
                gmailWrapper.LogCurrentStateAction = LogCurrentState;
                gmailWrapper.SendCallbackAction = SendCallbackAction;
                gmailWrapper.AddErrorDetailAction = AddErrorDetailAction;
                gmailWrapper.ActionCanceled = ActionCanceled;

                LogCurrentState(10, "Retrieve all Gmail accounts");
                if (ActionCanceled())
                {
                    return;
                }

                List<GeneralContact> gmailContactsList = gmailWrapper.GetContacts();

                SendCallback("retrieved from Gmail", gmailContactsList.Count);

                LogCurrentState(30, "Process Outlook contacts");
                if (ActionCanceled())
                {
                    return;
                }

                var outlookWrapper = new OutlookWrapper(settings, account.Folder);
                {
                    outlookWrapper.LogCurrentStateAction = LogCurrentState;
                    outlookWrapper.ActionCanceled = ActionCanceled;

                    LogCurrentState(40, "Retrieve all Outlook accounts");
                    if (ActionCanceled())
                    {
                        return;
                    }

                    List<GeneralContact> outlookContactsList = outlookWrapper.GetContacts();

                    SendCallback("retrieved from Outlook", outlookContactsList.Count);

                    LogCurrentState(50, "Check changes");
                    if (ActionCanceled())
                    {
                        return;
                    }

                    bool hasPropertyCheck = true;
                    // Must run before the process passes, which pick each contact's partner from
                    // its Relations and order the contacts by CompareInfo.ScoreByProperty.
                    GeneralContact.AddRelations(gmailContactsList, outlookContactsList, hasPropertyCheck);

                    // The process passes consult MergeRulesManager.CanUpdateGmail and
                    // CanUpdateOutlook, so these static settings have to be in place first.
                    MergeRulesManager.ConflictResolutionType = settings.ConflictType;
                    MergeRulesManager.SourceType = settings.SourceType;

                    // Reset because the same manager instance can run several synchronizations.
                    mAddedNewToGmailItemsCount = 0;
                    mAddedNewToOutlookItemsCount = 0;
                    mUpdatedItemsCount = 0;
                    mContactsListForDelete.Clear();

                    // The Gmail pass runs first and removes every Outlook contact it pairs from
                    // outlookContactsList. The Outlook pass then handles only the contacts that
                    // are left.
                    ProcessGmailContacts(outlookWrapper, gmailWrapper, gmailContactsList, outlookContactsList, accountRelations);
                    if (ActionCanceled())
                    {
                        return;
                    }

                    ProcessOutlookContacts(outlookWrapper, gmailWrapper, gmailContactsList, outlookContactsList, accountRelations);
                    if (ActionCanceled())
                    {
                        return;
                    }

                    // Runs after both passes so that a single prompt covers every deletion queued
                    // by either side.
                    DeleteSelectedContacts(outlookWrapper, gmailWrapper, accountRelations);

                    // The chained assignment gives both wrappers the same timestamp. It is reached
                    // only when no cancellation occurred.
                    gmailWrapper.LastUpdateDate = outlookWrapper.LastUpdateDate = DateTime.Now;
                }
            }

            profiler.Stop(false);
            SetCompletness(100);

            SendCallback("added to Gmail", mAddedNewToGmailItemsCount);
            SendCallback("added to Outlook", mAddedNewToOutlookItemsCount);
            SendCallback("updated", mUpdatedItemsCount);
            SendCallback(String.Format("Total time {0:D2}:{1:D2}.{2:D3}",
                profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds,
                profiler.GetElapsed().Milliseconds));
            SendCallback("Synchronization is finished");
        }

        /// <summary>
        /// Removes the contact from the partner candidates of every item that lists it, so a
        /// contact already paired cannot be claimed a second time.
        /// </summary>
        private void RemoveContactFromRelations(List<GeneralContact> collection, GeneralContact contact)
        {
            foreach (var item in collection.Where(x => x.Relations.Contacts.Contains(contact)))
            {
                item.Relations.Contacts.Remove(contact);
            }
        }

        /// <summary>
        /// Walks Gmail contacts from the highest score down, so the strongest matches claim their
        /// Outlook partners first. Paired contacts are merged, and unpaired ones are either queued
        /// for deletion or copied to Outlook. Gmail writes are collected and sent in one batch at
        /// the end, while Outlook writes happen per item.
        /// </summary>
        private void ProcessGmailContacts(OutlookWrapper outlookWrapper,
                                GmailWrapper gmailWrapper,
                                List<GeneralContact> gmailContactsList,
                                List<GeneralContact> outlookContactsList,
                                AccountContactsRelations contactsRelations)
        {
            int gmailListCount = gmailContactsList.Count;
            int gmailListIndex = 1;

            var updateGmailItems = new List<GeneralContact>();
            foreach (var gmailContactItem in gmailContactsList.OrderByDescending(x => x.Relations.CompareInfo.ScoreByProperty))
            {
                // The candidate with the earliest LastModified wins. For example, if contact A
                // relates to X and Y and X is older, A pairs with X. The Outlook pass uses the
                // opposite order.
                GeneralContact outlookContactItem = gmailContactItem.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();

                if (outlookContactItem != null)
                {
                    // Both calls together keep the pairing one-to-one. A is dropped from every
                    // Outlook contact's candidates, and X is dropped from every Gmail contact's
                    // candidates.
                    RemoveContactFromRelations(outlookContactsList, gmailContactItem);
                    RemoveContactFromRelations(gmailContactsList, outlookContactItem);

                    // When the pair already matches, nothing is written and only the relation is
                    // refreshed. When they differ, the counter rises even if both CanUpdate flags
                    // are false.
                    if (!gmailContactItem.Equals(outlookContactItem))
                    {
                        gmailContactItem.MergeWithContact(outlookContactItem);
                        if (MergeRulesManager.CanUpdateGmail)
                        {
                            updateGmailItems.Add(gmailContactItem);
                        }

                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.UpdateContact(outlookContactItem);
                        }

                        mUpdatedItemsCount++;
                    }

                    // The relation is recorded even for identical pairs. The Outlook contact is
                    // also removed from the list so that the Outlook pass skips it.
                    contactsRelations.AddUpdateRelation(outlookContactItem.ID, gmailContactItem.ID);
                    outlookContactsList.Remove(outlookContactItem);
                }
                else
                {
                    // An existing relation means this Gmail contact once had an Outlook partner
                    // that no longer pairs with it, so it is queued for deletion. If
                    // CanUpdateGmail is false, control falls through and the contact is copied
                    // back to Outlook whenever CanUpdateOutlook is true.
                    if (contactsRelations.OutlookToGmail.ContainsValue(gmailContactItem.ID) && MergeRulesManager.CanUpdateGmail)
                    {
                        mContactsListForDelete.Add(gmailContactItem);
                    }
                    else if (MergeRulesManager.CanUpdateOutlook)
                    {
                        // The add counter rises even if no ID comes back. In that case no relation
                        // is stored, so the next sync treats the copy as new.
                        var newItemId = outlookWrapper.AddContact(gmailContactItem);
                        mAddedNewToOutlookItemsCount++;
                        if (!String.IsNullOrWhiteSpace(newItemId))
                        {
                            contactsRelations.AddUpdateRelation(newItemId, gmailContactItem.ID);
                        }
                    }
                }
                
                // A cancellation here also skips the Gmail batch below, so merged Gmail changes
                // are dropped while Outlook updates already made remain.
                LogCurrentState(String.Format("Updating Gmail items {0}/{1}", gmailListIndex, gmailListCount));
                if (ActionCanceled())
                {
                    return;
                }

                gmailListIndex++;
            }

            if (updateGmailItems.Count > 0)
            {
                gmailWrapper.BatchUpdateContacts(updateGmailItems);
            }
        }

        /// <summary>
        /// Mirror of the Gmail pass, but it walks contacts from the lowest score up and prefers the
        /// most recently modified Gmail partner. The merge still writes into the Gmail contact.
        /// Unpaired Outlook contacts are either queued for deletion or collected for a batch add to
        /// Gmail, followed by a pass that records the new IDs.
        /// </summary>
        private void ProcessOutlookContacts(OutlookWrapper outlookWrapper, 
                                GmailWrapper gmailWrapper, 
                                List<GeneralContact> gmailContactsList,
                                List<GeneralContact> outlookContactsList,
                                AccountContactsRelations contactsRelations)
        {
            var updateGmailItems = new List<GeneralContact>();
            var addGmailItems = new List<GeneralContact>();

            int outlookListCount = outlookContactsList.Count;
            int outlookListIndex = 1;
            foreach (var outlookContactItem in outlookContactsList.OrderBy(x => x.Relations.CompareInfo.ScoreByProperty))
            {
                GeneralContact gmailContactItem = outlookContactItem.Relations.Contacts.OrderByDescending(x => x.LastModified).FirstOrDefault();

                if (gmailContactItem != null)
                {
                    RemoveContactFromRelations(outlookContactsList, gmailContactItem);
                    RemoveContactFromRelations(gmailContactsList, outlookContactItem);

                    if (!outlookContactItem.Equals(gmailContactItem))
                    {
                        gmailContactItem.MergeWithContact(outlookContactItem);
                        if (MergeRulesManager.CanUpdateGmail)
                        {
                            updateGmailItems.Add(gmailContactItem);
                        }

                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.UpdateContact(outlookContactItem);
                        }

                        mUpdatedItemsCount++;
                    }

                    contactsRelations.AddUpdateRelation(outlookContactItem.ID, gmailContactItem.ID);
                }
                else
                {
                    // A relation keyed by this Outlook ID means its Gmail partner is gone, so the
                    // Outlook contact is queued for deletion when Outlook may be changed.
                    // Otherwise it becomes a Gmail add.
                    if (contactsRelations.OutlookToGmail.ContainsKey(outlookContactItem.ID) && MergeRulesManager.CanUpdateOutlook)
                    {
                        mContactsListForDelete.Add(outlookContactItem);
                    }
                    else if (MergeRulesManager.CanUpdateGmail)
                    {
                        addGmailItems.Add(outlookContactItem);
                        mAddedNewToGmailItemsCount++;
                    }
                }

                LogCurrentState(String.Format("Updating Outlook items {0}/{1}", outlookListIndex, outlookListCount));
                if (ActionCanceled())
                {
                    return;
                }

                outlookListIndex++;
            }

            // Updates are sent before adds. Each kind is one batch call, made only when its list
            // is non-empty.
            if (updateGmailItems.Count > 0)
            {
                gmailWrapper.BatchUpdateContacts(updateGmailItems);
            }

            if (addGmailItems.Count > 0)
            {
                // The returned contacts are treated as the new Gmail items and paired back to
                // their Outlook sources so that their IDs can be stored.
                var response = gmailWrapper.BatchAddContacts(addGmailItems);
                ProcessNewGmailContacts(response, addGmailItems, contactsRelations);
            }
        }

        /// <summary>
        /// The first list is the batch-add response and the second holds the Outlook contacts that
        /// were sent. The added count becomes the response size, so for example 3 sent and 2
        /// returned reports 2.
        /// </summary>
        private void ProcessNewGmailContacts(List<GeneralContact> gmailContactsList,
                                List<GeneralContact> outlookContactsList,
                                AccountContactsRelations contactsRelations)
        {
            mAddedNewToGmailItemsCount = gmailContactsList.Count;

            // The pairing runs without the property check, leaving matching to whatever
            // AddRelations does in that mode.
            GeneralContact.AddRelations(gmailContactsList, outlookContactsList, false);

            // Each returned Gmail contact records its oldest related Outlook contact. That source
            // is then removed from the list so the next loop does not record it again.
            foreach (var contact in gmailContactsList)
            {
                GeneralContact outlookIdContact = contact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (outlookIdContact != null)
                {
                    contactsRelations.AddUpdateRelation(outlookIdContact.ID, contact.ID);
                    outlookContactsList.Remove(outlookIdContact);
                }
            }

            // Records any Outlook source left over that still has a Gmail candidate. Sources
            // without one get no relation.
            foreach (var contact in outlookContactsList)
            {
                GeneralContact gmailId = contact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (gmailId != null)
                {
                    contactsRelations.AddUpdateRelation(contact.ID, gmailId.ID);
                }
            }
        }

        /// <summary>
        /// Splits the list by Type. Outlook contacts are deleted one by one right away, while Gmail
        /// contacts go in one batch call. Relations are then dropped for both ID sets, and the
        /// reported counts are the numbers of contacts requested.
        /// </summary>
        private void DeleteContacts(List<GeneralContact> contacts, OutlookWrapper outlookWrapper, GmailWrapper gmailWrapper, AccountContactsRelations contactsRelations)
        {
            var gmailContacts = new List<GeneralContact>();
            var gmailIds = new List<String>();
            var outlookIds = new List<String>();
            foreach (var contact in contacts)
            {
                if (contact.Type == ContactType.Gmail)
                {
                    gmailContacts.Add(contact);
                    gmailIds.Add(contact.ID);
                }
                else
                {
                    outlookWrapper.DeleteContact(contact);    
                    outlookIds.Add(contact.ID);
                }
            }

            if (gmailContacts.Count > 0)
            {
                gmailWrapper.BatchDeleteContacts(gmailContacts);    
            }

            contactsRelations.RemoveRelationsByGmailId(gmailIds);
            contactsRelations.RemoveRelationsByOutlookId(outlookIds);

            SendCallback("deleted from Gmail", gmailIds.Count);
            SendCallback("deleted from Outlook", outlookIds.Count);
        }

        /// <summary>
        /// Real-time path for one Outlook contact. The Outlook item is wrapped, its COM object is
        /// released, and any old relation for its ID is removed. ProcessOutlookContacts then runs
        /// with no Gmail contacts, so a missing relation sends the contact toward the Gmail-add
        /// branch instead of the delete queue.
        /// </summary>
        public void AddContactToGmail(string outlookContactId, GmailAccount account, SyncSettings settings)
        {
            LogCurrentState("Current folder:" + account.FolderName);

            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            var outlookWrapper = new OutlookWrapper(settings, account.Folder);
            var accountRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);

            var contact = outlookWrapper.GetContactById(outlookContactId);
            GeneralContact generalContact = null;

            if (contact != null)
            {
                generalContact = new GeneralContact(contact);    
            }
            
            OutlookWrapper.ReleaseComObject(contact);


            if (generalContact != null)
            {
                MergeRulesManager.ConflictResolutionType = settings.ConflictType;
                MergeRulesManager.SourceType = settings.SourceType;

                // Without this removal the ContainsKey check in ProcessOutlookContacts would queue
                // the Outlook contact for deletion instead of adding it.
                accountRelations.RemoveRelationsByOutlookId(new List<string>{ outlookContactId });
                ProcessOutlookContacts(outlookWrapper, gmailWrapper, 
                                        new List<GeneralContact>(),
                                        new List<GeneralContact>{ generalContact },
                                        accountRelations);
                
                OutlookWrapper.ReleaseComObject(generalContact);
                if (MergeRulesManager.CanUpdateGmail)
                {
                    SendCallback(
                        String.Format(
                            "Real time update for Gmail account(\"{0}\") and Outlook folder(\"{1}\")",
                            account.Username,
                            account.FolderName));

                    // The contact has already been added by this point, so cancelling here
                    // suppresses only the final message.
                    if (ActionCanceled())
                    {
                        return;
                    }

                    SendCallback(String.Format("Contact \"{0}\" is added", generalContact.DisplayName));
                }
            }
        }

        /// <summary>
        /// Does nothing on an empty queue. When the prompt is shown, only the items the user
        /// selects are deleted, and only on OK. When the prompt is suppressed, the whole queue is
        /// deleted or kept according to the remembered DeleteDialogResult.
        /// </summary>
        private void DeleteSelectedContacts(OutlookWrapper outlookWrapper, GmailWrapper gmailWrapper, AccountContactsRelations contactsRelations)
        {
            if (mContactsListForDelete.Count > 0)
            {
                List<GeneralContact> deleteItemsList = mContactsListForDelete;
                if (ShowDeleteDialog)
                {
                    var deletePrompt = new DeleteItemsPrompt(mContactsListForDelete);
                    deletePrompt.ShowDialog();

                    ShowDeleteDialog = deletePrompt.ShowAgain;
                    DeleteDialogResult = deletePrompt.DialogResult == DialogResult.OK;

                    deleteItemsList = deletePrompt.GetSelectedItems();
                }

                if (DeleteDialogResult)
                {
                    DeleteContacts(deleteItemsList, outlookWrapper, gmailWrapper, contactsRelations);   
                }
            }
        }

        /// <summary>
        /// Maps each given Outlook ID to its Gmail ID through the relation store. IDs without a
        /// mapping and blank Gmail IDs are skipped. The matching Gmail contacts are fetched and run
        /// through the Gmail pass with no Outlook contacts, so mapped ones are queued for deletion
        /// when Gmail may be changed. The queue is cleared first so leftovers from an earlier run
        /// are not deleted with them.
        /// </summary>
        public void DeleteContactsFromGmail(List<string> outlookContactsIds, GmailAccount account, SyncSettings settings)
        {
            LogCurrentState("Current folder:" + account.FolderName);

            GmailWrapper gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            OutlookWrapper outlookWrapper = new OutlookWrapper(settings, account.Folder);
            AccountContactsRelations contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);


            List<GeneralContact> gmailList = gmailWrapper.BatchRetrieveContacts(
                outlookContactsIds.Where(x => contactsRelations.OutlookToGmail.ContainsKey(x))
                                    .Select(x => contactsRelations.OutlookToGmail[x])
                                    .Where(x => !String.IsNullOrWhiteSpace(x))
                                );

            MergeRulesManager.ConflictResolutionType = settings.ConflictType;
            MergeRulesManager.SourceType = settings.SourceType;

            mContactsListForDelete.Clear();

            ProcessGmailContacts(outlookWrapper, gmailWrapper, gmailList, new List<GeneralContact>(), contactsRelations);
            
            DeleteSelectedContacts(outlookWrapper, gmailWrapper, contactsRelations);
        }

        /// <summary>
        /// Acts only when the Outlook ID already has a Gmail partner in the relation store and both
        /// contacts can be loaded. The two are paired with the property check and merged through
        /// the Gmail pass. If the pairing fails, the Gmail contact lands in the delete queue, but
        /// nothing in this method processes that queue.
        /// </summary>
        public void UpdateContact(string outlookContactId, GmailAccount account, SyncSettings settings)
        {
            LogCurrentState("Current folder:" + account.FolderName);


            GmailWrapper gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            OutlookWrapper outlookWrapper = new OutlookWrapper(settings, account.Folder);

            AccountContactsRelations contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);
            if (contactsRelations.OutlookToGmail.ContainsKey(outlookContactId))
            {
                var gmailItem = gmailWrapper.GetContactById(contactsRelations.OutlookToGmail[outlookContactId]);
                var outlookContact = outlookWrapper.GetContactById(outlookContactId);
                GeneralContact outlookItem = null;
                if (outlookContact != null)
                {
                    outlookItem = new GeneralContact(outlookContact);
                }
                // The COM object is released once its data has been copied into the
                // GeneralContact.
                OutlookWrapper.ReleaseComObject(outlookContact);

                if (gmailItem != null && outlookItem != null)
                {
                    GeneralContact gmailContact = new GeneralContact(gmailItem);
                    MergeRulesManager.ConflictResolutionType = settings.ConflictType;
                    MergeRulesManager.SourceType = settings.SourceType;

                    var gmailList = new List<GeneralContact>{ gmailContact };
                    var outlookList = new List<GeneralContact>{ outlookItem };
                    bool hasPropertyCheck = true;

                    GeneralContact.AddRelations(gmailList, outlookList, hasPropertyCheck);
                    ProcessGmailContacts(outlookWrapper, gmailWrapper, gmailList, outlookList, 
                                            contactsRelations);
                    
                    if (MergeRulesManager.CanUpdateGmail)
                    {
                        SendCallback(
                            String.Format(
                                "Real time update for Gmail account(\"{0}\") and Outlook folder(\"{1}\")",
                                account.Username,
                                account.FolderName));

                        if (ActionCanceled())
                        {
                            return;
                        }

                        // Reached only when Gmail may be updated and no cancellation occurred. The
                        // merge itself has already run at this point.
                        SendCallback(String.Format("Contact \"{0}\" is updated", gmailContact.DisplayName));

                    }
                }
            }
        }
    }
}
