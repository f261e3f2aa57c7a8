using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook {
	#region Enums
	#region OlDaysOfWeek
	/// <summary>
	/// Specifies the day or days of the week an AppointmentItem or TaskItem occurs.
	/// Used in the DayOfWeekMask property of the RecurrencePattern object.
	/// Values can be combined.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlDaysOfWeek")]
	public enum OlDaysOfWeek
	{
		/// <summary>
		/// Each day doubles the previous value, from Sunday 0x01 to Saturday 0x40.
		/// </summary>
		olSunday = 0x00000001,
		olMonday = 0x00000002,
		olTuesday = 0x00000004,
		olWednesday = 0x00000008,
		olThursday = 0x00000010,
		olFriday = 0x00000020,
		olSaturday = 0x00000040
	}
	#endregion OlDaysOfWeek

	#region OlRecurrenceState
	/// <summary>
	/// Indicates the recurrence state (not recurring, master, occurrence, or exception)
	/// of an item.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlRecurrenceState")]
	public enum OlRecurrenceState
	{
		/// <summary>
		/// An occurrence and an exception are distinct states; exceptions differ from their series.
		/// </summary>
		olApptNotRecurring = 0,
		olApptMaster = 1,
		olApptOccurrence = 2,
		olApptException = 3
	}
	#endregion OlRecurrenceState

	#region OlRecurrenceType
	/// <summary>
	/// Specifies the type of recurring appointment or task to be created.
	/// </summary>
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlRecurrenceType")]
	public enum OlRecurrenceType
	{
		olRecursDaily = 0,
		olRecursWeekly = 1,
		olRecursMonthly = 2,
		olRecursMonthNth = 3,
		/// <summary>
		/// There is no value 4; the numbering skips it, so these values must not be treated as
		/// contiguous.
		/// </summary>
		olRecursYearly = 5,
		olRecursYearNth = 6
	}
	#endregion OlRecurrenceType
	#endregion Enums

	#region Interfaces
	#region Folders
	/// <summary>
	/// Contains all the MAPIFolder objects in a folder.
	/// </summary>
	[ComImport, TypeIdentifier, DefaultMember ("Item"), Guid ("00063040-0000-0000-c000-000000000046")]
	public interface _Folders : IEnumerable
	{
		/// <summary>
		/// </summary>
		/// <remarks>
		/// Creates a folder and adds it to the collection of Folders. The following types
		/// of folders can be created using the Add method: Drafts Mail Appointments
		/// Contacts Journal Notes Tasks This method returns the folder created. If you
		/// neglect to assign the return value to a variable, you will not be able to
		/// properly reference the newly created object.
		/// </remarks>
		/// <param name="Name">Required String. The name of the folder.</param>
		/// <param name="Type">Optional Variant. A constant that determines the type of
		/// folder to be created. Can be one of the OlDefaultFolders constants. If this
		/// argument is omitted, the folder is created as a subfolder of the folder
		/// containing the Folders collection or is the same type as the parent folder.</param>
		[DispId (95)]
		[return: MarshalAs (UnmanagedType.Interface)]
		MAPIFolder Add (
			[MarshalAs (UnmanagedType.BStr), In] string Name, [Optional, In, MarshalAs (UnmanagedType.Struct)] object Type);
	}
	#endregion Folders

	#region RecurrencePattern
	/// <summary>
	/// Specifies a pattern for creating recurring appointments.
	/// When using this object, remember that individual instances of an appointment
	/// series (i.e. Occurrence items) may have different start and end dates than the
	/// original recurring appointment from which they were created.
	/// </summary>
	[ComImport, TypeIdentifier, Guid ("00063044-0000-0000-c000-000000000046")]
	public interface RecurrencePattern
	{
		/// <summary>
		/// Returns the numeric day of a recurring task or appointment, for a monthly or
		/// yearly recurrence pattern. Read/write Integer.
		/// </summary>
		[DispId (4096)]
		int DayOfMonth { get; [param: In] set; }

		/// <summary>
		/// Returns or sets a day or days of the week an occurrence occur on. Read/write
		/// Long.
		/// </summary>
		[DispId (4097)]
		OlDaysOfWeek DayOfWeekMask { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the length in minutes of a recurring event (appointment or
		/// event). Read/write Long.
		/// </summary>
		[DispId (4109)]
		int Duration { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the end date and time for a recurring event (appointment or
		/// event). Read/write Date.
		/// </summary>
		[DispId (4108)]
		DateTime EndTime { get; [param: In] set; }

		/// <summary>
		/// The Instance property is used to determine which occurrence of a year/month
		/// recurring series an item falls on. Read/write Integer.
		/// </summary>
		[DispId (4099)]
		int Instance { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the interval between recurring events. This value is based on
		/// the value of the recurrence pattern's RecurrenceType property. Read/write
		/// Integer.
		/// </summary>
		[DispId (4100)]
		int Interval { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the month in which a yearly recurring task or appointment
		/// occurs, for yearly recurrence patterns. Read/write Integer.
		/// </summary>
		[DispId (4102)]
		int MonthOfYear { get; [param: In] set; }

		/// <summary>
		/// Indicates whether or not an appointment or task has a specific ending (end date
		/// and time) or else is infinite. Read/write Boolean.
		/// </summary>
		[DispId (4107)]
		bool NoEndDate { get; [param: In] set; }

		/// <summary>
		/// Indicates the number of occurrences in a recurring series. Read/write Integer.
		/// </summary>
		[DispId (4101)]
		int Occurrences { get; [param: In] set; }

		/// <summary>
		/// Returns or sets a value that represents the end date of a repeating task or
		/// appointment. Read/write Date.
		/// </summary>
		[DispId (4098)]
		DateTime PatternEndDate { get; [param: In] set; }

		/// <summary>
		/// Returns or sets a value that represents the start date of a repeating task or
		/// appointment. Read/write Date.
		/// </summary>
		[DispId (4104)]
		DateTime PatternStartDate { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the recurrence pattern type for a task or appointment.
		/// </summary>
		[DispId (4103)]
		OlRecurrenceType RecurrenceType { get; [param: In] set; }

		/// <summary>
		/// Returns or sets the start time of a recurring task or appointment. Read/write
		/// Date.
		/// </summary>
		[DispId (4105)]
		DateTime StartTime { get; [param: In] set; }
	}
	#endregion RecurrencePattern

	#region Attachment
	/// <summary>
	/// Represents an item or file attached to an Outlook item.
	/// </summary>
	[ComImport, TypeIdentifier, Guid ("00063007-0000-0000-c000-000000000046")]
	public interface Attachment
	{
		/// <summary>
		/// Returns or sets the display name of the specified attachment.
		/// </summary>
		[DispId (12289)]
		string DisplayName {
			// Strings cross the COM boundary as BSTR in both directions.
			[return : MarshalAs (UnmanagedType.BStr)]
			get;
			[param: MarshalAs (UnmanagedType.BStr), In]
			set;
		}

		/// <summary>
		/// The dispatch ids must match Outlook's type library, since calls are dispatched by these
		/// numbers.
		/// </summary>
		[DispId (104)]
		void SaveAsFile ([MarshalAs (UnmanagedType.BStr), In] string Path);
	}
	#endregion Attachment
	#endregion Interfaces
}
