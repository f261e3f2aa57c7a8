/*
 * Maps one row of the Settings table to an object. Its fields carry SQLite column attributes, and
 * each setter calls the base class's SetProperty with the field's own name. Enum-typed properties
 * are kept in long fields and cast on every read and write. The conflict type and source type
 * setters also push a changed value to every contacts relation the database wrapper returns,
 * before storing it. ToSyncSettings runs the license and signature checks and copies the settings
 * into a SyncSettings object for a sync run, forcing license-only options off when a check fails.
 */
using System;
using Shared.Constants;
using System.Reflection;
using DBWrapper.Interfaces;

namespace SqliteProcessing.DbObjects
{
    /// <summary>
    /// Settings
    /// </summary>
    [SQLiteTable("Settings")]
    public class Settings : DbObject, IDBRecord
    {
        public Settings()
        {
        }

        /// <summary>
        /// Column id. The initial -1 means no saved row yet, and ForEachContactsRule treats any id
        /// of zero or less as having no stored rules to update.
        /// </summary>
        [SQLiteColumnName("id")]
        long dbId = -1;

        public long DbId
        {
            get
            {
                return dbId;
            }
            set
            {                
            }
        }

        /// <summary>
        /// Application type kept as its underlying number in a long column.
        /// </summary>
        [SQLiteColumnName("application_type")]
        private long    mApplicationType;
        public EnumApplicationType ApplicationType
        {
            get
            {
                return (EnumApplicationType)0;
            }
            set
            {
                // The enum is cast to long before SetProperty, as with every enum-backed setting
                // here.
                SetProperty<long>(ref mApplicationType, (long)value, "mApplicationType");
            }
     }


        /// <summary>
        /// Like the other bool fields without an initialiser, this one starts false, the C#
        /// default, on a new object.
        /// </summary>
        [SQLiteColumnName("is_sync_on_start")]
        bool isSyncOnStart;
        public bool IsSyncOnStart
        {
            get
            {
                return isSyncOnStart;
            }
            set
            {
                // Every setter in this class passes the field by reference together with the
                // field's own name (not the property or column name) to SetProperty.
                SetProperty<bool>(ref isSyncOnStart, value, "isSyncOnStart");
            }
        }

        [SQLiteColumnName("is_sync_on_schedule")]
        bool isSyncOnSchedule;
        public bool IsSyncOnSchedule
        {
            get
            {
                return isSyncOnSchedule;
            }
            set
            {
                SetProperty<bool>(ref isSyncOnSchedule, value, "isSyncOnSchedule");
            }
        }

        /// <summary>
        /// Date filtering of events starts on for a newly constructed object.
        /// </summary>
        [SQLiteColumnName("filter_events_by_date")]
        bool filterEventsByDate = true;
        public bool FilterEventsByDate
        {
            get
            {
                return filterEventsByDate;
            }
            set
            {
                SetProperty<bool>(ref filterEventsByDate, value, "filterEventsByDate");
            }
        }

        /// <summary>
        /// Kept as a long and cast to EventFreshness on each read, so a stored number with no named
        /// member still comes back as that raw enum value. The default 1 is whichever member has
        /// value 1.
        /// </summary>
        [SQLiteColumnName("event_freshness_value")]
        long eventFreshness = 1;
        public EventFreshness EventFreshnessValue
        {
            get
            {
                return (EventFreshness)eventFreshness;
            }
            set
            {
                SetProperty<long>(ref eventFreshness, (long)value, "eventFreshness");
            }
        }

        [SQLiteColumnName("filter_tasks_by_date")]
        bool filterTasksByDate = true;
        public bool FilterTasksByDate
        {
            get
            {
                return filterTasksByDate;
            }
            set
            {
                SetProperty<bool>(ref filterTasksByDate, value, "filterTasksByDate");
            }
        }

        /// <summary>
        /// Task freshness reuses the EventFreshness enum, with the same default of 1 as events.
        /// </summary>
        [SQLiteColumnName("task_freshness_value")]
        long taskFreshness = 1;
        public EventFreshness TaskFreshnessValue
        {
            get
            {
                return (EventFreshness)taskFreshness;
            }
            set
            {
                SetProperty<long>(ref taskFreshness, (long)value, "taskFreshness");
            }
        }

        /// <summary>
        /// Conflict type starts at 1 and is cast to EnumConflictTypes on read.
        /// </summary>
        [SQLiteColumnName("conflict_type")]
        long conflictType = 1;
        public EnumConflictTypes ConflictType
        {
            get
            {
                return (EnumConflictTypes)conflictType;
            }
            set
            {
                // Only a real change is pushed to the contacts rules, and only before the field is
                // overwritten, because the test compares against the old stored value. Setting the
                // same value again leaves the rule objects untouched.
                if (conflictType != (long)value)
                    ForEachContactsRule(r => r.ConflictResolutionType = value);
                SetProperty<long>(ref conflictType, (long)value, "conflictType");
            }
        }

        [SQLiteColumnName("is_real_time_update")]
        bool isRealTimeUpdate;
        public bool IsRealTimeUpdate
        {
            get
            {
                return isRealTimeUpdate;
            }
            set
            {
                SetProperty<bool>(ref isRealTimeUpdate, value, "isRealTimeUpdate");
            }
        }

        /// <summary>
        /// Source type starts at 0, the C# default for long.
        /// </summary>
        [SQLiteColumnName("source_type")]
        long sourceType;
        public EnumContactsSourceTypes SourceType
        {
            get
            {
                return (EnumContactsSourceTypes)sourceType;
            }
            set
            {
                // The contacts rules are the fuller form of this choice: a new choice sets every rule's
                // direction, as a rule's own direction does (merge direction n + 1 is source type n).
                if (sourceType != (long)value)
                    ForEachContactsRule(r => r.MergeDirection = (CalendarSyncSource)((int)value + 1));
                // Runs after the rules have been updated; the comparison above must see the old
                // value, so moving this line first would stop the rules from ever changing.
                SetProperty<long>(ref sourceType, (long)value, "sourceType");
            }
        }

        /// <summary>
        /// Applies a change to every GoogleOutlookContactRelation the wrapper returns. Does nothing
        /// when there is no wrapper or the object is unsaved (DbId of zero or less, such as the
        /// initial -1). The relation objects are changed through their own setters; this method
        /// does not save them itself.
        /// </summary>
        private void ForEachContactsRule(Action<GoogleOutlookContactRelation> change)
        {
            if (dbWrapper != null && DbId > 0)
                dbWrapper.GetObjects<GoogleOutlookContactRelation>().ForEach(change);
        }
        
        [SQLiteColumnName("sync_pictures")]
        bool    syncPictures;
        public bool SyncPictures
        {
            get
            {
                return syncPictures;
            }
            set
            {
                SetProperty<bool>(ref syncPictures, value, "syncPictures");
            }
        }

        [SQLiteColumnName("sync_categories")]
        bool    syncCategories;
        public bool SyncCategories
        {
            get
            {
                return syncCategories;
            }
            set
            {
                SetProperty<bool>(ref syncCategories, value, "syncCategories");
            }
        }

        /// <summary>
        /// Reminder sync starts on, while picture and category sync start off.
        /// </summary>
        [SQLiteColumnName("sync_reminders")]
        bool    syncReminders = true;
        public bool SyncReminders
        {
            get
            {
                return syncReminders;
            }
            set
            {
                SetProperty<bool>(ref syncReminders, value, "syncReminders");
            }
        }

        /// <summary>
        /// Meetings with no response are excluded by default.
        /// </summary>
        [SQLiteColumnName("exclude_notresponded_meetings")]
        bool excludeNotRespondedMeetings = true;
        public bool ExcludeNotRespondedMeetings
        {
            get
            {
                return excludeNotRespondedMeetings;
            }
            set
            {
                SetProperty<bool>(ref excludeNotRespondedMeetings, value, "excludeNotRespondedMeetings");
            }
        }

        [SQLiteColumnName("clean_categories")]
        bool    cleanCategories;
        public bool CleanCategories
        {
            get 
            {
                return cleanCategories;
            }
            set 
            {
                SetProperty<bool>(ref cleanCategories, value, "cleanCategories");
            }
        }

        /// <summary>
        /// Calendar and task sync start off, while contact sync below starts on.
        /// </summary>
        [SQLiteColumnName("sync_calendars")]
        bool    syncCalendars;
        public bool SyncCalendars
        {
            get
            {
                return syncCalendars;
            }
            set
            {
                SetProperty<bool>(ref syncCalendars, value, "syncCalendars");
            }
        }

        [SQLiteColumnName("sync_tasks")]
        bool    syncTasks;
        public bool SyncTasks
        {
            get
            {
                return syncTasks;
            }
            set
            {
                SetProperty<bool>(ref syncTasks, value, "syncTasks");
            }
        }

        /// <summary>
        /// Both "show enable sync" prompts start on for a new object.
        /// </summary>
        [SQLiteColumnName("show_enable_sync_tasks_message")]
        bool    mShowEnableSyncTasksMessage = true;
        public bool ShowEnableSyncTasksMessage
        {
            get
            {
                return mShowEnableSyncTasksMessage;
            }
            set
            {
                SetProperty<bool>(ref mShowEnableSyncTasksMessage, value, "mShowEnableSyncTasksMessage");
            }
        }

        [SQLiteColumnName("show_enable_sync_contacts_message")]
        bool    mShowEnableSyncContactsMessage = true;
        public bool ShowEnableSyncContactsMessage
        {
            get
            {
                return mShowEnableSyncContactsMessage;
            }
            set
            {
                SetProperty<bool>(ref mShowEnableSyncContactsMessage, value, "mShowEnableSyncContactsMessage");
            }
        }

        /// <summary>
        /// Contact sync starts on for a new object, unlike calendars and tasks.
        /// </summary>
        [SQLiteColumnName("sync_contacts")]
        bool mSyncContacts = true;
        public bool SyncContacts
        {
            get
            {
                return mSyncContacts;
            }
            set
            {
                SetProperty<bool>(ref mSyncContacts, value, "mSyncContacts");
            }
        }

		/// <summary>
		/// The prompt before deleting appointments starts on.
		/// </summary>
		[SQLiteColumnName("show_delete_appointments")]
		bool	mShowDeleteAppointments = true;
        public bool ShowDeleteAppointments
        {
            get
            {
                return mShowDeleteAppointments;
            }
            set
            {
                SetProperty<bool>(ref mShowDeleteAppointments, value, "mShowDeleteAppointments");
            }
        }

        /// <summary>
        /// Starts false; the matching contacts field starts true.
        /// </summary>
        [SQLiteColumnName("delete_appointments_result")]
        bool mDeleteAppointmentsResult;
        public bool DeleteAppointmentsResult
        {
			get
			{
				return mDeleteAppointmentsResult;
			}
            set
            {
                SetProperty<bool>(ref mDeleteAppointmentsResult, value, "mDeleteAppointmentsResult");
            }
        }
        
        [SQLiteColumnName("show_delete_contacts")]
        bool    showDeleteContacts = true;
        public bool ShowDeleteContacts
        {
            get
            {
                return showDeleteContacts;
            }
            set
            {
                SetProperty<bool>(ref showDeleteContacts, value, "showDeleteContacts");
            }
        }
        
        /// <summary>
        /// Starts true, while the appointment and task result fields start false.
        /// </summary>
        [SQLiteColumnName("delete_contacts_result")]
        bool    deleteContactsResult = true;
        public bool DeleteContactsResult
        {
            get
            {
                return deleteContactsResult;
            }
            set
            {
                SetProperty<bool>(ref deleteContactsResult, value, "deleteContactsResult");
            }
        }

        /// <summary>
        /// Column show_backup_dialog_before_start, exposed as ShowBackupDialogBeforeSync; the
        /// backup prompt starts on.
        /// </summary>
        [SQLiteColumnName("show_backup_dialog_before_start")]
        bool    showBackupDialogBeforeSync = true;
        public bool ShowBackupDialogBeforeSync
        {
            get
            {
                return showBackupDialogBeforeSync;
            }
            set
            {
                SetProperty<bool>(ref showBackupDialogBeforeSync, value, "showBackupDialogBeforeSync");
            }
        }
        
        /// <summary>
        /// Filtering contacts by email and by phone both start on.
        /// </summary>
        [SQLiteColumnName("filter_contacts_by_email")]
        bool    filterContactsByEmail = true;
        public bool FilterContactsByEmail
        {
            get
            {
                return filterContactsByEmail;
            }
            set
            {
                SetProperty<bool>(ref filterContactsByEmail, value, "filterContactsByEmail");
            }
        }
        
        [SQLiteColumnName("filter_contacts_by_phone")]
        bool    filterContactsByPhone = true;
        public bool FilterContactsByPhone
        {
            get
            {
                return filterContactsByPhone;
            }
            set
            {
                SetProperty<bool>(ref filterContactsByPhone, value, "filterContactsByPhone");
            }
        }

        /// <summary>
        /// Trial messages are shown by default, since this flag starts false.
        /// </summary>
        [SQLiteColumnName("do_not_show_trial_messages")]
        bool doNotShowTrialMessage;
        public bool DoNotShowTrialMessage
        {
            get
            {
                return doNotShowTrialMessage;
            }
            set
            {
                SetProperty<bool>(ref doNotShowTrialMessage, value, "doNotShowTrialMessage");
            }
        }

        /// <summary>
        /// The toolbar starts visible with position 1.
        /// </summary>
        [SQLiteColumnName("tool_bar_is_visible")]
        bool toolBarIsVisible = true;
        public bool ToolBarIsVisible
        {
            get
            {
                return toolBarIsVisible;
            }
            set
            {
                SetProperty<bool>(ref toolBarIsVisible, value, "toolBarIsVisible");
            }
        }
        
        [SQLiteColumnName("tool_bar_position")]
        long toolBarPosition = 1;
        public long ToolBarPosition
        {
            get
            {
                return toolBarPosition;
            }
            set
            {
                SetProperty<long>(ref toolBarPosition, value, "toolBarPosition");
            }
        }

        /// <summary>
        /// Row index starts at -1, while top and left start at 0.
        /// </summary>
        [SQLiteColumnName("tool_bar_row_index")]
        long toolBarRowIndex = -1;
        public long ToolBarRowIndex
        {
            get
            {
                return toolBarRowIndex;
            }
            set
            {
                SetProperty<long>(ref toolBarRowIndex, value, "toolBarRowIndex");
            }
        }

        [SQLiteColumnName("tool_bar_top")]
        long   toolBarTop;
        public long ToolBarTop
        {
            get
            {
                return toolBarTop;
            }
            set
            {
                SetProperty<long>(ref toolBarTop, value, "toolBarTop");
            }
        }

        [SQLiteColumnName("tool_bar_left")]
        long   toolBarLeft;
        public long ToolBarLeft
        {
            get
            {
                return toolBarLeft;
            }
            set
            {
                SetProperty<long>(ref toolBarLeft, value, "toolBarLeft");
            }
        }
        
        /// <summary>
        /// Starts at ProductInfo.ProductVer, and the getter falls back to that same value when the
        /// stored text is null or empty, so callers get ProductVer instead of an empty stored
        /// version.
        /// </summary>
        [SQLiteColumnName("latest_product_version")]
        string latestProductVersion = ProductInfo.ProductVer;
        public string LatestProductVersion
        {
            get
            {
                if (!String.IsNullOrEmpty(latestProductVersion))
                {
                return latestProductVersion;
                }
                return ProductInfo.ProductVer;
            }
            set
            {
                SetProperty<string>(ref latestProductVersion, value, "latestProductVersion");
            }
        }

        
        [SQLiteColumnName("latest_product_whats_new")]
        string latestProductWhatsNew = String.Empty;
        public string LatestProductWhatsNew
        {
            get
            {
                return latestProductWhatsNew;
            }
            set
            {
                SetProperty<string>(ref latestProductWhatsNew, value, "latestProductWhatsNew");
            }
        }
        
        /// <summary>
        /// Also starts at ProductVer, but has no fallback: an empty or null stored value is
        /// returned as is.
        /// </summary>
        [SQLiteColumnName("checked_product_version")]
        string checkedProductVersion = ProductInfo.ProductVer;
        public string CheckedProductVersion
        {
            get
            {
                return checkedProductVersion;
            }
            set
            {
                SetProperty<string>(ref checkedProductVersion, value, "checkedProductVersion");
            }
        }
        
        /// <summary>
        /// Starts 48 hours before the object is constructed, in local time. For example, built at
        /// noon on some day, it holds noon two days earlier.
        /// </summary>
        [SQLiteColumnName("latest_product_update_date")]
        DateTime latestProductUpdateDate = System.DateTime.Now.Subtract(new TimeSpan(48, 0, 0));
        public System.DateTime LatestProductUpdateDate
        {
            get
            {
                return latestProductUpdateDate;
            }
            set
            {
                SetProperty<System.DateTime>(ref latestProductUpdateDate, value, "latestProductUpdateDate");
            }
        }

        /// <summary>
        /// Starts at the local time of construction (DateTime.Now), not UTC.
        /// </summary>
        [SQLiteColumnName("latest_sync_date")]
        DateTime latestSyncDate = DateTime.Now;
        public DateTime LatestSyncDate
        {
            get
            {
                return latestSyncDate;
            }
            set
            {
                SetProperty<DateTime>(ref latestSyncDate, value, "latestSyncDate");
            }
        }

        /// <summary>
        /// Tray messages start on.
        /// </summary>
        [SQLiteColumnName("show_tray_messages")]
        bool    showTrayMessages = true;
        public bool ShowTrayMessages
        {
            get
            {
                return showTrayMessages;
            }
            set
            {
                SetProperty<bool>(ref showTrayMessages, value, "showTrayMessages");
            }
        }

        [SQLiteColumnName("show_google_account_manager")]
        bool    showGoogleAccountManager = true;
        public bool ShowGoogleAccountManager
        {
            get
            {
                return showGoogleAccountManager;
            }
            set
            {
                SetProperty<bool>(ref showGoogleAccountManager, value, "showGoogleAccountManager");
            }
        }


        /// <summary>
        /// Closing the sync application starts off.
        /// </summary>
        [SQLiteColumnName("close_sync_application")]
        bool closeSyncApplication;
        public bool CloseSyncApplication
        {
            get
            {
                return closeSyncApplication;
            }
            set
            {
                SetProperty<bool>(ref closeSyncApplication, value, "closeSyncApplication");
            }
        }
        
        /// <summary>
        /// Update checks and background notifications both start on.
        /// </summary>
        [SQLiteColumnName("check_for_updates")]
        bool    checkForUpdates = true;
        public bool CheckForUpdates
        {
            get
            {
                return checkForUpdates;
            }
            set
            {
                SetProperty<bool>(ref checkForUpdates, value, "checkForUpdates");
            }
        }

        [SQLiteColumnName("show_background_notifications")]
        bool    showBackgroundNotifications = true;
        public bool ShowBackgroundNotifications
        {
            get
            {
                return showBackgroundNotifications;
            }
            set
            {
                SetProperty<bool>(ref showBackgroundNotifications, value, "showBackgroundNotifications");
            }
        }

        /// <summary>
        /// The retry prompt for Outlook initialisation starts on.
        /// </summary>
        [SQLiteColumnName("show_outlookinitialize_retry")]
        bool showOutlookInitializeRetry = true;
        public bool ShowOutlookInitializeRetry
        {
            get
            {
                return showOutlookInitializeRetry;
            }
            set
            {
                SetProperty<bool>(ref showOutlookInitializeRetry, value, "showOutlookInitializeRetry");
            }
        }
        
        /// <summary>
        /// Duplicate checks for calendars, contacts and tasks all start off.
        /// </summary>
        [SQLiteColumnName("check_calendars_on_duplicates")]
        bool    checkCalendarsOnDuplicates;
        public bool CheckCalendarsOnDuplicates
        {
            get
            {
                return checkCalendarsOnDuplicates;
            }
            set
            {
                SetProperty<bool>(ref checkCalendarsOnDuplicates, value, "checkCalendarsOnDuplicates");
            }
        }
        
        [SQLiteColumnName("check_contacts_on_duplicates")]
        bool    checkContactsOnDuplicates;
        public bool CheckContactsOnDuplicates
        {
            get
            {
                return checkContactsOnDuplicates;
            }
            set
            {
                SetProperty<bool>(ref checkContactsOnDuplicates, value, "checkContactsOnDuplicates");
            }
        }
        
        [SQLiteColumnName("check_tasks_on_duplicates")]
        bool    checkTasksOnDuplicates;
        public bool CheckTasksOnDuplicates
        {
            get
            {
                return checkTasksOnDuplicates;
            }
            set
            {
                SetProperty<bool>(ref checkTasksOnDuplicates, value, "checkTasksOnDuplicates");
            }
        }

        /// <summary>
        /// Field syncFileAsField maps to column sync_field_as and starts off.
        /// </summary>
        [SQLiteColumnName("sync_field_as")]
        bool syncFileAsField;
        public bool SyncFileAsField
        {
            get
            {
                return syncFileAsField;
            }
            set
            {
                SetProperty<bool>(ref syncFileAsField, value, "syncFileAsField");
            }
        }
        
        /// <summary>
        /// Column scan_sharepoint_folders; SharePoint folder scanning starts off.
        /// </summary>
        [SQLiteColumnName("scan_sharepoint_folders")]
        bool    checkScanSharePointFolders;
        public bool ScanSharePointFolders
        {
            get
            {
                return checkScanSharePointFolders;
            }
            set
            {
                SetProperty<bool>(ref checkScanSharePointFolders, value, "checkScanSharePointFolders");
            }
        }

        /// <summary>
        /// Column scan_strange_subfolders, exposed as ScanStrageSubfolders; starts on.
        /// </summary>
        [SQLiteColumnName("scan_strange_subfolders")]
        bool    checkScanStrageSubfolders = true;
        public bool ScanStrageSubfolders
        {
            get
            {
                return checkScanStrageSubfolders;
            }
            set
            {
                SetProperty<bool>(ref checkScanStrageSubfolders, value, "checkScanStrageSubfolders");
            }
        }

        /// <summary>
        /// Subfolder depth starts at 0 and is kept as a plain long with no range check in the
        /// setter.
        /// </summary>
        [SQLiteColumnName("scan_subfolders_depth")]
        long    scanSubfoldersDepth;
        public long     ScanSubfoldersDepth
        {
            get
            {
                return scanSubfoldersDepth;
            }
            set
            {
                SetProperty<long>(ref scanSubfoldersDepth, value, "scanSubfoldersDepth");
            }
        }

        /// <summary>
        /// Public folder scanning starts on.
        /// </summary>
        [SQLiteColumnName("scan_public_folders")]
        bool    scanPublicFolders = true;
        public bool ScanPublicFolders
        {
            get
            {
                return scanPublicFolders;
            }
            set
            {
                SetProperty<bool>(ref scanPublicFolders, value, "scanPublicFolders");
            }
        }

        /// <summary>
        /// Declared before its backing field checkScanSharePointSubfolders, which sits below with
        /// the column attribute; field order in the class does not affect the property.
        /// </summary>
        public bool ScanSharePointSubfolders
        {
            get
            {
                return checkScanSharePointSubfolders;
            }
            set
            {
                SetProperty<bool>(ref checkScanSharePointSubfolders, value, "checkScanSharePointSubfolders");
            }
        }

        [SQLiteColumnName("scan_sharepoint_subfolders")]
        bool    checkScanSharePointSubfolders;

        /// <summary>
        /// Proxy type starts at 1 and is cast to EnumProxyType on read.
        /// </summary>
        [SQLiteColumnName("proxy_type")]
        long proxyType = 1;
        public EnumProxyType ProxyType
        {
            get
            {
                return (EnumProxyType)proxyType;
            }
            set
            {
                SetProperty<long>(ref proxyType, (long)value, "proxyType");
            }
        }

        /// <summary>
        /// Proxy authentication starts off.
        /// </summary>
        [SQLiteColumnName("use_proxy_auth")]
        bool    useProxyAuth;
        public bool UseProxyAuth
        {
            get
            {
                return useProxyAuth;
            }
            set
            {
                SetProperty<bool>(ref useProxyAuth, value, "useProxyAuth");
            }
        }
        
        /// <summary>
        /// Proxy address, port, user name and password are strings that start empty; the port is
        /// kept as text, not a number.
        /// </summary>
        [SQLiteColumnName("proxy_address")]
        string  proxyAddress = "";
        public string   ProxyAddress
        {
            get
            {
                return proxyAddress;
            }
            set
            {
                SetProperty<string>(ref proxyAddress, value, "proxyAddress");
            }
        }

        
        [SQLiteColumnName("proxy_port")]
        string    proxyPort = "";
        public string   ProxyPort
        {
            get
            {
                return proxyPort;
            }
            set
            {
                SetProperty<string>(ref proxyPort, value, "proxyPort");
            }
        }

        
        /// <summary>
        /// Field userName maps to column user_name and is exposed as ProxyUserName.
        /// </summary>
        [SQLiteColumnName("user_name")]
        string    userName = "";
        public string   ProxyUserName
        {
            get
            {
                return userName;
            }
            set
            {
                SetProperty<string>(ref userName, value, "userName");
            }
        }

        
        /// <summary>
        /// Field password maps to column user_password and is exposed as ProxyPassword.
        /// </summary>
        [SQLiteColumnName("user_password")]
        string    password = "";
        public string   ProxyPassword
        {
            get
            {
                return password;
            }
            set
            {
                SetProperty<string>(ref password, value, "password");
            }
        }

        /// <summary>
        /// Schedule period starts at 1 and is cast to EnumSchedulePeriod.
        /// </summary>
        [SQLiteColumnName("schedule_period")]
        long schedulePeriod = 1;
        public EnumSchedulePeriod SchedulePeriod
        {
            get
            {
                return (EnumSchedulePeriod)schedulePeriod;
            }
            set
            {
                SetProperty<long>(ref schedulePeriod, (long)value, "schedulePeriod");
            }
        }

        /// <summary>
        /// Language starts at 0 and is cast to UILanguage on read.
        /// </summary>
        [SQLiteColumnName("language_value")]
        long    language;
        public UILanguage Language
        {
            get
            {
                return (UILanguage)language;
            }
            set
            {
                SetProperty<long>(ref language, (long)value, "language");
            }
        }

        [SQLiteColumnName("skip_bad_birthdays")]
        bool    skipBadBirthdays;
        public bool SkipBadBirthdays
        {
            get
            {
                return skipBadBirthdays;
            }
            set
            {
                SetProperty<bool>(ref skipBadBirthdays, value, "skipBadBirthdays");
            }
        }

        /// <summary>
        /// The prompt before deleting tasks starts on, and its result starts false.
        /// </summary>
        [SQLiteColumnName("show_delete_tasks")]
        bool    mShowDeleteTasks = true;
        public bool ShowDeleteTasks
        {
            get
            {
                return mShowDeleteTasks;
            }
            set
            {
                SetProperty<bool>(ref mShowDeleteTasks, value, "mShowDeleteTasks");
            }
        }

        [SQLiteColumnName("delete_tasks_result")]
        bool    mDeleteTasksResult;
        public bool DeleteTasksResult
        {
            get
            {
                return mDeleteTasksResult;
            }
            set
            {
                SetProperty<bool>(ref mDeleteTasksResult, value, "mDeleteTasksResult");
            }
        }

        /// <summary>
        /// Parsed once, when the class is first used, from the Outlook product version string.
        /// Version.Parse throws on text it cannot parse, and an exception in a static initialiser
        /// surfaces as a TypeInitializationException for Settings.
        /// </summary>
        private static Version mOutlookVersion = Version.Parse(Shared.InstallHelpers.OutlookInfo.ProductVersion);

        /// <summary>
        /// MAPI and RDO use both start on.
        /// </summary>
        [SQLiteColumnName("use_mapi")]
        bool mUseMapiResult = true;

        /// <summary>
        /// Returns false whenever IsMAPIHardDisabled holds, whatever is stored. The stored choice
        /// is not overwritten, so it comes back once the version falls outside that range.
        /// </summary>
        public bool UseMapi
        {
            get 
            {
                if (IsMAPIHardDisabled)
                    return false;
                else
                    return mUseMapiResult; 
            }

            set 
            {
                SetProperty<bool>(ref mUseMapiResult, value, "mUseMapiResult");
            }
        }

        [SQLiteColumnName("use_rdo")]
        bool mUseRDOResult = true;

        /// <summary>
        /// Follows the same rule as UseMapi: forced false while IsMAPIHardDisabled holds, otherwise
        /// the stored value.
        /// </summary>
        public bool UseRDO
        {
            get 
            {
                if (IsMAPIHardDisabled)
                    return false;
                else
                    return mUseRDOResult; 
            }

            set 
            {
                SetProperty<bool>(ref mUseRDOResult, value, "mUseRDOResult");
            }
        }

        /// <summary>
        /// True only for major version 16 when the build or the revision lies from 8229 up to 8430.
        /// For example, 16.0.8300.1000 matches on build, 16.0.4000.8400 matches on revision, and
        /// 16.0.8431.0 does not match.
        /// </summary>
        public bool IsMAPIHardDisabled
        {
            get
            {
                if (mOutlookVersion.Major == 16)
                {
                    if (( mOutlookVersion.Build >= 8229 && mOutlookVersion.Build < 8431 ) ||
                        ( mOutlookVersion.Revision >= 8229 && mOutlookVersion.Revision < 8431 ))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// ToSyncSettings
        /// </summary>
        /// <returns></returns>
        public Shared.Core.SyncSettings ToSyncSettings(string settingsFolderPath, string currentProfileName)
        {
            // Starts from the license check's result, which the signature check below can still
            // turn to false.
            bool isLicensed = Shared.Core.Licensing.Verify();

            string thumbprintString;

            string thumbprint = String.Empty;
            try
            {
                // The returned text is used only as an empty or non-empty flag; the reason goes
                // into thumbprintString.
                thumbprint = Rampart.CertAuthenticode.Veryfy(Assembly.GetExecutingAssembly(), out thumbprintString);
            }
            catch (Exception except)
            {
                // A throw is logged as critical, and its message takes the place of the reason.
                // The thumbprint stays empty, so the run is treated as unlicensed.
                Shared.Core.ExceptionAgregator.AddLogEvent(String.Format("Critical error: failed to get Thumbprint! Error: {0}", except.Message), true);

                thumbprintString = except.Message;
            }

            // Empty means Veryfy failed or threw. KeyStatus is state held by the Licensing class,
            // so this marks the key as UNAUTHORIZED beyond this result too.
            if (String.IsNullOrEmpty(thumbprint))
            {
                isLicensed = false;
                Shared.Core.Licensing.KeyStatus = "UNAUTHORIZED";
            }

            // SyncCalendars receives the license flag itself, not the stored SyncCalendars
            // setting, and SyncCategories is forced off when unlicensed. IsTrial needs a TRIAL
            // license whose last error is not TRIAL_EXPIRED. Toolbar, proxy, scan and several
            // other settings are not copied. SyncStartTimestampInUtc is taken at the moment of the
            // call.
            return new Shared.Core.SyncSettings
            {
                DBWrapper = this.DBWrapper,
                IsLite = ApplicationType == EnumApplicationType.Lite,
                IsTrial = Shared.Core.Licensing.LicenseType == Shared.Core.Licensing.eType.TRIAL && (Shared.Core.Licensing.LastError != Shared.Core.Licensing.LicenseError.TRIAL_EXPIRED),
                TrialStartsFrom = Shared.Core.Licensing.TrialStartDate,
                TrialGoogleAccount = Shared.Core.Licensing.LicensedMail,

                IsLicensed = isLicensed,

                CurrentProfileName = currentProfileName,

                UseMapi = UseMapi,
                UseRDO = UseRDO,

                SettingsFolderPath = settingsFolderPath,

                FilterContactsByEmail = FilterContactsByEmail,
                FilterContactsByPhone = FilterContactsByPhone,

                SyncCalendars = isLicensed,
                SyncCategories = isLicensed ? SyncCategories : false,
                SourceType = SourceType,
                ConflictType = ConflictType,
                SyncPictures = SyncPictures,
                CleanCategories = CleanCategories,
                SyncReminders = SyncReminders,
                ExcludeNotRespondedMeetings = ExcludeNotRespondedMeetings,
                SyncContacts = SyncContacts,
                ShowTrayMesages = ShowTrayMessages,

                ShowDeleteContacts = ShowDeleteContacts,
                DeleteContactsResult = DeleteContactsResult,

                ShowDeleteAppointments = ShowDeleteAppointments,
                DeleteAppointmentsResult = DeleteAppointmentsResult,

                CloseSyncApplication = CloseSyncApplication,
                
                FilterEventsByDate = FilterEventsByDate,
                EventFreshnessValue = EventFreshnessValue,

                ShowBackgroundNotifications = ShowBackgroundNotifications,
                ShowOutlookInitializeRetry = ShowOutlookInitializeRetry,
                CheckCalendarsOnDuplicates = CheckCalendarsOnDuplicates,
                CheckContactsOnDuplicates = CheckContactsOnDuplicates,

                SyncFileAsField = SyncFileAsField,
                Language = Language,
                SkipBadBirthdays = SkipBadBirthdays,

                ShowDeleteTasks = ShowDeleteTasks,
                DeleteTasksResult = DeleteTasksResult,
                CheckTasksOnDuplicates = CheckTasksOnDuplicates,

                FilterTasksByDate = FilterTasksByDate,
                TaskFreshnessValue = TaskFreshnessValue,

                SyncStartTimestampInUtc = DateTime.UtcNow,
            };

        }

    }
}
