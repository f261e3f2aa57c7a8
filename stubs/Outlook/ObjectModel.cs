// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the interfaces and enums that
// the project's code calls and its own declaration files lack (those files are compiled in beside this one,
// see the csproj). The working stand-in Outlook behind them is in StandIn.cs and the StandIn*.cs files
// beside it. This is not Outlook; see the README.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The project's declaration files mark their types [TypeIdentifier] (embedded no-PIA copies). Here they
    /// are the assembly's own types, so that name binds to this plain attribute instead of the compiler's.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }

    /// <summary>Outlook's Application; <c>new Application()</c> makes the stand-in Outlook.</summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : ApplicationEvents_11_Event
    {
        string Version { get; }
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        Explorer ActiveExplorer();
        NameSpace GetNamespace(string Type);

        /// <summary>
        /// A new, unsaved item. Typed dynamic, as the embedded (no-PIA) interop types give Outlook's
        /// VARIANT results, so that <c>MailItem item = application.CreateItem(...)</c> binds.
        /// </summary>
        dynamic CreateItem(OlItemType ItemType);
        object CreateItemFromTemplate(string TemplatePath, object InFolder = null);
        OlObjectClass Class { get; }
    }

    /// <summary>
    /// Outlook's application events that the add-in handles: OptionsPagesAdd, raised when the Options dialog
    /// opens, so that an add-in can add its page (the project's 006 Outlook.cs declares the delegate and the
    /// page collection, <see cref="PropertyPages"/>).
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;
    }

    /// <summary>A page of Outlook's Options dialog, as an add-in gives it to <see cref="PropertyPages.Add"/>.</summary>
    public interface PropertyPage
    {
        bool Dirty { get; }
        void Apply();
        void GetPageInfo(ref string HelpFile, ref int HelpContext);
    }

    /// <summary>The session; the project's <see cref="_NameSpace"/> declares its lookups.</summary>
    public interface NameSpace : _NameSpace
    {
        Application Application { get; }
        Folders Folders { get; }
        OlObjectClass Class { get; }

        /// <summary>
        /// A saved item or folder. Typed dynamic here, as the embedded (no-PIA) interop types give Outlook's
        /// VARIANT results, so that <c>AppointmentItem item = session.GetItemFromID(id)</c> binds.
        /// </summary>
        new dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    /// <summary>A recipient; the code reads none of its members.</summary>
    public interface Recipient
    {
    }

    public interface Explorers
    {
        int Count { get; }
    }

    public delegate void ExplorerEvents_10_CloseEventHandler();

    /// <summary>An explorer's events; Close is raised when its window closes.</summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>An explorer window with its menu bar and toolbars (the Office command-bar stand-in).</summary>
    public interface Explorer : ExplorerEvents_10_Event
    {
        Microsoft.Office.Core.CommandBars CommandBars { get; }
    }

    public interface Inspectors
    {
        int Count { get; }
    }

    public interface Folder : MAPIFolder
    {
        OlObjectClass Class { get; }
    }

    /// <summary>A folder's sub-folders; the project's <see cref="_Folders"/> declares Add.</summary>
    public interface Folders : _Folders
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
        object Parent { get; }
    }

    /// <summary>A folder's items; the project's <see cref="_Items"/> declares Add, Find, Restrict and the cursor.</summary>
    public interface Items : _Items
    {
        object this[object Index] { get; }
        object Parent { get; }

        /// <summary>Sorts this collection (not the folder) by the property named, e.g. "[Start]".</summary>
        void Sort(string Property, object Descending = null);
    }

    public interface Store
    {
        string DisplayName { get; }
        string StoreID { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetRootFolder();
    }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        string Subject { get; set; }
        string To { get; set; }
        string Body { get; set; }
        void Close(OlInspectorClose SaveMode);
        void Display(object Modal = null);
    }

    public interface MailItem : _MailItem
    {
    }

    /// <summary>An item's attached files (the project's <see cref="Attachment"/> declares one file).</summary>
    public interface Attachments : IEnumerable
    {
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
    }

    public interface _ContactItem
    {
        Attachments Attachments { get; }
        string EntryID { get; }
        DateTime CreationTime { get; }
        DateTime LastModificationTime { get; }
        string Body { get; set; }
        string Categories { get; set; }
        string Title { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Suffix { get; set; }
        string FullName { get; }
        string NickName { get; set; }
        string CompanyName { get; set; }
        string FileAs { get; set; }
        string JobTitle { get; set; }
        string Email1Address { get; set; }
        string Email2Address { get; set; }
        string Email3Address { get; set; }
        string IMAddress { get; set; }
        string WebPage { get; set; }
        DateTime Birthday { get; set; }
        DateTime Anniversary { get; set; }
        string HomeAddressStreet { get; set; }
        string HomeAddressPostOfficeBox { get; set; }
        string HomeAddressCity { get; set; }
        string HomeAddressState { get; set; }
        string HomeAddressPostalCode { get; set; }
        string HomeAddressCountry { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessAddressPostOfficeBox { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string BusinessAddressCountry { get; set; }
        string OtherAddressStreet { get; set; }
        string OtherAddressPostOfficeBox { get; set; }
        string OtherAddressCity { get; set; }
        string OtherAddressState { get; set; }
        string OtherAddressPostalCode { get; set; }
        string OtherAddressCountry { get; set; }
        string MobileTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string OtherFaxNumber { get; set; }
        string PagerNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string ISDNNumber { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string TelexNumber { get; set; }
        string TTYTDDTelephoneNumber { get; set; }
        bool HasPicture { get; }
        void AddPicture(string Path);
        void RemovePicture();
        void Save();
        void Delete();
        void SaveAs(string Path, object Type = null);
    }

    public interface ContactItem : _ContactItem
    {
    }

    public interface _AppointmentItem
    {
        string EntryID { get; }
        DateTime LastModificationTime { get; }
        string Subject { get; set; }
        string Body { get; set; }
        string Location { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        bool AllDayEvent { get; set; }
        bool ReminderSet { get; set; }
        int ReminderMinutesBeforeStart { get; set; }
        bool IsRecurring { get; }
        OlRecurrenceState RecurrenceState { get; }
        RecurrencePattern GetRecurrencePattern();
        void Save();
        void Delete();
        void SaveAs(string Path, object Type = null);
    }

    public interface AppointmentItem : _AppointmentItem
    {
    }

    /// <summary>A task; the project's <see cref="_TaskItem"/> declares its members.</summary>
    public interface TaskItem : _TaskItem
    {
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        object GetProperties(object SchemaNames);
        void SetProperty(string SchemaName, object Value);
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }

    public enum OlObjectClass
    {
        olApplication = 0,
        olNamespace = 1,
        olFolder = 2,
        olMail = 43,
        olAppointment = 26,
        olContact = 40,
        olTask = 48,
        olItems = 16,
        olFolders = 15,
        olStore = 107,
        olPropertyAccessor = 112
    }
}
