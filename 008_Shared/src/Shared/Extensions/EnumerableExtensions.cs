/*
 * Enumerable helpers that join any sequence into a string and split a sequence into fixed-size
 * arrays, read lazily with yield.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Shared.Extensions
{
    public static class EnumerableExtensions
    {
        public static string Join(this IEnumerable collection, string separator)
        {
            StringBuilder result = new StringBuilder();
            foreach (var item in collection)
            {
                // The separator is added only once something has been written, so leading items
                // that print as empty get no separator: ["", "a"] joined by "," gives "a".
                if (result.Length > 0)
                {
                    result.Append(separator);
                }
                result.Append(item);
            }
            return result.ToString();
        }

        public static IEnumerable<IEnumerable<TSource>> Batch<TSource>(this IEnumerable<TSource> source, int size)
        {
            TSource[] bucket = null;
            var count = 0;

            foreach (var item in source)
            {
                if (bucket == null)
                {
                    bucket = new TSource[size];
                }

                bucket[count++] = item;
                if (count != size)
                {
                    continue;
                }

                // The full bucket is handed out and a new array is made for the next batch, so
                // yielded batches never share storage.
                yield return bucket;

                bucket = null;
                count = 0;
            }

            // Leftover items are copied into an array cut to count; 7 items with size 3 give
            // batches of 3, 3 and 1.
            if (bucket != null && count > 0)
            {
                yield return bucket.Take(count).ToArray();
            }
        }
    }
}
