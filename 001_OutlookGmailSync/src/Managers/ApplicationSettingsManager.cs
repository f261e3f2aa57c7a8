/*
 * Holds two process-wide values: a settings folder path whose every read and write goes through
 * one static lock, and an item type that starts as None and is read and written with no lock.
 */
using Microsoft.Win32;
using OutlookGmailSync.Logger;
using OutlookGmailSync.Shared.Helpers;
using OutlookGmailSync.Shared.UserSettings;
using OutlookGmailSync.Trays.GoogleConnect;
using Google.Apis.Util;
using System.Management;
using static OutlookGmailSync.Shared.Constants;

namespace OutlookGmailSync.Managers
{
    public class ApplicationSettingsManager
    {
        /// <summary>
        /// Shared by both SettingsFolderPath accessors, so a path set on one thread is seen by
        /// readers on other threads.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static string _settingsFolderPath;
        public static string SettingsFolderPath
        {
            get
            {
                lock (_lockObject)
                {
                    return _settingsFolderPath;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _settingsFolderPath = value;
                }
            }
        }

        public static EnumItemType ItemType { get; set; } = EnumItemType.None;
    }
}
