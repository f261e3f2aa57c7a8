using System.Collections.Generic;
using OutlookGmailSync.Interfaces;
using Shared.Constants;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// The items of one Outlook folder or Google list, and the ids of the items that could not be
    /// read (their stored relations are left alone).
    /// </summary>
    public class GeneralCollection<T> where T : IGeneralItem
    {
        public string Id { get; protected set; }
        public string Title { get; protected set; }
        public EnumItemType Type { get; protected set; }
        public List<T> Items { get; } = new List<T>();
        public List<string> FailedToParse { get; } = new List<string>();

        public void RemoveFromCollectionById(T item)
        {
            Items.RemoveAll(x => x.Id == item.Id);
        }
    }
}
