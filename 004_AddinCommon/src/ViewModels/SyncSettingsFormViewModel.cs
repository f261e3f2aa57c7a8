using System;
using System.Collections.Generic;
using System.Linq;
using Addin.Common.Configuration;
using Addin.Common.Core;
using Shared.Constants;
using Shared.Core;
using Shared.Extensions;
using Shared.Managers;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Addin.Common.ViewModels
{
	/// <summary>
	/// Binds the settings dialog. Most setters write straight through to Settings.Instance, so a
	/// change applies at once, with no Save step.
	/// </summary>
	public class SyncSettingsFormViewModel:ViewModelBase
	{
		#region Private fields
		private bool _advancedMode;
		private EnumProxyType _proxyType;
		private string _proxyPort;
		private bool _authenticationRequired;
		private string _password;
		private bool _syncContacts;
		private bool _syncCalendars;
		private bool _isSyncOnStart;
		private bool _showDeleteAppointments;
		private bool _showDeleteTasks;
		private bool _isSyncEventReminderEnabled;
		private bool _filterEventsByDate;
		private KeyValuePair<int, string> _eventFreshnessValue;
		private bool _filterTasksByDate;
		private KeyValuePair<int, string> _taskFreshnessValue;
		private bool _isSyncOnSchedule;
		private KeyValuePair<int, string> _selectedSchedulePeriod;
		private bool _showDeleteContacts;
		private bool _showTrayMessages;
		private bool _showBackupDialogBeforeSync;
        private bool _checkForUpdates;
        private bool _showBackgroundNotifications;
        private KeyValuePair<int, string> _selectedLanguage;
        private bool _secondTabIsSelected;
        #endregion

		#region Public properties
        public Visibility ScanPublicFolderVisibility
        {
            get
            {
                // Public folder scanning is shown only when the Outlook major version is 12 or
                // higher.
                if (OutlookFolders.OutlookMajorVersion >= 12)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public EnumProxyType ProxyType
        {
            get
            {
                return _proxyType;
            }
            set
            {
                // Writes the setting and the field in one assignment. IsProxySectionEnabled
                // depends on it, so it is notified too.
                Settings.Instance.ProxyType = _proxyType = value;
                NotifyProperty("ProxyType");
                NotifyProperty("IsProxySectionEnabled");
            }
        }

        public bool IsProxySectionEnabled
        {
            get
            {
                return this._proxyType == EnumProxyType.Manual;
            }
        }

        public string ProxyAddress
        {
            get
            {
                return Settings.Instance.ProxyAddress;
            }
            set
            {
                Settings.Instance.ProxyAddress = value;
                NotifyProperty("ProxyAddress");
            }
        }

		public void AddressChanged(object sender, RoutedEventArgs e)
		{
			this.ProxyAddress = (sender as TextBox).Text;
		}

        public string ProxyPort
        {
            get
            {
                return _proxyPort;
            }
            set
            {

                // Accepts 0 to 65535 with no sign. For example, 8080 and 65535 pass, 65536 fails.
                // The leading branch allows up to four digits, including leading zeros such as
                // 0080.
                Regex r = new Regex("^([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])$");
                // An empty string is accepted so the field can be cleared. A null value is handled
                // by IsNullOrEmpty, since Regex.Match throws on null. An invalid value is not
                // stored, but the property is still notified, so the binding reverts to the last
                // valid port.
                if (r.Match(value).Success || String.IsNullOrEmpty(value))
                {
                    Settings.Instance.ProxyPort = _proxyPort = value;
                }
                NotifyProperty("ProxyPort");
            }
        }
        
        public void PortChanged(object sender, RoutedEventArgs e)
		{
			ProxyPort = (sender as TextBox).Text;
		}

        public bool AuthenticationRequired
        {
            get
            {
                return _authenticationRequired;
            }
            set
            {
                Settings.Instance.UseProxyAuth = _authenticationRequired = value;
                NotifyProperty("AuthenticationRequired");
            }
        }

        public string UserName
        {
            get
            {
                return Settings.Instance.ProxyUserName;
            }
            set
            {
                Settings.Instance.ProxyUserName = value;
                NotifyProperty("UserName");
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                // Kept only in memory. The stored proxy password comes from PasswordChanged,
                // encrypted, because a PasswordBox cannot be bound.
                _password = value;
                NotifyProperty("Password");
            }
        }

		public string Title { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether it's allowed to sync contacts.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync contacts]; otherwise, <c>false</c>.
		/// </value>
		public bool SyncContacts
		{
			get { return _syncContacts; }
			set
			{
				Settings.Instance.SyncContacts = _syncContacts = value;

				NotifyProperty("SyncContacts");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether it's allowed to sync calendars.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync calendars]; otherwise, <c>false</c>.
		/// </value>
		public bool SyncCalendars
		{
			get { return _syncCalendars; }
			set
			{
				Settings.Instance.SyncCalendars = _syncCalendars = value;

				NotifyProperty("SyncCalendars");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether it's allowed to sync on start.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync on start]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSyncOnStart
		{
			get { return _isSyncOnStart; }
			set
			{
				Settings.Instance.IsSyncOnStart = _isSyncOnStart = value;

				NotifyProperty("IsSyncOnStart");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show delete conditions result].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete conditions result]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteAppointmentsResult
		{
			get
			{
				return Settings.Instance.DeleteAppointmentsResult;
			}
			set
			{
				Settings.Instance.DeleteAppointmentsResult = value;

				NotifyProperty("DeleteAppointmentsResult");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show delete appointments].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete appointments]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowDeleteAppointments
		{
			get { return _showDeleteAppointments; }
			set
			{
				Settings.Instance.ShowDeleteAppointments = _showDeleteAppointments = value;

				NotifyProperty("ShowDeleteAppointments");
				NotifyProperty("DeleteAppointmentsResultEnabled");
			}
		}

		/// <summary>
		/// Gets a value indicating whether [show delete appointments enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete appointments enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteAppointmentsResultEnabled
		{
			// The result choice is editable only while the delete prompt is off, because with the
			// prompt on the user answers each time.
			get { return !ShowDeleteAppointments; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show delete conditions result].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete conditions result]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteTasksResult
		{
			get
			{
				return Settings.Instance.DeleteTasksResult;
			}
			set
			{
				Settings.Instance.DeleteTasksResult = value;

				NotifyProperty("DeleteTasksResult");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show delete tasks].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete tasks]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowDeleteTasks
		{
			get { return _showDeleteTasks; }
			set
			{
				Settings.Instance.ShowDeleteTasks = _showDeleteTasks = value;

				NotifyProperty("ShowDeleteTasks");
				NotifyProperty("DeleteTasksResultEnabled");
			}
		}

		/// <summary>
		/// Gets a value indicating whether [show delete tasks enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete tasks enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteTasksResultEnabled
		{
			get { return !ShowDeleteTasks; }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether [check calendars on duplicates].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [check calendars on duplicates]; otherwise, <c>false</c>.
		/// </value>
		public bool CheckCalendarsOnDuplicates
		{
			get { return Settings.Instance.CheckCalendarsOnDuplicates; }
			set
			{
				Settings.Instance.CheckCalendarsOnDuplicates = value;

				NotifyProperty("CheckCalendarsOnDuplicates");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [check tasks on duplicates].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [check tasks on duplicates]; otherwise, <c>false</c>.
		/// </value>
		public bool CheckTasksOnDuplicates
		{
			get { return Settings.Instance.CheckTasksOnDuplicates; }
			set
			{
				Settings.Instance.CheckTasksOnDuplicates = value;

				NotifyProperty("CheckTasksOnDuplicates");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether it's allowed to synchronize reminders.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync reminders]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSyncEventReminderEnabled
		{
			get { return _isSyncEventReminderEnabled; }
			set
			{
				Settings.Instance.SyncReminders = _isSyncEventReminderEnabled = value;

				NotifyProperty("IsSyncEventReminderEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [exclude not responded meetings].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [exclude not responded meetings]; otherwise, <c>false</c>.
		/// </value>
		public bool ExcludeNotRespondedMeetings
		{
			// Inverted on purpose: the checkbox means "include", the stored setting means
			// "exclude".
			get { return !Settings.Instance.ExcludeNotRespondedMeetings; }
			set
			{
				Settings.Instance.ExcludeNotRespondedMeetings = !value;

				NotifyProperty("ExcludeNotRespondedMeetings");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [filter events by date].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [filter events by date]; otherwise, <c>false</c>.
		/// </value>
		public bool FilterEventsByDate
		{
			get { return _filterEventsByDate; }
			set
			{
				Settings.Instance.FilterEventsByDate = _filterEventsByDate = value;

				NotifyProperty("FilterEventsByDate");
				NotifyProperty("EventFreshnessEnabled");
			}
		}

		/// <summary>
		/// Gets a value indicating whether [event freshness enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [event freshness enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool EventFreshnessEnabled
		{
			get { return _filterEventsByDate; }
		}

		public KeyValuePair<int, string> EventFreshnessValue
		{
			get { return _eventFreshnessValue; }
			set
			{
				_eventFreshnessValue = value;

				// The dictionary key is the EventFreshness enum value cast to int. No change is
				// raised, because the combo box is the only writer.
				Settings.Instance.EventFreshnessValue = (EventFreshness)_eventFreshnessValue.Key;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [filter tasks by date].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [filter tasks by date]; otherwise, <c>false</c>.
		/// </value>
		public bool FilterTasksByDate
		{
			get { return _filterTasksByDate; }
			set
			{
				Settings.Instance.FilterTasksByDate = _filterTasksByDate = value;

				NotifyProperty("FilterTasksByDate");
				NotifyProperty("TaskFreshnessEnabled");
			}
		}

		public KeyValuePair<int, string> TaskFreshnessValue
		{
			get { return _taskFreshnessValue; }
			set
			{
				_taskFreshnessValue = value;

				// Tasks reuse the EventFreshness enum and FreshnessListDictionary.
				Settings.Instance.TaskFreshnessValue = (EventFreshness)_taskFreshnessValue.Key;
			}
		}

		public Dictionary<int, string> FreshnessListDictionary { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [sync on schedule].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync on schedule]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSyncOnSchedule
		{
			get { return _isSyncOnSchedule; }
			set
			{
				Settings.Instance.IsSyncOnSchedule = _isSyncOnSchedule = value;

				// Reschedules at once using the stored period, so toggling takes effect without
				// reopening the dialog.
				SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);

				NotifyProperty("IsSyncOnSchedule");
				NotifyProperty("IsSchedulePeriodListEnabled");
			}
		}

		/// <summary>
		/// Gets a value indicating whether [is schedule period list enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [is schedule period list enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSchedulePeriodListEnabled
		{
			get { return _isSyncOnSchedule; }
		}

		public KeyValuePair<int, string> SelectedSchedulePeriod
		{
			get { return _selectedSchedulePeriod; }
			set
			{
				_selectedSchedulePeriod = value;

				Settings.Instance.SchedulePeriod = (EnumSchedulePeriod)_selectedSchedulePeriod.Key;

				// Uses the stored IsSyncOnSchedule, so changing the period while scheduling is off
				// only stores the period.
				SyncScheduler.Instance.UpdateSchedule(Settings.Instance.IsSyncOnSchedule, Settings.Instance.SchedulePeriod);
			}
		}

		public Dictionary<int, string> SchedulePeriodListDictionary { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [delete contacts result].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [delete contacts result]; otherwise, <c>false</c>.
		/// </value>
		public bool DeleteContactsResult
		{
			get
			{
				return Settings.Instance.DeleteContactsResult;
			}
			set
			{
				Settings.Instance.DeleteContactsResult = value;

				// Turning off deletion also clears the prompt, because ShowDeleteContacts cannot
				// be true without DeleteContactsResult.
				if (!Settings.Instance.DeleteContactsResult)
				{
					ShowDeleteContacts = false;
				}

				NotifyProperty("DeleteContactsResult");
				NotifyProperty("IsShowDeleteContactsEnabled");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show delete contacts].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show delete contacts]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowDeleteContacts
		{
			get { return _showDeleteContacts; }
			set
			{
				// Enforces that rule: a true value is stored as false while DeleteContactsResult
				// is off.
				Settings.Instance.ShowDeleteContacts = _showDeleteContacts = value && Settings.Instance.DeleteContactsResult;

				NotifyProperty("ShowDeleteContacts");
			}
		}

		/// <summary>
		/// Gets a value indicating whether [is show delete contacts enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [is show delete contacts enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool IsShowDeleteContactsEnabled
		{
			get { return Settings.Instance.DeleteContactsResult; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [check contacts on duplicates].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [check contacts on duplicates]; otherwise, <c>false</c>.
		/// </value>
		public bool CheckContactsOnDuplicates
		{
			get { return Settings.Instance.CheckContactsOnDuplicates; }
			set
			{
				Settings.Instance.CheckContactsOnDuplicates = value;

				NotifyProperty("CheckContactsOnDuplicates");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [check File As filed while synchronizing contacts].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [sync file as field]; otherwise, <c>false</c>.
		/// </value>
		public bool SyncFileAsField
		{
			get { return Settings.Instance.SyncFileAsField; }
			set
			{
				Settings.Instance.SyncFileAsField = value;

				NotifyProperty("SyncFileAsField");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [check bad birthdays while synchronizing contacts].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [bad birthdays]; otherwise, <c>false</c>.
		/// </value>
		public bool SkipBadBirthdays
		{
			get { return Settings.Instance.SkipBadBirthdays; }
			set
			{
				Settings.Instance.SkipBadBirthdays = value;

				NotifyProperty("SkipBadBirthdays");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show tray messages].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show tray messages]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowTrayMessages
		{
			get { return _showTrayMessages; }
			set
			{
				Settings.Instance.ShowTrayMessages = _showTrayMessages = value;

				NotifyProperty("ShowTrayMessages");
			}
		}

		public bool ShowBackupDialogBeforeSync
		{
			get { return _showBackupDialogBeforeSync; }
			set
			{
				Settings.Instance.ShowBackupDialogBeforeSync = _showBackupDialogBeforeSync = value;

				NotifyProperty("ShowBackupDialogBeforeSync");
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether [check for updates].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [check for updates]; otherwise, <c>false</c>.
        /// </value>
        public bool CheckForUpdates
        {
            get { return _checkForUpdates; }
            set
            {
                Settings.Instance.CheckForUpdates = _checkForUpdates = value;

                NotifyProperty("CheckForUpdates");
            }
        }

        /// <summary>
		/// Gets or sets a value indicating whether [show background notifications].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show background messages]; otherwise, <c>false</c>.
		/// </value>
        public bool ShowBackgroundNotifications
        {
            get { return _showBackgroundNotifications; }
            set
            {
                Settings.Instance.ShowBackgroundNotifications = _showBackgroundNotifications = value;

                NotifyProperty("ShowBackgroundNotifications");
            }
        }

        public bool ScanStrageSubfolders
        {
            get
            {
                // Inverted: the stored ScanStrageSubfolders is true when this checkbox is
                // unchecked.
                return !Settings.Instance.ScanStrageSubfolders;
            }
            set
            {
                Settings.Instance.ScanStrageSubfolders = !value;
                // Tests the stored, inverted value. Checking this box (stored false) forces
                // SharePoint subfolder scanning off.
                if (!Settings.Instance.ScanStrageSubfolders)
                {
                    ScanSharePointSubFolders = false;
                }

                NotifyProperty("ScanStrageSubfolders");
                NotifyProperty("IsScanSharePointSubFoldersEnabled");
            }
        }

        public bool ScanSharePointFolders
        {
            get
            {
                return Settings.Instance.ScanSharePointFolders;
            }
            set
            {
                Settings.Instance.ScanSharePointFolders = value;
                if (!Settings.Instance.ScanSharePointFolders)
                {
                    ScanSharePointSubFolders = false;
                }

                NotifyProperty("ScanSharePointFolders");
                NotifyProperty("IsScanSharePointSubFoldersEnabled");
            }
        }

        public bool ScanSharePointSubFolders
        {
            get
            {
                return Settings.Instance.ScanSharePointSubfolders;
            }
            set
            {
                // Subfolder scanning is kept only while SharePoint folder scanning is on.
                Settings.Instance.ScanSharePointSubfolders = value && Settings.Instance.ScanSharePointFolders;
                NotifyProperty("ScanSharePointSubFolders");
            }
        }

        public bool IsScanSharePointSubFoldersEnabled
        {
            get 
            {
                // Uses the stored, non-inverted ScanStrageSubfolders, so it is true only while the
                // ScanStrageSubfolders checkbox is unchecked.
                return Settings.Instance.ScanSharePointFolders && Settings.Instance.ScanStrageSubfolders;
            }
        }

        public KeyValuePair<int, string> SelectedLanguage
		{
			get { return _selectedLanguage; }
			set
			{
				_selectedLanguage = value;

				Settings.Instance.Language = (UILanguage)_selectedLanguage.Key;
			}
		}

		public Dictionary<int, string> LanguagesListDictionary { get; set; }

        public bool IsLicensed { get; set; }

        public bool SecondTabIsSelected
        {
            get
            {
                return _secondTabIsSelected;
            }
            set
            {
                _secondTabIsSelected = value;
            }
        }

        #region Advanced
        public string AdvancedButtonMessage
        {
            get
            {
                return _advancedMode ? "Show basic options".Translate() : "Show advanced options".Translate();
            }
        }

        public bool ScanPublicFolders
        {
            get
            {
               return Settings.Instance.ScanPublicFolders;
            }
            set
            {
                Settings.Instance.ScanPublicFolders = value;

                NotifyProperty("ScanPublicFolders");
            }
        }

        public bool UseMapi
        {
            get
            {
                return Settings.Instance.UseMapi;
            }
            set
            {
                Settings.Instance.UseMapi = value;
                NotifyProperty("UseMapi");
            }
        }

        public bool UseRDO
        {
            get
            {
                return Settings.Instance.UseRDO;
            }
            set
            {
                Settings.Instance.UseRDO = value;
                NotifyProperty("UseRDO");
            }
        }

        public bool ShowOutlookInitializeRetry
        {
            get
            {
                return !Settings.Instance.ShowOutlookInitializeRetry;
            }
            set
            {
                Settings.Instance.ShowOutlookInitializeRetry = !value;
                NotifyProperty("ShowOutlookInitializeRetry");
            }
        }

        public bool IsMAPIEnabled
        {
            get
            {
                return !Settings.Instance.IsMAPIHardDisabled;
            }
        }

        public bool IsRDOEnabled
        {
            get
            {
                // Same condition as IsMAPIEnabled: a hard MAPI disable turns off both options.
                return !Settings.Instance.IsMAPIHardDisabled;
            }
        }

        public Visibility AdvancedSettingsPanelVisibility
        {
            get
            {
                return (_advancedMode ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        #endregion
        #endregion

        #region Private methods
        private void VerifyLicence()
        {
            bool licensed = Shared.Core.Licensing.Verify();

            this.IsLicensed = licensed;

            // Sets the field without notification. It is meant to be read when the view first
            // binds.
            _secondTabIsSelected = !licensed; // select second tab if unlicensed (to show "go licensed" message)

            // restrict calendar synchronization, sync on start and schedule if unlicensed
            if (!licensed)
            {
                // These overrides are written to Settings before the constructor copies Settings
                // into fields, so the dialog shows the restricted values.
                Settings.Instance.SyncContacts = true;
                Settings.Instance.SyncCalendars = false;
                Settings.Instance.IsSyncOnStart = false;
                Settings.Instance.IsSyncOnSchedule = false;
            }
        }
		#endregion

		/// <summary>
		/// Passwords the changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		public void PasswordChanged(object sender, EventArgs e)
		{
			// Stored encrypted, and only through this handler. The Password property is never
			// saved.
			Settings.Instance.ProxyPassword = CryptographyManager.Encrypt(((PasswordBox)sender).Password);
		}

		/// <summary>
		/// Toggles the advanced settings.
		/// </summary>
		public void ToggleAdvancedSettings()
		{
			_advancedMode = !_advancedMode;
			NotifyProperty("AdvancedButtonMessage");
			NotifyProperty("AdvancedSettingsPanelVisibility");
		}

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncSettingsFormViewModel"/> class.
		/// </summary>
        public SyncSettingsFormViewModel()
		{
			Title = ProductInfo.DialogCaption + "Settings".Translate();

            // Must run before the fields are copied from Settings, because it rewrites several of
            // them when the copy is unlicensed.
            VerifyLicence(); // verify licensing at first - it can change default values

			// init
			_syncContacts = Settings.Instance.SyncContacts;
			_syncCalendars = Settings.Instance.SyncCalendars;
			_isSyncOnStart = Settings.Instance.IsSyncOnStart;
			_isSyncOnSchedule = Settings.Instance.IsSyncOnSchedule;
			_proxyType = Settings.Instance.ProxyType;
			_authenticationRequired = Settings.Instance.UseProxyAuth;
			_showDeleteAppointments = Settings.Instance.ShowDeleteAppointments;
			_showDeleteTasks = Settings.Instance.ShowDeleteTasks;
			_isSyncEventReminderEnabled = Settings.Instance.SyncReminders;
			_filterEventsByDate = Settings.Instance.FilterEventsByDate;
			_filterTasksByDate = Settings.Instance.FilterTasksByDate;

			FreshnessListDictionary = new Dictionary<int, string>();

			// init Date Freshness List Dictionary
			foreach (KeyValuePair<int, string> pair in EnumUtlity.GetAllTexts(typeof(EventFreshness)))
			{
				FreshnessListDictionary[pair.Key] = pair.Value.Translate();
			}

			// init selected date freshness item
			if (FreshnessListDictionary.ContainsKey((int)Settings.Instance.EventFreshnessValue))
			{
				_eventFreshnessValue = FreshnessListDictionary.First(x => x.Key == (int)Settings.Instance.EventFreshnessValue);
			}

			if (FreshnessListDictionary.ContainsKey((int)Settings.Instance.TaskFreshnessValue))
			{
				_taskFreshnessValue = FreshnessListDictionary.First(x => x.Key == (int)Settings.Instance.TaskFreshnessValue);
			}

			SchedulePeriodListDictionary = new Dictionary<int, string>();

			// init Schedule Period List Dictionary
			foreach (KeyValuePair<int, string> pair in EnumUtlity.GetAllTexts(typeof(EnumSchedulePeriod)))
			{
				SchedulePeriodListDictionary[pair.Key] = pair.Value.Translate();
			}

			// init selected Schedule Period item
			if (SchedulePeriodListDictionary.ContainsKey((int)Settings.Instance.SchedulePeriod))
			{
                _selectedSchedulePeriod = SchedulePeriodListDictionary.First(x => x.Key == (int)Settings.Instance.SchedulePeriod);
			}

			_showDeleteContacts = Settings.Instance.ShowDeleteContacts;
			_showTrayMessages = Settings.Instance.ShowTrayMessages;
			_showBackupDialogBeforeSync = Settings.Instance.ShowBackupDialogBeforeSync;
            _checkForUpdates = Settings.Instance.CheckForUpdates;
            _showBackgroundNotifications = Settings.Instance.ShowBackgroundNotifications;
			_proxyPort = Settings.Instance.ProxyPort;
			LanguagesListDictionary = new Dictionary<int, string>();
			// init Languages List Dictionary
			foreach (KeyValuePair<int, string> pair in EnumUtlity.GetAllTexts(typeof(UILanguage)))
			{
				// Uses the untranslated name as the translation fallback, so a language missing
				// from the current UI language still shows its own name.
				LanguagesListDictionary[pair.Key] = pair.Value.Translate(pair.Value);
			}

			// init selected language item
			if (LanguagesListDictionary.ContainsKey((int)Settings.Instance.Language))
			{
                _selectedLanguage = LanguagesListDictionary.First(x => x.Key == (int)Settings.Instance.Language);
			}
		}
		#endregion
	}
}
