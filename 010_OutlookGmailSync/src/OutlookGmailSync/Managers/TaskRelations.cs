using System.Collections.Generic;
using System.IO;
using System.Linq;
using OutlookGmailSync.Interfaces;
using Shared.Core;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// Persists which Outlook task maps to which Google task for one tasks relation, as
    /// CalendarRelations does appointments: one file per relation under "Tasks" in the settings
    /// folder, written at every change.
    /// </summary>
    public class TaskRelations : BinarySerializableObject, IStoredRelations
    {
        public Dictionary<string, string> OutlookToGoogle { get; set; } = new Dictionary<string, string>();

        private TaskRelations(string filePath)
        {
            this.filePath = filePath;
            GetObjectForSerialization = () => OutlookToGoogle;
            SetObjectAfterDeserialization = (obj) => { OutlookToGoogle = (Dictionary<string, string>)obj ?? new Dictionary<string, string>(); };
            LoadFromFile();
        }

        public void AddUpdateRelation(string outlookId, string googleId)
        {
            OutlookToGoogle[outlookId] = googleId;
            SaveToFile();
        }

        public void RemoveRelationsByGoogleId(IEnumerable<string> googleIds)
        {
            RemoveRelationsByOutlookId(OutlookToGoogle.Where(x => googleIds.Contains(x.Value)).Select(x => x.Key).ToList());
        }

        public void RemoveRelationsByOutlookId(IEnumerable<string> outlookIds)
        {
            if (outlookIds.Count() == 0)
            {
                return;
            }
            foreach (var id in outlookIds.ToList())
            {
                OutlookToGoogle.Remove(id);
            }
            SaveToFile();
        }

        /// <summary>The file of a relation: the hash of its account, Outlook folder and Google list.</summary>
        public static string GetPath(string settingsFolderPath, GoogleOutlookTasksRelation relation)
        {
            var relationsKey = relation.GoogleAccount.UserName + relation.OutlookTasksFolder.OutlookFolderId + relation.GoogleTasksList.GoogleTasksListIdString;
            return Path.Combine(settingsFolderPath, "Tasks", Utility.CreateSHAHash(relationsKey) + ".dat");
        }

        public static TaskRelations Get(string settingsFolderPath, GoogleOutlookTasksRelation relation)
        {
            var path = GetPath(settingsFolderPath, relation);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new TaskRelations(path);
        }
    }
}
