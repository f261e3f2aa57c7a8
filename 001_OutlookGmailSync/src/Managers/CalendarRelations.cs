/*
 * Keeps a persisted map from Outlook item ids to Google item ids for one pairing of an Outlook
 * calendar with a Google calendar. The map is serialized through the base-class delegates set in
 * Initialize. The static Get caches one instance per hashed key, builds its file path under a
 * "Calendar" subfolder and loads the map at construction. Mutating methods set IsUpdated and save
 * at once when asked or when ForceSaveToFile is on. SaveRelationsToFile saves only if IsUpdated is
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared;
using Shared.Core;
using SqliteProcessing.DbObjects;
using OutlookGmailSync.Interfaces;

namespace OutlookGmailSync.Managers
{
    public class CalendarRelations : BinarySerializableObject, IStoredRelations
    {
        /// <summary>
        /// Instances keyed by the SHA hash of the relation key, so repeated Get calls for the same
        /// pairing share one object for the life of the process.
        /// </summary>
        private static Dictionary<string, CalendarRelations> mCalendarsRelations = new Dictionary<string, CalendarRelations>();

        public CalendarRelations()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs first so the delegates and an empty map exist before LoadFromFile; load
        /// exceptions are handed to the exception log writer.
        /// </summary>
        public CalendarRelations(string accountDataFilePath)
        {
            Initialize();
            filePath = accountDataFilePath;

            LoadFromFile((exception) => Utility.WriteExceptionLogFile(exception));
        }

        private void Initialize()
        {
            // ForceSaveToFile starts true, so every mutation saves even when the caller passes
            // false, until some caller turns it off.
            this.ForceSaveToFile = true;
            this.IsUpdated = false;
            this.OutlookToGoogle = new Dictionary<string, string>();

            this.filePath = string.Empty;

            // Only the dictionary is serialized; the flags and the path are not.
            this.GetObjectForSerialization = () => { return this.OutlookToGoogle; };
            this.SetObjectAfterDeserialization = (obj) =>
            {
                this.OutlookToGoogle = (Dictionary<string, string>)obj;
                // A null deserialized object is replaced with an empty map so later lookups and
                // adds work.
                if (this.OutlookToGoogle == null)
                {
                    this.OutlookToGoogle = new Dictionary<string, string>();
                }
            };
        }

        public bool ForceSaveToFile { get; set; }
        private bool IsUpdated { get; set; }
        public Dictionary<string, string> OutlookToGoogle { get; set; }

        /// <summary>
        /// IsUpdated is cleared only in Initialize, so after the first change every later call
        /// writes the file.
        /// </summary>
        public void SaveRelationsToFile()
        {
            if (this.IsUpdated)
                SaveToFile();
        }

        /// <summary>
        /// Inserts or overwrites, so each Outlook id maps to exactly one Google id.
        /// </summary>
        public void AddUpdateRelation(string outlookId, string gmailId, bool fSaveToFile)
        {
            if (this.OutlookToGoogle.ContainsKey(outlookId))
            {
                //If the event from outlook was removed and a new event in google was created with the same "universal id" from outlook,
                //then we should replace the event id
                this.OutlookToGoogle[outlookId] = gmailId;
            }
            else
            {
                this.OutlookToGoogle.Add(outlookId, gmailId);
            }
            this.IsUpdated = true;
            if (fSaveToFile || this.ForceSaveToFile)
                SaveToFile();
        }

        public void ReplaceGoogleRelations(string oldGoogleId, string newGoogleId, bool fSaveToFile)
        {
            // Several Outlook ids may share one Google id, so all matching keys are collected
            // first; ToList also keeps the dictionary from changing while it is enumerated.
            var keysToChange = this.OutlookToGoogle.Where(x => x.Value == oldGoogleId).Select(s => s.Key).ToList();
            foreach (var key in keysToChange)
            {
                this.OutlookToGoogle[key] = newGoogleId;
            }
            // Marked as updated even when no key matched.
            this.IsUpdated = true;
            if (fSaveToFile || this.ForceSaveToFile)
                SaveToFile();
        }

        public void RemoveRelationsByGoogleId(IEnumerable<string> gmailIds, bool fSaveToFile)
        {
            // Translates Google ids into Outlook keys and reuses the Outlook-keyed removal, so
            // when nothing matches the method returns early without marking the map updated.
            var keysList =
                this.OutlookToGoogle.Where(x => gmailIds.Contains(x.Value)).Select(x => x.Key).ToList();
            RemoveRelationsByOutlookId(keysList, fSaveToFile);
        }

        public void RemoveRelationsByOutlookId(IEnumerable<string> outlookKeys, bool fSaveToFile)
        {
            if (outlookKeys.Count() == 0)
                return;

            foreach (var key in outlookKeys)
            {
                // Removing a key that is not present does nothing, so unknown ids are skipped.
                this.OutlookToGoogle.Remove(key);
            }
            this.IsUpdated = true;
            if (fSaveToFile || this.ForceSaveToFile)
                SaveToFile();
        }

        /// <summary>
        /// The key is hashed before it is used as both cache key and file name; for example, key k
        /// gives settingsFolder/Calendar/hash(k).dat. The folder is created if it is missing.
        /// </summary>
        public static CalendarRelations Get(string settingsFolderPath, string relationsKey)
        {
            relationsKey = SharedUtility.CreateSHAHash(relationsKey);
            var path = Path.Combine(settingsFolderPath, "Calendar");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (!mCalendarsRelations.ContainsKey(relationsKey))
            {
                mCalendarsRelations.Add(relationsKey, new CalendarRelations(Path.Combine(path, relationsKey + ".dat")));
            }

            return mCalendarsRelations[relationsKey];
        }

        /// <summary>
        /// Builds the same file path Get would use, taking the user name from
        /// relation.GoogleAccount, but creates no folders and loads nothing; returns null if any
        /// needed part is null.
        /// </summary>
        public static string GetPath(string settingsFolderPath,
            GoogleOutlookCalendarRelation relation)
        {
            if (relation != null &&
                relation.GoogleAccount != null &&
                relation.OutlookCalendar != null &&
                relation.GoogleCalendar != null)
            {
                var relationsKey = relation.GoogleAccount.UserName + relation.OutlookCalendar.OutlookCalendarIdString +
                                   relation.GoogleCalendar.GoogleCalendarIdString;
                return Path.Combine(Path.Combine(settingsFolderPath, "Calendar"),
                    SharedUtility.CreateSHAHash(relationsKey) + ".dat");
            }

            return null;
        }


        /// <summary>
        /// The key is the account user name followed by the Outlook and Google calendar id strings,
        /// the same concatenation GetPath hashes; unlike GetPath, this method checks nothing for
        /// null.
        /// </summary>
        public static CalendarRelations Get(
            string settingsFolderPath,
            GoogleAccount account,
            GoogleOutlookCalendarRelation relation)
        {
            return Get(settingsFolderPath,
                account.UserName + relation.OutlookCalendar.OutlookCalendarIdString +
                relation.GoogleCalendar.GoogleCalendarIdString);
        }
    }
}
