/*
 * Holds one restored snapshot of application settings as plain properties. They cover sync
 * options, dialog and prompt flags, folder scanning, proxy, update checks and license state, plus
 * the Gmail accounts. Only SchedulePeriod is marked as an XML attribute; under XmlSerializer the
 * others become elements named after their properties. No property validates its value.
 */
using Shared.Constants;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using static Shared.Core.Licensing;

namespace SqliteProcessing.RestoreObjects
{
    public class Settings
    {
        public EnumApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless a caller or the serializer fills it.
        /// </summary>
        public List<GmailAccount> GmailCredentials { get; set; }

        public EnumContactsSourceTypes SourceType { get; set; }

        public EnumConflictTypes ConflictType { get; set; }

        public bool IsRealTimeUpdate { get; set; }

        /// <summary>
        /// XmlSerializer writes this as an attribute and omits it when it equals EveryDay. On
        /// reading, a missing attribute leaves the property's own initial value, which is
        /// EveryDay.
        /// </summary>
        [XmlAttribute("SchedulePeriod")]
        [DefaultValue(EnumSchedulePeriod.EveryDay)]
        public EnumSchedulePeriod SchedulePeriod { get; set; } = EnumSchedulePeriod.EveryDay;

        public bool IsSyncOnStart { get; set; }

        public bool IsSyncOnSchedule { get; set; }

        public bool FilterEventsByDate { get; set; }

        public EventFreshness EventFreshnessValue { get; set; }

        public bool SyncPictures { get; set; }

        public bool SyncCategories { get; set; }

        public bool SyncReminders { get; set; }

        public bool CleanCategories { get; set; }

        public bool SyncCalendars { get; set; }

        public bool ShowEnableSyncContactsMessage { get; set; }

        public bool SyncContacts { get; set; }

        public bool ShowDeleteAppointments { get; set; }

        public bool DeleteAppointmentsResult { get; set; }

        public bool ShowDeleteContacts { get; set; }

        public bool DeleteContactsResult { get; set; }

        public bool ShowBackupDialogBeforeSync { get; set; }

        public bool FilterContactsByEmail { get; set; }

        public bool FilterContactsByPhone { get; set; }

        public bool DoNotShowTrialMessage { get; set; }

        public bool ToolBarIsVisible { get; set; }

        /// <summary>
        /// Version and date values are kept as plain strings; nothing here parses or checks their
        /// format.
        /// </summary>
        public string LatestProductVersion { get; set; }

        public string LatestProductWhatsNew { get; set; }

        public string CheckedProductVersion { get; set; }

        public string LatestProductUpdateDate { get; set; }

        public string LatestSyncDate { get; set; }

        public bool ShowTrayMessages { get; set; }

        public bool ShowGoogleAccountManager { get; set; }

        public bool CloseSyncApplication { get; set; }

        public bool CheckForUpdates { get; set; }

        public bool ShowBackgroundNotifications { get; set; }

        public bool CheckCalendarsOnDuplicates { get; set; }

        public bool CheckContactsOnDuplicates { get; set; }

        public bool SyncFileAsField { get; set; }

        public bool ScanSharePointFolders { get; set; }

        public bool ScanStrageSubfolders { get; set; }

        /// <summary>
        /// Unsigned, so a depth below zero cannot be held.
        /// </summary>
        public uint ScanSubfoldersDepth { get; set; }

        public bool ScanSharePointSubfolders { get; set; }

        public EnumProxyType ProxyType { get; set; }

        public bool UseProxyAuth { get; set; }

        /// <summary>
        /// Holds only the address; no credential fields for UseProxyAuth appear in this class.
        /// </summary>
        public string ProxyAddress { get; set; }

        public int StartupTime { get; set; }

        /// <summary>
        /// The license flags below are independent booleans; nothing in this class keeps them
        /// consistent with LicenseType or with each other.
        /// </summary>
        public EnumLicenseType LicenseType { get; set; }

        public bool IsLicensed { get; set; }

        public bool IsLite { get; set; }

        public string TrialStartsFrom { get; set; }

        public string TrialGoogleAccount { get; set; }

        public LicenseError LicenseLastError { get; set; }

        public uint LicenseValidVersion { get; set; }

        public bool IsFullLicense { get; set; }

        public bool IsTrialLicense { get; set; }

        public bool IsTrialExpired { get; set; }

        public bool IsFreeLicense { get; set; }
    }
}
