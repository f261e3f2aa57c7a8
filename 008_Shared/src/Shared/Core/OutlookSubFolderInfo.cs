/*
 * Folder info that also records whether the folder has children.
 */
namespace Shared.Core
{
    public class OutlookSubFolderInfo : OutlookFolderInfo
    {
        public bool HaveSubfolders { get; set; }
    }
}
