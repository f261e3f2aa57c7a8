/*
 * Keeps a saved map from Outlook calendar item IDs to Google item IDs for one pair of synced
 * calendars. Get hashes a key built from the account username and both calendar IDs, and caches
 * one instance per hash. That instance loads and saves its own file under a "Calendar" subfolder.
 * Every add, update or remove writes the whole map back through SaveToFile.
 */
using Shared.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OutlookGmailSync.Managers
{
    public class CalendarRelations : BinarySerializableObject
    {
        public Dictionary<string, string> OutlookToGoogle { get; set; }

        public CalendarRelations()
        {
            Initialize();
        }

        public CalendarRelations(string accountDataFilePath)
        {
            Initialize();

            // Initialize runs first so the delegates exist and filePath is set before LoadFromFile
            // reads the file.
            this.filePath = accountDataFilePath;
            LoadFromFile();
        }

        private void Initialize()
        {
            this.OutlookToGoogle = new Dictionary<string, string>();
            this.filePath = string.Empty;
            this.GetObjectForSerialization = () =>
            {
                return this.OutlookToGoogle;
            };
            this.SetObjectAfterDeserialization = (obj) =>
            {
                // A null result from loading is replaced with an empty map, so later calls never
                // see null.
                this.OutlookToGoogle = (Dictionary<string, string>)obj;

                if (this.OutlookToGoogle == null)
                    this.OutlookToGoogle = new Dictionary<string, string>();
            };
        }

        public void AddUpdateRelation(string outlookId, string gmailId)
        {
            // An existing key is overwritten rather than passed to Add. The file is saved after
            // every change.
            if (OutlookToGoogle.ContainsKey(outlookId))
            {
                OutlookToGoogle[outlookId] = gmailId;
            }
            else
            {
                OutlookToGoogle.Add(outlookId, gmailId);
            }

            SaveToFile();
        }

        public void RemoveRelationsByGoogleId(IEnumerable<string> gmailIds)
        {
            // Checks each entry's value against gmailIds. ToList gathers the matching keys before
            // any are removed from the dictionary.
            var outlookIds = OutlookToGoogle.Where(x => gmailIds.Contains(x.Value))
                                           .Select(x => x.Key)
                                           .ToList();

            RemoveRelationsByOutlookId(outlookIds);
        }

        public void RemoveRelationsByOutlookId(IEnumerable<string> outlookKeys)
        {
            // Empty input changes nothing and skips the file write.
            if (outlookKeys.Count() == 0)
                return;

            foreach (var key in outlookKeys)
            {
                OutlookToGoogle.Remove(key);
            }

            SaveToFile();
        }

        static Dictionary<string, CalendarRelations> mCalendarsRelations = new Dictionary<string, CalendarRelations>();
        public static CalendarRelations Get(string settingsFolderPath, string relationsKey)
        {
            // The hash of the raw key is used both as the cache key and as the file name, so
            // characters such as '@' in the username never reach the path.
            relationsKey = Utility.CreateSHAHash(relationsKey);

            var calendarsFolder = Path.Combine(settingsFolderPath, "Calendar");
            // The "Calendar" subfolder is created on first use.
            if (!Directory.Exists(calendarsFolder))
            {
                Directory.CreateDirectory(calendarsFolder);
            }

            if (!mCalendarsRelations.ContainsKey(relationsKey))
            {
                mCalendarsRelations.Add(relationsKey, new CalendarRelations(Path.Combine(calendarsFolder, relationsKey + ".dat")));
            }

            return mCalendarsRelations[relationsKey];
        }

        public static CalendarRelations Get(string settingsFolderPath, GmailAccount account, CalendarSyncRelation relation)
        {
            var relationsKey = account.Username + ((CalendarInfo)relation.OutlookCalendar).Id + ((CalendarInfo)relation.GoogleCalendar).Id;
            
            return Get(settingsFolderPath, relationsKey);
        }

    }
}
