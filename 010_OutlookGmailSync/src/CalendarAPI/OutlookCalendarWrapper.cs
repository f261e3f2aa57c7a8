/*
 * Reads and writes Outlook calendars through the Office interop object model, with one Outlook
 * Application created in the constructor whose Session serves most lookups. Calendars map to MAPI
 * folders and appointments to AppointmentItem objects, and both are found by Outlook entry ID.
 * Several methods release the namespace or item objects they obtain, in finally blocks or right
 * after use, through ReleaseComObject, which swallows any failure. Most COM errors are logged and
 * turned into a null or a skipped result. AddEventsToCalendar instead reports per-item failures in
 * the tray and stops after the fifth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Shared.Core;
using Shared.Constants;
using Microsoft.Office.Interop.Outlook;
using Shared.Managers;

namespace CalendarAPI
{
    class OutlookCalendarWrapper
    {
        public SyncSettings Settings { get; set; }

        #region Fields
        /// <summary>
        /// Created once in the constructor; most methods reach Outlook through its Session.
        /// </summary>
        private Application Outlook;

        /// <summary>
        /// Parent folder under which AddCalendars looks for calendar subfolders and creates new
        /// ones.
        /// </summary>
        private MAPIFolder calendarFolder;
        private NameSpace mapiNamespace;
        private Items outlookCalendarItems;
        #endregion

        #region Methods
        public OutlookCalendarWrapper(SyncSettings settings)
        {
            Settings = settings;
            Outlook = new Microsoft.Office.Interop.Outlook.Application();
        }
        public void AddCalendars(List<GeneralCalendar> calendars)
        {
            foreach (GeneralCalendar calendar in calendars)
            {
                MAPIFolder newFolder = null;
                // A subfolder whose name equals the calendar title exactly, with case counting, is
                // reused; otherwise a new calendar-type folder is added. Either way the
                // GeneralCalendar is then updated from that folder.
                foreach (MAPIFolder folder in calendarFolder.Folders)
                {
                    if (folder.Name == calendar.Title)
                    {
                        newFolder = folder;
                        break;
                    }
                }
                if (newFolder == null)
                {
                    newFolder = calendarFolder.Folders.Add(calendar.Title, OlDefaultFolders.olFolderCalendar);
                }
                calendar.Update(newFolder);
            }
        }

        public void AddEventsToCalendar(GeneralCalendar calendar, List<GeneralAppointment> appointments, Action<string, string> processAddedEvent = null)
        {
            MAPIFolder cal = Outlook.Session.GetFolderFromID(calendar.Id);
            if (cal != null)
            {
                var errorCounter = 0;
                foreach (GeneralAppointment ev in appointments)
                {
                    try
                    {
                        // Save comes before EntryID is read, since Outlook assigns the EntryID
                        // only when an item is first saved. The callback gets the new Outlook
                        // EntryID first and the source Id second, the reverse of the Google
                        // wrapper's order.
                        AppointmentItem newAppointment = (AppointmentItem)cal.Items.Add(OlItemType.olAppointmentItem);
                        ev.Update(newAppointment);
                        newAppointment.Save();
                        processAddedEvent?.Invoke(newAppointment.EntryID, ev.Id);
                    }
                    catch (System.Exception ex)
                    {
                        OutlookGmailSync.Managers.Utility.WriteExceptionLogFile(Settings.SettingsFolderPath, ex, ev.GenerateAdditionalInfo());

                        Tray.Message.TrayMessageWindow.Instance.AddCalendarMessage(
                            "Can't add outlook appointment\r\n" +
                            "Subject: " + ev.Subject + "\r\n" +
                            "See errors logs for details");

                        // Failures count over the whole list; the fifth one throws, and the
                        // remaining appointments are not added.
                        errorCounter++;
                        if (errorCounter >= 5)
                        {
                            throw new System.Exception("Too many errors when adding outlook appointments");
                        }
                    }
                }
            }
            else
            {
                throw new System.Exception(String.Format("No such calendar \"{0}\" in Outlook", calendar.Title));
            }
        }

        //do not forget to release com objects
        public GeneralCalendar GetCalendarById(string entryId)
        {
            // Returns null when Outlook is absent, the folder lookup gives null or a COMException
            // occurs; the session namespace is released in every case.
            GeneralCalendar calendar = null;
            NameSpace outlookNamespace = null;
            if (Outlook != null)
            {
                try
                {
                    outlookNamespace = Outlook.Session;
                    var cal = outlookNamespace.GetFolderFromID(entryId);
                    if (cal != null)
                    {
                        calendar = new GeneralCalendar(cal, Settings, true);
                    }
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                    calendar = null;
                }
                finally
                {
                    ReleaseComObject(outlookNamespace);
                }
            }
            return calendar;
        }

        public void UpdateCalendarAppointments(GeneralCalendar calendar, List<GeneralAppointment> appointments)
        {
            NameSpace outlookNamespace = null;
            if (Outlook != null)
            {
                try
                {
                    outlookNamespace = Outlook.Session;
                    var cal = outlookNamespace.GetFolderFromID(calendar.Id);
                    if (cal != null)
                    {
                        // Items are looked up by entry ID within the folder's store. A
                        // COMException on any item ends the loop and is only logged, leaving later
                        // appointments unchanged; other exception types propagate.
                        foreach (var ev in appointments)
                        {
                            AppointmentItem oItem = outlookNamespace.GetItemFromID(ev.Id, cal.StoreID);
                            ev.Update(oItem);
                            oItem.Save();
                        }
                    }
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                }
                finally
                {
                    ReleaseComObject(outlookNamespace);
                }
            }
        }

        //http://www.add-in-express.com/forum/read.php?FID=5&TID=2555
        public static void ReleaseComObject(object o)
        {
            if (o != null)
            {
                try
                {
                    // Any error from the release is ignored, so passing an object that is not a
                    // COM wrapper has no visible effect.
                    Marshal.ReleaseComObject(o);
                    o = null;
                }
                catch (System.Exception)
                { }
            }
        }

        //do not forget to release com objects
        public static AppointmentItem CreateAppointment()
        {
            // Starts its own Application instance and releases it before returning, keeping only
            // the new item. The result is null on a COMException or when the created item is not
            // an AppointmentItem.
            AppointmentItem apptRef = null;
            Application outlook = null;
            try
            {
                outlook = new Microsoft.Office.Interop.Outlook.Application();
                apptRef = outlook.CreateItem(OlItemType.olAppointmentItem) as AppointmentItem;
            }
            catch (COMException ex)
            {
                LogManager.Log(ex);
            }
            finally
            {
                ReleaseComObject(outlook);
            }
            return apptRef;
        }

        //Pay attention - usually it better to take an event from googleCalendarUpdater when find corresponding event in outlook
        public AppointmentItem GetAppointmentById(string entryId)
        {
            AppointmentItem appointment = null;
            NameSpace outlookNamespace = null;
            if (Outlook != null)
            {
                try
                {
                    outlookNamespace = Outlook.Session;
                    // Without a store ID the lookup goes to the default store, and a COMException
                    // gives null.
                    appointment = outlookNamespace.GetItemFromID(entryId);
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                    appointment = null;
                }
                finally
                {
                    ReleaseComObject(outlookNamespace);
                }
            }
            return appointment;
        }

        /// <summary>
        /// Runs the action for every appointment of the folder (a series once, as its master), with
        /// its 1-based index and the count.
        /// </summary>
        public void DoActionForAllItems(Action<AppointmentItem, int, int> action, string folderId)
        {
            var items = Outlook.Session.GetFolderFromID(folderId).Items;
            // Setting IncludeRecurrences to false before the items are read is what limits a
            // series to its master. The items are copied to a list first so the total is known,
            // and each is released right after its action, so the action must not keep it.
            items.IncludeRecurrences = false;
            var appointments = items.OfType<AppointmentItem>().ToList();
            for (int i = 0; i < appointments.Count; i++)
            {
                action(appointments[i], i + 1, appointments.Count);
                ReleaseComObject(appointments[i]);
            }
            ReleaseComObject(items);
        }

        /// <summary>
        /// An appointment read from a file (.ics), not saved anywhere; null when the file holds none.
        /// </summary>
        public AppointmentItem GetAppointment(string fileName)
        {
            return Outlook.Session.OpenSharedItem(fileName) as AppointmentItem;
        }

        public void DeleteCalendarAppointments(IEnumerable<GeneralAppointment> appointments)
        {
            foreach (var appointment in appointments)
            {
                // Only Outlook appointments are looked up and deleted, and others are skipped. A
                // failed lookup yields null and no delete, and ReleaseComObject accepts that null.
                if (appointment.Type == CalendarType.Outlook)
                {
                    var oApp = GetAppointmentById(appointment.Id);
                    if (oApp != null)
                    {
                        oApp.Delete();
                    }
                    ReleaseComObject(oApp);
                }
            }
        }
        #endregion
    }
}
