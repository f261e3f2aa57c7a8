/*
 * Walks the folder tree of an Outlook session and fills one of three containers with the folders
 * that hold a requested item type: a flat List<OutlookFolderInfo>, a nested
 * List<OutlookSubFolderInfo> or a WinForms TreeView. The public entry points all go through
 * GetAllOutlookFoldersByItemType, which calls the recursive GetAllOutlookFolders and retries with
 * a smaller depth when an attempt finds nothing. When the container is still empty after that, it
 * gets a single placeholder entry. Scan options, the depth limit and the scan log text are static
 * fields, so InitScanOptions and every scan in the process share them. Helpers find each store's
 * Deleted Items folder, which the recursion does not descend into, and read item counts and
 * read-only status for matching folders; the COM objects they obtain are passed to
 * InteropMarshal.ReleaseComObject.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Linq;

using System.ServiceProcess;
using System.Runtime.InteropServices;

using System.Text.RegularExpressions;

using Microsoft.Office.Interop.Outlook;

using Shared.Managers;
using Shared.Extensions;

using Exception = System.Exception;

namespace Shared.Core {
    /// <summary>
    /// Has only static members, so its fields act as process-wide settings and as per-scan state
    /// for every caller.
    /// </summary>
    public class OutlookFolders {
        // Flags
        private static bool fRealTimeAppendLogExceptions = false;
        /// <summary>
        /// Used both as the prefix of failure log lines and as the Name or Text of the placeholder
        /// entry added when a scan leaves its container empty.
        /// </summary>
        private static string sInvalidStorage = @"Error with enumerating Storage/Folder structure";
        /// <summary>
        /// Set by InitScanOptions and read only when a scan connects the MAPI wrapper to a profile.
        /// </summary>
        private static string sCurrentProfileName = string.Empty;

        /// <summary>
        /// Highest recursion level GetAllOutlookFolders accepts, where level 0 is the session's
        /// top-level stores. The retry loop lowers it during a scan and puts the saved value back
        /// afterwards.
        /// </summary>
        private static int nScanSubfoldersDepth = 25;
        private static bool fScanSharePointFolders = false;
        private static bool fScanSharePointSubfolders = false;
        private static bool fScanPublicFolders = false;
        /// <summary>
        /// When true, a scan first connects the MAPI wrapper, and the count and read-only helpers
        /// ask MAPI before falling back to the object model. A failed connect sets it to false, and
        /// because the field is static that also holds for later scans.
        /// </summary>
        private static bool fUseMAPIWithEnumerateFolders = false;

        /// <summary>
        /// A non-zero value set through OutlookMajorVersion takes precedence over reading
        /// Application.Version in GetOLMajorVersion.
        /// </summary>
        private static int nolMajorVersion = 0;
        public static int OutlookMajorVersion {
            get { return nolMajorVersion; }
            set { nolMajorVersion = value; }
        }

        /// <summary>
        /// Parses Application.Version with System.Version and keeps the major part, so
        /// "16.0.0.1234" gives 16. The parsed value is not stored, so each call without an override
        /// reads the COM property again.
        /// </summary>
        private static int GetOLMajorVersion(Microsoft.Office.Interop.Outlook.Application olApplication) {
            //
            // Return globally stored Outlook.Version or get them from olApplication
            // FYI Versions: http://en.wikipedia.org/wiki/Microsoft_Office_Outlook#Releases
            //
            if (OutlookMajorVersion != 0) { return OutlookMajorVersion; }

            Version version = new Version(olApplication.Version);
            return version.Major;
        }

        // LOG's
        private static string _sExtDebugLog = string.Empty;

        private class OutlookFoldersException : System.Exception {
            public OutlookFoldersException() { }
            public OutlookFoldersException(string message) : base(message) { }
            public OutlookFoldersException(string message, System.Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// Copies the scan settings into the static fields. When fStorageSubfolders is false the
        /// depth is fixed at 2 and nSubfoldersDepth is ignored; otherwise the long is cast to int.
        /// </summary>
        public static void InitScanOptions(string sProfileName, bool fStorageSubfolders, long nSubfoldersDepth, bool fSharePointFolders, bool fSharePointSubfolders, bool scanPublicFolders, bool fUseMAPI) {
            sCurrentProfileName = sProfileName;
            nScanSubfoldersDepth = !fStorageSubfolders ? 2 : (int)nSubfoldersDepth;
            fScanSharePointFolders = fSharePointFolders;
            fScanSharePointSubfolders = fSharePointSubfolders;
            fScanPublicFolders = scanPublicFolders;
            fUseMAPIWithEnumerateFolders = false;
        }

        /// <summary>
        /// Collects contact-type folders as a flat list. The list is never empty on return, because
        /// the worker inserts one entry named with sInvalidStorage when nothing matched.
        /// </summary>
        public static List<OutlookFolderInfo> GetAllContactFoldersAsList(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession) {

            List<OutlookFolderInfo> lstContactFolders = new List<OutlookFolderInfo>();
            OutlookFolders.GetAllOutlookFoldersByItemType(olApplication, olMAPISession, ref lstContactFolders, Microsoft.Office.Interop.Outlook.OlItemType.olContactItem);

            return lstContactFolders;
        }

        /// <summary>
        /// Works like GetAllContactFoldersAsList, for appointment-type folders.
        /// </summary>
        public static List<OutlookFolderInfo> GetAllCalendarFoldersAsList(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession) {

            List<OutlookFolderInfo> lstCalendarFolders = new List<OutlookFolderInfo>();
            OutlookFolders.GetAllOutlookFoldersByItemType(olApplication, olMAPISession, ref lstCalendarFolders, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);

            return lstCalendarFolders;
        }

        /// <summary>
        /// The TreeView's existing nodes are cleared at the start of each attempt. The result is
        /// the outcome of the last attempt, even when a placeholder node was added afterwards.
        /// </summary>
        public static bool GetAllFoldersByItemTypeAsTree(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, ref TreeView lFoldersTree, Microsoft.Office.Interop.Outlook.OlItemType olItemsType) {
            return OutlookFolders.GetAllOutlookFoldersByItemType(olApplication, olMAPISession, ref lFoldersTree, olItemsType);
        }

        /// <summary>
        /// Fills a nested list in which each entry's SubFolders holds its children, in the same
        /// order the tree variant would show them.
        /// </summary>
        public static bool GetAllFoldersByItemTypeAsHierarchyList(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession,
            ref List<OutlookSubFolderInfo> result, Microsoft.Office.Interop.Outlook.OlItemType olItemsType) {
            return OutlookFolders.GetAllOutlookFoldersByItemType(olApplication, olMAPISession, ref result, olItemsType);
        }

        /// <summary>
        /// Performs one complete scan. It resets the exception aggregator and the scan log,
        /// optionally connects MAPI, and then calls GetAllOutlookFolders, retrying at smaller
        /// depths. T is dispatched by runtime type checks, so only the three supported container
        /// types receive folders; for any other T the scan only writes log text.
        /// </summary>
        private static bool GetAllOutlookFoldersByItemType<T>(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, ref T lContainer,
            Microsoft.Office.Interop.Outlook.OlItemType olItemsType) {
            bool fResult = false;

            // Exception Manager initialize?
            ExceptionAgregator.Initialize();
            fRealTimeAppendLogExceptions = false;

            // The log text covers one scan only. Clearing it here keeps lines from an earlier scan
            // out of the text handed to StoreScanLog at the end.
            _sExtDebugLog = string.Empty;
            LogException(string.Format(@"Enumarate Outlook Folders: {0}", olItemsType, Environment.NewLine));

            // MAPI Options handling
            bool fConnectedProfile = false;
            if (fUseMAPIWithEnumerateFolders) {
                LogException(string.Format(@"MAPI Connect to profile: {0}", sCurrentProfileName));
                fConnectedProfile = Shared.ExtMAPI.ExtMAPIWrapper.ConnectToProfile(sCurrentProfileName);
                // Falls back to object-model reads when the profile connect fails, and remembers
                // that the connect failed so the disconnect below is skipped.
                if (!fConnectedProfile) { fUseMAPIWithEnumerateFolders = false; }
            }

            // Recursion
            int nStorageSubfoldersDepth = OutlookFolders.nScanSubfoldersDepth;
            bool fInvalidStorage = false; //sInvalidStorage
            do {
                // catch OLE erros - will help me with error reporting
                try {
                    // Every attempt starts from an empty container, so entries or nodes from a
                    // failed deeper attempt do not mix with the next attempt's results.
                    if (lContainer is List<OutlookFolderInfo>) { (lContainer as List<OutlookFolderInfo>).Clear(); }
                    if (lContainer is List<OutlookSubFolderInfo>) { (lContainer as List<OutlookSubFolderInfo>).Clear(); }
                    if (lContainer is TreeView) { (lContainer as TreeView).Nodes.Clear(); }
                    LogException(string.Format(@"GetAllOutlookFolders start, depth: {0}{1}{1}", OutlookFolders.nScanSubfoldersDepth, Environment.NewLine));
                    fResult = OutlookFolders.GetAllOutlookFolders(olApplication, olMAPISession, ref lContainer, olItemsType);
                    LogException(string.Format(@"{1}GetAllOutlookFolders finish, result: {0}", fResult, Environment.NewLine));
                }
                catch (Exception ex) {
                    // An exception leaves fResult false, so the depth reduction below runs for
                    // thrown failures as well as for empty results.
                    fInvalidStorage = true;
                    LogException(string.Format(@"{0} ({1}, {2})", sInvalidStorage, olItemsType.ToString(), OutlookFolders.nScanSubfoldersDepth), ex);
                }

                if (!fResult) {
                    fInvalidStorage = true; //sInvalidStorage 
                    LogException(string.Format(@"{0} ({1}, {2}){3}", sInvalidStorage, olItemsType.ToString(), OutlookFolders.nScanSubfoldersDepth, Environment.NewLine));

                    // The depth steps down 25 -> 3 -> 2 -> 1 -> 0, and the loop stops when it
                    // reaches 0. With the default of 25 the attempts run at depths 25, 3, 2 and 1;
                    // with the depth of 2 set by InitScanOptions they run at 2 and 1.
                    if (OutlookFolders.nScanSubfoldersDepth > 3) { OutlookFolders.nScanSubfoldersDepth = 3; }
                    else if (OutlookFolders.nScanSubfoldersDepth > 2) { OutlookFolders.nScanSubfoldersDepth = 2; }
                    else if (OutlookFolders.nScanSubfoldersDepth > 1) { OutlookFolders.nScanSubfoldersDepth = 1; }
                    else { OutlookFolders.nScanSubfoldersDepth = 0; }
                }
                LogException(string.Format(@"New attempt, new depth: {0}, result: {1}", OutlookFolders.nScanSubfoldersDepth, fResult));
            } while (!fResult && OutlookFolders.nScanSubfoldersDepth > 0);

            // Restores the configured depth so that the next scan starts again from the full value
            // instead of the reduced one.
            OutlookFolders.nScanSubfoldersDepth = nStorageSubfoldersDepth;

            if (fUseMAPIWithEnumerateFolders) {
                if (fConnectedProfile) {
                    LogException(string.Format(@"MAPI Disconnect with profile"));
                    Shared.ExtMAPI.ExtMAPIWrapper.Disconnect();
                }
                LogException(string.Format(@"MAPI logs"));
                System.Array mapiLogArray = Shared.ExtMAPI.ExtMAPIWrapper.GetMapiLogArray() as System.Array;
                // The collected MAPI log lines are joined into the scan log only when some attempt
                // failed or threw.
                if (fInvalidStorage && mapiLogArray != null) {
                    string sMapiLog = string.Empty;
                    foreach (string log in mapiLogArray) {
                        sMapiLog += log + Environment.NewLine;
                    }
                    LogException(string.Format(@"GetAllOutlookFoldersByItemType MAPI log: {0}{1}{0}", Environment.NewLine, sMapiLog));
                }
            }

            LogException(string.Format(@"DONE - Enumarate Outlook Folders: {0}", olItemsType));
            // Aggregated exceptions are written into the scan log when any were recorded;
            // otherwise the aggregator is reset for the next use.
            if (ExceptionAgregator.Count > 0) { LogException(ExceptionAgregator.GetComplexEventLog()); }
            else { ExceptionAgregator.Reset(); }

            fRealTimeAppendLogExceptions = false;
            // With a null message this appends just a line break to the scan log before the log is
            // handed on.
            LogException(null);


            if (!string.IsNullOrEmpty(_sExtDebugLog)) {
                StoreScanLog(string.Format(@"Outlook folders scan log:{1}{0}", _sExtDebugLog, Environment.NewLine));
            }

            // Add default unknown/error folders or empty messages
            if (lContainer is List<OutlookFolderInfo> && (lContainer as List<OutlookFolderInfo>).Count == 0) { (lContainer as List<OutlookFolderInfo>).Add(new OutlookFolderInfo { Name = sInvalidStorage }); }
            // Like the flat-list check just above, an empty hierarchy list or tree gets one
            // placeholder named with sInvalidStorage so the UI has something to show. The returned
            // value still reports the scan's real outcome.
            if (lContainer is List<OutlookSubFolderInfo> && (lContainer as List<OutlookSubFolderInfo>).Count == 0) { (lContainer as List<OutlookSubFolderInfo>).Add(new OutlookSubFolderInfo { Name = sInvalidStorage }); }
            if (lContainer is TreeView && (lContainer as TreeView).Nodes.Count == 0) { (lContainer as TreeView).Nodes.Add(new TreeNode { Text = sInvalidStorage }); }

            return fResult;
        }

        /// <summary>
        /// Recursive walk over one Folders collection. The root call passes olFolders as null and
        /// uses the session's top-level stores. Each recursive call receives a folder's Folders
        /// collection, the incremented level and the same processed-folder and Deleted Items
        /// dictionaries. It also receives either the same container (flat list or tree) or the new
        /// entry's SubFolders list.
        /// </summary>
        private static bool GetAllOutlookFolders<T>(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession,
            ref T olItemFolders, Microsoft.Office.Interop.Outlook.OlItemType olItemsType = Microsoft.Office.Interop.Outlook.OlItemType.olContactItem, Microsoft.Office.Interop.Outlook.Folders olFolders = null,
            System.Windows.Forms.TreeNodeCollection trNodeCollection = null, bool fEquals = false,
            Dictionary<string, string> lstAllDeletedItemsFolders = null,
            Dictionary<string, string> lstProcessedFolders = null,
            int nDeepLevel = 0, string sStoreID = "", string sParentPath = @"\\\\") {
            // How to: List folders in Microsoft Outlook http://msdn2.microsoft.com/en-us/library/bb208412.aspx
            // Folder Collection (Outlook) http://msdn.microsoft.com/en-us/library/office/ff868332.aspx
            // How to limit retrieved folders https://social.msdn.microsoft.com/Forums/en-US/6661c9a3-1c3a-4e57-b70a-51cc9fe19f99/how-to-limit-which-folders-are-retrieved-by-folders-loop?forum=vsto

            bool fResult = false;

            // depth in tree limitation
            if (nDeepLevel > OutlookFolders.nScanSubfoldersDepth) {
                // A call past the depth limit returns false at once, so its parent does not count
                // that branch as having matching children.
                LogException(string.Format(@"- Skip folder with Depth restriction: DeepLevel {0}, ScanSubfoldersDepth {1}", nDeepLevel, OutlookFolders.nScanSubfoldersDepth));
                return fResult;
            }

            // 
            if (olApplication == null) { return fResult; }
            // When no session was given, Application.Session is used instead.
            if (olMAPISession == null) { olMAPISession = olApplication.Session; }
            // The dictionary is created only in the root call and passed down by reference, so a
            // folder reachable by two routes is emitted once per scan.
            if (lstProcessedFolders == null) { lstProcessedFolders = new Dictionary<string, string>(); }

            // 
            if (olFolders == null && olMAPISession != null) {
                LogException(string.Format(@"Initialize folders: before MAPISession.Folders"));
                olFolders = olMAPISession.Folders;
                LogException(string.Format(@"Initialize folders: ... after MAPISession.Folders"));
                if (olFolders == null) { return fResult; }
                // fResult becomes true only in the root call. It makes the add condition below
                // accept every top-level store, so tree and hierarchy output always get store
                // nodes as parents, whatever the store's own item type.
                fResult = true;
            }

            bool fHaveItemsInStorage = false;

            // puting valid folders into dictionary
            Dictionary<string, Folder> lstFolders = new Dictionary<string, Folder>();


            // Count bug on 33113 items in PST profile - http://www.vbaexpress.com/forum/showthread.php?30303-SOLVED-Outlook-2003-Application-is-busy/page5

            try {
                // Folders that reach the end of the loop body are counted. The loop stops once
                // more than 3000 have been counted; folders skipped by continue do not count
                // toward the limit.
                int nIterations = 0;
                int nLimit = 3000;
                LogException(string.Format(@"Initialize sub folders: before, Count {0}, DeepLevel {1}, ScanSubfoldersDepth {2} ...", olFolders.Count, nDeepLevel, OutlookFolders.nScanSubfoldersDepth)); // this returns 0 if error
                for (int i = 1; i <= olFolders.Count; i++) {
                    // COM collections are 1-based, hence the loop runs from 1 to Count inclusive.
                    MAPIFolder olMapiFolder = olFolders[i];
                    Folder olFolder = null;
                    OlItemType olType = OlItemType.olPostItem;
                    string sFolderEntryID = string.Empty;
                    string sName = string.Empty;

                    // millions of different storage locations - we need a control point
                    try {
                        // Any failure while casting or reading the identifying properties is
                        // logged here, and the folder is then skipped by the checks that follow.
                        olFolder = olMapiFolder as Microsoft.Office.Interop.Outlook.Folder;
                        olType = olFolder.DefaultItemType;
                        sFolderEntryID = olFolder.EntryID;
                        sName = olFolder.Name;
                    }
                    catch (Exception ex) {
                        LogException(string.Format(@"{0} ({1}, as Folder, {2})", sInvalidStorage, olItemsType.ToString(), sParentPath), ex);
                    }

                    if (olFolder == null) {
                        LogException(string.Format(@" ... skipped as Object failed to cast to Outlook.Folder"));
                        continue;
                    }
                    if (string.IsNullOrEmpty(sFolderEntryID)) {
                        LogException(string.Format(@" ... skipped as Outlook.Folder (""{0}"") have an empty EntryID", sName));
                        InteropMarshal.ReleaseComObject(ref olMapiFolder);
                        continue;
                    }
                    // A second folder with an EntryID already collected at this level is dropped,
                    // so one folder is never processed twice in the same pass.
                    if (lstFolders.ContainsKey(sFolderEntryID)) {
                        // Work around nested infinity loop
                        LogException(string.Format(@" ... skipped as Outlook.Folder (""{0}"") have duplicated EntryID ""{1}""", sName, sFolderEntryID));
                        InteropMarshal.ReleaseComObject(ref olMapiFolder);
                        continue;
                    }

                    // Folders below the depth limit are kept regardless of type, while folders
                    // exactly at the limit are kept only when their default item type matches.
                    // With depth 2, stores and their children are kept at levels 0 and 1, and only
                    // matching folders are kept at level 2.
                    if (nDeepLevel < OutlookFolders.nScanSubfoldersDepth) {
                        if (nDeepLevel == 0) { LogException(string.Format(@" ... add new storage for scan (""{0}"")", sName)); }
                        lstFolders.Add(sFolderEntryID, olFolder);
                    }
                    else if (nDeepLevel == OutlookFolders.nScanSubfoldersDepth && olType == olItemsType) {
                        if (nDeepLevel == 0) { LogException(string.Format(@" ... add new storage for scan (""{0}"")", sName)); }
                        lstFolders.Add(sFolderEntryID, olFolder);
                    }
                    else { InteropMarshal.ReleaseComObject(ref olMapiFolder); }


                    // 
                    nIterations++;
                    if (nIterations > nLimit) { break; }
                }
                LogException(string.Format(@"Initialize sub folders: ... after {0}", lstFolders.Count));
            }
            catch (Exception ex) {
                LogException(string.Format(@"{0} ({1}, olFolders.Next, {2})", sInvalidStorage, olItemsType.ToString(), sParentPath), ex);
            }

            // recursion depth
            ++nDeepLevel;
            // From here nDeepLevel is one above the level of the folders being processed: stores
            // are handled with 1 and their children with 2. Recursive calls receive this
            // incremented value.
            LogException(string.Format(@"+ Enumerating new folder list {0}", lstFolders.Count));


            // Get DefaultFolder (Calendar, Contact, etc.)
            string sDefaultFolderEntryID = null;
            Folder olDefaultOutlookFolder = null;
            try {
                // EntryID of the session's default folder for the requested item type, used to set
                // IsItemTypeDefaultFolder. If the lookup throws a COMException the ID stays null
                // and no entry is marked as default.
                olDefaultOutlookFolder = (Microsoft.Office.Interop.Outlook.Folder)olMAPISession.GetDefaultFolder(olItemsType.GetItemFolderType());
                sDefaultFolderEntryID = olDefaultOutlookFolder.EntryID;
            }
            catch (COMException) {
            }
            finally {
                // Only the EntryID string is kept, so the folder object is released right away,
                // whether or not the lookup succeeded.
                InteropMarshal.ReleaseComObject(ref olDefaultOutlookFolder);
            }

            // Enumerate Dictionary
            foreach (var folder in lstFolders.Values) {
                string sPropertyName = string.Empty;
                string sFolderEntryID = string.Empty;
                string sStoreEntryID = string.Empty;
                string sName = string.Empty;
                string sFolderPath = string.Empty;
                string sLastModificationTime = string.Empty;
                bool fIsSharePointFolder = false;
                OlItemType sDefaultItemType = OlItemType.olPostItem;
                string sDefaultMessageClass = string.Empty;
                bool fEnumerateFolder = false;
                Folders lstFolderFolders = null;
                int nSubFoldersCount = 0;


                LogException(string.Format(@" ... get Properties with PropertyAccessor"));

                // PropertyAccessor - get basic properties
                OutlookFolderMapiInfo olDetailInfo = new OutlookFolderMapiInfo(folder);


                // sPropertyName tracks the property currently being read, so the log line written
                // in the catch names the read that failed.
                try {
                    fEnumerateFolder = false;
                    sPropertyName = "EntryID";
                    sFolderEntryID = folder.EntryID;
                    sPropertyName = "StoreID";
                    sStoreEntryID = folder.StoreID;
                    sPropertyName = "Name";
                    sName = folder.Name;
                    sPropertyName = "FolderPath";
                    sFolderPath = folder.FolderPath;
                    sPropertyName = "IsSharePointFolder";
                    fIsSharePointFolder = folder.IsSharePointFolder;
                    sPropertyName = "DefaultItemType";
                    sDefaultItemType = folder.DefaultItemType;
                    sPropertyName = "DefaultMessageClass";
                    sDefaultMessageClass = folder.DefaultMessageClass;

                    // Folders without a store ID, EntryID, path or name are skipped. They are
                    // still released by the bulk release after the loop, because they remain in
                    // lstFolders.
                    if (string.IsNullOrEmpty(sStoreEntryID) || string.IsNullOrEmpty(sFolderEntryID) || string.IsNullOrEmpty(sFolderPath) || string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    fEnumerateFolder = true;
                    sPropertyName = "Folders";
                    // Read last on purpose: if only this read fails, the catch below still
                    // processes the folder, treating it as having no subfolders.
                    lstFolderFolders = folder.Folders; // sub folder count
                    nSubFoldersCount = (lstFolderFolders != null) ? lstFolderFolders.Count : 0;
                }
                catch (Exception ex) {
                    // When no path was read yet, the log uses the parent path with " +" appended,
                    // so the failing branch can still be located in the log.
                    sFolderPath = string.IsNullOrEmpty(sFolderPath) ? sParentPath + @" +" : sFolderPath;
                    LogException(string.Format(@"{0} ({1}, {2}, {3}) - {4}", sInvalidStorage, sPropertyName, sName, olItemsType.ToString(), sFolderPath), ex);
                    if (!fEnumerateFolder) { continue; }
                }

                // Win32 MAPI Property Tag List (sorted by Property Name) https://msdn.microsoft.com/en-us/library/ee219783(v=exchg.80).aspx
                // MAPI_FOLDER properties http://paste.org/11204


                fEnumerateFolder = true;

                // Skip processed folder (with current iteration)
                string logMessage = string.Empty;
                // Each skip check below overwrites logMessage, so when several apply the log names
                // the last one: public wins over hidden, and hidden wins over SharePoint.
                if (lstProcessedFolders.ContainsKey(sFolderEntryID)) {
                    logMessage = "Folder has been processed with prev iterations";
                    fEnumerateFolder = false;
                }
                if (fIsSharePointFolder && !OutlookFolders.fScanSharePointFolders) { logMessage = "SharePoint Foundation"; fEnumerateFolder = false; }
                if (olDetailInfo.IsHidden) { logMessage = "Hidden"; fEnumerateFolder = false; }
                if (olDetailInfo.IsPublic && !OutlookFolders.fScanPublicFolders) { logMessage = "Public (exchange)"; fEnumerateFolder = false; }
                if (!fEnumerateFolder) {
                    LogException(string.Format(@" ... Skipped - {4}; Hidden ({0}), Public ({1}), System ({2}), ContentCount ({3}), olType ({5}), FolderName ({6})",
                        olDetailInfo.IsHidden, olDetailInfo.IsPublic, olDetailInfo.IsSystem, olDetailInfo.ContentCount, logMessage, sDefaultItemType, sName));
                    continue;
                }
                LogException(string.Format(@" ... ContentCount ({0}), olType ({1}), FolderName ({2})", olDetailInfo.ContentCount, sDefaultItemType, sName));
                string sFolderInvalidPath = string.Format(@"{0} ({1}, {2}) - ", sInvalidStorage, string.Empty, olItemsType.ToString());
                // Registered before any recursion, so a folder that shows up again deeper in its
                // own subtree is skipped rather than walked again.
                lstProcessedFolders.Add(sFolderEntryID, sName);


                // TreeView
                TreeNodeCollection lstTreeNodes = null;
                TreeNode trNode = null;
                if (olItemFolders is TreeView) {
                    // Only the root call has no node collection, so top-level stores go directly
                    // into TreeView.Nodes.
                    if (trNodeCollection == null) { trNodeCollection = (olItemFolders as TreeView).Nodes; }

                    // Tag keeps the EntryID and ToolTipText the full path. The Text is replaced
                    // before the node is added, once the item count is known.
                    trNode = new TreeNode { Text = sName, Tag = sFolderEntryID, ToolTipText = sFolderPath };
                    lstTreeNodes = trNode.Nodes;
                }


                // List for List<OutlookSubFolderInfo>
                List<OutlookSubFolderInfo> lstSubFolders = null;
                OutlookSubFolderInfo ofiSubFolder = null;
                if (olItemFolders is List<OutlookSubFolderInfo>) {
                    // The new entry's SubFolders list becomes the container for the recursive call
                    // below, which is how the hierarchy gets nested.
                    ofiSubFolder = new OutlookSubFolderInfo {
                        Name = sName, FolderId = sFolderEntryID, FolderPath = sFolderPath,
                        SubFolders = new List<OutlookSubFolderInfo>(),
                        IsItemTypeDefaultFolder = (!string.IsNullOrEmpty(sDefaultFolderEntryID) && sDefaultFolderEntryID.Equals(sFolderEntryID))
                    };
                    lstSubFolders = ofiSubFolder.SubFolders;
                }


                // Level 1 means the folders being processed are the stores. Each store's Deleted
                // Items EntryID is recorded under its display name, and a name already present
                // keeps its first value.
                if (nDeepLevel == 1) {
                    if (lstAllDeletedItemsFolders == null) lstAllDeletedItemsFolders = new Dictionary<string, string>();
                    string sStorageDispayName = string.Empty;
                    LogException(string.Format(@" ... Initialize folders: Store Deleted Items Folder: before ..."));
                    string sDeletedItemsFolder = OutlookFolders.GetStoreDeletedItemsFolder(olApplication, olMAPISession, folder, ref sStorageDispayName);
                    LogException(string.Format(@" ... Initialize folders: Store Deleted Items Folder: finish {0}", sDeletedItemsFolder));
                    if (!string.IsNullOrEmpty(sDeletedItemsFolder) && !string.IsNullOrEmpty(sStorageDispayName) && !lstAllDeletedItemsFolders.ContainsKey(sStorageDispayName))
                        lstAllDeletedItemsFolders.Add(sStorageDispayName, sDeletedItemsFolder);
                }

                // Enumerate every Folder in Deleted Items (recursive)
                bool fEnumerateSubNodes = (lstAllDeletedItemsFolders == null || !lstAllDeletedItemsFolders.ContainsValue(sFolderEntryID)) && nSubFoldersCount > 0;
                // Recursion happens only into folders that have subfolders and are not a recorded
                // Deleted Items folder. SharePoint folders are listed when SharePoint scanning is
                // on, but their subfolders only when fScanSharePointSubfolders is also set.
                if (fEnumerateSubNodes && fIsSharePointFolder && OutlookFolders.fScanSharePointFolders && !OutlookFolders.fScanSharePointSubfolders) fEnumerateSubNodes = false;
                bool fEnumerateSubNodesResult = false;

                // In hierarchy mode, children go into this entry's own SubFolders list rather than
                // the shared result list.
                if (olItemFolders is List<OutlookSubFolderInfo> && fEnumerateSubNodes) {
                    LogException(string.Format(@"Recursion: going into ..."));
                    fEnumerateSubNodesResult = GetAllOutlookFolders(olApplication, olMAPISession, ref lstSubFolders, olItemsType, lstFolderFolders,
                        lstTreeNodes, /*fEquals:*/ false, lstAllDeletedItemsFolders, lstProcessedFolders, nDeepLevel, sStoreID, sFolderPath);
                }
                else if (fEnumerateSubNodes) { // TreeView and List
                    LogException(string.Format(@"Recursion: going into ..."));
                    // The tree and the flat list pass on the same container. For the tree,
                    // lstTreeNodes makes the children land under this node.
                    fEnumerateSubNodesResult = GetAllOutlookFolders(olApplication, olMAPISession, ref olItemFolders, olItemsType, lstFolderFolders,
                        lstTreeNodes, /*fEquals:*/ false, lstAllDeletedItemsFolders, lstProcessedFolders, nDeepLevel, sStoreID, sFolderPath);
                }
                else { InteropMarshal.ReleaseComObject(ref lstFolderFolders); }
                lstFolderFolders = null;

                // Get folder Items Count  YOU CAN'T GET ANY VALUE FROM OLD OUTLOOK FOLDERS STORES
                int nItemsCount = 0;
                bool fReadOnly = false;
                // Counts and read-only status are gathered only for folders of the requested type;
                // other folders keep a count of 0.
                if (sDefaultItemType == olItemsType) {
                    // 
                    nItemsCount = (olDetailInfo.ContentCount < 0) ? GetFolderContentCount(sStoreEntryID, sFolderEntryID, folder, olItemsType, fUseMAPIWithEnumerateFolders) : olDetailInfo.ContentCount;

                    // FolderForm - Folder is Read Only 2010+ - see GetEntryIDFromOlDefaultFolders in ExtMAPI.cs also.
                    // .Net and ItemAdd - https://social.msdn.microsoft.com/Forums/ie/en-US/78cdf46a-abfc-4ccc-a787-e147e5c6b754/net-olvoic-cant-create-item-on-wrongly-shared-public-folder
                    //
                    LogException(string.Format(@"IsReadonlyInExtendedFolderFlags: before ..."));
                    fReadOnly = IsReadonlyInExtendedFolderFlags(sStoreEntryID, sFolderEntryID, folder, olItemsType, fUseMAPIWithEnumerateFolders);
                    LogException(string.Format(@"IsReadonlyInExtendedFolderFlags: {0}", fReadOnly));
                }

                // Add item to the enumerating folders
                if (fResult || ((fEnumerateSubNodesResult || sDefaultItemType == olItemsType) && nItemsCount >= 0)) {
                    // Runs only when the add condition above passes: in the root call, always;
                    // below it, when a child matched or the folder's own type matches, and the
                    // count is not negative. A contacts folder whose count lookup returned -1 and
                    // has no matching children is left out.
                    string sStorageName = string.Empty;
                    // The storage name is taken from the path only below the stores, so top-level
                    // entries get an empty storage part.
                    if (nDeepLevel > 1) {
                        LogException(string.Format(@"GetStorageName: before ..."));
                        sStorageName = OutlookFolders.GetStorageName(sFolderPath);
                        LogException(string.Format(@"GetStorageName: {0}", sStorageName));
                    }

                    // The flat list takes only folders of the requested type. Their FolderName has
                    // the form "Contacts - Personal Folders", or "Contacts - " when no storage
                    // name was set.
                    if (olItemFolders is List<OutlookFolderInfo> && sDefaultItemType == olItemsType) {
                        LogException(string.Format(@"+ Add folder to the List<OutlookFolderInfo>"));
                        (olItemFolders as List<OutlookFolderInfo>).Add(
                            new OutlookFolderInfo {
                                FolderName = string.Format(@"{0} - {1}", sName, sStorageName),
                                NameOnly = sName,
                                Name = sName,
                                FolderId = sFolderEntryID,
                                FolderPath = sFolderPath,
                                ItemsCount = nItemsCount,
                                IsReadOnly = fReadOnly,
                                FolderType = folder.DefaultItemType
                            });
                    }
                    else if (olItemFolders is List<OutlookSubFolderInfo>) {
                        ofiSubFolder.NameOnly = sName;
                        ofiSubFolder.FolderName = sName;
                        ofiSubFolder.FolderType = sDefaultItemType;
                        // Matching folders show their count and non-matching ones show only their
                        // name, so "Contacts" holding 42 items becomes "Contacts (42)". A
                        // read-only folder then becomes "Contacts (42) (Read only)" with the
                        // translated suffix.
                        ofiSubFolder.Name = (sDefaultItemType == olItemsType) ? string.Format(@"{0} ({1})", sName, nItemsCount) : sName;
                        ofiSubFolder.ItemsCount = nItemsCount;
                        ofiSubFolder.IsReadOnly = fReadOnly;
                        if (fReadOnly) { ofiSubFolder.Name = string.Format(@"{0} ({1})", ofiSubFolder.Name, "Read only".Translate()); }

                        LogException(string.Format(@"+ Add folder to the List<OutlookSubFolderInfo>"));
                        (olItemFolders as List<OutlookSubFolderInfo>).Add(ofiSubFolder);
                    }
                    else if (olItemFolders is TreeView) {
                        // Image index 1 marks folders of the requested type and 0 marks other
                        // folders.
                        trNode.ImageIndex = (sDefaultItemType == olItemsType) ? 1 : 0;
                        trNode.SelectedImageIndex = (sDefaultItemType == olItemsType) ? 1 : 0;
                        trNode.Text = (sDefaultItemType == olItemsType) ? string.Format(@"{0} ({1})", sName, nItemsCount) : sName;

                        LogException(string.Format(@"+ Add folder to the TreeNodeCollection"));
                        // The node is added only after its children were built, so branches with
                        // no matching content never appear in the tree.
                        trNodeCollection.Add(trNode);
                    }

                    fHaveItemsInStorage = true;
                }
            }


            // Free memory
            foreach (var folder in lstFolders.Values) { InteropMarshal.ReleaseComObject(folder); }
            lstFolders.Clear();
            InteropMarshal.ReleaseComObject(ref olFolders);


            // RESULT
            LogException(string.Format(@"Exit from GetAllOutlookFolders Recursion, all Outlook object released!"));
            // No caller here passes fEquals as true, so in practice the result says whether this
            // level added at least one folder.
            return (fEquals || fHaveItemsInStorage);
        }

        /// <summary>
        /// Returns the folder's item count, or -1 when neither MAPI nor Items.Count produced a
        /// value. A -1 keeps the folder out of the scan results unless it is a top-level store.
        /// </summary>
        public static int GetFolderContentCount(string sStoreID, string sEntryID, Microsoft.Office.Interop.Outlook.Folder olFolder,
            Microsoft.Office.Interop.Outlook.OlItemType olItemsType, bool fUseMAPI) {
            // hrGetOneProp(lpFolder, PR_CONTENT_COUNT, &lpOneProperty);
            int nResult = -1;
            string sFolderInvalidPath = string.Format(@"{0} ({1}, {2}) - ", sInvalidStorage, string.Empty, olItemsType.ToString());

            object objFolderPropertyContentCount = null; // Win32 MAPI Property Value https://msdn.microsoft.com/en-us/library/ee203813(v=exchg.80).aspx
            if (fUseMAPI) { objFolderPropertyContentCount = Shared.ExtMAPI.ExtMAPIWrapper.GetFolderPropertiesRaw(sStoreID, sEntryID, "PidTagContentCount"); }
            // MAPI is asked only when fUseMAPI is set. A null answer is mapped to -1, which
            // triggers the object-model fallback below.
            nResult = (objFolderPropertyContentCount == null) ? -1 : (int)objFolderPropertyContentCount;

            if (nResult == -1) {
                Microsoft.Office.Interop.Outlook.Items oOutlookItems = null;
                try {
                    oOutlookItems = olFolder.Items;
                    nResult = oOutlookItems.Count; // sometimes fails with pst files
                }
                catch (Exception ex) {
                    LogException(sFolderInvalidPath + "Items.Count.   ", ex);
                }
                finally {
                    InteropMarshal.ReleaseComObject(ref oOutlookItems);
                }
            }

            return nResult;
        }

        // Read only folders - https://www.slipstick.com/outlook/determine-permissions-on-a-public-folder-with-outlookspy/
        public static bool IsReadonlyInExtendedFolderFlags(string sStoreID, string sEntryID, Microsoft.Office.Interop.Outlook.Folder olFolder,
            Microsoft.Office.Interop.Outlook.OlItemType olItemsType, bool fUseMAPI) {
            // A non-null answer from MAPI decides the result. Otherwise the folder is probed
            // through the object model.
            bool fResult = false;
            string sFolderInvalidPath = string.Format(@"{0} ({1}, {2}) - ", sInvalidStorage, string.Empty, olItemsType.ToString());

            // 
            bool? fFolderReadOnly = null;
            if (fUseMAPI) { fFolderReadOnly = Shared.ExtMAPI.ExtMAPIWrapper.IsFolderReadOnly(sStoreID, sEntryID); }

            // 
            if (fFolderReadOnly == null) {
                Microsoft.Office.Interop.Outlook.Items oOutlookItems = null;
                try {
                    // Without a MAPI answer, write access is tested by calling Items.Add with the
                    // requested item type. A COMException with the single error code tested below
                    // marks the folder read-only; other failures are logged and leave the result
                    // false.
                    oOutlookItems = olFolder.Items;
                    oOutlookItems.Add(olItemsType); // What about Outlook.OlItemType.olExchangeUserItem?? - https://msdn.microsoft.com/en-us/library/microsoft.office.tools.outlook.folders.default(v=vs.100).aspx
                }
                catch (COMException coex) {
                    if (coex.ErrorCode == -2147467259)
                        fResult = true;
                }
                catch (Exception ex) {
                    LogException(sFolderInvalidPath + "olFolder.Items.Add.   ", ex);
                }
                finally {
                    InteropMarshal.ReleaseComObject(ref oOutlookItems);
                }
            }
            else { fResult = Shared.ExtMAPI.ExtMAPIWrapper.GetPropertyAsBool(fFolderReadOnly); }

            // 
            return fResult;
        }

        // Enumerate all outlook default profile Deleted items folders
        public static Dictionary<string, string> GetAllDeletedItemsFolders(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession) {
            // Maps a storage display name to the EntryID of that storage's Deleted Items folder.
            // Without an application or session it returns an empty dictionary.
            Dictionary<string, string> lstAllDeletedItemsFolders = new Dictionary<string, string>();
            if (olApplication == null || olMAPISession == null) { return lstAllDeletedItemsFolders; }

            int nOLMajorVersion = OutlookFolders.GetOLMajorVersion(olApplication);
            string sStorageDispayName = string.Empty;
            string sSingleDefaultDeletedItemsFolder = OutlookFolders.GetDefaultDeletedItemsFolder(olApplication, olMAPISession, ref sStorageDispayName);
            // For major version 12 and below, only the session's default Deleted Items folder is
            // used, and the per-store loop is never reached.
            if (nOLMajorVersion <= 12 && !string.IsNullOrEmpty(sSingleDefaultDeletedItemsFolder) && !string.IsNullOrEmpty(sStorageDispayName)) {
                lstAllDeletedItemsFolders.Add(sStorageDispayName, sSingleDefaultDeletedItemsFolder);
                return lstAllDeletedItemsFolders;
            }

            // - we have to look for every possible deleted items folder from all storages for Outlook 2013 and up
            Folders olFolders = olMAPISession.Folders;
            if (olFolders == null) { return lstAllDeletedItemsFolders; }
            // Walks the session's top-level folders and looks up the Deleted Items folder of each
            // one's store. The same EntryID reached from two stores is stored only once.
            foreach (Folder olFolder in olFolders) {
                string sFolderDispayName = string.Empty;
                string sDeletedItemsFolder = OutlookFolders.GetStoreDeletedItemsFolder(olApplication, olMAPISession, olFolder, ref sFolderDispayName);
                if (string.IsNullOrEmpty(sDeletedItemsFolder)) { InteropMarshal.ReleaseComObject(olFolder); continue; }

                // 
                if (!string.IsNullOrEmpty(sDeletedItemsFolder) && !string.IsNullOrEmpty(sFolderDispayName) && !lstAllDeletedItemsFolders.ContainsValue(sDeletedItemsFolder)) {
                    // Display names can repeat across stores, so a clash gets a numbered key
                    // instead of replacing the earlier entry.
                    if (!lstAllDeletedItemsFolders.ContainsKey(sFolderDispayName)) {
                        lstAllDeletedItemsFolders.Add(sFolderDispayName, sDeletedItemsFolder);
                    }
                    else {
                        // Each new value will store under new granger key and increment counter.
                        bool fExist = true;
                        string sNewKey = sFolderDispayName;
                        int nGrangerKey = 0;
                        // When "Mailbox" is taken, the loop tries "Mailbox (1)", then "Mailbox
                        // (2)", and so on up to "Mailbox (100)". If all of those are taken too,
                        // the check below drops the value.
                        while (fExist && nGrangerKey < 100) {
                            ++nGrangerKey;
                            sNewKey = string.Format("{0} ({1})", sFolderDispayName, nGrangerKey.ToString());
                            fExist = lstAllDeletedItemsFolders.ContainsKey(sNewKey);
                        }
                        if (!lstAllDeletedItemsFolders.ContainsKey(sNewKey)) { lstAllDeletedItemsFolders.Add(sNewKey, sDeletedItemsFolder); }
                    }
                }

                // 
                InteropMarshal.ReleaseComObject(olFolder);
            }
            if (olFolders != null) { InteropMarshal.ReleaseComObject(ref olFolders); }

            // If no store produced a usable entry, the session-wide default Deleted Items folder
            // is used as the only entry.
            if (lstAllDeletedItemsFolders.Count == 0 && !string.IsNullOrEmpty(sSingleDefaultDeletedItemsFolder) && !string.IsNullOrEmpty(sStorageDispayName)) {
                lstAllDeletedItemsFolders.Add(sStorageDispayName, sSingleDefaultDeletedItemsFolder);
            }

            return lstAllDeletedItemsFolders;
        }

        // If we dont have Outlook 2013+ those are invalid xfolders - https://support.microsoft.com/en-us/kb/3051125
        public static string GetStoreDeletedItemsFolder(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, Folder olFolder, ref string sFolderName) {
            // For major version 12 and below, the answer is the session default, or an empty
            // string when no session was given, whatever store olFolder belongs to. sFolderName is
            // overwritten only on paths that find a name.
            if (olApplication != null && olMAPISession != null && OutlookFolders.GetOLMajorVersion(olApplication) <= 12) {
                // Default DeletedItems Folder will be the only option for us if We dont have Outlook 2013 and up ...
                return OutlookFolders.GetDefaultDeletedItemsFolder(olApplication, olMAPISession, ref sFolderName);
            }
            else if (olApplication != null && OutlookFolders.GetOLMajorVersion(olApplication) <= 12) {
                return string.Empty;
            }


            if (olApplication == null || olFolder == null) { return string.Empty; }
            string sEntryID = string.Empty;
            string sStoreName = string.Empty;
            Folder olFolderDeletedItems = null;
            Store olStore = null;
            bool fDoneOnce = false;

            try {
                // SharePoint folders are answered with an empty string, so they never get a
                // Deleted Items entry.
                if (olFolder.IsSharePointFolder) { return sEntryID; } // ignore for sharepoints
                olStore = olFolder.Store;
                if (olStore == null) { return sEntryID; }
                sStoreName = olStore.DisplayName;
                olFolderDeletedItems = (Microsoft.Office.Interop.Outlook.Folder)olStore.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems);
                if (olFolderDeletedItems == null) { return sEntryID; }
                sEntryID = olFolderDeletedItems.EntryID;
                // Records that the EntryID was already read, so the catch can tell which step
                // failed; a failure while building the name still returns the EntryID.
                fDoneOnce = true;
                sFolderName = OutlookFolders.GetFolderNameWithStorageName(olApplication, olFolderDeletedItems);
            }
            catch (Exception ex) {
                string sMessageEx = string.Format(@"Failed to get storage Default DeletedItems Folder. Storage: {0}", sStoreName);
                if (fDoneOnce) { sMessageEx = string.Format(@"Failed to get Default DeletedItems Folder name with storage name. Storage: {0}", sStoreName); }
                LogException(sMessageEx, ex);
            }
            finally {
                InteropMarshal.ReleaseComObject(ref olFolderDeletedItems);
                InteropMarshal.ReleaseComObject(ref olStore);
            }

            return sEntryID;
        }

        /// <summary>
        /// Returns true when one of the folder's ancestors is its store's Deleted Items folder. The
        /// folder itself is not compared, so the Deleted Items folder on its own yields false.
        /// </summary>
        public static bool IsFolderInStoreDeletedItems(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, Folder olFolder) {
            string sFolderDispayName = string.Empty;
            string sDeletedItemsFolder = OutlookFolders.GetStoreDeletedItemsFolder(olApplication, olMAPISession, olFolder, ref sFolderDispayName);
            if (string.IsNullOrEmpty(sDeletedItemsFolder)) { return false; }

            // if the current folder parent is null, or this Parent is Mailbox - get out
            Folder olParentFolder = null;
            if (olFolder.Parent is Folder) { olParentFolder = olFolder.Parent as Folder; } // Invalid cast for <Read only folders>
            // Climbs the Parent chain, releasing each folder after reading its EntryID. The climb
            // stops when a parent is not a Folder, for example at the session level above a store.
            while (olParentFolder != null) {
                string sParentID = olParentFolder.EntryID;
                object olParentParentFolder = olParentFolder.Parent; // Invalid cast for <Read only folders>

                // release
                if (!(olParentParentFolder is Folder)) { InteropMarshal.ReleaseComObject(ref olParentParentFolder, !(olParentParentFolder is NameSpace)); }
                // On a match the next parent is not needed, so it is released before the method
                // returns true.
                if (sParentID.Equals(sDeletedItemsFolder)) { InteropMarshal.ReleaseComObject(ref olParentParentFolder); }
                InteropMarshal.ReleaseComObject(ref olParentFolder);

                // iteration
                if (sParentID.Equals(sDeletedItemsFolder)) { return true; }
                olParentFolder = olParentParentFolder as Folder;
                olParentParentFolder = null;
            }

            return false;
        }

        // All Outlook 2013 - it cant get StoreDefaultFolders, should override with Store["DefaultFoldersEntryIds"] Also the recording cant be work?
        public static string GetDefaultDeletedItemsFolder(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, ref string sFolderName) { // EntryID must be valid - this is used to enumerate with Restict topics also
            // Returns the EntryID of the session's default Deleted Items folder and sets
            // sFolderName to its name with storage. Any failure yields an empty string, including
            // a null session, which throws into the first catch.
            if (olApplication == null) { return string.Empty; }

            Folder olDefaultDeletedItemsFolder = null;
            try {
                // If we have Outlook 2003+ - this works fine https://msdn.microsoft.com/en-us/library/office/ms268233(v=office.11).aspx
                //
                //    Default folder entryId     Outlook 2007                https://msdn.microsoft.com/en-us/library/office/ms268123(v=office.12).aspx
                //    Default folder entryId     Outlook 2010                https://msdn.microsoft.com/en-us/library/office/ff869283(v=office.14).aspx
                //
                olDefaultDeletedItemsFolder = (Microsoft.Office.Interop.Outlook.Folder)olMAPISession.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems);
            }
            catch (Exception ex) {
                LogException("Invalid Outlook MAPI default DeletedItems Folder.   ", ex);
            }
            if (olDefaultDeletedItemsFolder == null) { return string.Empty; }
            string sEntryID = string.Empty;

            try {
                sEntryID = olDefaultDeletedItemsFolder.EntryID;
            }
            catch (Exception ex) {
                LogException("Invalid Outlook MAPI default DeletedItems Folder (EntryID).   ", ex);
            }

            // Cleared before the lookup, so a failed lookup leaves an empty name rather than the
            // caller's previous value.
            sFolderName = string.Empty;
            try {
                sFolderName = OutlookFolders.GetFolderNameWithStorageName(olApplication, olDefaultDeletedItemsFolder);
            }
            catch (Exception ex) {
                LogException("Invalid Outlook MAPI default DeletedItems Folder (NameWithStorage).   ", ex);
            }

            if (olDefaultDeletedItemsFolder != null) { InteropMarshal.ReleaseComObject(ref olDefaultDeletedItemsFolder); }

            return sEntryID;
        }

        /// <summary>
        /// Looks the folder up by EntryID. If the lookup fails the folder stays null, and the
        /// overload below returns an empty string.
        /// </summary>
        public static string GetFolderNameWithStorageName(Microsoft.Office.Interop.Outlook.Application olApplication, Microsoft.Office.Interop.Outlook.NameSpace olMAPISession, string sEntryID) {
            if (olApplication == null) { return string.Empty; }

            Folder olFolder = null;
            try {
                olFolder = olMAPISession.GetFolderFromID(sEntryID) as Folder;
            }
            catch (Exception ex) {
                LogException("Failed to Get Folder Name from Storage with full Path (GetFolderFromID).   ", ex);
            }

            string sFolderDispayName = OutlookFolders.GetFolderNameWithStorageName(olApplication, olFolder);
            InteropMarshal.ReleaseComObject(ref olFolder);

            return sFolderDispayName;
        }

        /// <summary>
        /// Builds "Name - Storage" from the folder's Name and FolderPath. Each read that fails is
        /// logged and leaves its part empty.
        /// </summary>
        public static string GetFolderNameWithStorageName(dynamic olApplication, dynamic olFolder) { // FIX: use dynamic and convert to string
            if (olFolder == null) { return string.Empty; }
            string sName = string.Empty;

            // Folder object 
            try {
                sName = olFolder.Name;
            }
            catch (Exception ex) {
                LogException("Failed to Get Folder Name from Storage with full Path (Name).   ", ex);
            }


            //2014-12-08 - http://stackoverflow.com/a/3448592/2371477
            string sFolderPath = string.Empty;
            try {
                sFolderPath = olFolder.FolderPath;
            }
            catch (Exception ex) {
                LogException("Failed to Get Folder Name from Storage with full Path (FolderPath).   ", ex);
            }

            // For Name "Deleted Items" and FolderPath \\Personal Folders\Deleted Items, the
            // pattern captures "Personal Folders", giving "Deleted Items - Personal Folders". A
            // path the pattern does not match is appended whole.
            Regex rMatchRecipe = new Regex(@"^\\\\(.*?)\\");
            if (!string.IsNullOrEmpty(sName) && !string.IsNullOrEmpty(sFolderPath) && rMatchRecipe.IsMatch(sFolderPath)) { sName += " - " + rMatchRecipe.Match(sFolderPath).Groups[1].Value; }
            else if (!string.IsNullOrEmpty(sName) && !string.IsNullOrEmpty(sFolderPath)) { sName += " - " + sFolderPath; }

            return sName;
        }

        /// <summary>
        /// Returns the text between the leading two backslashes and the next backslash. \\Personal
        /// Folders\Contacts gives "Personal Folders", while a bare store path such as \\Personal
        /// Folders has no closing backslash and gives an empty string.
        /// </summary>
        public static string GetStorageName(string sFolderPath) {
            if (string.IsNullOrEmpty(sFolderPath)) { return string.Empty; }

            string sStorageName = string.Empty;
            Regex rMatchRecipe = new Regex(@"^\\\\(.*?)\\");
            if (!string.IsNullOrEmpty(sFolderPath) && rMatchRecipe.IsMatch(sFolderPath)) { sStorageName = rMatchRecipe.Match(sFolderPath).Groups[1].Value; }

            return sStorageName;
        }


        // Logging
        public static void LogException(string sMessage, Exception lException = null) {
            // Appends to the per-scan log text only while real-time appending is off. An exception
            // adds the marker prefix, but its own details are not added to the text.
            if (fRealTimeAppendLogExceptions == false) {
                if (lException != null) { sMessage = string.Format(@" !!EXCEPTION - {0}", sMessage); }

                // Crash/Exception log
                _sExtDebugLog = string.Format(@"{0}{1}{2}", _sExtDebugLog, Environment.NewLine, sMessage);
            }
        }

        /// <summary>
        /// When the message is empty the original exception is written as is; otherwise it is
        /// wrapped in a new exception carrying the message.
        /// </summary>
        private static void WriteException(string sMessage, Exception lException = null) {
            Licensing.WriteExceptionLogFile((string.IsNullOrEmpty(sMessage) ? lException : new Exception(sMessage, lException)), false, false, "-E3D");
        }

        private static void StoreScanLog(string sMessage) {
        }
    }
}
