// Stand-in for Outlook's object model: a small working Outlook behind the interfaces (not Outlook; see
// the README). One profile ("Outlook") holds one store, "Personal Folders", with the default folders
// Outlook makes; folders and items live in memory, shared by every Application made in the process.
// It runs with its main window (one explorer) open; a displayed item counts as an open inspector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The stand-in Outlook's Application (the CoClass of <see cref="Application"/>).</summary>
    public class ApplicationClass : Application
    {
        /// <summary>The version the stand-in reports: Outlook 2003, whose add-in builds its own toolbar.</summary>
        public const string StandInVersion = "11.0";
        private static NameSpaceClass session;
        private static readonly ExplorersClass explorers = new ExplorersClass();
        internal static readonly InspectorsClass inspectors = new InspectorsClass();

        public string Version => StandInVersion;
        public OlObjectClass Class => OlObjectClass.olApplication;
        public NameSpace Session => session ?? (session = new NameSpaceClass(this));
        public Explorers Explorers => explorers;
        public Inspectors Inspectors => inspectors;
        public NameSpace GetNamespace(string Type) => Session;

        /// <summary>A new, unsaved item of the default store, in the folder that items of its type are saved to.</summary>
        public dynamic CreateItem(OlItemType ItemType) =>
            ((NameSpaceClass)Session).stores[0].FolderForNewItems(ItemType).Items.Add(ItemType);
    }

    internal class NameSpaceClass : NameSpace
    {
        private readonly FoldersClass folders;
        internal readonly List<StoreClass> stores = new List<StoreClass>();

        public NameSpaceClass(Application application)
        {
            Application = application;
            folders = new FoldersClass(this, null);
            stores.Add(new StoreClass(this, "Personal Folders"));
        }

        public Application Application { get; }
        public Folders Folders => folders;
        public string CurrentProfileName => "Outlook";
        public OlObjectClass Class => OlObjectClass.olNamespace;
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => stores[0].GetDefaultFolder(FolderType);

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            var folder = stores.SelectMany(s => s.AllFolders()).FirstOrDefault(f => f.EntryID == EntryIDFolder);
            if (folder == null) { throw new System.Runtime.InteropServices.COMException("The folder was not found.", -2147221233); }
            return folder;
        }

        /// <summary>A saved item or, as in Outlook, a folder with that entry ID.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var folders = stores.SelectMany(s => s.AllFolders()).ToList();
            object found = folders.SelectMany(f => ((ItemsClass)f.Items).list.Cast<StandInItem>()).FirstOrDefault(i => i.EntryID == EntryIDItem)
                ?? (object)folders.FirstOrDefault(f => f.EntryID == EntryIDItem);
            if (found == null) { throw new System.Runtime.InteropServices.COMException("The item was not found.", -2147221233); }
            return found;
        }

        internal void AddRoot(FolderClass root) => folders.list.Add(root);
    }

    internal class StoreClass : Store
    {
        private static readonly (OlDefaultFolders Type, string Name, OlItemType ItemType)[] DefaultFolders =
        {
            (OlDefaultFolders.olFolderDeletedItems, "Deleted Items", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderInbox, "Inbox", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderOutbox, "Outbox", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderSentMail, "Sent Items", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderDrafts, "Drafts", OlItemType.olMailItem),
            (OlDefaultFolders.olFolderCalendar, "Calendar", OlItemType.olAppointmentItem),
            (OlDefaultFolders.olFolderContacts, "Contacts", OlItemType.olContactItem),
            (OlDefaultFolders.olFolderJournal, "Journal", OlItemType.olJournalItem),
            (OlDefaultFolders.olFolderNotes, "Notes", OlItemType.olNoteItem),
            (OlDefaultFolders.olFolderTasks, "Tasks", OlItemType.olTaskItem),
        };
        private readonly Dictionary<OlDefaultFolders, FolderClass> defaults = new Dictionary<OlDefaultFolders, FolderClass>();
        private readonly FolderClass root;

        public StoreClass(NameSpaceClass session, string displayName)
        {
            DisplayName = displayName;
            StoreID = StandInIds.New();
            root = new FolderClass(session, this, session, displayName, OlItemType.olMailItem);
            session.AddRoot(root);
            foreach (var folder in DefaultFolders)
            {
                defaults[folder.Type] = (FolderClass)root.Folders.Add(folder.Name, folder.ItemType);
            }
        }

        public string DisplayName { get; }
        public string StoreID { get; }
        public MAPIFolder GetRootFolder() => root;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (!defaults.TryGetValue(FolderType, out FolderClass folder))
            {
                throw new System.Runtime.InteropServices.COMException("The default folder does not exist.", -2147221233);
            }
            return folder;
        }

        internal IEnumerable<FolderClass> AllFolders() => root.SelfAndDescendants();

        /// <summary>The default folder that new items of a type are saved to; mail, and types without a folder of their own, go to Drafts.</summary>
        internal FolderClass FolderForNewItems(OlItemType itemType) =>
            defaults[itemType == OlItemType.olMailItem ? OlDefaultFolders.olFolderDrafts
                : DefaultFolders.Where(f => f.ItemType == itemType).Select(f => f.Type).DefaultIfEmpty(OlDefaultFolders.olFolderDrafts).First()];
    }

    /// <summary>A folder of the stand-in store; public, so that code reading a folder through dynamic binds its members.</summary>
    public class FolderClass : Folder
    {
        private readonly StoreClass store;
        private readonly FoldersClass folders;
        private readonly ItemsClass items;
        private readonly PropertyAccessorClass propertyAccessor = new PropertyAccessorClass();

        internal FolderClass(NameSpace session, StoreClass store, object parent, string name, OlItemType itemType)
        {
            Session = session;
            this.store = store;
            Parent = parent;
            Name = name;
            DefaultItemType = itemType;
            EntryID = StandInIds.New();
            folders = new FoldersClass(session, this);
            items = new ItemsClass(this);
        }

        public Application Application => Session.Application;
        public NameSpace Session { get; }
        public object Parent { get; }
        public OlItemType DefaultItemType { get; }
        public string DefaultMessageClass => MessageClasses.For(DefaultItemType);
        public string EntryID { get; }
        public Folders Folders => folders;
        public Items Items => items;
        public string Name { get; set; }
        public string StoreID => store.StoreID;
        public string FolderPath => Parent is FolderClass parent ? parent.FolderPath + "\\" + Name : "\\\\" + Name;
        public bool IsSharePointFolder => false;
        public Store Store => store;
        public PropertyAccessor PropertyAccessor => propertyAccessor;
        public OlObjectClass Class => OlObjectClass.olFolder;

        internal IEnumerable<FolderClass> SelfAndDescendants() =>
            new[] { this }.Concat(folders.list.SelectMany(f => f.SelfAndDescendants()));

        internal FolderClass AddSubFolder(string name, OlItemType itemType)
        {
            var folder = new FolderClass(Session, store, this, name, itemType);
            folders.list.Add(folder);
            return folder;
        }
    }

    internal class FoldersClass : Folders
    {
        internal readonly List<FolderClass> list = new List<FolderClass>();
        private readonly NameSpace session;
        private readonly FolderClass owner;

        public FoldersClass(NameSpace session, FolderClass owner)
        {
            this.session = session;
            this.owner = owner;
        }

        public int Count => list.Count;
        public object Parent => (object)owner ?? session;

        /// <summary>A 1-based position or a folder name, as in Outlook.</summary>
        public MAPIFolder this[object Index] => Index is string name
            ? list.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            : list[Convert.ToInt32(Index) - 1];

        public MAPIFolder Add(string Name, object Type = null)
        {
            if (owner == null) { throw new InvalidOperationException("A store is added through the profile, not as a folder."); }
            if (list.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new System.Runtime.InteropServices.COMException("Cannot create the folder.", -2147352567);
            }
            OlItemType itemType = Type == null ? owner.DefaultItemType : ToItemType(Type);
            return owner.AddSubFolder(Name, itemType);
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        private static OlItemType ToItemType(object type)
        {
            // Folders.Add takes an OlDefaultFolders value; the item types are accepted as well.
            int value = Convert.ToInt32(type);
            switch ((OlDefaultFolders)value)
            {
                case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderContacts: return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderTasks: return OlItemType.olTaskItem;
                case OlDefaultFolders.olFolderJournal: return OlItemType.olJournalItem;
                case OlDefaultFolders.olFolderNotes: return OlItemType.olNoteItem;
                default: return type is OlItemType itemType ? itemType : OlItemType.olMailItem;
            }
        }
    }

    internal class ItemsClass : Items
    {
        internal readonly List<object> list = new List<object>();

        public ItemsClass(FolderClass folder) { Parent = folder; }

        public int Count => list.Count;
        public object Parent { get; }
        public object this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>Makes a new, unsaved item of the folder's type (or of the type asked for).</summary>
        public object Add(object Type = null)
        {
            var folder = (FolderClass)Parent;
            OlItemType itemType = Type == null ? folder.DefaultItemType : (OlItemType)Convert.ToInt32(Type);
            return itemType == OlItemType.olMailItem ? new MailItemClass(this) : new StandInItem(this, itemType);
        }
    }

    /// <summary>An item of the stand-in store; it joins its folder's items when it is saved.</summary>
    public class StandInItem
    {
        private readonly ItemsClass items;

        internal StandInItem(ItemsClass items, OlItemType itemType)
        {
            this.items = items;
            ItemType = itemType;
            MessageClass = MessageClasses.For(itemType);
        }

        public OlItemType ItemType { get; }
        public string MessageClass { get; set; }
        public string EntryID { get; private set; } = string.Empty;
        public object Parent => items.Parent;

        public void Save()
        {
            if (EntryID.Length == 0) { EntryID = StandInIds.New(); items.list.Add(this); }
        }

        public void Delete() => items.list.Remove(this);
    }

    /// <summary>A mail item: it keeps its subject, recipients, body and attached files.</summary>
    internal class MailItemClass : StandInItem, MailItem
    {
        private readonly AttachmentsClass attachments = new AttachmentsClass();

        internal MailItemClass(ItemsClass items) : base(items, OlItemType.olMailItem) { }

        public Attachments Attachments => attachments;
        public string Subject { get; set; } = string.Empty;
        public string To { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;

        /// <summary>Opens the item in an inspector; the stand-in shows no window, so Modal waits for nothing.</summary>
        public void Display(object Modal = null) => ApplicationClass.inspectors.Open(this);

        /// <summary>Closes the item's inspector; olSave saves the item first, otherwise an unsaved item stays out of its folder.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave) { Save(); }
            ApplicationClass.inspectors.Close(this);
        }
    }

    internal class AttachmentsClass : Attachments
    {
        internal readonly List<AttachmentClass> list = new List<AttachmentClass>();

        /// <summary>Attaches a copy of the file at Source, read now as Outlook does; a missing file throws.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = (string)Source;
            if (!File.Exists(path))
            {
                throw new System.Runtime.InteropServices.COMException("Cannot find this file. Verify the path and file name are correct.", -2147024894);
            }
            var attachment = new AttachmentClass(Path.GetFileName(path.Replace('\\', Path.DirectorySeparatorChar)), File.ReadAllBytes(path));
            list.Add(attachment);
            return attachment;
        }
    }

    internal class AttachmentClass : Attachment
    {
        public AttachmentClass(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }

        internal string FileName { get; }
        internal byte[] Content { get; }
    }

    /// <summary>The explorer windows: the stand-in Outlook runs with its main window open.</summary>
    internal class ExplorersClass : Explorers
    {
        public int Count => 1;
    }

    /// <summary>The items open in inspector windows.</summary>
    internal class InspectorsClass : Inspectors
    {
        private readonly List<object> list = new List<object>();

        public int Count => list.Count;

        internal void Open(object item)
        {
            if (!list.Contains(item)) { list.Add(item); }
        }

        internal void Close(object item) => list.Remove(item);
    }

    internal class PropertyAccessorClass : PropertyAccessor
    {
        /// <summary>The value a missing MAPI property reads as: MAPI_E_NOT_FOUND.</summary>
        private const int NotFound = unchecked((int)0x8004010F);
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string SchemaName)
        {
            if (!properties.TryGetValue(SchemaName, out object value))
            {
                throw new System.Runtime.InteropServices.COMException("The property is unknown or cannot be found.", NotFound);
            }
            return value;
        }

        public object GetProperties(object SchemaNames) =>
            ((IEnumerable)SchemaNames).Cast<string>().Select(n => properties.TryGetValue(n, out object v) ? v : NotFound).ToArray();

        public void SetProperty(string SchemaName, object Value) => properties[SchemaName] = Value;
    }

    internal static class MessageClasses
    {
        public static string For(OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olAppointmentItem: return "IPM.Appointment";
                case OlItemType.olContactItem: return "IPM.Contact";
                case OlItemType.olTaskItem: return "IPM.Task";
                case OlItemType.olJournalItem: return "IPM.Activity";
                case OlItemType.olNoteItem: return "IPM.StickyNote";
                case OlItemType.olDistributionListItem: return "IPM.DistList";
                default: return "IPM.Note";
            }
        }
    }

    internal static class StandInIds
    {
        public static string New() => Guid.NewGuid().ToString("N").ToUpperInvariant();
    }
}
