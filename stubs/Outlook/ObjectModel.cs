// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the interfaces and enums that
// the project's code calls and its own declaration files lack. The working stand-in Outlook behind them
// is in StandIn.cs. This is not Outlook; see the README.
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
    public interface Application
    {
        string Version { get; }
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        NameSpace GetNamespace(string Type);

        /// <summary>
        /// A new, unsaved item. Typed dynamic, as the embedded (no-PIA) interop types give Outlook's
        /// VARIANT results, so that <c>MailItem item = application.CreateItem(...)</c> binds.
        /// </summary>
        dynamic CreateItem(OlItemType ItemType);
        OlObjectClass Class { get; }
    }

    public interface NameSpace
    {
        Application Application { get; }
        Folders Folders { get; }
        string CurrentProfileName { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
        OlObjectClass Class { get; }
    }

    public interface Explorers
    {
        int Count { get; }
    }

    public interface Inspectors
    {
        int Count { get; }
    }

    public interface Folder : MAPIFolder
    {
        OlObjectClass Class { get; }
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
        MAPIFolder Add(string Name, object Type = null);
        object Parent { get; }
    }

    public interface Items : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Type = null);
        object Parent { get; }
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

    public interface Attachments
    {
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
    }

    /// <summary>An attached file; the code reads none of its members.</summary>
    public interface Attachment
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
