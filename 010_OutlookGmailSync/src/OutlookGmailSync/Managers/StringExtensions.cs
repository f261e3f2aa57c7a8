/*
 * Shortens text for display: a string longer than maxLength keeps its first maxLength-3 characters
 * plus "...", so 15 characters cut to 12 keep 9.
 */
namespace OutlookGmailSync.Managers
{
    public static class StringExtensions
    {
        public static string PrepareCut(this string str, int maxLength)
        {
            if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength-3) + "...";
            }
            else
            {
                return str;
            }
        }
    }
}
