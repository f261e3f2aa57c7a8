/*
 * Maps an Outlook item type to the default folder that holds items of that type.
 */
using Microsoft.Office.Interop.Outlook;

namespace Shared.Extensions
{
    public static class OutlookExtensions
    {
        public static OlDefaultFolders GetItemFolderType(this OlItemType outlookItemType)
        {
            switch (outlookItemType)
            {
                case OlItemType.olAppointmentItem:
                    return OlDefaultFolders.olFolderCalendar;
                case OlItemType.olContactItem:
                    return OlDefaultFolders.olFolderContacts;
                case OlItemType.olTaskItem:
                    return OlDefaultFolders.olFolderTasks;
                // Every other item type, such as mail, falls back to the contacts folder.
                default:
                    return OlDefaultFolders.olFolderContacts;
            }
        }
    }
}
