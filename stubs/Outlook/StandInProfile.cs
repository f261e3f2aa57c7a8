// Stand-in for Outlook's object model: the stand-in Outlook's profile and where it is kept (not Outlook;
// see the README). Without OUTLOOK_STANDIN_DIR the profile lives in memory, shared by the Applications of
// one process. With OUTLOOK_STANDIN_DIR naming a folder, the profile is the XML file profile.xml there:
// the first Application of a process loads it (or writes a new profile), each change (an item's
// Save/Delete, a folder added or renamed, a folder's MAPI property set) rereads it under profile.lock,
// applies the change and writes it back whole, and every lookup first rereads it when another process
// has written it since. So the add-in's host and the agent process see the same stores, folders and
// items, under the same entry IDs. As Outlook does, it keeps its profile in the registry's profile list
// (HKCU\Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles).
//
// profile.xml:  <profile name="Outlook" generation="...">
//                 <store id="..." name="Personal Folders">
//                   <folder id="..." name="Personal Folders" itemType="olMailItem">
//                     <folder id="..." name="Contacts" itemType="olContactItem" default="olFolderContacts">
//                       <mapi name="schema name" type="string">value</mapi>
//                       <item id="..." type="olContactItem" messageClass="IPM.Contact" created="..." modified="...">
//                         <property name="FirstName">Ann</property>
//                         <property name="Birthday" type="date">1980-05-01T00:00:00.0000000</property>
//                         <attachment name="ContactPicture.jpg" picture="true">(base64)</attachment>
//                         <recurrence type="olRecursWeekly" interval="1" ... />   (appointments)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class StandInProfile
    {
        /// <summary>The environment variable naming the folder that holds the profile file.</summary>
        public const string DirectoryVariable = "OUTLOOK_STANDIN_DIR";
        private const string FileName = "profile.xml";
        private const string LockName = "profile.lock";
        private static readonly object sync = new object();
        private static NameSpaceClass session;
        private static string directory;
        /// <summary>The generation of the profile file that the process's profile holds.</summary>
        private static string generation;
        private static int lastCheck;

        public static NameSpace Session
        {
            get { Refresh(); return session; }
        }

        private static string FilePath => Path.Combine(directory, FileName);

        /// <summary>Opens the profile for the first Application of the process; later ones share it.</summary>
        public static void Open(Application application)
        {
            lock (sync)
            {
                if (session != null) { Refresh(); return; }
                var opened = new NameSpaceClass(application);
                RegisterProfile(opened.CurrentProfileName);
                string folder = Environment.GetEnvironmentVariable(DirectoryVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    NewStore(opened);
                    session = opened;
                    return;
                }
                directory = folder;
                Directory.CreateDirectory(directory);
                session = opened;
                using (Lock())
                {
                    XDocument document = ReadFile();
                    if (document != null) { Apply(document, null); }
                    else
                    {
                        NewStore(opened);
                        Write();
                    }
                }
            }
        }

        /// <summary>Makes a change to the profile; with a profile file, after rereading it and before writing it back.</summary>
        /// <param name="saving">The item being saved or deleted, whose own state the reread leaves alone.</param>
        public static void Commit(Action change, StandInItem saving = null)
        {
            lock (sync)
            {
                if (directory == null) { change(); return; }
                using (Lock())
                {
                    XDocument document = ReadFile();
                    if (document != null && Generation(document) != generation) { Apply(document, saving); }
                    change();
                    Write();
                }
            }
        }

        /// <summary>
        /// Rereads the profile file, at most a few times a second, for the reads of an item's properties: an item
        /// held open shows what another process saved, as one Outlook shows it to all its callers.
        /// </summary>
        public static void RefreshSoon()
        {
            if (directory == null || unchecked(Environment.TickCount - lastCheck) < 250) { return; }
            Refresh();
        }

        /// <summary>Rereads the profile file when another process has written it since.</summary>
        public static void Refresh()
        {
            lock (sync)
            {
                if (directory == null || session == null) { return; }
                lastCheck = Environment.TickCount;
                try
                {
                    if (ReadGeneration() == generation) { return; }
                    XDocument document = ReadFile();
                    if (document != null) { Apply(document, null); }
                }
                catch (IOException) { }
                catch (XmlException) { }
            }
        }

        /// <summary>Keeps the profile in Outlook's profile list in the registry, where Outlook keeps its profiles.</summary>
        private static void RegisterProfile(string name)
        {
            using (var profiles = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles"))
            {
                profiles.SetValue("DefaultProfile", name);
                profiles.CreateSubKey(name).Dispose();
            }
        }

        private static void NewStore(NameSpaceClass target)
        {
            var store = new StoreClass(target, "Personal Folders");
            target.stores.Add(store);
            store.AddDefaultFolders();
        }

        private static XDocument ReadFile()
        {
            if (!File.Exists(FilePath)) { return null; }
            return XDocument.Load(FilePath);
        }

        private static string Generation(XDocument document) => (string)document.Root.Attribute("generation");

        /// <summary>The generation attribute of the file, read without loading the whole file.</summary>
        private static string ReadGeneration()
        {
            if (!File.Exists(FilePath)) { return generation; }
            using (XmlReader reader = XmlReader.Create(FilePath))
            {
                reader.MoveToContent();
                return reader.GetAttribute("generation");
            }
        }

        /// <summary>Writes the profile as last saved (an item's unsaved changes stay out), replacing the file in one step.</summary>
        private static void Write()
        {
            generation = Guid.NewGuid().ToString("N");
            var document = new XDocument(
                new XComment(" The stand-in Outlook's profile (not Outlook); see the README and stubs/Outlook/StandInProfile.cs. "),
                new XElement("profile",
                    new XAttribute("name", session.CurrentProfileName),
                    new XAttribute("generation", generation),
                    session.stores.Select(store => new XElement("store",
                        new XAttribute("id", store.StoreID),
                        new XAttribute("name", store.DisplayName),
                        StandInXml.WriteFolder(store.root)))));
            string temporary = FilePath + "." + Process.GetCurrentProcess().Id + ".tmp";
            document.Save(temporary);
            if (File.Exists(FilePath))
            {
                try { File.Replace(temporary, FilePath, null); return; }
                catch (PlatformNotSupportedException) { }
                catch (IOException) { }
                File.Delete(FilePath);
            }
            File.Move(temporary, FilePath);
        }

        /// <summary>
        /// Brings the process's profile in line with the file: folders and saved items are matched by entry ID,
        /// made, moved, changed or dropped as the file has them, so that objects the code holds stay valid.
        /// </summary>
        private static void Apply(XDocument document, StandInItem saving)
        {
            generation = Generation(document);
            var folders = session.AllFolders().ToDictionary(f => f.EntryID);
            var items = folders.Values.SelectMany(f => f.contents).Where(i => i.EntryID.Length > 0)
                .GroupBy(i => i.EntryID).ToDictionary(g => g.Key, g => g.First());
            var seenFolders = new HashSet<FolderClass>();
            var seenItems = new HashSet<StandInItem>();

            foreach (XElement storeElement in document.Root.Elements("store"))
            {
                string storeId = (string)storeElement.Attribute("id");
                XElement rootElement = storeElement.Element("folder");
                StoreClass store = session.stores.FirstOrDefault(s => s.StoreID == storeId);
                if (store == null)
                {
                    store = new StoreClass(session, (string)storeElement.Attribute("name"), storeId, (string)rootElement.Attribute("id"));
                    session.stores.Add(store);
                    folders[store.root.EntryID] = store.root;
                }
                ApplyFolder(store, store.root, rootElement, folders, items, seenFolders, seenItems, saving);
            }

            // Folders and saved items that the file no longer has were deleted by another process.
            foreach (FolderClass folder in session.AllFolders().ToList())
            {
                folder.folders.list.RemoveAll(f => !seenFolders.Contains(f));
                folder.contents.RemoveAll(i => i.EntryID.Length > 0 && !seenItems.Contains(i) && i != saving);
            }
        }

        private static void ApplyFolder(StoreClass store, FolderClass folder, XElement element, Dictionary<string, FolderClass> folders,
            Dictionary<string, StandInItem> items, HashSet<FolderClass> seenFolders, HashSet<StandInItem> seenItems, StandInItem saving)
        {
            seenFolders.Add(folder);
            folder.name = (string)element.Attribute("name");
            string defaultFolder = (string)element.Attribute("default");
            if (defaultFolder != null) { store.defaults[(OlDefaultFolders)Enum.Parse(typeof(OlDefaultFolders), defaultFolder)] = folder; }
            folder.propertyAccessor.properties.Clear();
            foreach (XElement property in element.Elements("mapi"))
            {
                folder.propertyAccessor.properties[(string)property.Attribute("name")] = StandInXml.ReadValue(property);
            }

            foreach (XElement childElement in element.Elements("folder"))
            {
                string id = (string)childElement.Attribute("id");
                if (!folders.TryGetValue(id, out FolderClass child) || child.store != store)
                {
                    var itemType = (OlItemType)Enum.Parse(typeof(OlItemType), (string)childElement.Attribute("itemType"));
                    child = folder.AddSubFolder((string)childElement.Attribute("name"), itemType, id);
                    folders[id] = child;
                }
                else if (child.Parent != folder)
                {
                    (child.Parent as FolderClass)?.folders.list.Remove(child);
                    folder.folders.list.Add(child);
                    child.Parent = folder;
                }
                ApplyFolder(store, child, childElement, folders, items, seenFolders, seenItems, saving);
            }

            foreach (XElement itemElement in element.Elements("item"))
            {
                string id = (string)itemElement.Attribute("id");
                if (!items.TryGetValue(id, out StandInItem item))
                {
                    OlItemType itemType = StandInXml.ItemTypeOf(itemElement);
                    item = StandInItem.Create(folder, itemType);
                    items[id] = item;
                }
                seenItems.Add(item);
                if (item == saving) { continue; }
                if (item.folder != folder)
                {
                    item.folder.contents.Remove(item);
                    item.folder = folder;
                }
                if (!folder.contents.Contains(item)) { folder.contents.Add(item); }
                if (item.saved == null || !XNode.DeepEquals(item.saved, itemElement))
                {
                    StandInXml.ReadItem(item, itemElement);
                }
            }
        }

        /// <summary>Holds profile.lock, made with create-new so that one process at a time changes the file.</summary>
        private static IDisposable Lock()
        {
            string path = Path.Combine(directory, LockName);
            var waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    return new LockFile(stream, path);
                }
                catch (IOException) when (waited.Elapsed < TimeSpan.FromSeconds(30))
                {
                    // A lock left behind by a process that ended long ago is taken over.
                    try
                    {
                        if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > TimeSpan.FromSeconds(60)) { File.Delete(path); }
                    }
                    catch (IOException) { }
                    Thread.Sleep(20);
                }
            }
        }

        private sealed class LockFile : IDisposable
        {
            private readonly FileStream stream;
            private readonly string path;

            public LockFile(FileStream stream, string path)
            {
                this.stream = stream;
                this.path = path;
            }

            public void Dispose()
            {
                stream.Dispose();
                try { File.Delete(path); } catch (IOException) { }
            }
        }
    }

    /// <summary>Folders and items as XML, for the profile file and the stand-in's own saved-item files.</summary>
    internal static class StandInXml
    {
        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

        public static XElement WriteFolder(FolderClass folder)
        {
            var element = new XElement("folder",
                new XAttribute("id", folder.EntryID),
                new XAttribute("name", folder.name),
                new XAttribute("itemType", folder.DefaultItemType.ToString()));
            var role = folder.store.defaults.Where(d => d.Value == folder).Select(d => (OlDefaultFolders?)d.Key).FirstOrDefault();
            if (role != null) { element.Add(new XAttribute("default", role.Value.ToString())); }
            foreach (var property in folder.propertyAccessor.properties)
            {
                element.Add(WriteValue(new XElement("mapi", new XAttribute("name", property.Key)), property.Value));
            }
            element.Add(folder.folders.list.Select(WriteFolder));
            element.Add(folder.contents.Where(i => i.saved != null).Select(i => new XElement(i.saved)));
            return element;
        }

        public static XElement WriteItem(StandInItem item)
        {
            var element = new XElement("item",
                new XAttribute("id", item.EntryID),
                new XAttribute("type", item.ItemType.ToString()),
                new XAttribute("messageClass", item.MessageClass ?? string.Empty),
                new XAttribute("created", item.CreationTime.ToString(DateFormat, CultureInfo.InvariantCulture)),
                new XAttribute("modified", item.LastModificationTime.ToString(DateFormat, CultureInfo.InvariantCulture)));
            foreach (var property in item.values.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                element.Add(WriteValue(new XElement("property", new XAttribute("name", property.Key)), property.Value));
            }
            foreach (AttachmentClass attachment in item.attachments.list)
            {
                var attached = new XElement("attachment", new XAttribute("name", attachment.FileName), Convert.ToBase64String(attachment.Content));
                if (attachment.DisplayName != attachment.FileName) { attached.Add(new XAttribute("displayName", attachment.DisplayName ?? string.Empty)); }
                if (attachment.IsContactPicture) { attached.Add(new XAttribute("picture", true)); }
                element.Add(attached);
            }
            if (item is AppointmentItemClass appointment && appointment.pattern != null)
            {
                RecurrencePatternClass p = appointment.pattern;
                element.Add(new XElement("recurrence",
                    new XAttribute("type", p.type.ToString()),
                    new XAttribute("interval", p.interval),
                    new XAttribute("dayOfWeekMask", (int)p.dayOfWeekMask),
                    new XAttribute("dayOfMonth", p.dayOfMonth),
                    new XAttribute("instance", p.instance),
                    new XAttribute("monthOfYear", p.monthOfYear),
                    new XAttribute("patternStartDate", p.patternStartDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
                    new XAttribute("patternEndDate", p.patternEndDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
                    new XAttribute("startTime", p.startTime.ToString(DateFormat, CultureInfo.InvariantCulture)),
                    new XAttribute("endTime", p.endTime.ToString(DateFormat, CultureInfo.InvariantCulture)),
                    new XAttribute("duration", p.duration),
                    new XAttribute("occurrences", p.occurrences),
                    new XAttribute("noEndDate", p.noEndDate)));
            }
            return element;
        }

        public static OlItemType ItemTypeOf(XElement item) => (OlItemType)Enum.Parse(typeof(OlItemType), (string)item.Attribute("type"));

        /// <summary>Loads a saved item from the profile file: its entry ID, times and content.</summary>
        public static void ReadItem(StandInItem item, XElement element)
        {
            item.EntryID = (string)element.Attribute("id");
            item.CreationTime = Date((string)element.Attribute("created"));
            item.LastModificationTime = Date((string)element.Attribute("modified"));
            ReadItemContent(item, element);
            item.saved = new XElement(element);
        }

        /// <summary>Loads an item's properties, attachments and recurrence (not its entry ID or times).</summary>
        public static void ReadItemContent(StandInItem item, XElement element)
        {
            item.MessageClass = (string)element.Attribute("messageClass") ?? item.MessageClass;
            item.values.Clear();
            foreach (XElement property in element.Elements("property"))
            {
                item.values[(string)property.Attribute("name")] = ReadValue(property);
            }
            item.attachments.list.Clear();
            foreach (XElement attached in element.Elements("attachment"))
            {
                item.attachments.list.Add(new AttachmentClass((string)attached.Attribute("name"), Convert.FromBase64String(attached.Value))
                {
                    DisplayName = (string)attached.Attribute("displayName") ?? (string)attached.Attribute("name"),
                    IsContactPicture = (bool?)attached.Attribute("picture") ?? false,
                });
            }
            if (item is AppointmentItemClass appointment)
            {
                XElement r = element.Element("recurrence");
                appointment.pattern = r == null ? null : new RecurrencePatternClass(appointment, false)
                {
                    type = (OlRecurrenceType)Enum.Parse(typeof(OlRecurrenceType), (string)r.Attribute("type")),
                    interval = (int)r.Attribute("interval"),
                    dayOfWeekMask = (OlDaysOfWeek)(int)r.Attribute("dayOfWeekMask"),
                    dayOfMonth = (int)r.Attribute("dayOfMonth"),
                    instance = (int)r.Attribute("instance"),
                    monthOfYear = (int)r.Attribute("monthOfYear"),
                    patternStartDate = Date((string)r.Attribute("patternStartDate")),
                    patternEndDate = Date((string)r.Attribute("patternEndDate")),
                    startTime = Date((string)r.Attribute("startTime")),
                    endTime = Date((string)r.Attribute("endTime")),
                    duration = (int)r.Attribute("duration"),
                    occurrences = (int)r.Attribute("occurrences"),
                    noEndDate = (bool)r.Attribute("noEndDate"),
                };
            }
        }

        /// <summary>A value with its type: text (no type), date, bool, int, long, double or binary (base64); enums as int.</summary>
        public static XElement WriteValue(XElement element, object value)
        {
            switch (value)
            {
                case null: element.Add(new XAttribute("type", "null")); break;
                case string text: element.Add(text); break;
                case DateTime date: element.Add(new XAttribute("type", "date"), date.ToString(DateFormat, CultureInfo.InvariantCulture)); break;
                case bool flag: element.Add(new XAttribute("type", "bool"), flag); break;
                case Enum enumValue: element.Add(new XAttribute("type", "int"), Convert.ToInt32(enumValue, CultureInfo.InvariantCulture)); break;
                case int number: element.Add(new XAttribute("type", "int"), number); break;
                case long number: element.Add(new XAttribute("type", "long"), number); break;
                case double number: element.Add(new XAttribute("type", "double"), number); break;
                case byte[] bytes: element.Add(new XAttribute("type", "binary"), Convert.ToBase64String(bytes)); break;
                default: element.Add(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
            }
            return element;
        }

        public static object ReadValue(XElement element)
        {
            switch ((string)element.Attribute("type"))
            {
                case "null": return null;
                case "date": return Date(element.Value);
                case "bool": return (bool)element;
                case "int": return (int)element;
                case "long": return (long)element;
                case "double": return (double)element;
                case "binary": return Convert.FromBase64String(element.Value);
                default: return element.Value;
            }
        }

        private static DateTime Date(string value) =>
            DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
}
