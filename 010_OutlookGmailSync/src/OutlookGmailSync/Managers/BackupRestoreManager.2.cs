/*
 * Imports contacts into Outlook from a zip of contact files and exports all Outlook contacts to
 * such a zip, reporting progress and totals through the Logger base class. Each operation works in
 * its own temp folder, cleaned before and after, and passes the ActionCanceled delegate to the
 * Outlook wrapper. Import relates the imported contacts to existing ones, merges each differing
 * match into its Outlook contact, and adds the unmatched rest as new contacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Wrappers;
using OutlookGmailSync.Core;
using Shared.Managers;

namespace OutlookGmailSync.Managers
{
    public class BackupRestoreManager : Logger
    {
        private OutlookWrapper mOutlookWrapper;

        public Func<bool> ActionCanceled { get; set; }

        public BackupRestoreManager(OutlookWrapper wrapper)
        {
            mOutlookWrapper = wrapper;
            // By default nothing cancels; callers replace the delegate to stop a long run between
            // items.
            ActionCanceled = () => false;
            mOutlookWrapper.LogCurrentStateAction = LogCurrentStateAction;
        }

        public void ImportContacts(string fileName)
        {
            if (mOutlookWrapper == null) return;
            var profiler = new Profiler();
            SendCallback(string.Format("Import from \"{0}\"", fileName));
            mOutlookWrapper.ActionCanceled = ActionCanceled;
            const string folderName = "ImportContacts";
            LogCurrentState(0, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);
            ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
            // Import progress moves to 10 after extraction, 30 after reading files, 50 after
            // loading Outlook contacts and 70 after updates.
            SetCompletness(10);

            var files = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));
            int currentIdx = 1;
            var toBeAdded = new List<GeneralContact>();
            foreach (string file in files)
            {
                // Files the wrapper cannot read as contacts give null and are skipped; the release
                // call runs in either case.
                var contact = mOutlookWrapper.GetContact(file);
                if (contact != null)
                {
                    toBeAdded.Add(new GeneralContact(contact));
                }
                OutlookWrapper.ReleaseComObject(contact);
                LogCurrentState(string.Format("Importing contacts {0}/{1}", currentIdx, files.Count));
                // A cancel returns at once, so the temp folder is not cleaned and no totals are
                // reported.
                if (ActionCanceled()) return;
                currentIdx++;
            }
            SetCompletness(30);

            var existingContacts = mOutlookWrapper.GetAllContacts();
            SetCompletness(50);
            // Fills each existing contact's Relations with matching imported contacts, which the
            // loop below reads.
            GeneralContact.AddRelations(existingContacts, toBeAdded, false);
            currentIdx = 1;
            int totalUpdated = 0;
            foreach (var outlookContact in existingContacts)
            {
                // When several imported contacts match, the one with the earliest LastModified is
                // chosen; with no match, the Outlook contact is left as it is.
                var importContact = outlookContact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                if (importContact != null)
                {
                    // Only differing contacts are merged and saved; an equal match counts as
                    // neither updated nor added.
                    if (!outlookContact.Equals(importContact))
                    {
                        importContact.MergeWithContact(outlookContact);
                        // The Outlook contact passed to the merge is the one saved.
                        mOutlookWrapper.UpdateContact(outlookContact);
                        totalUpdated++;
                    }
                    // Removing the match stops it from also being added as a new contact below. An
                    // imported contact that matches two Outlook contacts can be merged into both.
                    toBeAdded.Remove(importContact);
                }
                LogCurrentState(string.Format("Updating Outlook items {0}/{1}", currentIdx,
                    existingContacts.Count));
                if (ActionCanceled()) return;
                currentIdx++;
            }
            SetCompletness(70);

            int totalAdded = 0;
            foreach (var contact in toBeAdded)
            {
                mOutlookWrapper.AddContact(contact);
                totalAdded++;
                // The total stays the full list count, so progress reads like 3/5 while adding the
                // third of five.
                LogCurrentState(string.Format("Adding Outlook items {0}/{1}", totalAdded, toBeAdded.Count));
                if (ActionCanceled()) return;
            }

            LogCurrentState(95, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);

            SetCompletness(100);
            SendCallback("added to Outlook", totalAdded);
            SendCallback("updated", totalUpdated);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds,
                profiler.GetElapsed().Milliseconds));
            SendCallback("Import is finished");
        }

        public void ExportContacts(string fileName)
        {
            if (mOutlookWrapper == null) return;
            var profiler = new Profiler();
            SendCallback(string.Format("Export to \"{0}\"", fileName));
            mOutlookWrapper.ActionCanceled = ActionCanceled;
            LogCurrentState(0, "Cleaning temp folder");
            string folderName = "ExportContacts";
            FileManager.CleanTempFolder(folderName);
            var contactsFiles = new List<string>();
            int totalAdded = 0;
            mOutlookWrapper.DoActionForAllContacts((contact, currentIdx, totalCount) =>
                    {
                        // Each contact is saved as its own vCard under a fresh temp name. Progress
                        // scales to 0–90 percent with integer division, so contact 5 of 10 reports
                        // 45.
                        var file = FileManager.GetTempFileName(folderName) + ".vcf";
                        contact.SaveAs(file, Microsoft.Office.Interop.Outlook.OlSaveAsType.olVCard);
                        contactsFiles.Add(file);
                        totalAdded++;
                        LogCurrentState(90 * currentIdx / totalCount,
                            string.Format("Exporting Outlook contacts {0}/{1}", currentIdx, totalCount));
                        ActionCanceled();
                    }
                );

            // The zip is built from the list of saved vCard paths, and the temp copies are cleaned
            // afterwards.
            LogCurrentState(90, "Zipping files");
            ZipManager.CreateZip(fileName, contactsFiles);

            LogCurrentState(95, "Cleaning temp folder");
            FileManager.CleanTempFolder(folderName);

            SetCompletness(100);
            SendCallback("exported", totalAdded);
            SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes,
                profiler.GetElapsed().Seconds,
                profiler.GetElapsed().Milliseconds));
            SendCallback("Export is finished");
        }

    }
}
