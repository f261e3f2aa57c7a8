/*
 * Copies a NameValueCollection into a new Dictionary, one entry per key.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Shared.Extensions
{
    public static class NameValueCollectionExtensions
    {
        public static Dictionary<string, string> ToDictionary(this NameValueCollection collection)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string item in collection.AllKeys)
            {
                // The indexer returns every value stored for a key as one comma-joined string.
                result.Add(item, collection[item]);
            }

            return result;
        }
    }
}
