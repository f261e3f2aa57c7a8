/*
 * Drives the static OutlookFactory through a new Outlook Application. The test sets Application,
 * reads MAPISession, then creates calendar, nested calendar, contacts and tasks folders whose
 * names end in a fresh GUID so reruns do not collide. It then checks the resulting paths, each
 * folder's default item type, the refusal of a duplicate tasks name, and the default contacts
 * folder's name.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using RalneLia.Factories.Outlook;
using Shared.Core;
using Xunit;

namespace Tests
{
    public class OutlookFactoryTests
    {
        [Fact]
        public void OutlookFactoryCreatesFoldersOnTheStandIn()
        {
            OutlookFactory.Application = new Application();
            NameSpace session = OutlookFactory.MAPISession; // the folder calls need the session read once
            string suffix = Guid.NewGuid().ToString("N");

            // With a null parent id the folder lands under the default Calendar folder, as the
            // path assertion shows, and its FolderId then serves as the parent id for the nested
            // folder.
            OutlookFolderInfo calendar = OutlookFactory.CreateCalendarFolder(null, "Calendar " + suffix);
            OutlookFolderInfo inner = OutlookFactory.CreateCalendarFolder(calendar.FolderId, "Inner " + suffix);
            OutlookFolderInfo contacts = OutlookFactory.CreateContactsFolder(string.Empty, "Contacts " + suffix);
            OutlookFolderInfo tasks = OutlookFactory.CreateTasksFolder("Tasks " + suffix);

            Assert.Equal(@"\\Personal Folders\Calendar\Calendar " + suffix, calendar.FolderPath);
            Assert.Equal(calendar.FolderPath + @"\Inner " + suffix, OutlookFactory.GetFolderPath(inner.FolderId));
            Assert.Equal(OlItemType.olAppointmentItem, session.GetFolderFromID(inner.FolderId).DefaultItemType);
            Assert.Equal(OlItemType.olContactItem, session.GetFolderFromID(contacts.FolderId).DefaultItemType);
            Assert.Equal(OlItemType.olTaskItem, session.GetFolderFromID(tasks.FolderId).DefaultItemType);
            // Creating a tasks folder whose name already exists is expected to return null rather
            // than throw or add a second folder.
            Assert.Null(OutlookFactory.CreateTasksFolder("Tasks " + suffix));
            Assert.Equal("Contacts - Personal Folders", OutlookFactory.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Name);
        }
    }
}
