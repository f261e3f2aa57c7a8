// Stand-in for the Extended MAPI bridge (see README): Extended MAPI is Outlook's native Windows
// library and is not on this machine, so no profile connects and every MAPI read reports "unknown";
// the callers then fall back to the Outlook object model, as they do when MAPI fails on Windows.
using System;
using System.Collections.Generic;

namespace Shared.ExtMAPI
{
    public static class ExtMAPIWrapper
    {
        /// <summary>A task's MAPI data, read faster than through the object model.</summary>
        public struct TaskStruct
        {
            public string Body;
        }

        /// <summary>Whether a MAPI session is open on the profile; never here.</summary>
        public static bool ConnectedWithProfile => false;

        /// <summary>The MAPI data of the folder's tasks by entry ID; none without a MAPI session.</summary>
        public static Dictionary<string, TaskStruct> GetTaskInFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder, string sProfileName)
        {
            return new Dictionary<string, TaskStruct>();
        }

        /// <summary>The MAPI data of one task; null without a MAPI session.</summary>
        public static TaskStruct? GetTaskDataByID(Microsoft.Office.Interop.Outlook.TaskItem task, string sProfileName)
        {
            return null;
        }

        /// <summary>
        /// The reply that callers read as "no Store (Centennial) version found".
        /// </summary>
        private const string CentennialVersionFailed = "ExtMAPI failed to GetCentennialVersion";

        public static bool ConnectToProfile(string sProfileName)
        {
            return false;
        }

        public static void Disconnect()
        {
        }

        /// <summary>
        /// The MAPI log lines gathered so far; none without a MAPI session.
        /// </summary>
        public static object GetMapiLogArray()
        {
            return new string[0];
        }

        /// <summary>
        /// A raw MAPI folder property, or null when it can't be read.
        /// </summary>
        public static object GetFolderPropertiesRaw(string sStoreID, string sEntryID, string sPropertyName)
        {
            return null;
        }

        /// <summary>
        /// Whether the folder is read-only by its MAPI flags, or null when that can't be read.
        /// </summary>
        public static bool? IsFolderReadOnly(string sStoreID, string sEntryID)
        {
            return null;
        }

        public static bool GetPropertyAsBool(bool? fValue)
        {
            return fValue ?? false;
        }

        public static string CentennialVersion()
        {
            return CentennialVersionFailed;
        }

        /// <summary>
        /// The name of the profile that holds the folder; throws without a MAPI session.
        /// </summary>
        public static string GetProfileName(string sStoreID, string sEntryID)
        {
            throw new MessagingAPIException("No Extended MAPI session.");
        }
    }
}
