/*
 * Exports Outlook contacts to a zip of vCard files and imports such a zip back into Outlook.
 * Export saves each contact as a temporary .vcf and zips the collected files. Import unzips into a
 * temp folder and turns each file into a GeneralContact by briefly saving it as an Outlook item.
 * It then pairs the imported contacts with existing Outlook contacts through
 * GeneralContact.AddRelations, merges each pair into Outlook and adds the unpaired ones as new
 * contacts. Progress goes through LogCurrentState and SetCompletness, and a summary through
 * SendCallback. ActionCanceled is shared with the wrapper and checked after each item.
 */
using OutlookGmailSync.Core;
using OutlookGmailSync.Wrappers;
using Shared.Constants;
using Shared.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OutlookGmailSync.Managers
{
    public partial class BackupRestoreManager : Logger
    {
        OutlookWrapper mOutlookWrapper;

        public Func<bool> ActionCanceled { get; set; }

        public BackupRestoreManager(OutlookWrapper wrapper)
        {
            this.mOutlookWrapper = wrapper;
            // The default never cancels. The wrapper's own state messages are routed into this
            // logger.
            ActionCanceled = () => { return false; };
            mOutlookWrapper.LogCurrentStateAction = LogCurrentStateAction;
        }

        public void ImportContacts(string fileName)
        {
            // With no wrapper, both import and export do nothing at all.
            if (mOutlookWrapper != null)
            {
                var profiler = new Profiler();
                SendCallback(string.Format("Import from \"{0}\"", fileName));

                mOutlookWrapper.ActionCanceled = ActionCanceled;
                var folderName = "ImportContacts";

                // The folder is cleaned first so leftover files from an earlier run are not
                // imported.
                LogCurrentState(0, "Cleaning temp folder");
                //clean folder from last import
                FileManager.CleanTempFolder(folderName);

                ZipManager.ExtractTo(fileName, FileManager.GetTempFolder(folderName));
                // Completeness steps are 10 after unzipping, 30 after reading files, 50 after
                // loading Outlook, 70 after merging, 95 for cleanup and 100 at the end.
                SetCompletness(10);
                var files = FileManager.GetFolderFilesList(FileManager.GetTempFolder(folderName));
                var currentidx = 1;
                var allImportedContacts = new List<GeneralContact>();
                foreach (var file in files)
                {
                    var newContact = mOutlookWrapper.GetContact(file);
                    if (newContact != null)
                    {
                        // The item is saved, turned into a GeneralContact and then deleted, so it
                        // lives in Outlook only long enough to be read. The object initializer
                        // takes the wrapper's PictureHashes after the constructor has run.
                        newContact.Save();
                        allImportedContacts.Add(new GeneralContact(newContact) { PicturesOldHash = mOutlookWrapper.PictureHashes });
                        newContact.Delete();
                    }

                    OutlookWrapper.ReleaseComObject(newContact);
                    LogCurrentState(string.Format("Importing contacts {0}/{1}", currentidx, files.Count));
                    // Returning on cancel skips the final cleanup and summary. Leftover temp files
                    // are cleared at the start of the next import.
                    if (ActionCanceled.Invoke()) return;
                    currentidx++;
                }
                SetCompletness(30);

                var allOutlookContacts = mOutlookWrapper.GetAllContacts();
                SetCompletness(50);

                GeneralContact.AddRelations(allOutlookContacts, allImportedContacts, false);

                currentidx = 1;
                var updated = 0;
                // Higher-scoring contacts pick first. Among a contact's candidates, the one with
                // the oldest LastModified is chosen.
                foreach (var outlookContact in allOutlookContacts.OrderByDescending(x => x.Relations.CompareInfo.ScoreByProperty))
                {
                    var similarContact = outlookContact.Relations.Contacts.OrderBy(x => x.LastModified).FirstOrDefault();
                    if (similarContact != null)
                    {
                        // Both contacts of the pair are taken out of the opposite list's relations
                        // before merging.
                        SyncContactsManager.RemoveContactFromRelations(allImportedContacts, outlookContact);
                        SyncContactsManager.RemoveContactFromRelations(allOutlookContacts, similarContact);

                        if (!outlookContact.Equals(similarContact))
                        {
                            // Imported only during the merge, where the backup's card is the
                            // Outlook side: a restore sets no merge rules, and their default
                            // (SourceType Outlook) lets that side win.
                            similarContact.Type = ContactType.Imported;
                            similarContact.MergeWithContact(outlookContact);
                            similarContact.Type = ContactType.Outlook;

                            // Only pairs that differ are written back to Outlook and counted as
                            // updated. Equal pairs are just dropped from the import list.
                            mOutlookWrapper.UpdateContact(outlookContact);
                            updated++;
                        }

                        // Every paired imported contact is removed, so the next loop adds only
                        // contacts that found no match.
                        allImportedContacts.Remove(similarContact);
                    }

                    LogCurrentState(string.Format("Updating Outlook items {0}/{1}", currentidx, allOutlookContacts.Count));
                    if (ActionCanceled.Invoke()) return;
                    currentidx++;
                }
                SetCompletness(70);

                var added = 0;
                foreach(var restContact in allImportedContacts)
                {
                    mOutlookWrapper.AddContact(restContact);
                    added++;

                    LogCurrentState(string.Format("Adding Outlook items {0}/{1}", added, allImportedContacts.Count));
                    if (ActionCanceled.Invoke()) return;
                }

                LogCurrentState(95, "Cleaning temp folder");
                //clean folder for next import / export
                FileManager.CleanTempFolder(folderName);

                SetCompletness(100);

                SendCallback("added to Outlook", added);
                SendCallback("updated", updated);
                // GetElapsed is read for each part. For example, 1 minute 5.042 seconds prints as
                // "Total time 01:05.042".
                SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes, profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
                SendCallback("Import is finished");
            }
        }

        public void ExportContacts(string fileName)
        {
            if (mOutlookWrapper != null)
            {
                var profiler = new Profiler();
                SendCallback(string.Format("Export to \"{0}\"", fileName));

                // The wrapper gets the same cancel delegate, so it can stop partway through
                // DoActionForAllContacts.
                mOutlookWrapper.ActionCanceled = ActionCanceled;

                LogCurrentState(0, "Cleaning temp folder");
                var folderName = "ExportContacts";
                FileManager.CleanTempFolder(folderName);

                var contactsFiles = new List<string>();
                var totalAdded = 0;
                mOutlookWrapper.DoActionForAllContacts((contact, currentIdx, totalCount) =>
                {
                    // Each contact gets its own temp name, so files cannot overwrite each other
                    // before zipping.
                    var exportFileName = FileManager.GetTempFileName(folderName) + ".vcf";
                    contact.SaveAs(exportFileName, Microsoft.Office.Interop.Outlook.OlSaveAsType.olVCard);
                    contactsFiles.Add(exportFileName);

                    totalAdded++;

                    // Export fills the range 0 to 90. For example, contact 30 of 60 gives 90*30/60
                    // = 45.
                    LogCurrentState(90 * currentIdx / totalCount, string.Format("Exporting Outlook contacts {0}/{1}", currentIdx, totalCount));
                    ActionCanceled();
                });

                LogCurrentState(90, "Zipping files");
                // Only the files collected in this run are zipped.
                ZipManager.CreateZip(fileName, contactsFiles); 

                LogCurrentState(95, "Cleaning temp folder");
                FileManager.CleanTempFolder(folderName);

                SetCompletness(100);

                SendCallback("exported", totalAdded);
                SendCallback(string.Format("Total time {0:D2}:{1:D2}.{2:D3}", profiler.GetElapsed().Minutes, profiler.GetElapsed().Seconds, profiler.GetElapsed().Milliseconds));
                SendCallback("Export is finished");
            }
        }
    }
}
