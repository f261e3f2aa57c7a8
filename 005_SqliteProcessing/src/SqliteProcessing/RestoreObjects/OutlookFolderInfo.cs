/*
 * Restore-data description of an Outlook folder by name, path and id, plus a read-only flag.
 */
namespace SqliteProcessing.RestoreObjects
{
    public class OutlookFolderInfo
    {
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        public string FolderId { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
