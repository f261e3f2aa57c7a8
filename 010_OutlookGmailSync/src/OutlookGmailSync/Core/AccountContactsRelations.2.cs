/*
 * Keeps one account's map from Outlook contact IDs to Gmail contact IDs and persists it through
 * the base class's file load and save methods. Initialize gives the base class delegates that
 * expose the map for serialization and restore it afterwards, so it has to run before
 * LoadFromFile. Each add or update, and each non-empty removal, saves at once. Get hands out one
 * shared instance per derived file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Core;
using System.IO;

namespace OutlookGmailSync.Core
{
    public class AccountContactsRelations: BinarySerializableObject
    {
        /// <summary>
        /// Cache keyed by the derived file name rather than the full path, so once a name is
        /// cached, the settings folder passed on later calls is ignored.
        /// </summary>
        private static Dictionary<string, AccountContactsRelations> mContactsRelations = new Dictionary<string, AccountContactsRelations>();

        public Dictionary<string, string> OutlookToGmail { get; set; }
        
        public AccountContactsRelations()
        {
            Initialize();
        }

        public AccountContactsRelations(string accountDataFilePath)
        {
            // Initialize resets filePath to empty, so the path is assigned after it and before
            // loading.
            Initialize();
            filePath = accountDataFilePath;
            LoadFromFile();
        }

        private void Initialize()
        {
            OutlookToGmail = new Dictionary<string, string>();
            filePath = string.Empty;
            GetObjectForSerialization = () =>
                OutlookToGmail;
            SetObjectAfterDeserialization = (obj) =>
            {
                // Anything other than a string-to-string dictionary, null included, leaves an
                // empty map.
                OutlookToGmail = obj as Dictionary<string, string>;
                if (OutlookToGmail == null)
                {
                    OutlookToGmail = new Dictionary<string, string>();
                }
            };
        }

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
            // Every Outlook key whose Gmail ID is in the list is removed, including several keys
            // that share one Gmail ID.
            RemoveRelationsByOutlookId(OutlookToGmail.Where(x => gmailIds.Contains(x.Value)).Select(x => x.Key).ToList());
        }

        public void RemoveRelationsByOutlookId(List<string> outlookKeys)
        {
            if (outlookKeys.Count == 0) return;
            foreach (var key in outlookKeys)
            {
                OutlookToGmail.Remove(key);
            }
            SaveToFile();
        }

        public static AccountContactsRelations Get(string settingsFolderPath, GmailAccount account)
        {
            var indexOfDeliveter = account.Username.IndexOf('@');
            // Example: folder path A\B and a username whose part before '@' is abc give A_Babc; a
            // username with no '@' is used whole.
            var fileName = account.FolderPath.Replace("\\","_") +(indexOfDeliveter >= 0 ? account.Username.Substring(0, indexOfDeliveter) : account.Username);
            if (!mContactsRelations.ContainsKey(fileName))
            {
                mContactsRelations.Add(fileName, new AccountContactsRelations(Path.Combine(settingsFolderPath, fileName + ".dat")));
            }
            return mContactsRelations[fileName];
        }
    }
}
