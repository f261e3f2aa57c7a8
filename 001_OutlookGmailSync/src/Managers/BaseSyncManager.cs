/*
 * Shared helpers for sync managers, which report progress through the inherited Logger. One helper
 * groups a collection's items by their Equals method. It keeps the first item of each group and
 * moves every later equal item out of the collection into a delete list the caller owns. The other
 * helper removes planned adds and deletes whose ids are linked by stored relations to items that
 * failed to parse on either side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Core;
using OutlookGmailSync.Interfaces;
using Shared.Constants;
using Shared.Extensions;

namespace OutlookGmailSync.Managers
{
    public class BaseSyncManager : Logger
    {
        /// <summary>
        /// Items are grouped in enumeration order, so the first item met in each group is the one
        /// kept. Each later equal item is flagged IsDuplicate, removed from the collection by id
        /// and appended to additionalDeleteList. Both ref parameters are changed in place, never
        /// reassigned.
        /// </summary>
        protected void CheckCollectionOnDuplicates<TCollection, TItem>(
            ref TCollection collection,
            ref List<TItem> additionalDeleteList)
            where TCollection : GeneralCollection<TItem>
            where TItem : IGeneralItem
        {
            // Each key is the first item of its group, and its value lists every item equal to it,
            // starting with that key.
            var duplicates = new Dictionary<TItem, List<TItem>>();

            const string format = "{2} \"{1}\" ({0})";
            LogCurrentStateWithEllipsis(string.Format(format, collection.Type.ToString(), collection.Title,
                "Detecting duplicates in".Translate()));

            var total = collection.Items.Count;
            var i = 0;
            foreach (var item in collection.Items)
            {
                // A linear search with Equals, not a dictionary lookup, so grouping depends only
                // on the item type's Equals and not on its hash code.
                var found = duplicates.Keys.FirstOrDefault(x => x.Equals(item));
                if (found == null)
                {
                    duplicates[item] = new List<TItem> { item };
                }
                else
                {
                    duplicates[found].Add(item);
                }

                // Progress is logged at items 0, 50, 100 and so on; for example, 120 items log at
                // 0, 50 and 100 of 120.
                if (i % 50 == 0)
                {
                    const string format2 = "{4} \"{1}\" ({0}) {2} / {3}";
                    LogCurrentState(string.Format(format2, collection.Type.ToString(), collection.Title, i, total,
                        "Detecting duplicates in".Translate()));
                }

                i += 1;
            }

            var duplicateRecords = duplicates.Keys.Where(x => duplicates[x].Count > 1)
                .Select(x => duplicates[x]);

            foreach (var list in duplicateRecords)
            {
                // Index 0, the kept item, is skipped; for a group of 3 this yields items 1 and 2.
                foreach (var record in list.GetRange(1, list.Count - 1))
                {
                    record.IsDuplicate = true;

                    collection.RemoveFromCollectionById(record);
                    //We do not need remove "record" by google id, because it will be removed
                    //because of filters when we will get google items
                    additionalDeleteList.Add(record);
                }
            }
        }


        protected static SplittedResult<TGeneralItem> FilterFailedEvents<TGeneralItem, TRelations>(
            TRelations storedRelations,
            SplittedResult<TGeneralItem> splittedItems,
            List<string> failedToParseFromOutlook,
            List<string> failedToParseFromGoogle) 
            where TGeneralItem : class, IGeneralItem
            where TRelations: IStoredRelations
            
        {
            // Selects the pairs whose Outlook key failed to parse from Outlook or whose Google
            // value failed to parse from Google.
            var failedRelations =
                storedRelations.OutlookToGoogle.Where(x =>
                    failedToParseFromOutlook.Contains(x.Key) || failedToParseFromGoogle.Contains(x.Value));
            // Outlook-side ids are checked against relation keys and Google-side ids against
            // values. For example, with relation o1→g1 where g1 failed, id o1 leaves AddToGoogle
            // and DeleteFromOutlook, and id g1 leaves AddToOutlook and DeleteFromGoogle.
            splittedItems.AddToGoogleList = splittedItems.AddToGoogleList.Where(x => !failedRelations.Any(r => r.Key == x.Id)).ToList();
            splittedItems.AddToOutlookList = splittedItems.AddToOutlookList.Where(x => !failedRelations.Any(r => r.Value == x.Id)).ToList();
            splittedItems.DeleteFromGoogleList = splittedItems.DeleteFromGoogleList.Where(x => !failedRelations.Any(r => r.Value == x.Id)).ToList();
            splittedItems.DeleteFromOutlookList = splittedItems.DeleteFromOutlookList.Where(x => !failedRelations.Any(r => r.Key == x.Id)).ToList();

            // The same object that was passed in is returned, with its four lists replaced.
            return splittedItems;
        }
    }
}
