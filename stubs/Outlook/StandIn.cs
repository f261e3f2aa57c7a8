// Stand-in for Outlook's object model: a small working Outlook behind the interfaces (not Outlook; see
// the README). One profile ("Outlook") holds one store, "Personal Folders", with the default folders
// Outlook makes; folders and items are shared by every Application made in the process, and, when the
// environment variable OUTLOOK_STANDIN_DIR names a folder, by every process (StandInProfile.cs).
// It runs with its main window (one explorer) open; a displayed item counts as an open inspector.
// The items are in StandInItems.cs, the filters of Find/Restrict in StandInFilter.cs, the files of
// SaveAs/OpenSharedItem in StandInFiles.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The stand-in Outlook's Application (the CoClass of <see cref="Application"/>).</summary>
    public class ApplicationClass : Application
    {
        /// <summary>The version the stand-in reports: Outlook 2003, whose add-in builds its own toolbar.</summary>
        public const string StandInVersion = "11.0";
        private static readonly ExplorersClass explorers = new ExplorersClass();
        internal static readonly InspectorsClass inspectors = new InspectorsClass();

        /// <summary>Starts the stand-in Outlook: the first Application of the process opens the profile.</summary>
        public ApplicationClass() { StandInProfile.Open(this); }

        public string Version => StandInVersion;
        public OlObjectClass Class => OlObjectClass.olApplication;
        public NameSpace Session => StandInProfile.Session;
        public Explorers Explorers => explorers;
        public Explorer ActiveExplorer() => explorers.Active;
        public Inspectors Inspectors => inspectors;
        public NameSpace GetNamespace(string Type) => Session;

        /// <summary>Raised by <see cref="RaiseOptionsPagesAdd"/>, as Outlook raises it when its Options dialog opens.</summary>
        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        /// <summary>Opens the Options dialog as far as the add-ins see it: a new page collection, handed to each handler.</summary>
        public PropertyPagesClass RaiseOptionsPagesAdd()
        {
            var pages = new PropertyPagesClass();
            OptionsPagesAdd?.Invoke(pages);
            return pages;
        }

        /// <summary>A new, unsaved item of the default store, in the folder that items of its type are saved to.</summary>
        public dynamic CreateItem(OlItemType ItemType) =>
            StandInItem.Create(((NameSpaceClass)Session).stores[0].FolderForNewItems(ItemType), ItemType);

        /// <summary>A new, unsaved item read from a file that SaveAs wrote, to be saved in the folder given or its type's default folder.</summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder = null)
        {
            StandInProfile.Refresh();
            StandInItem item = StandInFiles.Open((NameSpaceClass)Session, TemplatePath);
            if (InFolder is FolderClass folder) { item.folder = folder; }
            return item;
        }
    }

    /// <summary>The pages that add-ins added to the Options dialog, with their titles.</summary>
    public class PropertyPagesClass : PropertyPages
    {
        private readonly List<KeyValuePair<string, object>> pages = new List<KeyValuePair<string, object>>();

        public int Count => pages.Count;

        /// <summary>The pages with their titles, in the order they were added.</summary>
        public IList<KeyValuePair<string, object>> Pages => pages.AsReadOnly();

        public void Add(object Page, string Title = null) => pages.Add(new KeyValuePair<string, object>(Title ?? string.Empty, Page));

        /// <summary>A 1-based position or a title.</summary>
        public void Remove(object Index)
        {
            int i = Index is string title ? pages.FindIndex(p => p.Key == title) : Convert.ToInt32(Index) - 1;
            if (i >= 0 && i < pages.Count) { pages.RemoveAt(i); }
        }

        public IEnumerator GetEnumerator() => pages.Select(p => p.Value).ToList().GetEnumerator();
    }

    internal class NameSpaceClass : NameSpace
    {
        private readonly FoldersClass folders;
        internal readonly List<StoreClass> stores = new List<StoreClass>();

        public NameSpaceClass(Application application)
        {
            Application = application;
            folders = new FoldersClass(this, null);
        }

        public Application Application { get; }
        public Folders Folders => folders;
        public string CurrentProfileName => "Outlook";
        public OlObjectClass Class => OlObjectClass.olNamespace;

        /// <summary>The stand-in has no MAPI session under it.</summary>
        public object MAPIOBJECT => null;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            StandInProfile.Refresh();
            return stores[0].GetDefaultFolder(FolderType);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            StandInProfile.Refresh();
            var folder = AllFolders().FirstOrDefault(f => f.EntryID == EntryIDFolder);
            if (folder == null) { throw new COMException("The folder was not found.", -2147221233); }
            return folder;
        }

        /// <summary>A saved item or, as in Outlook, a folder with that entry ID.</summary>
        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            StandInProfile.Refresh();
            var folders = AllFolders().ToList();
            object found = folders.SelectMany(f => f.contents).FirstOrDefault(i => i.EntryID == EntryIDItem)
                ?? (object)folders.FirstOrDefault(f => f.EntryID == EntryIDItem);
            if (found == null) { throw new COMException("The item was not found.", -2147221233); }
            return found;
        }

        object _NameSpace.GetItemFromID(string EntryIDItem, object EntryIDStore) => GetItemFromID(EntryIDItem, EntryIDStore);

        /// <summary>The stand-in's recipients carry no entry IDs, so no recipient is found.</summary>
        public Recipient GetRecipientFromID(string EntryID) =>
            throw new COMException("The recipient was not found.", -2147221233);

        /// <summary>Reads a vCard, iCalendar or saved item file (see StandInFiles.cs) into a new, unsaved item.</summary>
        public object OpenSharedItem(string Path)
        {
            StandInProfile.Refresh();
            return StandInFiles.Open(this, Path);
        }

        internal IEnumerable<FolderClass> AllFolders() => stores.SelectMany(s => s.AllFolders());

        internal void AddRoot(FolderClass root) => folders.list.Add(root);
    }

    internal class StoreClass : Store
    {
        internal static readonly (OlDefaultFolders Type, string Name, OlItemType ItemType)[] DefaultFolders =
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
        internal readonly Dictionary<OlDefaultFolders, FolderClass> defaults = new Dictionary<OlDefaultFolders, FolderClass>();
        internal readonly NameSpaceClass session;
        internal FolderClass root;

        /// <summary>A store with its root folder; <see cref="AddDefaultFolders"/> makes Outlook's default folders in a new one.</summary>
        public StoreClass(NameSpaceClass session, string displayName, string storeId = null, string rootId = null)
        {
            this.session = session;
            DisplayName = displayName;
            StoreID = storeId ?? StandInIds.New();
            root = new FolderClass(session, this, session, displayName, OlItemType.olMailItem, rootId);
            session.AddRoot(root);
        }

        public string DisplayName { get; }
        public string StoreID { get; }
        public MAPIFolder GetRootFolder() => root;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (!defaults.TryGetValue(FolderType, out FolderClass folder))
            {
                throw new COMException("The default folder does not exist.", -2147221233);
            }
            return folder;
        }

        internal void AddDefaultFolders()
        {
            foreach (var folder in DefaultFolders)
            {
                defaults[folder.Type] = root.AddSubFolder(folder.Name, folder.ItemType);
            }
        }

        internal IEnumerable<FolderClass> AllFolders() => root.SelfAndDescendants();

        internal FolderClass DeletedItems => defaults[OlDefaultFolders.olFolderDeletedItems];

        /// <summary>The default folder that new items of a type are saved to; mail, and types without a folder of their own, go to Drafts.</summary>
        internal FolderClass FolderForNewItems(OlItemType itemType) =>
            defaults[itemType == OlItemType.olMailItem ? OlDefaultFolders.olFolderDrafts
                : DefaultFolders.Where(f => f.ItemType == itemType).Select(f => f.Type).DefaultIfEmpty(OlDefaultFolders.olFolderDrafts).First()];
    }

    /// <summary>A folder of the stand-in store; public, so that code reading a folder through dynamic binds its members.</summary>
    public class FolderClass : Folder
    {
        internal readonly StoreClass store;
        internal readonly FoldersClass folders;
        internal readonly List<StandInItem> contents = new List<StandInItem>();
        internal readonly PropertyAccessorClass propertyAccessor = new PropertyAccessorClass();
        internal string name;

        internal FolderClass(NameSpace session, StoreClass store, object parent, string name, OlItemType itemType, string entryId = null)
        {
            Session = session;
            this.store = store;
            Parent = parent;
            this.name = name;
            DefaultItemType = itemType;
            EntryID = entryId ?? StandInIds.New();
            folders = new FoldersClass(session, this);
        }

        public Application Application => Session.Application;
        public NameSpace Session { get; }
        public object Parent { get; internal set; }
        public OlItemType DefaultItemType { get; }
        public string DefaultMessageClass => MessageClasses.For(DefaultItemType);
        public string EntryID { get; }

        public Folders Folders
        {
            get { StandInProfile.Refresh(); return folders; }
        }

        /// <summary>A new collection over the folder's items each time, as in Outlook: its sort, filter and cursor are its own.</summary>
        public Items Items
        {
            get { StandInProfile.Refresh(); return new ItemsClass(this); }
        }

        public string Name
        {
            get => name;
            set => StandInProfile.Commit(() => name = value);
        }

        public string StoreID => store.StoreID;
        public string FolderPath => Parent is FolderClass parent ? parent.FolderPath + "\\" + Name : "\\\\" + Name;
        public bool IsSharePointFolder => false;
        public Store Store => store;
        public PropertyAccessor PropertyAccessor => propertyAccessor;
        public OlObjectClass Class => OlObjectClass.olFolder;

        internal IEnumerable<FolderClass> SelfAndDescendants() =>
            new[] { this }.Concat(folders.list.SelectMany(f => f.SelfAndDescendants()));

        internal FolderClass AddSubFolder(string name, OlItemType itemType, string entryId = null)
        {
            var folder = new FolderClass(Session, store, this, name, itemType, entryId);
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
            FolderClass added = null;
            StandInProfile.Commit(() =>
            {
                if (list.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new COMException("Cannot create the folder.", -2147352567);
                }
                OlItemType itemType = StandInArgs.IsMissing(Type) ? owner.DefaultItemType : ToItemType(Type);
                added = owner.AddSubFolder(Name, itemType);
            });
            return added;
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

    /// <summary>
    /// A collection over a folder's saved items, made afresh by each <c>Folder.Items</c>, as in Outlook.
    /// Restrict gives a new collection that keeps only the items its filter matches; Sort orders this one.
    /// </summary>
    internal class ItemsClass : Items
    {
        private readonly FolderClass folder;
        private readonly Func<object, bool> restriction;
        private string sortProperty;
        private bool sortDescending;
        private List<object> cursor;
        private int cursorPosition;
        private List<object> found;
        private int foundPosition;

        public ItemsClass(FolderClass folder, Func<object, bool> restriction = null, string sortProperty = null, bool sortDescending = false)
        {
            this.folder = folder;
            this.restriction = restriction ?? (item => true);
            this.sortProperty = sortProperty;
            this.sortDescending = sortDescending;
        }

        public int Count => Current().Count;
        public object Parent => folder;
        public object this[object Index] => Current()[Convert.ToInt32(Index) - 1];

        /// <summary>Kept for the caller; the stand-in lists a recurring series once, by its master item, either way.</summary>
        public bool IncludeRecurrences { get; set; }

        public IEnumerator GetEnumerator() => Current().GetEnumerator();

        /// <summary>Makes a new, unsaved item of the folder's type, or of the type (or message class) asked for.</summary>
        public object Add(object Type = null) => StandInItem.Create(folder, ItemTypeOf(Type));

        public object Find(string Filter)
        {
            var matches = ItemFilter.Parse(Filter);
            found = Current().Where(matches).ToList();
            foundPosition = 0;
            return FindNext();
        }

        public object FindNext()
        {
            if (found == null || foundPosition >= found.Count) { return null; }
            return found[foundPosition++];
        }

        public object GetFirst()
        {
            cursor = Current();
            cursorPosition = 0;
            return GetNext();
        }

        public object GetNext()
        {
            if (cursor == null || cursorPosition >= cursor.Count) { return null; }
            return cursor[cursorPosition++];
        }

        public Items Restrict(string Filter)
        {
            var matches = ItemFilter.Parse(Filter);
            return new ItemsClass(folder, item => restriction(item) && matches(item), sortProperty, sortDescending) { IncludeRecurrences = IncludeRecurrences };
        }

        public void Sort(string Property, object Descending = null)
        {
            sortProperty = ItemFilter.CheckedPropertyName(Property);
            sortDescending = !StandInArgs.IsMissing(Descending) && Convert.ToBoolean(Descending);
        }

        private List<object> Current()
        {
            // A copy: reading an item's properties may reread the profile file, which can change the folder.
            IEnumerable<object> items = folder.contents.ToList<object>().Where(restriction);
            if (sortProperty != null)
            {
                Func<object, object> key = item => ItemFilter.PropertyValue(item, sortProperty);
                var comparer = new SortComparer();
                items = sortDescending ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer);
            }
            return items.ToList();
        }

        private OlItemType ItemTypeOf(object type)
        {
            if (StandInArgs.IsMissing(type)) { return folder.DefaultItemType; }
            if (type is string messageClass) { return MessageClasses.ItemTypeOf(messageClass); }
            return (OlItemType)Convert.ToInt32(type);
        }

        /// <summary>Orders values of one property; items without it come last.</summary>
        private class SortComparer : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                if (x == null || y == null) { return x == null ? (y == null ? 0 : 1) : -1; }
                if (x is string a && y is string b) { return string.Compare(a, b, StringComparison.OrdinalIgnoreCase); }
                return Comparer.Default.Compare(x, y);
            }
        }
    }

    /// <summary>The explorer windows: the stand-in Outlook runs with its main window open.</summary>
    internal class ExplorersClass : Explorers
    {
        public int Count => 1;
        internal ExplorerClass Active { get; } = new ExplorerClass();
    }

    /// <summary>The main window: its command bars, and Close, which a host raises when the window closes.</summary>
    public class ExplorerClass : Explorer
    {
        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();
        public event ExplorerEvents_10_CloseEventHandler Close;
        public void RaiseClose() => Close?.Invoke();
    }

    /// <summary>The items open in inspector windows.</summary>
    internal class InspectorsClass : Inspectors
    {
        private readonly List<object> list = new List<object>();

        /// <summary>
        /// An item still open when the process ends is kept, as Outlook's AutoSave keeps an open
        /// message in Drafts.
        /// </summary>
        public InspectorsClass()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => list.OfType<StandInItem>().ToList().ForEach(item => item.Save());
        }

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
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetProperty(string SchemaName)
        {
            if (!properties.TryGetValue(SchemaName, out object value))
            {
                throw new COMException("The property is unknown or cannot be found.", NotFound);
            }
            return value;
        }

        public object GetProperties(object SchemaNames) =>
            ((IEnumerable)SchemaNames).Cast<string>().Select(n => properties.TryGetValue(n, out object v) ? v : NotFound).ToArray();

        public void SetProperty(string SchemaName, object Value) => StandInProfile.Commit(() => properties[SchemaName] = Value);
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

        /// <summary>The item type of a message class such as "IPM.Contact" or a custom "IPM.Contact.Friend".</summary>
        public static OlItemType ItemTypeOf(string messageClass)
        {
            foreach (OlItemType itemType in new[] { OlItemType.olAppointmentItem, OlItemType.olContactItem, OlItemType.olTaskItem,
                OlItemType.olJournalItem, OlItemType.olNoteItem, OlItemType.olDistributionListItem })
            {
                string known = For(itemType);
                if (messageClass.Equals(known, StringComparison.OrdinalIgnoreCase)
                    || messageClass.StartsWith(known + ".", StringComparison.OrdinalIgnoreCase))
                {
                    return itemType;
                }
            }
            return OlItemType.olMailItem;
        }
    }

    internal static class StandInIds
    {
        public static string New() => Guid.NewGuid().ToString("N").ToUpperInvariant();
    }

    internal static class StandInArgs
    {
        /// <summary>An optional COM argument left out: null, or Type.Missing as the compiler passes it.</summary>
        public static bool IsMissing(object value) => value == null || value is Missing;
    }
}
