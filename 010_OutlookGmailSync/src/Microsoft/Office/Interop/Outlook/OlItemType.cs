using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Specifies the item type for an Outlook MAPIFolder.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        /// <summary>
        /// Items within the folder are MailItem or SharingItem objects.
        /// </summary>
        olMailItem, 
        /// <summary>
        /// Items within the folder are AppointmentItem objects.
        /// </summary>
        olAppointmentItem, 
        /// <summary>
        /// Items within the folder are ContactItem or DistListItem objects.
        /// </summary>
        olContactItem, 
        /// <summary>
        /// Items within the folder are TaskItem objects.
        /// </summary>
        olTaskItem, 
        /// <summary>
        /// Items within the folder are JournalItem objects.
        /// </summary>
        olJournalItem, 
        /// <summary>
        /// Items within the folder are NoteItem objects.
        /// </summary>
        olNoteItem, 
        /// <summary>
        /// Items within the folder are PostItem objects.
        /// </summary>
        olPostItem,
        /// <summary>
        /// Takes 7, following olPostItem at 6.
        /// </summary>
        olDistributionListItem,
        /// <summary>
        /// Jumps to 11, leaving 8 to 10 unused, so olMobileItemMMS is 12. Values must match
        /// Outlook's, so inserting a member shifts every later one.
        /// </summary>
        olMobileItemSMS = 11,
        olMobileItemMMS
    }
}
