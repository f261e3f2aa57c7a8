/*
 * Synchronizes the contacts of one Gmail account with one Outlook folder, and also adds, updates
 * or deletes single contacts between them. SyncAll loads both contact lists and the stored
 * Outlook-to-Gmail ID relations, and links candidate pairs with GeneralContact.AddRelations. It
 * then runs a Gmail pass, which pairs, merges, adds to Outlook or queues deletions, followed by an
 * Outlook pass over the Outlook contacts still left, which batches Gmail updates and additions.
 * Queued deletions can go through a confirmation prompt before DeleteContacts removes them from
 * both sides and from the relations. Merge rules live in static MergeRulesManager settings, which
 * each entry point copies from SyncSettings before it processes contacts.
 */
using OutlookGmailSync.Core;
using OutlookGmailSync.Dialogs;
using OutlookGmailSync.Wrappers;
using Shared.Constants;
using Shared.Core;
using Shared.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// The Google Contacts Sync.
    /// </summary>
    public class SyncContactsManager : Logger
    {
        /// <summary>
        /// Per-run counters reported at the end of SyncAll; they are reset before the passes, and
        /// the Outlook pass can overwrite the Gmail-added count with the number of contacts the
        /// batch add returned.
        /// </summary>
        private int mAddedNewToGmailItemsCount;
        private int mAddedNewToOutlookItemsCount;

        /// <summary>
        /// The updated contacts count.
        /// </summary>
        private int mUpdatedItemsCount;

        /// <summary>
        /// The contact list to delete.
        /// </summary>
        private List<GeneralContact> mContactsListForDelete = new List<GeneralContact>();

        /// <summary>
        /// Set after the first SyncAll so the client-channel log line is written only once for each
        /// manager instance.
        /// </summary>
        private bool fLogSyncContacts;
        /// <summary>
        /// Progress already reached by earlier SyncAll calls on this instance; each call starts its
        /// progress values from here and adds its own share at the end.
        /// </summary>
        private int mCurrentCompletness;

        /// <summary>
        /// Polled between steps and after every contact in both passes, and handed to the wrappers
        /// built in SyncAll; the default never cancels.
        /// </summary>
        public Func<bool> ActionCanceled { get; set; }

        /// <summary>
        /// When true, queued deletions are shown in a prompt first; the prompt's "show again"
        /// choice is written back here, so it carries into later calls on the same instance.
        /// </summary>
        public bool ShowDeleteDialog { get; set; }

        /// <summary>
        /// Decides whether queued deletions run. It is overwritten whenever a prompt is shown and
        /// reused as is when none is shown, so a cancelled prompt with "show again" cleared stops
        /// all later deletions on this instance.
        /// </summary>
        public bool DeleteDialogResult { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncContactsManager"/> class.
        /// </summary>
        public SyncContactsManager()
        {
            // Defaults: progress at zero, deletions prompted, and deletion allowed if no prompt
            // has been shown yet.
            this.mCurrentCompletness = 0;
            ShowDeleteDialog = true;
            DeleteDialogResult = true;
            ActionCanceled = () => { return false; };
        }

        /// <summary>
        /// Sync gmail and outlook contacts.
        /// </summary>
        /// <param name="account">
        /// The account.
        /// </param>
        /// <param name="settings">
        /// The settings.
        /// </param>
        /// <param name="percentPart">
        /// The percent part.
        /// </param>
        public void SyncAll(GmailAccount account, SyncSettings settings, double percentPart)
        {
            // percentPart scales this account's progress steps: with percentPart 0.5 and no
            // earlier progress, the reported values are 5, 15, 20 and 25, and the finished value
            // is 50.
            this.LogCurrentState("Waiting for Sync Object to Start ...");

            if (!this.fLogSyncContacts)
            {
                InternalLogger.Log("+ Client Channel: Host processing SyncContacts Command");
                this.fLogSyncContacts = true;
            }

            this.ShowTrayMessage("Started Contacts Sync");
            this.LogCurrentState("Initializing ...");

            // Stored Outlook-ID-to-Gmail-ID map for this account; the passes read it to tell old
            // pairs from new contacts and write every confirmed pair back to it.
            var contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);

            var profiler = new Profiler();

            this.SendCallback(string.Format("Start synchronization Gmail account(\"{0}\") and Outlook folder(\"{1}\")", account.Username, account.FolderName));

            // A cancel returns without touching the counters or the delete queue. A cancel inside
            // either pass ends that pass, and SyncAll returns after it.
            if (this.ActionCanceled())
                return;

            this.LogCurrentState(mCurrentCompletness, "Process Gmail accounts");

            if (this.ActionCanceled())
                return;

            // The merge settings are set before the Gmail wrapper is created. They are set again,
            // with SyncCategories, before the passes.
            MergeRulesManager.ConflictResolutionType = settings.ConflictType;
            MergeRulesManager.SourceType = settings.SourceType;
            MergeRulesManager.SyncPictures = settings.SyncPictures;

            // The Gmail wrapper gets the manager's logging, callback and cancel delegates, so its
            // own long operations report here and can stop on the same cancel flag.
            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings)
            {
                LogCurrentStateAction = LogCurrentState,
                SendCallbackAction = SendCallbackAction,
                AddErrorDetailAction = AddErrorDetailAction,
                ActionCanceled = ActionCanceled
            };

            // Progress value example: with no earlier progress and percentPart 0.5, (int)(10 *
            // 0.5) gives 5.
            this.LogCurrentState(mCurrentCompletness + (int)(10 * percentPart), "Retrieve all Gmail accounts");

            if (this.ActionCanceled())
                return;

            var gmailContactsList = gmailWrapper.GetContacts();
            this.SendCallback("retrieved from Gmail", gmailContactsList.Count);

            this.LogCurrentState(mCurrentCompletness + (int)(30 * percentPart), "Process Outlook contacts");

            if (this.ActionCanceled())
                return;

            // The Outlook wrapper gets only the logging and cancel delegates, not the callback or
            // error-detail ones.
            var outlookWrapper = new OutlookWrapper(settings, account.Folder)
            {
                LogCurrentStateAction = LogCurrentState,
                ActionCanceled = ActionCanceled
            };

            this.LogCurrentState(mCurrentCompletness + (int)(40 * percentPart), "Retrieve all Outlook accounts");

            if (this.ActionCanceled())
                return;

            var outlookContactsList = outlookWrapper.GetContacts();
            this.SendCallback("retrieved from Outlook", outlookContactsList.Count);

            this.LogCurrentState(mCurrentCompletness + (int)(50 * percentPart), "Check changes");

            if (this.ActionCanceled())
                return;

            // Add relations for all items
            GeneralContact.AddRelations(gmailContactsList, outlookContactsList, true);

            // CanUpdateGoogle and CanUpdateOutlook, read throughout both passes, come from this
            // static class, so these assignments must come before the passes.
            MergeRulesManager.ConflictResolutionType = settings.ConflictType;
            MergeRulesManager.SourceType = settings.SourceType;
            MergeRulesManager.SyncCategories = settings.SyncCategories;
            // Counters and the delete queue are instance fields, so they are cleared here to keep
            // counts and deletions from an earlier run out of this one.
            mAddedNewToGmailItemsCount = 0;
            mAddedNewToOutlookItemsCount = 0;
            mUpdatedItemsCount = 0;
            mContactsListForDelete.Clear();

            // The order matters. The Gmail pass removes each matched Outlook contact from
            // outlookContactsList and removes its Gmail partner from the remaining Outlook
            // relations, so the Outlook pass then works on the Outlook contacts that were not
            // matched.
            ProcessGmailContacts(outlookWrapper, gmailWrapper, gmailContactsList, outlookContactsList, contactsRelations);
            if (this.ActionCanceled())
                return;
            ProcessOutlookContacts(outlookWrapper, gmailWrapper, gmailContactsList, outlookContactsList, contactsRelations);
            if (this.ActionCanceled())
                return;

            // Deletions queued by both passes run only here, after all merges and adds, and only
            // after the prompt when ShowDeleteDialog is set.
            DeleteSelectedContacts(outlookWrapper, gmailWrapper, contactsRelations);

            if (settings.CleanCategories)
            {
                // The group cleanup prompt appears whenever candidate groups exist, whatever
                // ShowDeleteDialog says, and it overwrites both dialog properties.
                CleaningUpGoogleGroups(gmailWrapper);
            }

            // Both wrappers get the same timestamp, so the two sides record one shared sync time.
            gmailWrapper.LastUpdateDate = outlookWrapper.LastUpdateDate = DateTime.Now;

            // set finish progress of form
            profiler.Stop(false);

            // The finished value is the starting progress plus this account's full share; it is
            // then kept so the next SyncAll call starts where this one ended.
            this.SetCompletness(this.mCurrentCompletness + (int)(100 * percentPart));
            this.mCurrentCompletness += (int)(100 * percentPart);

            this.SendCallback("added to Gmail", mAddedNewToGmailItemsCount);
            this.SendCallback("added to Outlook", mAddedNewToOutlookItemsCount);
            this.SendCallback("updated", mUpdatedItemsCount);
            // The elapsed time is shown as minutes, seconds and milliseconds, for example
            // 01:07.045.
            this.SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes, profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
            this.SendCallback("Synchronization is finished");

            var messages = new List<Tuple<string, int>>() 
            { 
                Tuple.Create("added to Gmail", mAddedNewToGmailItemsCount),
                Tuple.Create("added to Outlook", mAddedNewToOutlookItemsCount),
                Tuple.Create("updated", mUpdatedItemsCount)
            };
            // Only counts above zero appear, one per line. With 3 added to Gmail, 0 added to
            // Outlook and 2 updated, the tray shows two lines; when all are zero the message text
            // is empty.
            this.ShowTrayMessage(string.Join("\r\n", messages.Where(x => x.Item2 > 0).Select(x => GenerateItemsMessage(x.Item1, x.Item2))));
            this.ShowTrayMessage("Completed Contacts Sync");
        }

        /// <summary>
        /// Strips contact from the relation list of every item in collection, so that no other item
        /// can choose it as a partner later in the same pass.
        /// </summary>
        public static void RemoveContactFromRelations(List<GeneralContact> collection, GeneralContact contact)
        {
            foreach (var item in collection.Where(x => x.Relations.Contacts.Contains(contact)))
            {
                item.Relations.Contacts.Remove(contact);
            }
        }

        /// <summary>
        /// The process gmail contacts.
        /// </summary>
        /// <param name="outlookWrapper">
        /// The outlook wrapper.
        /// </param>
        /// <param name="gmailWrapper">
        /// The gmail wrapper.
        /// </param>
        /// <param name="gmailContactsList">
        /// The gmail contacts list.
        /// </param>
        /// <param name="outlookContactsList">
        /// The outlook contacts list.
        /// </param>
        /// <param name="contactsRelations">
        /// The contacts Relations.
        /// </param>
        private void ProcessGmailContacts(
            OutlookWrapper outlookWrapper,
            GmailWrapper gmailWrapper,
            List<GeneralContact> gmailContactsList,
            List<GeneralContact> outlookContactsList,
            AccountContactsRelations contactsRelations)
        {
            // The position starts at 1 so the progress text reads "1/N" up to "N/N".
            var gmailTotalCount = gmailContactsList.Count;
            var gmailCurrentCount = 1;

            // Merged Gmail contacts are collected here and sent in one batch after the loop.
            var updateGmailContactsList = new List<GeneralContact>();
            
            // Update Outlook
            foreach (var gmailContact in gmailContactsList.OrderByDescending(x => x.Relations.CompareInfo.ScoreByProperty))
            {
                // Among the related Outlook contacts, the one with the earliest LastModified is
                // chosen as the partner.
                var relatedContact = gmailContact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (relatedContact != null)
                {
                    // Both removals make the pairing exclusive: no other Outlook contact can still
                    // point to this Gmail contact, and no other Gmail contact can still point to
                    // the chosen Outlook contact.
                    RemoveContactFromRelations(outlookContactsList, gmailContact);
                    RemoveContactFromRelations(gmailContactsList, relatedContact);

                    // Equal contacts are not merged or counted, but their relation is still
                    // recorded below.
                    if (!gmailContact.Equals(relatedContact))
                    {
                        gmailContact.MergeWithContact(relatedContact);
                        if (MergeRulesManager.CanUpdateGoogle)
                        {
                            updateGmailContactsList.Add(gmailContact);
                        }

                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.UpdateContact(relatedContact);
                        }
                        this.mUpdatedItemsCount++;
                    }

                    // The pair is recorded in both cases and the Outlook contact is taken out of
                    // the list, so the Outlook pass does not see it again.
                    contactsRelations.AddUpdateRelation(relatedContact.ID, gmailContact.ID);
                    outlookContactsList.Remove(relatedContact);
                }
                else if (contactsRelations.OutlookToGmail.ContainsValue(gmailContact.ID) && MergeRulesManager.CanUpdateGoogle)
                {
                    this.mContactsListForDelete.Add(gmailContact);
                }
                else if (MergeRulesManager.CanUpdateOutlook)
                {
                    var outlookId = outlookWrapper.AddContact(gmailContact);
                    // The count goes up even if no ID comes back; the relation is stored only for
                    // a non-blank ID.
                    this.mAddedNewToOutlookItemsCount++;
                    if (!String.IsNullOrWhiteSpace(outlookId))
                    {
                        contactsRelations.AddUpdateRelation(outlookId, gmailContact.ID);
                    }
                }

                this.LogCurrentState(String.Format("Updating Gmail items {0}/{1}", gmailCurrentCount, gmailTotalCount));

                // A cancel returns before the batch update, so Gmail merges queued in this pass
                // are not sent.
                if (this.ActionCanceled())
                    return;

                gmailCurrentCount++;
            }

            if (updateGmailContactsList.Count > 0)
            {
                gmailWrapper.BatchUpdateContacts(updateGmailContactsList);
            }
        }

        private void ProcessOutlookContacts(
            OutlookWrapper outlookWrapper,
            GmailWrapper gmailWrapper,
            List<GeneralContact> gmailContactsList,
            List<GeneralContact> outlookContactsList,
            AccountContactsRelations contactsRelations)
        {
            // Updates and new Gmail contacts are collected and sent in batches after the loop.
            var updateGmailContactsList = new List<GeneralContact>();
            var addNewGmailContactsList = new List<GeneralContact>();

            var outlookTotalCount = outlookContactsList.Count;
            var outlookCurrentCount = 1;

            // Update Gmail
            foreach (var outlookContact in outlookContactsList.OrderBy(x => x.Relations.CompareInfo.ScoreByProperty))
            {
                var relatedContact = outlookContact.Relations.Contacts.OrderByDescending(x => x.LastModified).FirstOrDefault();
                if (relatedContact != null)
                {
                    // The same exclusive pairing as in the Gmail pass, with the roles of the two
                    // lists swapped.
                    RemoveContactFromRelations(outlookContactsList, relatedContact);
                    RemoveContactFromRelations(gmailContactsList, outlookContact);
                    if (!outlookContact.Equals(relatedContact))
                    {
                        // Here the Gmail side merges the Outlook contact; the merged Gmail contact
                        // is queued for the batch update and the Outlook contact is updated in
                        // place.
                        relatedContact.MergeWithContact(outlookContact);
                        if (MergeRulesManager.CanUpdateGoogle)
                        {
                            updateGmailContactsList.Add(relatedContact);
                        }

                        if (MergeRulesManager.CanUpdateOutlook)
                        {
                            outlookWrapper.UpdateContact(outlookContact);
                        }
                        this.mUpdatedItemsCount++;
                    }

                    // The relation is recorded whether or not the two contacts differed.
                    contactsRelations.AddUpdateRelation(outlookContact.ID, relatedContact.ID);
                }
                else if (contactsRelations.OutlookToGmail.ContainsKey(outlookContact.ID) && MergeRulesManager.CanUpdateOutlook)
                {
                    this.mContactsListForDelete.Add(outlookContact);
                }
                else if (MergeRulesManager.CanUpdateGoogle)
                {
                    // New Outlook contacts are only queued here. Their Gmail IDs do not exist
                    // until the batch add returns, so the relations are written later in
                    // ProcessNewGmailContacts.
                    addNewGmailContactsList.Add(outlookContact);
                    this.mAddedNewToGmailItemsCount++;
                }

                this.LogCurrentState(String.Format("Updating Outlook items {0}/{1}", outlookCurrentCount, outlookTotalCount));

                // As in the Gmail pass, a cancel skips the batch update and the batch add.
                if (this.ActionCanceled())
                    return;

                outlookCurrentCount++;
            }

            if (updateGmailContactsList.Count > 0)
            {
                gmailWrapper.BatchUpdateContacts(updateGmailContactsList);
            }

            if (addNewGmailContactsList.Count > 0)
            {
                // The list the batch add returns, and not the queued Outlook list, is paired back
                // to the Outlook contacts to learn the new Gmail IDs.
                ProcessNewGmailContacts(gmailWrapper.BatchAddContacts(addNewGmailContactsList), addNewGmailContactsList, contactsRelations, gmailWrapper);
            }
        }

        private void ProcessNewGmailContacts(
            List<GeneralContact> gmailContactsList,
            List<GeneralContact> outlookContactsList,
            AccountContactsRelations contactsRelations,
            GmailWrapper gmailWrapper)
        {
            // The counter is replaced with the number of contacts the batch add returned. For
            // example, 5 queued contacts of which 4 come back give a count of 4.
            this.mAddedNewToGmailItemsCount = gmailContactsList.Count;

            // Relates the new Gmail contacts to the Outlook contacts they were created from, so
            // that each new Gmail ID can be matched to its Outlook ID.
            GeneralContact.AddRelations(gmailContactsList, outlookContactsList, false);

            foreach (var gmailContact in gmailContactsList)
            {
                // The related Outlook contact with the earliest LastModified is taken as the
                // source of each new Gmail contact.
                var outlookContact = gmailContact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (outlookContact != null)
                {
                    // A picture is copied from the Outlook source and uploaded separately after
                    // the contact has been created.
                    if (outlookContact.Picture != null)
                    {
                        gmailContact.Picture = outlookContact.Picture;
                        gmailWrapper.AddPictureForNewGmailAccount(gmailContact);
                    }
                    contactsRelations.AddUpdateRelation(outlookContact.ID, gmailContact.ID);
                    // A paired Outlook contact is removed so that the second loop only sees the
                    // ones left unpaired.
                    outlookContactsList.Remove(outlookContact);
                }
            }

            // An Outlook contact that no Gmail contact claimed still gets a relation if its own
            // relation list names a Gmail contact.
            foreach (var outlookContact in outlookContactsList)
            {
                var gmailContact = outlookContact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (gmailContact != null)
                {
                    contactsRelations.AddUpdateRelation(outlookContact.ID, gmailContact.ID);
                }
            }
        }

        /// <summary>
        /// Delete contacts from gmail and outlook.
        /// </summary>
        /// <param name="outlookWrapper">
        /// The outlook Wrapper.
        /// </param>
        /// <param name="gmailWrapper">
        /// The gmail Wrapper.
        /// </param>
        /// <param name="contactsRelations">
        /// The contacts Relations.
        /// </param>
        private void DeleteContacts(List<GeneralContact> contacts, OutlookWrapper outlookWrapper, GmailWrapper gmailWrapper, AccountContactsRelations contactsRelations)
        {
            // Contacts are split by type. Gmail contacts are deleted in one batch after the loop,
            // and Outlook contacts are deleted one at a time inside it.
            var gmailToDelete = new List<GeneralContact>();
            var gmailContactsIdToDelete = new List<string>();
            var outlookContactsIdToDelete = new List<string>();

            foreach (var contact in contacts)
            {
                if (contact.Type == ContactType.Gmail)
                {
                    gmailToDelete.Add(contact);
                    gmailContactsIdToDelete.Add(contact.ID);
                }
                else
                {
                    outlookWrapper.DeleteContact(contact);
                    outlookContactsIdToDelete.Add(contact.ID);
                }
            }

            if (gmailToDelete.Count > 0)
            {
                gmailWrapper.BatchDeleteContacts(gmailToDelete);
            }

            // remove contact relations
            contactsRelations.RemoveRelationsByGmailId(gmailContactsIdToDelete);
            contactsRelations.RemoveRelationsByOutlookId(outlookContactsIdToDelete);
            this.SendCallback("deleted from Gmail", gmailContactsIdToDelete.Count);
            this.SendCallback("deleted from Outlook", outlookContactsIdToDelete.Count);
        }

        /// <summary>
        /// Pushes one Outlook contact to Gmail by running the Outlook pass on a one-item list.
        /// These wrappers get no logging or callback delegates.
        /// </summary>
        public void AddContactToGmail(string outlookContactId, GmailAccount account, SyncSettings settings)
        {
            this.LogCurrentState("Current folder:" + account.FolderName);

            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            var outlookWrapper = new OutlookWrapper(settings, account.Folder);
            var contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);

            // The raw Outlook item is wrapped in a GeneralContact with the folder's old picture
            // hashes before the COM object is released.
            var outlookContactItem = outlookWrapper.GetContactById(outlookContactId);
            GeneralContact outlookContact = null;
            if (outlookContactItem != null)
            {
                outlookContact = new GeneralContact(outlookContactItem)
                {
                    PicturesOldHash = outlookWrapper.PictureHashes
                };
            }
            OutlookWrapper.ReleaseComObject(outlookContactItem);

            if (outlookContact != null)
            {
                MergeRulesManager.ConflictResolutionType = settings.ConflictType;
                MergeRulesManager.SourceType = settings.SourceType;
                MergeRulesManager.SyncPictures = settings.SyncPictures;
                MergeRulesManager.SyncCategories = settings.SyncCategories;

                // Removing any stored relation for this ID first means the Outlook pass cannot
                // treat the contact as a lost pair and queue it for deletion; if it has no related
                // contact, it goes to the add branch, provided Google may be changed.
                contactsRelations.RemoveRelationsByOutlookId(new List<string>() { outlookContactId });
                ProcessOutlookContacts(outlookWrapper, gmailWrapper, new List<GeneralContact>(), new List<GeneralContact>() { outlookContact }, contactsRelations);

                OutlookWrapper.ReleaseComObject(outlookContact);

                if (MergeRulesManager.CanUpdateGoogle)
                {
                    this.SendCallback(string.Format("Update for Gmail account(\"{0}\") and Outlook folder(\"{1}\")", account.Username, account.FolderName));

                    // This cancel check comes after the contact has been processed, so it only
                    // suppresses the messages.
                    if (this.ActionCanceled())
                        return;

                    this.SendCallback(string.Format("Contact \"{0}\" is added", outlookContact.DisplayName));
                    this.ShowTrayMessage(string.Format("Contact \"{0}\" is added", outlookContact.DisplayName));
                }
            }
        }

        /// <summary>
        /// Runs the queued deletions. Without a prompt, the whole queue is used and the stored
        /// DeleteDialogResult decides whether they run.
        /// </summary>
        private void DeleteSelectedContacts(OutlookWrapper outlookWrapper, GmailWrapper gmailWrapper, AccountContactsRelations contactsRelations)
        {
            if (this.mContactsListForDelete.Count > 0)
            {
                var toDelete = this.mContactsListForDelete;
                if (ShowDeleteDialog)
                {
                    // The prompt's choices persist in the two properties: for example, pressing OK
                    // with "show again" cleared makes later calls delete their whole queue without
                    // asking.
                    var deletePrompt = new DeleteItemsPrompt(this.mContactsListForDelete);
                    deletePrompt.ShowDialog();
                    this.ShowDeleteDialog = deletePrompt.ShowAgain;
                    this.DeleteDialogResult = deletePrompt.DialogResult == System.Windows.Forms.DialogResult.OK;
                    toDelete = deletePrompt.GetSelectedItems<GeneralContact>();
                }

                if (this.DeleteDialogResult)
                {
                    this.DeleteContacts(toDelete, outlookWrapper, gmailWrapper, contactsRelations);
                }
            }
        }

        /// <summary>
        /// Offers the group candidates that CleanupGroups returns when given null, and passes the
        /// selected ones back to CleanupGroups to remove them.
        /// </summary>
        private void CleaningUpGoogleGroups(GmailWrapper gmailWrapper)
        {
            var emptyGmailGroups = gmailWrapper.CleanupGroups(null);
            var selectedGroups = new List<KeyValuePair<string, GmailWrapper.GroupCandidate>>();
            var groupsToRemove = new Dictionary<string, GmailWrapper.GroupCandidate>();

            if (emptyGmailGroups.Count > 0)
            {
                var deletePrompt = new DeleteItemsPrompt(emptyGmailGroups);
                deletePrompt.ShowDialog();
                this.ShowDeleteDialog = deletePrompt.ShowAgain;
                this.DeleteDialogResult = deletePrompt.DialogResult == System.Windows.Forms.DialogResult.OK;
                selectedGroups = deletePrompt.GetSelectedItems<KeyValuePair<string, GmailWrapper.GroupCandidate>>();
                foreach (var item in selectedGroups)
                {
                    // Dictionary.Add throws if two selected entries share a key.
                    groupsToRemove.Add(item.Key, item.Value);
                }
            }
            
            // With no candidates, the dictionary stays empty and nothing is removed, whatever
            // DeleteDialogResult holds from an earlier prompt.
            if (this.DeleteDialogResult
                && groupsToRemove.Count > 0)
            {
                gmailWrapper.CleanupGroups(groupsToRemove);
            }
        }

        /// <summary>
        /// Deletes the Gmail partners of the given Outlook contacts by mapping each Outlook ID
        /// through the stored relations, skipping IDs that have no entry or map to a blank Gmail
        /// ID.
        /// </summary>
        public void DeleteContactsFromGmail(List<string> outlookContactsIds, GmailAccount account, SyncSettings settings)
        {
            this.LogCurrentState("Current folder:" + account.FolderName);

            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            var outlookWrapper = new OutlookWrapper(settings, account.Folder);
            var contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);

            var items = gmailWrapper.BatchRetrieveContacts(outlookContactsIds
                .Where(x => contactsRelations.OutlookToGmail.ContainsKey(x))
                .Select(x => contactsRelations.OutlookToGmail[x])
                .Where(x => !String.IsNullOrWhiteSpace(x)));

            MergeRulesManager.ConflictResolutionType = settings.ConflictType;
            MergeRulesManager.SourceType = settings.SourceType;
            MergeRulesManager.SyncPictures = settings.SyncPictures;
            MergeRulesManager.SyncCategories = settings.SyncCategories;
            // The queue is cleared so that deletions left over from an earlier call on this
            // instance are not carried into this one.
            mContactsListForDelete.Clear();
            // With an empty Outlook list, a retrieved contact without related contacts has its ID
            // among the relation values, so it is queued for deletion when Google may be changed;
            // otherwise it falls to the add-to-Outlook branch when Outlook may be changed.
            ProcessGmailContacts(outlookWrapper, gmailWrapper, items, new List<GeneralContact>(), contactsRelations);

            DeleteSelectedContacts(outlookWrapper, gmailWrapper, contactsRelations);
        }

        /// <summary>
        /// Re-syncs one existing pair. It does nothing unless the Outlook ID has a stored Gmail
        /// partner and both items can be loaded.
        /// </summary>
        public void UpdateContact(string outlookContactId, GmailAccount account, SyncSettings settings)
        {
            this.LogCurrentState("Current folder:" + account.FolderName);

            var gmailWrapper = new GmailWrapper(account.Username, account.Password, settings);
            var outlookWrapper = new OutlookWrapper(settings, account.Folder);
            var contactsRelations = AccountContactsRelations.Get(settings.SettingsFolderPath, account);

            if (contactsRelations.OutlookToGmail.ContainsKey(outlookContactId))
            {
                var gmailContactItem = gmailWrapper.GetContactById(contactsRelations.OutlookToGmail[outlookContactId]);
                var outlookContactItem = outlookWrapper.GetContactById(outlookContactId);

                GeneralContact outlookContact = null;
                if (outlookContactItem != null)
                {
                    outlookContact = new GeneralContact(outlookContactItem)
                    {
                        PicturesOldHash = outlookWrapper.PictureHashes
                    };
                }
                OutlookWrapper.ReleaseComObject(outlookContactItem);

                if (gmailContactItem != null
                   && outlookContact != null)
                {
                    // The Gmail contact is built with no picture stream loader and with the
                    // wrapper's group lookup for its groups.
                    var gmailContact = new GeneralContact(gmailContactItem, (Func<Uri, System.IO.Stream>)null, gmailWrapper.GetGroup)
                    {
                        PicturesOldHash = gmailWrapper.PictureHashes
                    };

                    MergeRulesManager.ConflictResolutionType = settings.ConflictType;
                    MergeRulesManager.SourceType = settings.SourceType;
                    MergeRulesManager.SyncPictures = settings.SyncPictures;
                    MergeRulesManager.SyncCategories = settings.SyncCategories;

                    var gmailContactsList = new List<GeneralContact>() { gmailContact };
                    var outlookContactsList = new List<GeneralContact>() { outlookContact };

                    // Add relations for all items
                    GeneralContact.AddRelations(gmailContactsList, outlookContactsList, true);

                    // Relating the two one-item lists and running the Gmail pass merges the pair
                    // by the current rules and writes back whichever sides may be updated.
                    ProcessGmailContacts(outlookWrapper, gmailWrapper, gmailContactsList, outlookContactsList, contactsRelations);

                    if (MergeRulesManager.CanUpdateGoogle)
                    {
                        this.SendCallback(string.Format("Update for Gmail account(\"{0}\") and Outlook folder(\"{1}\")", account.Username, account.FolderName));

                        // As in AddContactToGmail, a cancel here only skips the messages, because
                        // the update has already run.
                        if (this.ActionCanceled())
                            return;

                        this.SendCallback(string.Format("Contact \"{0}\" is updated", gmailContact.DisplayName));
                        this.ShowTrayMessage(string.Format("Contact \"{0}\" is updated", gmailContact.DisplayName));
                    }
                }
            }
        }
    }
}
