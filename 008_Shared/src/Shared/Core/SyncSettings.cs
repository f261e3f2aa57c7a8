/*
 * Holds per-profile synchronization options and license state as plain properties. Public
 * read-write properties take part in XML serialization, while XmlIgnore keeps the database
 * wrapper, the sync start time and the two derived filter dates out of it. The filter dates are
 * recomputed on each read from SyncStartTimestampInUtc and the freshness settings, so the start
 * time must be set before they are read.
 */
using System;
using System.Xml.Serialization;

using Shared.Communication;
using Shared.Constants;
using Shared.InstallHelpers;

namespace Shared.Core
{
	public class SyncSettings
	{
		public bool IsLite { get; set; }
		public bool IsTrial { get; set; }
		public string TrialStartsFrom { get; set; }
		public string TrialGoogleAccount { get; set; }
		public bool IsLicensed { get; set; }
		public string CurrentProfileName { get; set; }
		public bool UseMapi { get; set; }
		public bool UseRDO { get; set; }
		/// <summary>
		/// True only when the settings path is non-empty and contains OutlookInfo's working-folder
		/// text; being get-only, XmlSerializer neither writes nor reads it.
		/// </summary>
		public bool IsInLocalCache { get => !string.IsNullOrEmpty(this.SettingsFolderPath) && this.SettingsFolderPath.Contains(OutlookInfo.CentennialAddinWorkingFolder); }
		public string SettingsFolderPath { get; set; }
		public bool FilterContactsByEmail { get; set; }
		public bool FilterContactsByPhone { get; set; }
		public EnumContactsSourceTypes SourceType { get; set; }
		public EnumConflictTypes ConflictType { get; set; }
		public bool SyncPictures { get; set; }
		public bool CleanCategories { get; set; }

		public bool SyncCategories { get; set; }
		public bool SyncReminders { get; set; }
		public bool ExcludeNotRespondedMeetings { get; set; }

		public bool SyncCalendars { get; set; }
		public bool SyncContacts { get; set; }
		public bool ShowTrayMesages { get; set; }

		public bool ShowDeleteContacts { get; set; }
		public bool DeleteContactsResult { get; set; }

		public bool ShowDeleteAppointments { get; set; }
		public bool DeleteAppointmentsResult { get; set; }

		public bool ShowDeleteGroups { get; set; }
		public bool DeleteGroupsResult { get; set; }

		public bool CloseSyncApplication { get; set; }

		public bool FilterEventsByDate { get; set; }
		public EventFreshness EventFreshnessValue { get; set; }
		public bool ShowBackgroundNotifications { get; set; }
		public bool ShowOutlookInitializeRetry { get; set; }

		public bool CheckCalendarsOnDuplicates { get; set; }
		public bool CheckContactsOnDuplicates { get; set; }

		public bool SyncFileAsField { get; set; }
		public UILanguage Language { get; set; }

		[XmlIgnore]
		public object DBWrapper { get; set; }
		public bool SkipBadBirthdays { get; set; }

		public bool SyncOnlyGoogleMyContacts { get; set; }
		public bool IsSyncWithGoogleGroup { get; set; }

		public bool ShowDeleteTasks { get; set; }
		public bool DeleteTasksResult { get; set; }

		public bool CheckTasksOnDuplicates { get; set; }

		public bool FilterTasksByDate { get; set; }
		public EventFreshness TaskFreshnessValue { get; set; }

		[XmlIgnore]
		public DateTime SyncStartTimestampInUtc { get; set; }

		[XmlIgnore]
		public DateTime TasksFilterUtcDate
		{
			// Starts at midnight of the sync start date and goes back the freshness days plus one.
			// For example, 30 days gives midnight 31 days before the start date. A freshness
			// without a DaysValue yields -1, so the result is the start date itself.
			get { return this.SyncStartTimestampInUtc.Date.AddDays((-(this.TaskFreshnessValue.GetDaysValue() + 1))); }
		}

		[XmlIgnore]
		public DateTime CalendarsFilterUtcDate
		{
			// Same rule as TasksFilterUtcDate, driven by EventFreshnessValue instead.
			get { return this.SyncStartTimestampInUtc.Date.AddDays((-(this.EventFreshnessValue.GetDaysValue() + 1))); }
		}
	}
}
