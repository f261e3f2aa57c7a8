/*
 * Dictionary helpers: one reads a key without throwing when it is missing, the other renders
 * entries as quoted key/value text sorted by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Extensions
{
    public static class DictionaryExtensions
    {
        public static TResult TryGetValueOrDefault<T, TResult>(this Dictionary<T, TResult> dictionary, T key)
            where TResult : class
        {
            TResult result = null;
            // TryGetValue sets the out value to default, which is null here, when the key is
            // absent, so a missing key returns null instead of throwing.
            dictionary.TryGetValue(key, out result);

            return result;
        }

        public static string GenerateString<TValue>(this IDictionary<string, TValue> source, string delimiter = null,
            bool skipEmptyValues = false) where TValue : class
        {
            // With skipEmptyValues, entries whose value is null or whose ToString is empty are
            // dropped before formatting.
            IDictionary<string, TValue> prepairedDictionary = !skipEmptyValues
                ? source
                : source.Where(x => x.Value != null && !string.IsNullOrEmpty(x.Value.ToString()))
                    .ToDictionary(x => x.Key, x => x.Value);
            // A null delimiter falls back to Environment.NewLine; for example {b:"2", a:"1"}
            // joined with ", " gives "a" - "1", "b" - "2".
            return string.Join(delimiter ?? Environment.NewLine, prepairedDictionary.OrderBy(x => x.Key)
                .Select(x => string.Format("\"{0}\" - \"{1}\"", x.Key, x.Value))
                .ToArray());
        }
    }
}
