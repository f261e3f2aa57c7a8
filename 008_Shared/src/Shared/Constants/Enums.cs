namespace Shared.Constants
{
	// Stored as merge_direction (default 4 = Both). Value n matches EnumContactsSourceTypes n - 1
	// (ToContactsSourceType, DBWrapper restore); 3 would be AskUser and has no name here.
	// Aliases carry the same attributes, because GetDirectionString looks the name up by ToString().
	public enum CalendarSyncSource
	{
		None = 0,
		[DirectionString("<-")] Outlook = 1,
		[DirectionString("->")] Google = 2,
		[DirectionString("<->")] Both = 4,

		Disabled = None,
		[DirectionString("<-")] OutlookToGoogle = Outlook,
		[DirectionString("->")] GoogleToOutlook = Google,
		[DirectionString("<->")] BiDirectional = Both,
		[DirectionString("<->")] TwoWay = Both,
		[DirectionString("<->")] TwoWays = Both
	}

	// Stored as source_type (default 0). Combo index = value, so the described values run 0..3.
	public enum EnumContactsSourceTypes
	{
		[Description("Outlook only"), DirectionString("<-")] Outlook = 0,
		[Description("Google only"), DirectionString("->")] Google = 1,
		[Description("Ask user")] AskUser = 2,
		[Description("Both Google and Outlook"), DirectionString("<->")] Both = 3,

		[DirectionString("<-")] OutlookOnly = Outlook,
		[DirectionString("->")] Gmail = Google,
		[DirectionString("->")] GmailOnly = Google,
		[DirectionString("<->")] BothGmailAndOutlook = Both
	}

	// Stored as conflict_type (default 1) and conflict_resolve_type (default 2 with merge direction Both).
	public enum EnumConflictTypes
	{
		[Description("Google data always wins")] GoogleDataAlwaysWins = 0,
		[Description("My data always wins")] MyDataAlwaysWins = 1,
		[Description("Newest always wins")] NewestAlwaysWins = 2,
		[Description("Combine")] Combine = 3,

		GmailWins = GoogleDataAlwaysWins,
		KeepGoogle = GoogleDataAlwaysWins,
		ReplaceOutlook = GoogleDataAlwaysWins,
		OutlookWins = MyDataAlwaysWins,
		KeepOutlook = MyDataAlwaysWins,
		LeaveOutlook = MyDataAlwaysWins,
		LatestTakesPriority = NewestAlwaysWins,
		RecentlyUpdated = NewestAlwaysWins
	}

	// Stored as schedule_period (default 1). The msoTags are the Outlook 2003 menu item tags.
	public enum EnumSchedulePeriod
	{
		[Description("Every 5 minutes"), TimeValue(300), msoTag("ol4gmMenuEvery5Minutes")] Every5Minutes = 0,
		[Description("Every 30 minutes"), TimeValue(1800), msoTag("ol4gmMenuEvery30Minutes")] Every30Minutes = 1,
		[Description("Every hour"), TimeValue(3600), msoTag("ol4gmMenuEveryHour")] EveryHour = 2,
		[Description("Every 2 hours"), TimeValue(7200), msoTag("ol4gmMenuEvery2Hours")] Every2Hours = 3,
		[Description("Every 4 hours"), TimeValue(14400), msoTag("ol4gmMenuEvery4Hours")] Every4Hours = 4,
		[Description("Every 8 hours"), TimeValue(28800), msoTag("ol4gmMenuEvery8Hours")] Every8Hours = 5,
		[Description("Every 12 hours"), TimeValue(43200), msoTag("ol4gmMenuEvery12Hours")] Every12Hours = 6,
		[Description("Every 24 hours"), TimeValue(86400), msoTag("ol4gmMenuEvery24Hours")] EveryDay = 7,

		// No Description: GetAllTexts would add the key 7 twice.
		[TimeValue(86400), msoTag("ol4gmMenuEvery24Hours")] Daily = EveryDay
	}

	// Stored as event_freshness_value and task_freshness_value (default 1).
	public enum EventFreshness
	{
		[Description("1 week"), DaysValue(7)] OneWeek = 0,
		[Description("1 month"), DaysValue(30)] OneMonth = 1,
		[Description("3 months"), DaysValue(90)] ThreeMonths = 2,
		[Description("6 months"), DaysValue(180)] SixMonths = 3,
		[Description("1 year"), DaysValue(365)] OneYear = 4
	}

	// Stored as language_value (default 0).
	public enum UILanguage
	{
		[Description("English"), LanguageURI("/Shared;component/Localizations/English.xaml")] English = 0
	}

	// Stored as proxy_type (0 in the inserted row, 1 in the Settings object).
	public enum EnumProxyType
	{
		None = 0,
		System = 1,
		Custom = 2,

		Manual = Custom
	}

	public enum EnumLicenseType
	{
		None = 0,
		Free = 1,
		Trial = 2,
		Full = 3,

		FREE = Free,
		TRIAL = Trial,
		FULL = Full
	}

	public enum EnumApplicationType
	{
		Undefined = 0,
		Lite = 1,
		GoogleContacts = 2,
		Spreadsheet = 3
	}

	// No aliases: ToString() of these names forms hash keys and file names, and is compared with "Google"/"Outlook".
	public enum ContactType
	{
		Google = 0,
		Outlook = 1,
		New = 2,
		BusinessAndPersonal = 3,
		GoogleFile = 4,
		OutlookFolder = 5,
		Gmail = 6,
		OnServer = 7,
		Imported = 8
	}

	public enum EnumItemType
	{
		None = 0,
		Contacts = 1,
		Calendar = 2,
		Tasks = 3,
		GoogleSyncCalendar = 4,
		ChooseGoogleGroup = 5,
		ChooseGoogleCalendar = 6,
		ChooseGoogleTask = 7,
		ChangeContactFolderDialog = 8,
		ChangeCalendarFolderDialog = 9,
		ChangeTaskFolderDialog = 10,

		Contact = Contacts,
		Calendars = Calendar,
		Task = Tasks,
		Group = ChooseGoogleGroup,
		GoogleCalendar = ChooseGoogleCalendar,
		GoogleTasksList = ChooseGoogleTask,
		Event = ChangeCalendarFolderDialog
	}

	public enum CalendarType
	{
		Google = 0,
		Outlook = 1,

		GOOGLE = Google,
		OUTLOOK = Outlook,
		GoogleCalendar = Google,
		OutlookCalendar = Outlook
	}

	public enum ItemSourceType
	{
		Outlook = 0,
		Synchronization = 1,
		ItemTypeGoogle = 2,
		ItemTypeOutlook = 3,
		GoogleAccount = 4,
		OutlookAccount = 5
	}

	public enum ObtainMethod
	{
		FindItems = 0,
		RestrictItems = 1
	}

	// Referenced only as Shared.Constants.Constants.Resources (using aliases in 004).
	public static class Constants
	{
		public static class Resources
		{
		}
	}
}
