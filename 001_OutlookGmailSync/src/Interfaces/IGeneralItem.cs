/*
 * Describes an item with an id, a subject, a settable duplicate flag and extra-info text
 * generation.
 */
namespace OutlookGmailSync.Interfaces
{
    public interface IGeneralItem
    {
        string Id { get; }
        bool IsDuplicate { get; set; }
        string Subject { get; }
        string GenerateAdditionalInfo();
    }
}
