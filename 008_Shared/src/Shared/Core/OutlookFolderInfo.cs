/*
 * Describes one Outlook folder, with fallbacks for its name and ID. FolderName returns an
 * explicitly set value first, then Name, then the last segment of FolderPath. FolderId likewise
 * prefers an explicitly set value over Id. StorageName and NameWithStorage are derived from
 * FolderPath through OutlookFolders.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Core
{
    public class OutlookFolderInfo
    {
        public string NameOnly { get; set; }

        public string FolderName
        {
            get
            {
                // The value is recomputed on every read, so later changes to Name or FolderPath
                // show up unless an explicit value is stored.
                return GetName();
            }

            set
            {
                mFolderName = value;
            }
        }

        public string Name { get; set; }

        public string StorageName => OutlookFolders.GetStorageName(FolderPath);

        public string NameWithStorage => $"{NameOnly} - {StorageName}";

        /// <summary>
        /// An empty value means nothing was set explicitly, so assigning null or empty brings the
        /// fallbacks back.
        /// </summary>
        private string mFolderName = string.Empty;

        public string FolderId
        {
            get
            {
                if (!string.IsNullOrEmpty(mFolderId))
                {
                    return mFolderId;
                }

                return Id;
            }
            set
            {
                mFolderId = value;
            }
        }

        private string mFolderId = string.Empty;

        public string Id { get; set; }

        public int ItemsCount { get; set; }

        public string FolderPath { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsItemTypeDefaultFolder { get; set; }

        public OlItemType FolderType { get; set; }

        public List<OutlookSubFolderInfo> SubFolders { get; set; }

        private string GetName()
        {
            if (!string.IsNullOrEmpty(mFolderName))
            {
                return mFolderName;
            }

            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }

            if (!string.IsNullOrEmpty(FolderPath))
            {
                // For example, "\\Mailbox\Inbox" yields "Inbox". A trailing backslash yields an
                // empty string.
                return FolderPath.Split('\\').LastOrDefault().ToString();
            }
            return string.Empty;
        }
    }
}
