/*
 * Extension methods that map an Outlook item type to the template index and the default Outlook
 * folder used for it. Appointments, contacts and tasks each get their own mapping, and any other
 * type falls back to a default.
 */
using Addin.Common.ViewModels;
using Microsoft.Office.Interop.Outlook;

namespace Addin.Common.Extensions
{
    public static class OutlookExtensions
    {
        public static TemplateIndex GetTemplateIndex(this OlItemType outlookItemType)
        {
            switch (outlookItemType)
            {
                case OlItemType.olAppointmentItem:
                    return TemplateIndex.Calendar;
                case OlItemType.olContactItem:
                    return TemplateIndex.Contact;
                case OlItemType.olTaskItem:
                    return TemplateIndex.Task;
                default:
                    // Any other item type, such as olMailItem, gets the Root template.
                    return TemplateIndex.Root;
            }
        }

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
                default:
                    // Unlisted types fall back to the contacts folder, so olMailItem yields
                    // olFolderContacts, the same as a contact item.
                    return OlDefaultFolders.olFolderContacts;
            }
        }
    }
}
