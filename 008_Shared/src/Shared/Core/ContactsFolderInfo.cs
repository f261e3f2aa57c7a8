/*
 * Carries a contacts folder's path, name and id as plain public fields.
 */
namespace Shared.Core
{
    public class ContactsFolderInfo
    {
        public string FolderPath;
        public string Name;
        public string Id;
    }
}
