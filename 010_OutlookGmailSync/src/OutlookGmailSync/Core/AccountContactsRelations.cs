/*
 * Keeps a saved map from Outlook contact IDs to Gmail contact IDs for one account. Get builds a
 * key from the account's folder path and username and caches one instance per key, so every caller
 * using the same account shares one dictionary. The constructor loads the file, and each add,
 * update or remove writes the whole map back through SaveToFile. Removing by Gmail ID first
 * collects the Outlook keys that point to those IDs, then hands them to removal by Outlook key.
 */
using Shared.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OutlookGmailSync.Core
{
    public class AccountContactsRelations : BinarySerializableObject
    {
        public Dictionary<string, string> OutlookToGmail { get; set; }

        public AccountContactsRelations()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs first so the serialization delegates exist and filePath is set before
        /// LoadFromFile reads the file.
        /// </summary>
        public AccountContactsRelations(string accountDataFilePath)
        {
            Initialize();

            this.filePath = accountDataFilePath;
            LoadFromFile();
        }

        private void Initialize()
        {
            this.OutlookToGmail = new Dictionary<string, string>();
            this.filePath = string.Empty;
            // The getter hands out the dictionary for saving. The setter takes back what was
            // loaded and replaces a null result with an empty map, so later calls never see a null
            // dictionary.
            this.GetObjectForSerialization = () =>
            {
                return this.OutlookToGmail;
            };
            this.SetObjectAfterDeserialization = (obj) =>
            {
                this.OutlookToGmail = (Dictionary<string, string>)obj;

                if (this.OutlookToGmail == null)
                    this.OutlookToGmail = new Dictionary<string, string>();
            };
        }

        /// <summary>
        /// An existing key is overwritten rather than passed to Add, which would throw on a
        /// duplicate key. The file is saved after every single change.
        /// </summary>
        public void AddUpdateRelation(string outlookId, string gmailId)
        {
            if (OutlookToGmail.ContainsKey(outlookId))
            {
                OutlookToGmail[outlookId] = gmailId;
            }
            else
            {
                OutlookToGmail.Add(outlookId, gmailId);
            }

            SaveToFile();
        }

        public void RemoveRelationsByGmailId(List<string> gmailIds)
        {
            // Several Outlook keys can point to the same Gmail ID, and all of them are collected.
            // ToList gathers the keys before removal starts, because removing entries while the
            // dictionary is being enumerated would throw.
            var outlookIds = OutlookToGmail.Where(x => gmailIds.Contains(x.Value))
                                           .Select(x => x.Key)
                                           .ToList();

            RemoveRelationsByOutlookId(outlookIds);
        }

        public void RemoveRelationsByOutlookId(List<string> outlookKeys)
        {
            // When the list is empty, nothing changes and the file write is skipped. This also
            // happens when no Gmail ID matched.
            if (outlookKeys.Count == 0)
                return;

            foreach (var key in outlookKeys)
            {
                OutlookToGmail.Remove(key);
            }

            SaveToFile();
        }

        static Dictionary<string, AccountContactsRelations> mContactsRelations = new Dictionary<string, AccountContactsRelations>();
        public static AccountContactsRelations Get(string settingsFolderPath, GmailAccount account)
        {
            var accInd = account.Username.IndexOf('@');
            var key = account.FolderPath.Replace("\\", "_") + (accInd >= 0 ? account.Username.Substring(0, accInd) : account.Username);
            AccountContactsRelations result = null;
            // The lock makes the check-then-add on the shared cache atomic across threads. The
            // first caller for a key creates the instance and loads its file.
            lock (mContactsRelations)
            {
                if (!mContactsRelations.ContainsKey(key))
                {
                    mContactsRelations.Add(key, new AccountContactsRelations(Path.Combine(settingsFolderPath, key + ".dat")));
                }

                result = mContactsRelations[key];
            }

            return result;
        }

    }
}
