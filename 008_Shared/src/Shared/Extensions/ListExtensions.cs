/*
 * Calls an action for each list element together with its zero-based index, in order.
 */
using System;
using System.Collections.Generic;

namespace Shared.Extensions
{
    public static class ListExtensions
    {
        public static void ForEachWithIdx<T> (this List<T> list, Action<T, int> action)
        {
            for (int idx = 0; idx < list.Count; ++idx) {
                action.Invoke(list [idx], idx);
            }
        }
    }
}
