/*
 * Provides Outlook calendar folder details for the current profile through a lazily created
 * singleton. GetOutlookCalendars applies the folder scan options from Settings and turns each
 * found calendar folder into an OutlookCalendar with its id, name and read-only flag. Calendars
 * caches that list on first access, and RefreshInfo rebuilds it. DefaultCalendar reads the
 * session's default calendar folder once and caches the result. Without an Outlook application,
 * the list comes back empty and the default calendar comes back null.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using Addin.Common.Configuration;
using Addin.Common.DialogsWPF;
using RalneLia.Factories.Outlook;
using Shared.Extensions;

namespace Addin.Common.Core
{
    public class OutlookInfo
        {
            private static OutlookInfo instance;

            public static OutlookInfo Instance
            {
                get
                {
                    if (instance == null)
                    {
                        instance = new OutlookInfo();
                    }
                    return instance;
                }
            }

            public static List<SqliteProcessing.DbObjects.OutlookCalendar> GetOutlookCalendars()
            {
                var calendars = new List<SqliteProcessing.DbObjects.OutlookCalendar>();

                if (OutlookFactory.Application != null)
                {
                    // The current scan settings are read and passed in on every call, before the
                    // folders are listed.
                    Shared.Core.OutlookFolders.InitScanOptions(OutlookFactory.CurrentProfileName, Configuration.Settings.Instance.ScanStrageSubfolders, Configuration.Settings.Instance.ScanSubfoldersDepth, Configuration.Settings.Instance.ScanSharePointFolders, Configuration.Settings.Instance.ScanSharePointSubfolders, Configuration.Settings.Instance.ScanPublicFolders, Configuration.Settings.Instance.UseMapi);
                    var outlookCals = Shared.Core.OutlookFolders.GetAllCalendarFoldersAsList(OutlookFactory.Application, OutlookFactory.MAPISession);
                    foreach (var folder in outlookCals)
                    {
                        calendars.Add(new SqliteProcessing.DbObjects.OutlookCalendar() { OutlookCalendarIdString = folder.FolderId, Name = folder.FolderName, IsReadOnly = folder.IsReadOnly});
                    }
                }

                return calendars;
            }

            private List<SqliteProcessing.DbObjects.OutlookCalendar> mCalendars;
            public List<SqliteProcessing.DbObjects.OutlookCalendar> Calendars
            {
                get
                {
                    // An empty list, which results when no Outlook application is present, is
                    // still non-null, so it stays cached until RefreshInfo replaces it.
                    if (mCalendars == null)
                    {
                        mCalendars = GetOutlookCalendars();
                    }
                    return mCalendars;
                }
            }

            private SqliteProcessing.DbObjects.OutlookCalendar mDefaultCalendar;
            public SqliteProcessing.DbObjects.OutlookCalendar DefaultCalendar
            {
                get
                {
                    // Without an Outlook application this returns null on every access, and
                    // nothing is cached.
                    if (mDefaultCalendar == null && OutlookFactory.Application != null)
                    {
                        Microsoft.Office.Interop.Outlook.Folder folder = null;
                        try
                        {
                           folder = (Microsoft.Office.Interop.Outlook.Folder)OutlookFactory.MAPISession.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            Shared.Managers.InteropMarshal.ReleaseComObject<Microsoft.Office.Interop.Outlook.Folder>(ref folder, true, true);
                            // A failed lookup returns a fresh empty OutlookCalendar without
                            // caching it, so the next access tries again.
                            return new SqliteProcessing.DbObjects.OutlookCalendar();
                        }
                        // IsReadOnly is set to false here rather than read from the folder; the
                        // COM folder is released right after its EntryID is copied.
                        mDefaultCalendar = new SqliteProcessing.DbObjects.OutlookCalendar() { Name = Shared.Core.OutlookFolders.GetFolderNameWithStorageName(OutlookFactory.Application, OutlookFactory.MAPISession, folder.EntryID), OutlookCalendarIdString = folder.EntryID, IsReadOnly = false };
                        Shared.Managers.InteropMarshal.ReleaseComObject<Microsoft.Office.Interop.Outlook.Folder>(ref folder, true, true);
                    }
                    return mDefaultCalendar;
                }
            }

            public void RefreshInfo()
            {
                // Only the calendar list is rebuilt; an already cached DefaultCalendar is kept as
                // it was.
                mCalendars = GetOutlookCalendars();
            }
        }
}
