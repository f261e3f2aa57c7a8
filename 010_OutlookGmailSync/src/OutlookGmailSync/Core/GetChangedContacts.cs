using System;
using System.Collections.Generic;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// Matches contacts that are the same contact but differ in content. Every contact gets one
    /// shared hash, so only Equals decides.
    /// </summary>
    public class GetChangedContacts : IEqualityComparer<GeneralContact>
    {
        public bool Equals(GeneralContact x, GeneralContact y)
        {
            return x.IsTheSameContact(y) && !x.Equals(y);
        }

        public int GetHashCode(GeneralContact obj)
        {
            return GetHashCode();
        }
    }
}
