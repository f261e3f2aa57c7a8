using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OutlookGmailSync.Core;
using OutlookGmailSync.Interfaces;
using OutlookGmailSync.Managers;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookGmailSync.Wrappers
{
    /// <summary>
    /// Loads the items of one Outlook folder into a GeneralCollection, either all of them or those
    /// that Outlook's filters find, and looks items up. A derived wrapper parses each item
    /// (ProcessOutlookItem) and says which items a full load leaves out (FilterOnLoadFromCollection).
    /// </summary>
    public abstract class BaseOutlookWrapper<TItem, TGen, TStruct> : Logger
        where TItem : class
        where TGen : IGeneralItem
    {
        public SyncSettings Settings { get; set; }

        public bool TasksInitialized { get; protected set; }
        public string FolderID { get; protected set; }
        public string FolderName { get; protected set; }
        public string FolderPath { get; protected set; }

        protected string OutlookProfileName
        {
            get { return Settings.CurrentProfileName; }
        }

        protected abstract string LoadingFromCollectionTitle { get; }
        protected abstract string ParsingOutlookItemsTitle01 { get; }
        protected abstract string ParsingOutlookItemsTitle00 { get; }

        /// <summary>The date the load filters start from; the tasks' filter date.</summary>
        protected virtual DateTime FilterUtcDate
        {
            get { return Settings.TasksFilterUtcDate; }
        }

        /// <summary>
        /// Items are found by Restrict; there is no archive (offline store) mode in this agent.
        /// </summary>
        protected void InitializeLoadingParameters(ref ObtainMethod method, ref bool loadInArchiveMode)
        {
            method = ObtainMethod.RestrictItems;
            loadInArchiveMode = false;
        }

        /// <summary>True when the item is left out of a full load.</summary>
        protected abstract bool FilterOnLoadFromCollection(GeneralCollection<TGen> collection, TItem outlookItem, ref int corruptedCount);

        /// <summary>Parses the item into the collection; returns the parsing error, if any.</summary>
        protected abstract Exception ProcessOutlookItem(object outlookItem, GeneralCollection<TGen> collection, ref int nCorruptedCount,
            Dictionary<string, TStruct> mapiDataByEntryId = null, bool fWriteExceptionToFile = true);

        /// <summary>
        /// Loads the items that any of the restrictions finds, or that were changed after the
        /// filter date (the Jet filter format, given the date in local time); false when Outlook
        /// refuses a filter, and the caller then loads the whole folder.
        /// </summary>
        protected bool LoadItemsByFind(Outlook.Folder folder, GeneralCollection<TGen> collection, string sChangedAfterFilterFormat,
            List<string> restrictions, Dictionary<string, TStruct> mapiDataByEntryId)
        {
            LogCurrentState(string.Format("{0} Restrict", LoadingFromCollectionTitle));
            var found = new Dictionary<string, object>();
            try
            {
                var filters = restrictions.Concat(new[] { string.Format(sChangedAfterFilterFormat, FilterUtcDate.ToLocalTime().FormatForFind()) });
                foreach (var filter in filters)
                {
                    foreach (object item in folder.Items.Restrict(filter))
                    {
                        found[((dynamic)item).EntryID] = item;
                    }
                }
            }
            catch (COMException ex)
            {
                Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex);
                return false;
            }
            ProcessItems(found.Values.ToList(), collection, mapiDataByEntryId, null);
            return true;
        }

        /// <summary>Loads every item of the folder that FilterOnLoadFromCollection keeps.</summary>
        protected void LoadItemsFromCollection(Outlook.Folder folder, GeneralCollection<TGen> collection, Dictionary<string, TStruct> mapiDataByEntryId)
        {
            LogCurrentState(string.Format("{0} ForEach", LoadingFromCollectionTitle));
            ProcessItems(folder.Items.Cast<object>().ToList(), collection, mapiDataByEntryId, FilterOnLoadFromCollection);
        }

        private delegate bool ItemFilter(GeneralCollection<TGen> collection, TItem outlookItem, ref int corruptedCount);

        private void ProcessItems(List<object> items, GeneralCollection<TGen> collection, Dictionary<string, TStruct> mapiDataByEntryId, ItemFilter skip)
        {
            int nCorruptedCount = 0;
            for (int i = 0; i < items.Count && !ActionCanceled(); i++)
            {
                var item = items[i] as TItem;
                if (item != null && (skip == null || !skip(collection, item, ref nCorruptedCount)))
                {
                    ProcessOutlookItem(item, collection, ref nCorruptedCount, mapiDataByEntryId);
                }
                if (i % 50 == 0)
                {
                    LogCurrentState(string.Format(ParsingOutlookItemsTitle01, i + 1, items.Count));
                }
            }
            LogCurrentState(string.Format(ParsingOutlookItemsTitle00, collection.Items.Count));
        }

        /// <summary>The item of the folder's store with that entry ID; null when there is none.</summary>
        protected TItem GetItemById(string entryId, Outlook.Folder folder)
        {
            try
            {
                return OutlookApplication.Instance.CurrentSession.GetItemFromID(entryId, folder.StoreID) as TItem;
            }
            catch (COMException ex)
            {
                Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex);
                return null;
            }
        }

        /// <summary>Runs the action for each item of the folder with its number (from 1) and the count.</summary>
        public void DoActionForAllItems(Action<TItem, int, int> action, string folderId)
        {
            var items = OutlookApplication.Instance.GetFolderFromID(folderId).Items.OfType<TItem>().ToList();
            for (int i = 0; i < items.Count && !ActionCanceled(); i++)
            {
                action(items[i], i + 1, items.Count);
            }
        }

        /// <summary>The folder with that entry ID, or the default folder of the type when none is given.</summary>
        public static Outlook.Folder GetCurrentOutlookFolder(string folderId, Outlook.OlDefaultFolders defaultFolder)
        {
            return string.IsNullOrEmpty(folderId)
                ? (Outlook.Folder)OutlookApplication.Instance.CurrentSession.GetDefaultFolder(defaultFolder)
                : OutlookApplication.Instance.GetFolderFromID(folderId);
        }
    }
}
