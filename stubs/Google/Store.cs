// Stand-in for Google's GData .NET client (see the README); not the real library. This file is the one
// Google stand-in store behind it: a folder named by the environment variable GOOGLE_STANDIN_DIR (or
// <application data>/GoogleStandIn) holding one readable JSON file per account, <user>.json, with its
// last sign-in token, contacts, groups, calendars and events, task lists and tasks, and the contacts' photos in <user>.photos/. A request reads
// the file, and a request that changes something writes it back only when it succeeds as a whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Google.GData.Client
{
    internal class StoredAccount
    {
        public string User { get; set; }
        /// <summary>The token of the account's last sign-in.</summary>
        public string Token { get; set; }
        public List<StoredContact> Contacts { get; set; } = new List<StoredContact>();
        public List<StoredGroup> Groups { get; set; } = new List<StoredGroup>();
        public List<StoredCalendar> Calendars { get; set; } = new List<StoredCalendar>();
        public List<StoredTaskList> TaskLists { get; set; } = new List<StoredTaskList>();
    }

    internal class StoredTaskList
    {
        public string Id { get; set; }
        public DateTime Updated { get; set; }
        public string Title { get; set; }
        public List<Google.Apis.Tasks.v1.Data.Task> Tasks { get; set; } = new List<Google.Apis.Tasks.v1.Data.Task>();
    }

    /// <summary>A contact; a deleted one stays as a tombstone (Deleted, Updated and Id only).</summary>
    internal class StoredContact
    {
        public string Id { get; set; }
        public DateTime Updated { get; set; }
        public bool Deleted { get; set; }
        public Name Name { get; set; }
        public List<EMail> Emails { get; set; } = new List<EMail>();
        public List<IMAddress> IMs { get; set; } = new List<IMAddress>();
        public List<PhoneNumber> Phonenumbers { get; set; } = new List<PhoneNumber>();
        public List<StructuredPostalAddress> PostalAddresses { get; set; } = new List<StructuredPostalAddress>();
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        /// <summary>Ids of the groups the contact belongs to.</summary>
        public List<string> Groups { get; set; } = new List<string>();
        public string Notes { get; set; }
        public string Nickname { get; set; }
        public string Birthday { get; set; }
        public List<Event> Events { get; set; } = new List<Event>();
        public List<Website> Websites { get; set; } = new List<Website>();
        /// <summary>The photo file, relative to the store folder.</summary>
        public string Photo { get; set; }
        public string PhotoEtag { get; set; }
    }

    internal class StoredGroup
    {
        public string Id { get; set; }
        public DateTime Updated { get; set; }
        public string Title { get; set; }
        /// <summary>The system group's name ("Contacts", "Friends", "Family", "Coworkers"); null for a user's group.</summary>
        public string SystemGroup { get; set; }
    }

    internal class StoredCalendar
    {
        public string Id { get; set; }
        public DateTime Updated { get; set; }
        public string Title { get; set; }
        public string TimeZone { get; set; }
        public string Color { get; set; }
        public string AccessLevel { get; set; }
        public List<StoredEvent> Events { get; set; } = new List<StoredEvent>();
    }

    /// <summary>An event; its times are wall times in the calendar's time zone.</summary>
    internal class StoredEvent
    {
        public string Id { get; set; }
        public DateTime Updated { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public List<When> Times { get; set; } = new List<When>();
        public List<Where> Locations { get; set; } = new List<Where>();
        public List<Reminder> Reminders { get; set; } = new List<Reminder>();
        /// <summary>The iCalendar recurrence text (DTSTART, DTEND and RRULE lines).</summary>
        public string Recurrence { get; set; }
        /// <summary>For a changed instance of a series: the series' event id.</summary>
        public string OriginalEvent { get; set; }
        /// <summary>Who may see the event: "default" (the calendar's sharing), "public", "private" or "confidential"; null reads as "default".</summary>
        public string Visibility { get; set; }
    }

    /// <summary>Camel-case names, and empty lists left out, so that the files stay short to read and write.</summary>
    internal class StoreContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (typeof(System.Collections.ICollection).IsAssignableFrom(property.PropertyType))
            {
                property.ShouldSerialize = owner => ((System.Collections.ICollection)property.ValueProvider.GetValue(owner))?.Count > 0;
            }
            return property;
        }
    }

    internal static class GoogleStore
    {
        internal const string FolderVariable = "GOOGLE_STANDIN_DIR";
        private static readonly object gate = new object();
        private static readonly JsonSerializerSettings json = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            ContractResolver = new StoreContractResolver(),
            Converters = { new StringEnumConverter() },
        };
        private static readonly (string Name, string Title)[] SystemGroups =
        {
            ("Contacts", "System Group: My Contacts"),
            ("Friends", "System Group: Friends"),
            ("Family", "System Group: Family"),
            ("Coworkers", "System Group: Coworkers"),
        };

        internal static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GoogleStandIn")
                    : folder;
            }
        }

        /// <summary>The signed-in user's account (made when absent), read under the store's lock.</summary>
        internal static T Read<T>(string user, Func<StoredAccount, T> read)
        {
            lock (gate) { return read(Load(user)); }
        }

        /// <summary>The user whose last sign-in gave the token; null when no account holds it.</summary>
        internal static string UserOf(string token)
        {
            lock (gate)
            {
                return Directory.Exists(Folder)
                    ? Directory.GetFiles(Folder, "*.json").Select(f => JsonConvert.DeserializeObject<StoredAccount>(File.ReadAllText(f), json)).FirstOrDefault(a => a.Token == token)?.User
                    : null;
            }
        }

        /// <summary>Changes the account and saves it; when the change throws, nothing is saved.</summary>
        internal static T Change<T>(string user, Func<StoredAccount, T> change)
        {
            lock (gate)
            {
                var account = Load(user);
                var result = change(account);
                Save(account);
                return result;
            }
        }

        internal static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 16);
        internal static DateTime Now() => DateTime.UtcNow;
        internal static T Clone<T>(T value) => value == null ? value : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, json), json);
        internal static List<T> CloneAll<T>(List<T> values) => Clone(values) ?? new List<T>();

        /// <summary>Keeps a span's times as wall times (no time zone), as the store holds them.</summary>
        internal static void AsWallTimes(When when)
        {
            when.StartTime = DateTime.SpecifyKind(when.StartTime, DateTimeKind.Unspecified);
            when.EndTime = DateTime.SpecifyKind(when.EndTime, DateTimeKind.Unspecified);
        }
        internal static string Escape(string value) => Uri.EscapeDataString(value);

        /// <summary>The unescaped path segments of a URL, e.g. ["m8", "feeds", "contacts", user, "base", id].</summary>
        internal static string[] PathOf(string url) =>
            new Uri(url).AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

        /// <summary>The id at the end of an entry's address; a value that is no address is taken as the id itself.</summary>
        internal static string LastSegment(string url) => Uri.IsWellFormedUriString(url, UriKind.Absolute) ? PathOf(url).Last() : url;

        internal static GDataRequestException Refused(string status, string reason) =>
            new GDataRequestException(string.Format("Execution of request failed: {0} ({1})", status, reason)) { ResponseString = status + ": " + reason };

        internal static string PhotoEtag(StoredContact contact)
        {
            if (contact.Photo == null) { return null; }
            return contact.PhotoEtag ?? Hash(File.ReadAllBytes(Path.Combine(Folder, contact.Photo)));
        }

        internal static byte[] ReadPhoto(StoredContact contact) => File.ReadAllBytes(Path.Combine(Folder, contact.Photo));

        /// <summary>Writes a contact's photo file and sets its etag, a hash of the picture.</summary>
        internal static void WritePhoto(StoredAccount account, StoredContact contact, byte[] picture)
        {
            var relative = Path.Combine(FileName(account.User) + ".photos", contact.Id);
            Directory.CreateDirectory(Path.Combine(Folder, FileName(account.User) + ".photos"));
            File.WriteAllBytes(Path.Combine(Folder, relative), picture);
            contact.Photo = relative;
            contact.PhotoEtag = Hash(picture);
        }

        private static string Hash(byte[] data)
        {
            using (var sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }

        private static string Canonical(string user) => user.Trim().ToLowerInvariant();

        private static string FileName(string user) =>
            new string(Canonical(user).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());

        private static string AccountPath(string user) => Path.Combine(Folder, FileName(user) + ".json");

        private static StoredAccount Load(string user)
        {
            var path = AccountPath(user);
            if (!File.Exists(path))
            {
                var made = NewAccount(Canonical(user));
                Save(made);
                return made;
            }
            var account = JsonConvert.DeserializeObject<StoredAccount>(File.ReadAllText(path), json);
            account.User = account.User ?? Canonical(user);
            if (FillIn(account)) { Save(account); }
            return account;
        }

        /// <summary>A new account: Google's system groups and a primary calendar named after the user.</summary>
        private static StoredAccount NewAccount(string user)
        {
            var account = new StoredAccount { User = user };
            foreach (var group in SystemGroups)
            {
                account.Groups.Add(new StoredGroup { Id = group.Name.ToLowerInvariant(), Title = group.Title, SystemGroup = group.Name, Updated = Now() });
            }
            account.Calendars.Add(new StoredCalendar { Id = user, Title = user, TimeZone = "UTC", AccessLevel = "owner", Updated = Now() });
            return account;
        }

        /// <summary>Gives entries written by hand without an id or update time theirs; true when any was given.</summary>
        private static bool FillIn(StoredAccount account)
        {
            var changed = false;
            void Fill(Func<string> getId, Action<string> setId, Func<DateTime> getUpdated, Action<DateTime> setUpdated)
            {
                if (string.IsNullOrEmpty(getId())) { setId(NewId()); changed = true; }
                if (getUpdated() == default(DateTime)) { setUpdated(Now()); changed = true; }
            }
            account.Contacts.ForEach(c => Fill(() => c.Id, v => c.Id = v, () => c.Updated, v => c.Updated = v));
            account.Groups.ForEach(g => Fill(() => g.Id, v => g.Id = v, () => g.Updated, v => g.Updated = v));
            foreach (var calendar in account.Calendars)
            {
                Fill(() => calendar.Id, v => calendar.Id = v + "@group.calendar.google.com", () => calendar.Updated, v => calendar.Updated = v);
                calendar.Events.ForEach(e => Fill(() => e.Id, v => e.Id = v, () => e.Updated, v => e.Updated = v));
            }
            foreach (var list in account.TaskLists)
            {
                Fill(() => list.Id, v => list.Id = v, () => list.Updated, v => list.Updated = v);
                // A task written without a status or update time is stamped as the service stamps a saved one.
                list.Tasks.ForEach(t => Fill(() => t.Id, v => t.Id = v, () => t.Status == null ? default(DateTime) : t.Updated, v => Google.Apis.Tasks.v1.TasksService.Stamp(t)));
            }
            return changed;
        }

        /// <summary>Writes the account file and removes photo files of its own that no contact uses any longer.</summary>
        private static void Save(StoredAccount account)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(AccountPath(account.User), JsonConvert.SerializeObject(account, json));
            var photos = Path.Combine(Folder, FileName(account.User) + ".photos");
            if (Directory.Exists(photos))
            {
                var used = new HashSet<string>(account.Contacts.Where(c => c.Photo != null).Select(c => Path.GetFullPath(Path.Combine(Folder, c.Photo))));
                foreach (var file in Directory.GetFiles(photos).Where(f => !used.Contains(Path.GetFullPath(f))))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
