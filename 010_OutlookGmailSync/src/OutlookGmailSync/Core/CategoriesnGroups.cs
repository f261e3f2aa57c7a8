/*
 * Pairs a name with a group identifier, and has no behaviour.
 */
namespace OutlookGmailSync.Core
{
    public class CategoriesnGroups
    {
        public string Name { get; set; }
        public string GroupID { get; set; }

    }
}
