/*
 * Identifiers for menu and toolbar entries, grouped in numeric blocks by area: sync, accounts,
 * contacts, calendars, other, import and export tools, sync types, help, licence states and tasks.
 * Almost every entry has a Mask value exactly one above it.
 */
using System.Windows;
using Addin.Common.Communication;
using Addin.Common.Core;
using Addin.Common.Managers;
using Addin.Common.ViewModels;
using Shared.Extensions;
using RalneLia.Factories.Outlook;

namespace Addin.Common.Configuration
{
	public enum MenuAndToolbar
	{
		SyncNow = 0,
		SyncNowMask = 1,

		Accounts = 10,
		AccountsMask = 11,

		Contacts = 20,
		ContactsMask = 21,
		ContactsMenuSettings = 22,
		ContactsMenuSettingsMask = 23,
		ContactsMenuEnable = 24,
		ContactsMenuEnableMask = 25,
		ContactsMenuDisable = 26,
		ContactsMenuDisableMask = 27,

		Calendars = 30,
		CalendarsMask = 31,
		CalendarsMenuSettings = 32,
		CalendarsMenuSettingsMask = 33,
		CalendarsMenuEnable = 34,
		CalendarsMenuEnableMask = 35,
		CalendarsMenuDisable = 36,
		CalendarsMenuDisableMask = 37,

		Other = 40,
		OtherMask = 41,

		Export = 50,
		ExportMask = 51,
		Import = 52,
		ImportMask = 53,
		FileAs = 54,
		FileAsMask = 55,
		FixBirthday = 56,
		FixBirthdayMask = 57,

		CalendarExport = 58,
		CalendarExportMask = 59,
		CalendarImport = 60,
		CalendarImportMask = 61,
		CalendarFixShiftedAppointments = 62,
		CalendarFixShiftedAppointmentsMask = 63,

		TaskExport = 64,
		TaskExportMask = 65,
		TaskImport = 66,
		TaskImportMask = 67,

		SyncCalendars = 70,
		SyncCalendarsMask = 71,
		SyncContacts = 72,
		SyncContactsMask = 73,
		SyncPictures = 74,
		SyncPicturesMask = 75,



		EventLog = 80,
		EventLogMask = 81,

		Activate = 82,
		ActivateMask = 83,
		Online = 86,
		OnlineMask = 87,
		FAQ = 88,
		FAQMask = 89,
		SendFeedback = 90,
		SendFeedbackMask = 91,
		About = 92,
		AboutMask = 93,
		AboutCompany = 94,
		AboutCompanyMask = 95,

		/// <summary>
		/// LcnsMask has no paired entry. The licence-state entries after it start at an odd value,
		/// so their pairs run odd then even.
		/// </summary>
		LcnsMask = 100,

		Free = 101,
		FreeMask = 102,
		Trial = 103,
		TrialMask = 104,
		TrialEndl = 105,
		TrialEndlMask = 106,
		LcnsFull = 107,
		LcnsFullMask = 108,
		RequestTrial = 109,
		RequestTrialMask = 110,
		RequestCoupon = 111,
		RequestCouponMask = 112,

		/// <summary>
		/// Tasks items follow the contacts and calendars pattern of entry, settings, enable and
		/// disable, but in the 120 block.
		/// </summary>
		Tasks = 120,
		TasksMask = 121,
		TasksMenuSettings = 122,
		TasksMenuSettingsMask = 123,
		TasksMenuEnable = 124,
		TasksMenuEnableMask = 125,
		TasksMenuDisable = 126,
		TasksMenuDisableMask = 127
	}
}
