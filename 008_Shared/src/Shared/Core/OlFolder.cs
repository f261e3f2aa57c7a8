/*
 * Holds a folder's identity and flags, and derives UI text from them: a display name with
 * read-only and default suffixes, and a font weight.
 */
namespace Shared.Core
{
    public class OlFolder
    {
        public string Id { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsReadOnly { get; set; }

        public string DisplayName
        {
            get
            {
                // For example, Name "Inbox" with both flags set gives "Inbox (read-only)
                // (default)".
                return string.Format("{0}{1}{2}", Name, IsReadOnly ? " (read-only)" : "", IsDefault ? " (default)" : "");
            }
        }

        public string FontWeight
        {
            get
            {
                // Returns an empty string when the folder is not the default one.
                return string.Format("{0}", IsDefault ? "Bold" : "");
            }
        }
    }
}
