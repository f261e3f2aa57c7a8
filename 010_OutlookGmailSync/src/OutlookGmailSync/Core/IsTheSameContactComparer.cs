using System.Collections.Generic;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// Matches contacts by IsTheSameContact alone. Every contact gets the comparer's own hash code,
    /// so matching rests on Equals.
    /// </summary>
    public class IsTheSameContactComparer : IEqualityComparer<GeneralContact>
    {
        public bool Equals(GeneralContact x, GeneralContact y)
        {
            return x.IsTheSameContact(y);
        }

        public int GetHashCode(GeneralContact obj)
        {
            return GetHashCode();
        }
    }
}
