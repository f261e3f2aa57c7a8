/*
 * Exposes a getter-only string map; the returned dictionary itself stays mutable.
 */
using System.Collections.Generic;

namespace OutlookGmailSync.Interfaces
{
    public interface IStoredRelations
    {
        Dictionary<string, string> OutlookToGoogle { get; }
    }
}
