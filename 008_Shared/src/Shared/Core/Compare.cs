using System;

namespace Shared.Core
{
    /// <summary>
    /// Value comparison for the merge and duplicate checks.
    /// </summary>
    public static class Compare
    {
        /// <summary>
        /// An item that compares itself, strictly or weakly.
        /// </summary>
        public interface IExtendedEqual
        {
            bool CheckEquals(object obj, bool weakCompare = false, bool allowDifferentStartTimeRange = false);
        }

        /// <summary>
        /// IExtendedEqual items compare themselves. Strings compare exactly, or trimmed and ignoring
        /// case when weakCompare is set; with fNullAsEmpty a null value equals an empty string.
        /// Other values compare with Equals.
        /// </summary>
        public static bool CompareItems(object lhs, object rhs, bool weakCompare, bool allowDifferentStartTimeRange = false, bool fNullAsEmpty = false)
        {
            if (fNullAsEmpty)
            {
                lhs = lhs ?? string.Empty;
                rhs = rhs ?? string.Empty;
            }
            if (lhs == null || rhs == null)
            {
                return lhs == null && rhs == null;
            }
            if (lhs is IExtendedEqual extended)
            {
                return extended.CheckEquals(rhs, weakCompare, allowDifferentStartTimeRange);
            }
            if (lhs is string sLhs && rhs is string sRhs)
            {
                return weakCompare
                    ? string.Equals(sLhs.Trim(), sRhs.Trim(), StringComparison.OrdinalIgnoreCase)
                    : string.Equals(sLhs, sRhs, StringComparison.Ordinal);
            }
            return lhs.Equals(rhs);
        }
    }
}
