/*
 * Drives Outlook through COM interop to read and write calendars and appointments, using one
 * Application object per wrapper that is shared by the instance methods. GetCalendars stores the
 * MAPI namespace and the default calendar folder in fields, and AddCalendars reads that folder, so
 * GetCalendars must run first on the same instance. Calendars are the default calendar folder plus
 * its direct subfolders. Calendars are found again by folder entry id through the session, and
 * appointments by item entry id. Several methods catch COMException, log it and return null or
 * stop, and they release the session object in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Google.GData.Client;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync;
using OutlookGmailSync.Managers;
using Shared.BindingModels;

namespace CalendarAPI
{
    class OutlookCalendarWrapper
    {
        private Microsoft.Office.Interop.Outlook.Application Outlook;
        /// <summary>
        /// Assigned in GetCalendars and null until then; AddCalendars dereferences it.
        /// </summary>
        private MAPIFolder calendarFolder;
        private NameSpace mapiNamespace;
        private Items outlookCalendarItems;

        public OutlookCalendarWrapper()
        {
            Outlook = new Microsoft.Office.Interop.Outlook.Application();
        }
        public List<GeneralCalendar> GetCalendars(bool loadAppointments = true)
        {
            mapiNamespace = Outlook.GetNamespace("MAPI");
            calendarFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            // The default folder always comes first, always titled "Outlook Calendar", and is
            // always built with true no matter what loadAppointments is.
            List<GeneralCalendar> calendars = new List<GeneralCalendar>{new GeneralCalendar(calendarFolder,true) {Title = "Outlook Calendar"}};
            // events in calendars
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder userCalendar in calendarFolder.Folders)
            {
                // Only direct subfolders are visited; deeper nested folders are not listed.
                calendars.Add(new GeneralCalendar(userCalendar, loadAppointments));
            }
            return calendars;
        }
        public void AddCalendars(List<GeneralCalendar> calendars)
        {
            MAPIFolder mapiCalendar = null;
            foreach(var calendar in calendars)
            {
                // Reset for each calendar so that a folder matched in an earlier pass is not
                // reused when this title has no match.
                mapiCalendar = null;
                foreach (MAPIFolder folder in calendarFolder.Folders)
                {
                    // String == is an ordinal, case-sensitive comparison, so "Work" and "work" are
                    // different; when names repeat, the first match wins.
                    if (folder.Name == calendar.Title)
                    {
                        mapiCalendar = folder;
                        break;
                    }
                }
                if (mapiCalendar == null)
                {
                    // No match means a new calendar-type subfolder is created under the default
                    // calendar folder.
                    mapiCalendar = calendarFolder.Folders.Add(calendar.Title, OlDefaultFolders.olFolderCalendar);
                }
                // Both reused and newly created folders are passed to the calendar's Update.
                calendar.Update(mapiCalendar);
            }
        }
        public void AddEventsToCalendar(GeneralCalendar calendar, List<GeneralAppointment> appointments, Action<GeneralAppointment,GeneralAppointment> processAddedEvent = null)
        {
            // calendar.Id is treated as an Outlook folder entry id.
            MAPIFolder outlookCalendar = Outlook.Session.GetFolderFromID(calendar.Id);
            if (outlookCalendar != null)
            {
                foreach (var appointment in appointments)
                {
                    AppointmentItem olAppointment = (AppointmentItem)outlookCalendar.Items.Add(OlItemType.olAppointmentItem);
                    appointment.Update(olAppointment);
                    // Saves the item before it is wrapped and handed to the callback.
                    olAppointment.Save();
                    if (processAddedEvent != null)
                    {
                        // The arguments are the created Outlook item first and the source
                        // appointment second.
                        processAddedEvent(new GeneralAppointment(olAppointment), appointment);
                    }
                }    
            }
            else
            {
                // Reached only when GetFolderFromID returns null.
                throw new Exception(string.Format("No such calendar \"{0}\" in Outlook",calendar.Title));
            }
        }
        public GeneralCalendar GetCalendarById(string entryId)
        {
            GeneralCalendar outFolder = null;
            NameSpace mapiNameSpace = null;
            // With no Application object the method returns null without any lookup.
            if (Outlook != null)
            {
                try
                {
                    mapiNameSpace = Outlook.Session;
                    MAPIFolder folder = mapiNameSpace.GetFolderFromID(entryId);
                    if (folder != null)
                    {
                        // The found calendar is built with true, so it is loaded with its
                        // appointments.
                        outFolder = new GeneralCalendar(folder, true);
                    }
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                    outFolder = null;
                }
                finally
                {
                    // The session is released on success and after a logged COMException alike.
                    ReleaseComObject(mapiNameSpace);
                }
            }
            return outFolder;
        }
        public void UpdateCalendarAppointments(GeneralCalendar calendar, List<GeneralAppointment> appointments)
        {
            NameSpace session = null;
            if (Outlook != null)
            {
                try
                {
                    session = Outlook.Session;
                    MAPIFolder folder = session.GetFolderFromID(calendar.Id);
                    if (folder != null)
                    {
                        foreach (GeneralAppointment appointment in appointments)
                        {
                            // Each item is looked up within the folder's store; a COMException on
                            // any item ends the loop, so the remaining appointments in the list
                            // are left unchanged.
                            AppointmentItem olAppointment = session.GetItemFromID(appointment.Id, folder.StoreID);
                            appointment.Update(olAppointment);
                            olAppointment.Save();
                        }
                    }
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                }
                finally
                {
                    ReleaseComObject(session);
                }
            }
        }
        /// <summary>
        /// Does nothing for null and swallows any exception from Marshal.ReleaseComObject, so
        /// callers can use it in finally blocks without it throwing.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null)
            {
                try
                {
                    Marshal.ReleaseComObject(o);
                    o = null;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Starts its own Application, creates an unsaved appointment item, then releases that
        /// Application reference; the result is null if a COMException occurs.
        /// </summary>
        public static AppointmentItem CreateAppointment()
        {
            AppointmentItem outAppointment = null;
            Microsoft.Office.Interop.Outlook.Application Outlook = null;

            try
            {
                Outlook = new Microsoft.Office.Interop.Outlook.Application();
                outAppointment = Outlook.CreateItem(OlItemType.olAppointmentItem) as AppointmentItem;
            }
            catch (COMException ex)
            {
                LogManager.Log(ex);
            }
            finally
            {
                ReleaseComObject(Outlook);
            }

            return outAppointment;
        }
        public AppointmentItem GetAppointmentById(string entryId)
        {
            AppointmentItem outAppointment = null;
            NameSpace mapiNameSpace = null;
            if (Outlook != null)
            {
                try
                {
                    mapiNameSpace = Outlook.Session;
                    // Looks up the item by entry id alone, with no store id.
                    outAppointment = mapiNameSpace.GetItemFromID(entryId);
                }
                catch (COMException ex)
                {
                    LogManager.Log(ex);
                    outAppointment = null;
                }
                finally
                {
                    ReleaseComObject(mapiNameSpace);
                }
            }
            return outAppointment;
        }
        public void DeleteCalendarAppointments(IEnumerable<GeneralAppointment> appointments)
        {
            foreach (var appointment in appointments)
            {
                // Only appointments of Outlook type are deleted; all others are skipped.
                if (appointment.Type == Shared.Constants.CalendarType.Outlook)
                {
                    var item = GetAppointmentById(appointment.Id);
                    if (item != null)
                    {
                        item.Delete();
                    }
                    // Runs whether or not the item was found; a null item is ignored by
                    // ReleaseComObject.
                    ReleaseComObject(item);
                }
            }
        }
    }
}
