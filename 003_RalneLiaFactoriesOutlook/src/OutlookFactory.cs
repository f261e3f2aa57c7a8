/*
 * Keeps one Outlook application and its MAPI session in static fields and builds helpers on them:
 * version detection, profile-name lookup, default-folder lookup, subfolder creation, UI callbacks
 * and a support-mail generator. The Application setter takes only the first non-null value and
 * caches its major version, which GetMajorVersion then returns until ResetApplication clears it.
 * The session field is filled only by reading MAPISession, so GetFolderPath, GetDefaultFolder and
 * CreateFolder give empty results until that getter has run once. GenerateSupportMail gathers logs
 * and per-profile zips, tests each attachment on a scratch mail, then attaches the survivors to a
 * fresh mail and displays it.
 */
using Shared;
using Shared.Core;
using Shared.Managers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static System.Environment;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Shared.Constants;
using Shared.ExtMAPI;


namespace RalneLia.Factories.Outlook
{

    /// <summary>
    /// Static-only helper; all state lives in static fields, so every caller in the process shares
    /// the same application, session, version cache and profile name.
    /// </summary>
    public class OutlookFactory
    {
        /// <summary>
        /// Per-profile file that GenerateSupportMail writes from dcSyncSettings, adds to the
        /// profile zip and deletes once the zip exists.
        /// </summary>
        private static string _settingsFileName = "SettingsSync.txt";
        /// <summary>
        /// Per-profile file that GenerateSupportMail writes from dcSyncEventLogs, zips and then
        /// deletes, in the same way as the settings file.
        /// </summary>
        private static string _syncEventsFileName = "SyncEventsLog.txt";

        #region OL Application | Members

        /// <summary>
        /// Set once through the Application setter; most methods here check it for null and return
        /// an empty or default result when it is missing.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Application m_olApplication = null;
        /// <summary>
        /// Filled lazily by the MAPISession getter and released by ResetApplication; folder methods
        /// need it non-null.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.NameSpace m_olMAPISession = null;

        /// <summary>
        /// Cached major version; 0 means not yet known, which makes GetMajorVersion read the
        /// version string again.
        /// </summary>
        private static int m_olMajorVersion = 0;
        /// <summary>
        /// Full version text, written by GetMajorVersion only when the version string parses as a
        /// System.Version.
        /// </summary>
        private static string m_olVersion = String.Empty;

        #endregion

        #region OL Global Events | Declarations

        /// <summary>
        /// Parameterless callbacks the host registers so this class can ask the UI to refresh
        /// without referring to UI types.
        /// </summary>
        public delegate void RibbonUpdateControlsDelegate();
        public delegate void AddinOptionsUpdateDelegate();
        public delegate void ToolbarUpdateControlsDelegate();


        /// <summary>
        /// Each event field is filled at most once through the matching setter-only property below
        /// and invoked by the matching update method.
        /// </summary>
        public static event RibbonUpdateControlsDelegate m_GlobalsRibbonUpdateControls = null;
        public static event AddinOptionsUpdateDelegate m_GlobalsAddinOptionsUpdate = null;
        public static event ToolbarUpdateControlsDelegate m_GlobalsToolbarUpdateControls = null;

        #endregion

        #region OL Application | Methods

        public static Microsoft.Office.Interop.Outlook.Application Application
        {
            get => m_olApplication;
            // First non-null assignment wins; later assignments, including null, are ignored while
            // a reference is held.
            set
            {
                if (m_olApplication == null)
                {
                    m_olApplication = value;
                    // m_olApplication must be assigned before GetMajorVersion runs, because that
                    // call falls back to this field; with m_olMajorVersion still 0 it reads the
                    // real version string.
                    if (m_olApplication != null)
                    {
                        m_olMajorVersion = GetMajorVersion(m_olApplication);
                        // Pushes the same version into OutlookFolders so that helper agrees with
                        // this class.
                        OutlookFolders.OutlookMajorVersion = m_olMajorVersion;
                    }
                }
            }
        }

        public static Microsoft.Office.Interop.Outlook.NameSpace MAPISession
        {
            // Lazily reads Session from the application on first access and reuses it afterwards;
            // returns null while no application is set.
            get
            {
                if (m_olMAPISession == null && m_olApplication != null)
                {
                    m_olMAPISession = m_olApplication.Session;
                }
                return m_olMAPISession;
            }
        }

        public static int OutlookMajorVersion => m_olMajorVersion;

        public static string OutlookVersion => m_olVersion;

        /// <summary>
        /// Releases the session and clears the version cache so the next GetMajorVersion call
        /// re-reads the version; m_olApplication is left as it is, so the Application setter keeps
        /// ignoring new values.
        /// </summary>
        public static void ResetApplication()
        {
            InteropMarshal.ReleaseComObject(ref m_olMAPISession);
            m_olMajorVersion = 0;
            m_olVersion = String.Empty;
        }

        #endregion

        /// <summary>
        /// Cached profile name; empty means GetCurrentProfileName must work it out again on its
        /// next call.
        /// </summary>
        private static string olProfileName = String.Empty;



        /// <summary>
        /// Overrides the cached profile name; passing an empty string makes the next
        /// GetCurrentProfileName call look the name up again.
        /// </summary>
        public static void ResetProfileNameManually(string sNewProfileName) { olProfileName = sNewProfileName; }


        #region OL Global Events | Properties

        public static RibbonUpdateControlsDelegate GlobalsRibbonUpdateControls
        {
            // Registration is first-come: a second assignment is dropped while the event already
            // has a handler.
            set { if (m_GlobalsRibbonUpdateControls == null) { m_GlobalsRibbonUpdateControls = value; } }
        }

        public static AddinOptionsUpdateDelegate GlobalsAddinOptionsUpdate
        {
            set { if (m_GlobalsAddinOptionsUpdate == null) { m_GlobalsAddinOptionsUpdate = value; } }
        }

        public static ToolbarUpdateControlsDelegate GlobalsToolbarUpdateControls
        {
            set { if (m_GlobalsToolbarUpdateControls == null) { m_GlobalsToolbarUpdateControls = value; } }
        }

        #endregion


        #region OL Factory

        /// <summary>
        /// Calls GetMajorVersion with no argument, so it returns the cached value, or 0 when no
        /// application is set and nothing is cached.
        /// </summary>
        public static int MajorVersion => GetMajorVersion(null);
        /// <summary>
        /// Set by GetMajorVersion only when it actually parses the version, not when it returns the
        /// cached value.
        /// </summary>
        public static bool IsOffice2019 { get; private set; }


        public static string CurrentProfileName => GetCurrentProfileName();
        public static string CurrentProfileFolderName => GetCurrentProfileFolderName();
        public static string OverviewInfo => GetOutlookOverviewInfo();




        /// <summary>
        /// Opens the key anew on every access; ProfileCount, DefaultProfileName and ProfileNames
        /// each re-read the registry rather than caching.
        /// </summary>
        public static RegistryKey ProfilesRegistryKey =>
            Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles");
        public static int ProfileCount => ProfilesRegistryKey.SubKeyCount;
        public static string DefaultProfileName => ProfilesRegistryKey.GetValue("DefaultProfile").ToString();
        public static string[] ProfileNames => ProfilesRegistryKey.GetSubKeyNames();

        /// <summary>
        /// Builds a multi-line summary of version and profile details for the given application or
        /// the stored one; returns an empty string when neither exists.
        /// </summary>
        public static string GetOutlookOverviewInfo(Microsoft.Office.Interop.Outlook.Application olApplication = null)
        {
            if (olApplication == null && m_olApplication == null) { return String.Empty; }
            if (olApplication == null) { olApplication = m_olApplication; }

            // The verbatim literal carries the source indentation on every continuation line; the
            // Replace below strips it.
            var sOverview =
$@"Outlook Session Information:
                                                           - Version - {OutlookMajorVersion} [major v.{GetMajorVersion(olApplication).ToString()}, {OutlookVersion}];
                                                           - Profile Count - {ProfileCount.ToString()};
                                                           - Default Profile Name - {DefaultProfileName};
                                                           - Current Profile Name - {GetCurrentProfileName(olApplication)};";
            // The per-profile list is added only when more than one profile exists; with one
            // profile the default and current names already cover it.
            if (ProfileCount > 1)
            {
                sOverview += $@"
                                                           - Profiles:";
                foreach (var sProfile in ProfileNames)
                {
                    sOverview += $@"
                                                              - {sProfile};";
                }
            }
            // Removes that fixed run of spaces wherever it appears, and Trim then drops the outer
            // whitespace, so the result does not depend on the source layout.
            sOverview = sOverview.Replace(@"                                                        ", null);
            sOverview = sOverview.Trim();
            return sOverview;
        }

        /// <summary>
        /// Returns the cached major version when known; otherwise parses the Outlook version string
        /// and records the full version and the Office 2019 flag.
        /// </summary>
        public static int GetMajorVersion(Microsoft.Office.Interop.Outlook.Application olApplication = null)
        {
            if (OutlookMajorVersion != 0) { return OutlookMajorVersion; }

            int iMajorVersion = 0;
            // Reset before parsing so a failed parse or a missing application leaves the flag
            // false.
            IsOffice2019 = false;
            if (olApplication == null && m_olApplication == null) { return 0; }
            if (olApplication == null) { olApplication = m_olApplication; }
            try
            {
                // Example: "16.0.10827.20138" parses to Major 16 and Build 10827, so IsOffice2019
                // becomes true; "16.0.4266.1001" has Build 4266 and Revision 1001, so it stays
                // false.
                var version = new Version(olApplication.Version);
                m_olVersion = version.ToString();
                iMajorVersion = version.Major;
                int iRevisionNumber = 10827; // Office 2019 build and version before updates.
                if (iMajorVersion >= 16) // Office 2019 version.
                {
                    // Either the build or the revision reaching the threshold counts, so the flag
                    // is set whichever of the two positions carries the higher number.
                    if (version.Build >= iRevisionNumber || version.Revision >= iRevisionNumber) { IsOffice2019 = true; }
                }
            }
            catch (Exception)
            {
                // Fallback when the string is not a valid System.Version: the first run of digits
                // is taken as the major version, so "16 beta" gives 16; with no digits the result
                // stays 0. m_olVersion is not updated on this path.
                var match = Regex.Matches(olApplication.Version, "[0-9]+");
                if (match.Count > 0)
                    iMajorVersion = Int32.Parse(match[0].Value);
            }
            return iMajorVersion;
        }
        #endregion

        /// <summary>
        /// Ribbon refresh runs only when the major version is 14 or higher; with no application
        /// MajorVersion is 0, so the ribbon callback is skipped.
        /// </summary>
        public static void RibbonUpdateControls()
        {
            if (MajorVersion < 14 || m_GlobalsRibbonUpdateControls == null) { return; }
            m_GlobalsRibbonUpdateControls();
        }

        public static void AddinOptionsUpdate()
        {
            if (m_GlobalsAddinOptionsUpdate == null) { return; }
            m_GlobalsAddinOptionsUpdate();
        }

        /// <summary>
        /// Toolbar refresh runs only when the major version is 12 or lower, which includes 0 when
        /// no application is set; for 14 and above only the ribbon path fires.
        /// </summary>
        public static void ToolbarUpdateControls()
        {
            if (MajorVersion > 12 || m_GlobalsToolbarUpdateControls == null) { return; }
            m_GlobalsToolbarUpdateControls();
        }

        /// <summary>
        /// Public status flags kept here for other code; no method in this class reads or writes
        /// them.
        /// </summary>
        public static bool SettingsFailed = false;
        public static bool RibbonLoaded = false;
        public static bool RibbonInitialized = false;

        /// <summary>
        /// Returns the folder name used for per-profile data under the application data path;
        /// normally the profile name itself.
        /// </summary>
        public static string GetCurrentProfileFolderName()
        {
            var profileName = GetCurrentProfileName(m_olApplication);
            // Only Outlook 11 with several profiles can use the shared "Outlook.2.11" folder, the
            // same name the profile lookup falls back to when it fails.
            if (GetMajorVersion(m_olApplication) == 11 && ProfileCount > 1)
            {
                var baseAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Outlook\\RalneLia\\");
                var oldStylePath = Path.Combine(baseAppDataPath, profileName);
                var newStylePath = Path.Combine(baseAppDataPath, "Outlook.2.11");
                // The shared folder is chosen only when no folder named after the profile exists
                // and the shared one does; otherwise the profile name is returned even if neither
                // folder exists.
                if (!Directory.Exists(oldStylePath) && Directory.Exists(newStylePath)) { return "Outlook.2.11"; }
            }
            return profileName;
        }

        /// <summary>
        /// Newer versions expose the profile name on the session; Outlook 11 with one profile uses
        /// the registry default; Outlook 11 with several profiles resolves it through the Contacts
        /// folder.
        /// </summary>
        public static string GetCurrentProfileNameFromApplication(Microsoft.Office.Interop.Outlook.Application olApplication)
        {
            if (GetMajorVersion(olApplication) > 11) { return olApplication.Session.CurrentProfileName; }
            if (GetMajorVersion(olApplication) == 11 && ProfileCount == 1) { return DefaultProfileName; }

            var result = string.Empty;

            try
            {
                // Goes through GetDefaultFolder, so the MAPI session must already have been read
                // through MAPISession for this lookup to find a folder.
                var folder = GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                result = ExtMAPIWrapper.GetProfileName(folder.StoreId, folder.Id);
            }
            catch(Exception)
            {
                // Any failure in the lookup yields the fixed shared name that
                // GetCurrentProfileFolderName also recognises.
                result = "Outlook.2.11";
            }

            return result;
        }

        public static string GetCurrentProfileName(Microsoft.Office.Interop.Outlook.Application olApplication = null)
        {
            // A cached or manually set name always wins, even when a different application is
            // passed in.
            if (!String.IsNullOrEmpty(olProfileName)) { return olProfileName; }
            if (olApplication == null && m_olApplication == null) { return String.Empty; }
            if (olApplication == null) { olApplication = m_olApplication; }

            // The result is cached for the life of the process, or until ResetProfileNameManually
            // clears it.
            olProfileName = GetCurrentProfileNameFromApplication(olApplication);


            return olProfileName;
        }

        public static bool IsApplicationStarted()
        {
            // Counts as started only when at least one explorer or inspector window is open, not
            // merely when an application reference exists.
            return (m_olApplication != null && (m_olApplication.Explorers.Count > 0 || m_olApplication.Inspectors.Count > 0));
        }

        public static string GetFolderPath(string sEntryID)
        {
            var sResult = String.Empty;

            // Both references must be present; the session is set only by the MAPISession getter,
            // so without that prior read an empty string is returned.
            if (m_olApplication != null && m_olMAPISession != null)
            {
                var objFolder = m_olMAPISession.GetItemFromID(sEntryID) as Microsoft.Office.Interop.Outlook.Folder;
                sResult = objFolder.FolderPath;

                // Releases the folder right after reading its path so no COM reference stays
                // behind.
                InteropMarshal.ReleaseComObject(ref objFolder);
            }

            return sResult;
        }

        /// <summary>
        /// Plain value describing a folder for display; an empty instance, with null strings, is
        /// what GetDefaultFolder returns on failure.
        /// </summary>
        public struct OlFolder
        {
            public string Id { get; set; }
            public string StoreId { get; set; }
            public string Path { get; set; }
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public bool IsReadOnly { get; set; }
            /// <summary>
            /// Example: Name "Contacts" with IsReadOnly and IsDefault both true gives "Contacts
            /// (read-only) (default)".
            /// </summary>
            public string DisplayName => $@"{Name}{(IsReadOnly ? " (read-only)" : "")}{(IsDefault ? " (default)" : "")}";
            /// <summary>
            /// "Bold" for default folders and an empty string otherwise.
            /// </summary>
            public string FontWeight => $@"{(IsDefault ? "Bold" : "")}";
        }


        /// <summary>
        /// Returns the default folder of the given type as an OlFolder, marked default and
        /// writable; any COMException, or a missing application or session, yields an empty
        /// OlFolder.
        /// </summary>
        public static OlFolder GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders olFolderType)
        {
            OlFolder returnFolder = new OlFolder();

            if (m_olApplication != null && m_olMAPISession != null)
            {
                Microsoft.Office.Interop.Outlook.Folder olMAPIFolder = null;
                try
                {
                    olMAPIFolder = (m_olMAPISession.GetDefaultFolder(olFolderType) as Microsoft.Office.Interop.Outlook.Folder);

                    returnFolder = new OlFolder()
                    {
                        Id = olMAPIFolder.EntryID,
                        StoreId = olMAPIFolder.StoreID,
                        Path = olMAPIFolder.FolderPath,
                        Name = OutlookFolders.GetFolderNameWithStorageName(m_olApplication, m_olMAPISession, olMAPIFolder.EntryID),
                        IsDefault = true,
                        IsReadOnly = false
                    };

                    // Returning inside try still runs the finally block, so the COM folder is
                    // released on both success and failure.
                    return returnFolder;
                }
                catch (COMException) { }
                finally { InteropMarshal.ReleaseComObject(ref olMAPIFolder); }
            }

            return returnFolder;
        }

        public static OutlookFolderInfo CreateCalendarFolder(string rootFolderId, string newFolderName)
        {
            return CreateFolder(rootFolderId, newFolderName, Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
        }

        public static OutlookFolderInfo CreateContactsFolder(string rootFolderId, string newFolderName)
        {
            return CreateFolder(rootFolderId, newFolderName, Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
        }

        /// <summary>
        /// Parameter order is reversed compared with the calendar and contacts variants, and the
        /// root ID is optional, defaulting to the default tasks folder.
        /// </summary>
        public static OutlookFolderInfo CreateTasksFolder(string newFolderName, string rootFolderId = null)
        {
            return CreateFolder(rootFolderId, newFolderName, Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
        }

        /// <summary>
        /// Adds a subfolder of the given type under the folder with rootFolderId, or under the
        /// default folder of that type when the ID is null or empty; returns null on a COMException
        /// or when the application or session is missing.
        /// </summary>
        public static OutlookFolderInfo CreateFolder(string rootFolderId, string newFolderName, Microsoft.Office.Interop.Outlook.OlDefaultFolders folderType)
        {
            OutlookFolderInfo returnObject = null;

            if (m_olApplication != null && m_olMAPISession != null)
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder olMAPIRootFolder;
                if (rootFolderId == null || rootFolderId.Equals(string.Empty))
                { olMAPIRootFolder = m_olMAPISession.GetDefaultFolder(folderType); }
                else
                { olMAPIRootFolder = m_olMAPISession.GetFolderFromID(rootFolderId); }

                var olMAPIFolders = olMAPIRootFolder.Folders;
                Microsoft.Office.Interop.Outlook.Folder olMAPINewFolder = null;
                try
                {
                    // Folders.Add takes the default-folder enum as the item type, so the new
                    // folder holds the same kind of items as its type argument.
                    olMAPINewFolder = (olMAPIFolders.Add(newFolderName, folderType) as Microsoft.Office.Interop.Outlook.Folder);

                    // Both Name and NameOnly receive the requested name; the entry ID and path
                    // come from the created folder.
                    returnObject = new OutlookFolderInfo
                    {
                        NameOnly = newFolderName,
                        Name = newFolderName,
                        FolderId = olMAPINewFolder.EntryID,
                        FolderPath = olMAPINewFolder.FolderPath
                    };
                    return returnObject;
                }
                catch (COMException) { /* return null object */ }
                finally
                {
                    // Released in reverse order of acquisition; the finally block runs after the
                    // return above too.
                    InteropMarshal.ReleaseComObject(ref olMAPINewFolder);
                    InteropMarshal.ReleaseComObject(ref olMAPIFolders);
                    InteropMarshal.ReleaseComObject(ref olMAPIRootFolder);
                }
            }

            return returnObject;
        }





        /// <summary>
        /// Convenience overload that uses the stored application, does nothing when none is set and
        /// discards the returned exception list.
        /// </summary>
        public static void GenerateSupportMail(Dictionary<string, string> dcSyncSettings, Dictionary<string, List<string>> dcSyncEventLogs, List<string> slProfiles = null)
        {
            if (m_olApplication == null) { return; }
            GenerateSupportMail(m_olApplication, dcSyncSettings, dcSyncEventLogs, slProfiles);
        }


        /// <summary>
        /// Collects diagnostics into attachments on a displayed support mail. A scratch mail first
        /// tests each file; the files that attach are gathered, the scratch is discarded, and a
        /// second mail receives them. Errors are collected and written into the mail body rather
        /// than thrown, although file and zip operations outside the try blocks can still throw.
        /// The returned list holds only errors raised after the body was written.
        /// </summary>
        public static List<Exception> GenerateSupportMail(Microsoft.Office.Interop.Outlook.Application application, Dictionary<string, string> dcSyncSettings, Dictionary<string, List<string>> dcSyncEventLogs, List<string> slProfiles = null)
        {
            var lstExceptions = new List<Exception>();
            var lstAttachedFilesPath = new List<string>();
            var lstFailedToAttachFiles = new List<string>();

            Microsoft.Office.Interop.Outlook.MailItem item = null;
            try { item = application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem); }
            catch (Exception ex) { lstExceptions.Add(new Exception($"Failed to create new MailItem: {ex.Message}", ex)); }
            // Without a scratch mail no attachment can be tested, so the method stops and returns
            // the creation error.
            if (item == null) { return lstExceptions; }

            var sBody = string.Empty;
            string sAdditionalNotes = String.Empty;

            object wmi = null;
            // Reads the Windows caption through WMI; only NotImplementedException is caught, so
            // other WMI failures propagate to the caller.
            try { wmi = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault(); }
            catch (NotImplementedException) { /* Mono has no WMI: the OSVersion string below is used. */ }
            // With WMI the caption and numeric version are combined; without it the runtime's
            // OSVersion text is used alone.
            var osName = (wmi != null) ? $"{wmi.ToString()} ({OSVersion.Version.ToString()})" : OSVersion.ToString();

            sBody += "Hello" + Environment.NewLine + Environment.NewLine;
            sBody += ("Problem Description*:" + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine);
            sBody += "*note: please describe problem or requested details, if it possible attach necessary screen shots";
            sBody += (Environment.NewLine + Environment.NewLine + Environment.NewLine);
            sBody += ("System details:" + Environment.NewLine);
            // The licence check appends ".1" or ".0" to the product version, so the reported
            // version also shows the licence result.
            sBody += ($"   RalneLia version: {ProductInfo.AppVer}{(Licensing.Verify() ? ".1" : ".0")}" + Environment.NewLine);
            sBody += ($"   Outlook version: {$"{Shared.InstallHelpers.OutlookInfo.FrendlyVersion} {(Shared.InstallHelpers.OutlookInfo.Outlook64 ? "x64" : "x86")} ({Shared.InstallHelpers.OutlookInfo.ProductVersion}{(!string.IsNullOrEmpty(Shared.InstallHelpers.OutlookInfo.CentennialVersion) ? $"-{Shared.InstallHelpers.OutlookInfo.CentennialVersion}" : string.Empty)})"}" + Environment.NewLine);
            if (!string.IsNullOrEmpty(Shared.InstallHelpers.OutlookInfo.CentennialLocation))
                sBody += ("   Centennial location:       " + Shared.InstallHelpers.OutlookInfo.CentennialLocation + Environment.NewLine);
            sBody += ("   System version: " + $"{osName + (Is64BitOperatingSystem ? " x64" : " x86")}" + Environment.NewLine);


            var strAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Outlook\\RalneLia");
            var operationsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "RalneLia");
            var commonAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RalneLia");
            var mainInstallLogFileName = "Install.log";
            var commonInstallLogFileName = "InstallCmmnFiles.log.txt";
            var appInstallLogFileName = "InstallCmmnApp.log.txt";
            var iErrorLogFileName = "ReportIssue.log";

            // Called for its side effect before any copying; its boolean result is not used here.
            Shared.InstallHelpers.OutlookInfo.CentennialLocalCacheDirectoryExists();

            // The web log is zipped on its own and attached separately from the per-profile report
            // zips.
            var webLogFilePath = Path.Combine(strAppDataFolderPath, "ol4gm.net.web.log");
            if (File.Exists(webLogFilePath))
            {
                using (var zip = new ZipFile())
                {
                    // An empty directory path puts the file at the root of the zip.
                    zip.AddFile(webLogFilePath, string.Empty);

                    var dstWebLogFilePath = Path.Combine(strAppDataFolderPath, "ol4gm.net.web.log.zip");
                    zip.Save(dstWebLogFilePath);

                    if (File.Exists(dstWebLogFilePath))
                    {
                        try
                        {
                            item.Attachments.Add(dstWebLogFilePath);
                            lstAttachedFilesPath.Add(dstWebLogFilePath);
                        }
                        catch (Exception ex)
                        {
                            lstExceptions.Add(new Exception($"Failed to attach \"ol4gm.net.web.log.zip\": {ex.Message}", ex));
                        }
                    }
                }
            }



            // Everything below, including the per-profile report zips, runs only when the
            // application data folder exists; otherwise the final mail carries at most the web log
            // zip.
            if (Directory.Exists(strAppDataFolderPath))
            {
                var listOfLogFiles = new List<string>()
                {
                    mainInstallLogFileName,
                    "Addin.log",
                    "SyncApp.log",
                    "AgentEvents.log",
                    "ol4gmsync.svclog",//DEFAULT APPDATA-stored services
                    "ol4gmvsto.svclog"//DEFAULT APPDATA-stored services
                };

                foreach (var logFile in listOfLogFiles)
                {
                    var filePath = Path.Combine(strAppDataFolderPath, logFile);
                    // Each log is attached as a ".txt" copy, leaving the original in place; the
                    // copy is what later gets attached to the final mail and deleted.
                    string appDataLogPath = $"{filePath}.txt";

                    if (File.Exists(filePath))
                    {
                        File.Copy(filePath, appDataLogPath, true);
                        if (File.Exists(appDataLogPath))
                        {
                            // The copy is also placed in the Centennial local cache;
                            // DeleteFilesFromCentennialLocalCache removes it again when the final
                            // mail is built.
                            Shared.InstallHelpers.OutlookInfo.CopyFilesToCentennialLocalCache(appDataLogPath);
                            try
                            {
                                item.Attachments.Add(appDataLogPath);
                                lstAttachedFilesPath.Add(appDataLogPath);

                                //Crop big files
                                if (logFile.EndsWith(".log"))
                                    FileManager.CutFile(filePath, 1000);
                            }
                            catch (Exception ex)
                            {
                                lstExceptions.Add(new Exception($"Failed to attach \"{logFile}.txt\": {ex.Message}", ex));
                                // Copies that fail to attach are recorded so they can be put into
                                // the report zip instead and listed in the error log.
                                lstFailedToAttachFiles.Add(appDataLogPath);
                            }
                        }
                    }
                }

                // The install log from the common program files folder is copied under a different
                // name so it does not overwrite the application data install log.
                if (File.Exists(Path.Combine(operationsFolderPath, mainInstallLogFileName)))
                {
                    File.Copy(Path.Combine(operationsFolderPath, mainInstallLogFileName), Path.Combine(strAppDataFolderPath, commonInstallLogFileName), true);
                    Shared.InstallHelpers.OutlookInfo.CopyFilesToCentennialLocalCache(Path.Combine(strAppDataFolderPath, commonInstallLogFileName));
                    try
                    {
                        item.Attachments.Add(Path.Combine(strAppDataFolderPath, commonInstallLogFileName));
                        lstAttachedFilesPath.Add(Path.Combine(strAppDataFolderPath, commonInstallLogFileName));
                    }
                    catch (Exception ex)
                    {
                        lstExceptions.Add(new Exception($"Failed to attach \"{commonInstallLogFileName}\": {ex.Message}", ex));
                        lstFailedToAttachFiles.Add(Path.Combine(strAppDataFolderPath, commonInstallLogFileName));
                        // This path is also added to the attached list, so the final mail tries it
                        // again and then deletes it.
                        lstAttachedFilesPath.Add(Path.Combine(strAppDataFolderPath, commonInstallLogFileName));
                    }
                }

                // The install log under common application data gets a third name so all three
                // install logs can travel side by side.
                if (File.Exists(Path.Combine(commonAppDataFolderPath, mainInstallLogFileName)))
                {
                    File.Copy(Path.Combine(commonAppDataFolderPath, mainInstallLogFileName), Path.Combine(strAppDataFolderPath, appInstallLogFileName), true);
                    Shared.InstallHelpers.OutlookInfo.CopyFilesToCentennialLocalCache(Path.Combine(strAppDataFolderPath, appInstallLogFileName));
                    try
                    {
                        item.Attachments.Add(Path.Combine(strAppDataFolderPath, appInstallLogFileName));
                        lstAttachedFilesPath.Add(Path.Combine(strAppDataFolderPath, appInstallLogFileName));
                    }
                    catch (Exception ex)
                    {
                        lstExceptions.Add(new Exception($"Failed to attach \"{appInstallLogFileName}\": {ex.Message}", ex));
                        lstFailedToAttachFiles.Add(Path.Combine(strAppDataFolderPath, appInstallLogFileName));
                    }
                }

                // The Addin.log under common application data is renamed on copy so it does not
                // collide with the application data Addin.log copy above.
                var fAddinLogName = "Addin.log";
                var fsAddinLogPath = Path.Combine(commonAppDataFolderPath, fAddinLogName);
                if (File.Exists(fsAddinLogPath))
                {
                    var appDataLogPath = "AddinCmmnApp.log.txt";
                    appDataLogPath = Path.Combine(strAppDataFolderPath, appDataLogPath);

                    File.Copy(fsAddinLogPath, appDataLogPath, true);
                    Shared.InstallHelpers.OutlookInfo.CopyFilesToCentennialLocalCache(appDataLogPath);

                    try
                    {
                        item.Attachments.Add(appDataLogPath);
                        lstAttachedFilesPath.Add(appDataLogPath);
                    }
                    catch (Exception ex)
                    {
                        lstExceptions.Add(new Exception($"Failed to attach \"{fAddinLogName}.txt\": {ex.Message}", ex));
                        lstFailedToAttachFiles.Add(appDataLogPath);
                    }
                }

                // The list of failed attachments is written to a log file that the report zips
                // include, so the files' names still reach the mail.
                if (lstFailedToAttachFiles.Count > 0)
                {
                    string sLogs = $"Report an Issue failed to add attachments:{Environment.NewLine}";
                    foreach (string sFailedFile in lstFailedToAttachFiles)
                    {
                        sLogs += $" - {sFailedFile}{Environment.NewLine}";
                    }

                    // From here the variable holds a full path; if nothing failed it keeps the
                    // bare file name, which File.Exists resolves against the current directory.
                    iErrorLogFileName = Path.Combine(strAppDataFolderPath, iErrorLogFileName);
                    using (TextWriter tw = new StreamWriter(iErrorLogFileName, false))
                    {
                        tw.WriteLine(sLogs);
                    }
                }
                // With no profile list the current profile alone is reported, and the first entry
                // of each dictionary is re-keyed under its folder name; both dictionaries must
                // then hold at least one entry, or ElementAt(0) throws.
                if (slProfiles == null)
                {
                    slProfiles = new List<string>() { OutlookFactory.CurrentProfileFolderName };
                    var ssBackup = dcSyncSettings[dcSyncSettings.Keys.ElementAt(0)];
                    dcSyncSettings.Clear();
                    dcSyncSettings.Add(OutlookFactory.CurrentProfileFolderName, ssBackup);

                    var esBackup = dcSyncEventLogs[dcSyncEventLogs.Keys.ElementAt(0)];
                    dcSyncEventLogs.Clear();
                    dcSyncEventLogs.Add(OutlookFactory.CurrentProfileFolderName, esBackup);
                }

                // One-based index used to give each profile's zip a distinct name when there are
                // several profiles.
                var iSyncProfileIndex = 0;
                foreach (var syncProfile in slProfiles)
                {
                    iSyncProfileIndex++;

                    // The shared error-log folder is checked for every profile but added only in
                    // the single-profile case below.
                    var errorLogs_Default = Path.Combine(strAppDataFolderPath, "Default\\ErrorLogs");
                    var profileType = "msi";

                    var sDbSettingsPath = Path.Combine(strAppDataFolderPath, syncProfile, "Settings.db");
                    var dbCentennialCachePath = Shared.InstallHelpers.OutlookInfo.GetCentennialLocalCacheDatabase(sDbSettingsPath);
                    // When no settings database exists locally but the Centennial cache has one,
                    // the profile is reported as "store" and paths are taken from the Centennial
                    // working folder; the reassignment persists for the rest of the loop,
                    // including later profiles.
                    if (!File.Exists(sDbSettingsPath) && File.Exists(dbCentennialCachePath))
                    {
                        strAppDataFolderPath = Shared.InstallHelpers.OutlookInfo.CentennialAddinWorkingFolder;
                        profileType = "store";
                    }
                    var errorLogs = Path.Combine(strAppDataFolderPath, syncProfile + "\\ErrorLogs");
                    var mergeDetails = Path.Combine(strAppDataFolderPath, syncProfile + "\\MergeDetails");
                    var responses = Path.Combine(strAppDataFolderPath, syncProfile + "\\Responses");
                    var syncProfilePath = Path.Combine(strAppDataFolderPath, syncProfile);


                    // The Centennial cache counterpart of the error-log folder, added to the
                    // scanned folders when it differs and exists.
                    var dbCentennialCacheExceptionsFolderPath = Shared.InstallHelpers.OutlookInfo.GetCentennialLocalCacheDatabase(errorLogs);
                    var settingsFile = Path.Combine(syncProfilePath, _settingsFileName);
                    var syncEventsFile = Path.Combine(syncProfilePath, _syncEventsFileName);

                    // Settings are written only when the dictionary has text for this profile; the
                    // file is created in the profile folder, so that folder must already exist.
                    if (dcSyncSettings.ContainsKey(syncProfile))
                    {
                        var strSettings = dcSyncSettings[syncProfile];
                        if (!String.IsNullOrEmpty(strSettings))
                        {
                            using (TextWriter tw = new StreamWriter(settingsFile))
                            {
                                tw.WriteLine(strSettings);
                            }
                        }
                    }

                    // Event lines are written one per line; an empty or null list leaves no events
                    // file behind.
                    if (dcSyncEventLogs.ContainsKey(syncProfile))
                    {
                        List<string> logs = dcSyncEventLogs[syncProfile];
                        if (logs != null && logs.Count > 0)
                        {
                            TextWriter tw = new StreamWriter(syncEventsFile);

                            foreach (string sLog in logs)
                            {
                                tw.WriteLine(sLog);
                            }

                            tw.Close();
                        }
                    }
                    using (var zip = new ZipFile())
                    {
                        // Example: with three profiles the second zip is
                        // "2-EventAndExceptionReports.zip"; with one profile it is just
                        // "EventAndExceptionReports.zip".
                        var dstZipFilePath = Path.Combine(strAppDataFolderPath, string.Format("{0}{1}EventAndExceptionReports.zip",
                            slProfiles.Count > 1 ? iSyncProfileIndex.ToString() : string.Empty,
                            slProfiles.Count > 1 ? "-" : string.Empty));

                        // An empty marker file whose name records the profile and its type, msi or
                        // store, so the zip shows which one was reported.
                        var dstSyncAccountDataPath = Path.Combine(strAppDataFolderPath, $"{syncProfile}-{profileType}.txt");
                        {
                            // File.Create's handle is disposed right after the zip records the
                            // path; the file's content is read only when the zip is saved.
                            using (File.Create(dstSyncAccountDataPath))
                            {
                                zip.AddFile(dstSyncAccountDataPath, string.Empty);
                            }
                        }

                        if (Directory.Exists(syncProfilePath) &&
                            Directory.GetFiles(syncProfilePath, _syncEventsFileName).Length > 0)
                        {
                            foreach (string file in Directory.GetFiles(syncProfilePath, _syncEventsFileName))
                            {
                                zip.AddFile(file, string.Empty);
                            }
                        }
                        if (Directory.Exists(syncProfilePath) &&
                            Directory.GetFiles(syncProfilePath, _settingsFileName).Length > 0)
                        {
                            foreach (string file in Directory.GetFiles(syncProfilePath, _settingsFileName))
                            {
                                zip.AddFile(file, string.Empty);
                            }
                        }

                        // The profile's own error-log folder is always scanned first; the other
                        // folders are added only when different and present.
                        var exceptionsFolders = new List<string>() { errorLogs };
                        if (!exceptionsFolders.Contains(dbCentennialCacheExceptionsFolderPath) && Directory.Exists(dbCentennialCacheExceptionsFolderPath))
                            exceptionsFolders.Add(dbCentennialCacheExceptionsFolderPath);
                        // The shared Default folder is added only for a single non-Default
                        // profile.
                        if (!exceptionsFolders.Contains(errorLogs_Default) && Directory.Exists(errorLogs_Default)
                            && !syncProfile.Equals("Default") && slProfiles.Count == 1)
                            exceptionsFolders.Add(errorLogs_Default);


                        // True only while the first folder is processed, so files from the shared
                        // Default folder, never first here, go into a "Default" directory in the
                        // zip; when the profile is itself "Default" its files stay at the root.
                        var defaultEventsAdd = true;
                        foreach (var exceptionsFolder in exceptionsFolders)
                        {
                            if (Directory.Exists(exceptionsFolder) &&
                                Directory.GetFiles(exceptionsFolder, "Ex*.log").Length > 0)
                            {
                                // At most 70 exception logs per folder, taken from the top of a
                                // descending sort by full path.
                                foreach (string file in Directory.EnumerateFiles(exceptionsFolder, "Ex*.log").OrderByDescending(f => f).Take(70))
                                {
                                    zip.AddFile(file, exceptionsFolder.Equals(errorLogs_Default) && !defaultEventsAdd ? "Default" : string.Empty);
                                }
                            }

                            defaultEventsAdd = false;
                        }

                        // Group logs are taken from the profile's error-log folder only, without a
                        // count limit.
                        if (Directory.Exists(errorLogs) &&
                            Directory.GetFiles(errorLogs, "Groups*.log").Length > 0)
                        {
                            foreach (string file in Directory.GetFiles(errorLogs, "Groups*.log"))
                            {
                                zip.AddFile(file, string.Empty);
                            }
                        }

                        var mailFolders = new List<string>() { mergeDetails, responses };
                        foreach (var mailFolder in mailFolders)
                        {
                            if (Directory.Exists(mailFolder) &&
                                Directory.GetFiles(mailFolder, "*.txt").Length > 0)
                            {
                                var directoryInfo = new DirectoryInfo(mailFolder);
                                // The 10 newest text files by creation time per folder; files over
                                // 200 KB are skipped and listed in the mail notes instead.
                                foreach (var file in directoryInfo.GetFileSystemInfos("*.txt").OrderByDescending(f => f.CreationTime).Take(10))
                                {
                                    // Example: a 3000 KB file gives fileSizeKb 3000 and fileSizeMb
                                    // 2, noted as "2MB"; a 350 KB file gives fileSizeMb 0 and is
                                    // noted as "350KB".
                                    var fileSizeKb = (int)(new FileInfo(file.FullName).Length / 1024);
                                    var fileSizeMb = fileSizeKb / 1024;
                                    if (fileSizeKb <= 200) { zip.AddFile(file.FullName, string.Empty); }
                                    else
                                    {
                                        sAdditionalNotes = $"{sAdditionalNotes} - File not attached with size limit: size {(fileSizeMb > 0 ? fileSizeMb : fileSizeKb)}{(fileSizeMb > 0 ? "MB" : "KB")} \"{file.Name}\"{Environment.NewLine}";
                                    }
                                }
                            }
                        }

                        {
                            // Added only when present in the profile folder.
                            var compatibilityFile = Path.Combine(syncProfilePath, "userWindowsZones.dat");

                            if (File.Exists(compatibilityFile))
                            {
                                zip.AddFile(compatibilityFile, string.Empty);
                            }

                            {
                                // The VSTO log sits next to the running assembly, not in the
                                // application data folder.
                                var addinVstoLogPath = Path.Combine(AssemblyHelper.GetAssemblyDirectory(), "RalneLia.Connect.VSTO.vsto.log");
                                if (File.Exists(addinVstoLogPath)) { zip.AddFile(addinVstoLogPath, string.Empty); }

                                // Files that failed to attach directly travel inside the zip
                                // instead.
                                foreach (var file in lstFailedToAttachFiles)
                                {
                                    if (File.Exists(file)) { zip.AddFile(file, string.Empty); }
                                }

                                if (File.Exists(iErrorLogFileName)) { zip.AddFile(iErrorLogFileName, string.Empty); }

                                // Saving reads every added file now, so all of them must still
                                // exist at this point.
                                zip.Save(dstZipFilePath);

                                if (File.Exists(dstZipFilePath))
                                {
                                    Shared.InstallHelpers.OutlookInfo.CopyFilesToCentennialLocalCache(dstZipFilePath);
                                    try
                                    {
                                        item.Attachments.Add(dstZipFilePath);
                                        lstAttachedFilesPath.Add(dstZipFilePath);
                                    }
                                    catch (Exception ex) { lstExceptions.Add(new Exception($"Failed to attach \"{Path.GetFileName(dstZipFilePath)}\": {ex.Message}", ex)); }

                                    // The generated settings, events and marker files are deleted
                                    // only when the zip exists; they stay on disk otherwise.
                                    if (File.Exists(settingsFile)) { File.Delete(settingsFile); }
                                    if (File.Exists(syncEventsFile)) { File.Delete(syncEventsFile); }
                                    if (File.Exists(dstSyncAccountDataPath)) { File.Delete(dstSyncAccountDataPath); }
                                }
                            }
                        }
                    }
                }
            }

            // The scratch mail existed only to test attachments; it is discarded without saving,
            // and the successful paths go to the fresh mail below.
            item.Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
            InteropMarshal.FinalReleaseComObject(ref item);

            Microsoft.Office.Interop.Outlook.MailItem newMail = null;
            try { newMail = application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem); }
            catch (Exception ex) { lstExceptions.Add(new Exception($"Failed to create new MailItem: {ex.Message}", ex)); }
            if (newMail == null) { return lstExceptions; }

            // Each file that attached to the scratch mail is attached again and then deleted along
            // with its Centennial cache copy, so the final mail holds the only copies of these
            // generated files.
            foreach (var filePath in lstAttachedFilesPath)
            {
                // Once a report zip is reached, the files bundled into it, the failed attachments
                // and the error log, are no longer needed on disk and are deleted first.
                if (filePath.Contains("EventAndExceptionReports.zip"))
                {
                    lstFailedToAttachFiles.Add(iErrorLogFileName);
                    foreach (var file in lstFailedToAttachFiles)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);

                            Shared.InstallHelpers.OutlookInfo.DeleteFilesFromCentennialLocalCache(file);
                        }
                    }
                }

                newMail.Attachments.Add(filePath);
                File.Delete(filePath);

                Shared.InstallHelpers.OutlookInfo.DeleteFilesFromCentennialLocalCache(filePath);
            }

            // Records which mail operation was running so the error message names the failing
            // step.
            var step = string.Empty;
            try
            {
                step = "Subject"; newMail.Subject = "RalneLia Support Request";
                step = "To"; newMail.To = @"'RalneLia Team' <support@mail.example>";
                // The mail is shown before the body is set, so the generated text is written into
                // the opened item.
                step = "Display"; ((Microsoft.Office.Interop.Outlook._MailItem)newMail).Display(Type.Missing);

                if (!String.IsNullOrEmpty(sAdditionalNotes))
                {
                    step = "Notes";
                    sBody += $"{Environment.NewLine}Notes:{Environment.NewLine}";
                    sBody += $"{sAdditionalNotes}{Environment.NewLine}";
                }
                if (lstExceptions.Count > 0)
                {
                    step = "Exceptions";
                    sBody += $"{Environment.NewLine}Errors:{Environment.NewLine}";
                    foreach (var exception in lstExceptions) { sBody += $" - {exception.Message}{Environment.NewLine}"; }
                    // Errors collected so far are reported in the body and cleared, so the
                    // returned list holds only a failure from this final block.
                    lstExceptions.Clear();
                }

                // The mail's existing body is kept after the generated text rather than replaced.
                step = "Body_get"; var sBodyOrg = newMail.Body;
                step = "Body_set"; newMail.Body = $"{sBody}{sBodyOrg}";
            }
            catch (Exception ex) { lstExceptions.Add(new Exception($"Failed to update subject, body and display MailItem ({step}): {ex.Message}", ex)); }

            return lstExceptions;
        }

        /// <summary>
        /// Appends a formatted exception report to SyncApp.log in the add-in's application data
        /// folder, creating the folder if needed; GenerateSupportMail later attaches that same log.
        /// </summary>
        public static void WriteExceptionToGlobalLogFile(Exception ex)
        {
            var globalLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Outlook\\RalneLia");
            if (!Directory.Exists(globalLogDirectory))
            {
                Directory.CreateDirectory(globalLogDirectory);
            }
            // Opened in append mode, so earlier reports stay in the file.
            StreamWriter _sw = new StreamWriter(Path.Combine(globalLogDirectory, "SyncApp.log"), true);
            _sw.WriteLine("");
            _sw.WriteLine("");
            _sw.WriteLine("RalneLia version: " + ProductInfo.VersionNumber);
            _sw.WriteLine("OS version: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86"));
            _sw.WriteLine("");
            _sw.WriteLine("");
            _sw.WriteLine("Type: " + ex.GetType()?.ToString());
            _sw.WriteLine("Message: \n" + ex.Message);
            _sw.WriteLine("");
            // Empty after the label when there is no inner exception, because the null-conditional
            // call yields null.
            _sw.WriteLine("Inner exception: \n" + ex.InnerException?.ToString());
            _sw.WriteLine("");
            _sw.WriteLine("Stack trace:\n" + ex.StackTrace);
            _sw.WriteLine("");
            _sw.WriteLine("");
            _sw.Close();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        //Focus the main window of Outlook
        public static void ActivateOutlookWindow()
        {
            // Uses the current process's main window handle; when that handle is zero the method
            // returns without doing anything.
            var process = Process.GetCurrentProcess();

            if (process.MainWindowHandle != IntPtr.Zero)
            {
                SetForegroundWindow(process.MainWindowHandle);
                return;
            }
        }
    }
}
