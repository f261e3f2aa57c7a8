/*
 * Keeps a persisted map from Outlook item ids to Google item ids for one synced pair of calendars.
 * The map is written to its own file under the settings folder. Instances are cached in a static
 * dictionary keyed by a hash, so every caller asking for the same key shares one object. Each
 * change is saved to disk straight away through the serialization hooks of the base class.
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
        /// <summary>
        /// Process-wide cache of loaded instances, keyed by the hashed relations key.
        /// </summary>
        private static Dictionary<string, CalendarRelations> mCalendarsRelations = new Dictionary<string, CalendarRelations>();

        public Dictionary<string, string> OutlookToGoogle { get; set; }

        public CalendarRelations()
        {
            Initialize();
        }

        /// <summary>
        /// The path must be set before LoadFromFile so that the load reads this pair's file.
        /// </summary>
        public CalendarRelations(string accountDataFilePath)
        {
            Initialize();

            filePath = accountDataFilePath;
            LoadFromFile();
        }

        /// <summary>
        /// Hooks the base class's serialization to the map. A deserialized null becomes an empty
        /// map, so OutlookToGoogle is never null after loading.
        /// </summary>
        private void Initialize()
        {
            OutlookToGoogle = new Dictionary<string, string>();
            filePath = string.Empty;

            GetObjectForSerialization = () =>
            {
                return OutlookToGoogle;
            };

            SetObjectAfterDeserialization = (obj) =>
            {
                OutlookToGoogle = (Dictionary<string, string>)obj;

                if (OutlookToGoogle == null)
                {
                    OutlookToGoogle = new Dictionary<string, string>();
                }
            };
        }

        /// <summary>
        /// Adds the pair or overwrites the existing Google id, then rewrites the file, so every
        /// call costs one save.
        /// </summary>
        public void AddUpdateRelation(string outlookId, string gmailId)
        {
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

        /// <summary>
        /// Reverse lookup by value: every Outlook key mapped to any of the given Google ids is
        /// removed, including several keys that share one Google id.
        /// </summary>
        public void RemoveRelationsByGoogleId(IEnumerable<string> gmailIds)
        {
            var calendarRelationKeys = OutlookToGoogle
                .Where((x) => gmailIds.Contains(x.Value))
                .Select((x) => x.Key)
                .ToList();

            RemoveRelationsByOutlookId(calendarRelationKeys);
        }

        public void RemoveRelationsByOutlookId(IEnumerable<string> outlookKeys)
        {
            // An empty set returns early, so no save takes place.
            if (outlookKeys.Count() == 0)
            {
                return;
            }

            foreach (string key in outlookKeys)
            {
                OutlookToGoogle.Remove(key);
            }

            SaveToFile();
        }

        /// <summary>
        /// The key is hashed and names the file &lt;settings&gt;/Calendar/&lt;hash&gt;.dat. The
        /// first call loads the file, and later calls with the same key return the cached instance
        /// even if settingsFolderPath differs.
        /// </summary>
        public static CalendarRelations Get(string settingsFolderPath, string relationsKey)
        {
            relationsKey = relationsKey.CreateSHAHash();

            string path = Path.Combine(settingsFolderPath, "Calendar");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!mCalendarsRelations.ContainsKey(relationsKey))
            {
                mCalendarsRelations.Add(relationsKey, new CalendarRelations(
                    Path.Combine(path, $"{relationsKey}.dat")));
            }

            return mCalendarsRelations[relationsKey];
        }

        public static CalendarRelations Get(string settingsFolderPath, GmailAccount account, CalendarSyncRelation relation)
        {
            // The key joins the username, the Outlook calendar id and the Google calendar id, so
            // each account and calendar pair gets its own file.
            return Get(settingsFolderPath, account.Username + relation.OutlookCalendar.Id + relation.GoogleCalendar.Id);
        }
    }
}
