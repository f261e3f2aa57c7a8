// Stand-in for Google's GData .NET client (see the README); not the real library. Contacts: the service
// (photos, and the contacts feed whose id is its user), the contacts query, the contact's own Atom entry
// and values (Google.GData.Contacts), and the typed Contact, Group and ContactsRequest (Google.Contacts)
// that query, insert, update, delete, batch and set photos in the stand-in store (Store.cs). Ids are
// Google-style URLs ending in the store's id: http://www.google.com/m8/feeds/contacts/<user>/base/<id>,
// .../groups/<user>/base/<id>, and photos at https://www.google.com/m8/feeds/photos/media/<user>/<id>;
// "/full/" in place of "/base/" names the same.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    public class ContactsService : Service
    {
        public ContactsService(string applicationName) : base(applicationName) { }

        /// <summary>Reads a contact's photo from its photo address.</summary>
        public Stream Query(Uri photoUri)
        {
            return new MemoryStream(GoogleStore.Read(User, account =>
            {
                var contact = ContactsRequest.FindContact(account, photoUri.AbsoluteUri);
                if (contact.Photo == null) { throw GoogleStore.Refused("404 Not Found", "the contact has no photo"); }
                return GoogleStore.ReadPhoto(contact);
            }));
        }

        /// <summary>The signed-in user's contacts that the query gives, in a feed whose id is the user's address.</summary>
        public ContactsFeed Query(ContactsQuery query)
        {
            var feed = new ContactsFeed { Id = new AtomId(GoogleStore.Read(User, account => account.User)) };
            // Unlike the real service, which reads the feed at the query's Uri, this stub ignores
            // that Uri and always lists the signed-in user's own contacts.
            feed.Fill(new ContactsRequest(new RequestSettings(string.Empty, feed.Id.AbsoluteUri, null)).Get<Contact>(query).Entries.Select(c => c.AtomEntry), query.NumberToRetrieve);
            return feed;
        }
    }

    public class ContactsFeed : AtomFeed
    {
    }

    public class ContactsQuery : FeedQuery
    {
        public ContactsQuery(string baseUri) : base(baseUri) { }

        /// <summary>With true, deleted contacts come too (as entries holding only their id).</summary>
        public bool ShowDeleted { get; set; }
        /// <summary>Only the members of the group with this id.</summary>
        public string Group { get; set; }

        public static string CreateContactsUri(string userEmail) =>
            "https://www.google.com/m8/feeds/contacts/" + GoogleStore.Escape(userEmail) + "/full";

        internal static string CreateGroupsUri(string userEmail) =>
            "https://www.google.com/m8/feeds/groups/" + GoogleStore.Escape(userEmail) + "/full";
    }

    /// <summary>A contact's Atom entry, with the values kept outside the typed contact.</summary>
    public class ContactEntry : AtomEntry
    {
        public string Nickname { get; set; }
        /// <summary>"yyyy-MM-dd", or "--MM-dd" without a year.</summary>
        public string Birthday { get; set; }
        public List<Event> Events { get; } = new List<Event>();
        public List<Website> Websites { get; } = new List<Website>();
    }

    /// <summary>A dated event of a contact, such as an anniversary.</summary>
    public class Event
    {
        public string Relation { get; set; }
        public When When { get; set; }
    }

    public class Website
    {
        public string Href { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class GroupMembership
    {
        /// <summary>The group's id.</summary>
        public string HRef { get; set; }
    }
}

namespace Google.Contacts
{
    using Google.GData.Contacts;

    public class Contact : Entry
    {
        public Contact() : base(new ContactEntry()) { }

        public ContactEntry ContactEntry => (ContactEntry)AtomEntry;
        public Name Name { get; set; } = new Name();
        public List<EMail> Emails { get; } = new List<EMail>();
        public List<IMAddress> IMs { get; } = new List<IMAddress>();
        public List<PhoneNumber> Phonenumbers { get; } = new List<PhoneNumber>();
        public List<StructuredPostalAddress> PostalAddresses { get; } = new List<StructuredPostalAddress>();
        public List<Organization> Organizations { get; } = new List<Organization>();
        public List<GroupMembership> GroupMembership { get; } = new List<GroupMembership>();
        /// <summary>The notes.</summary>
        public string Content
        {
            get => AtomEntry.Content.Content;
            set => AtomEntry.Content.Content = value;
        }
        public Uri PhotoUri { get; internal set; }
        /// <summary>The photo's etag, a hash of the picture; null when the contact has no photo.</summary>
        public string PhotoEtag { get; internal set; }
    }

    public class Group : Entry
    {
        public Group() : base(new AtomEntry()) { }

        public string Title
        {
            get => AtomEntry.Title.Text;
            set => AtomEntry.Title.Text = value;
        }
        /// <summary>The system group's name ("Contacts" is "My Contacts"); null for the user's own groups.</summary>
        public string SystemGroup { get; internal set; }
    }

    /// <summary>The signed-in user's contacts and groups in the stand-in store.</summary>
    public class ContactsRequest
    {
        public ContactsRequest(RequestSettings settings)
        {
            Settings = settings;
            Service = new ContactsService(settings.ApplicationName);
            Service.setUserCredentials(settings.User, settings.Password);
        }

        public RequestSettings Settings { get; }
        public ContactsService Service { get; }

        public Feed<Contact> GetContacts() => Get<Contact>(new ContactsQuery(ContactsQuery.CreateContactsUri("default")));
        public Feed<Group> GetGroups() => Get<Group>(new ContactsQuery(ContactsQuery.CreateGroupsUri("default")));

        /// <summary>The contacts (or groups) that match the query, in the store's order.</summary>
        public Feed<T> Get<T>(FeedQuery query) where T : Entry
        {
            // The query's Uri is ignored here: the type argument alone picks groups or contacts.
            // The real request reads whichever feed the query's Uri names.
            var contactsQuery = query as ContactsQuery;
            var matching = GoogleStore.Read(Service.User, account => typeof(T) == typeof(Group)
                ? account.Groups
                    .Where(g => query.UpdatedSince(g.Updated) && FeedQuery.Matches(query.Query, new[] { g.Title }))
                    .Select(g => (T)(Entry)ToGroup(account, g)).ToList()
                : account.Contacts
                    .Where(c => (!c.Deleted || contactsQuery?.ShowDeleted == true) && query.UpdatedSince(c.Updated)
                        && (contactsQuery?.Group == null || c.Groups.Contains(GoogleStore.LastSegment(contactsQuery.Group)))
                        && FeedQuery.Matches(query.Query, Texts(c)))
                    .Select(c => (T)(Entry)ToContact(account, c)).ToList());
            return Feed<T>.Paged(matching, query, Settings);
        }

        public T Retrieve<T>(T entry) where T : Entry =>
            GoogleStore.Read(Service.User, account => (T)Apply(account, entry, GDataBatchOperationType.query));

        public T Retrieve<T>(Uri uri) where T : Entry, new() => Retrieve(new T { Id = uri.AbsoluteUri });

        /// <summary>
        /// The feed argument is ignored and the contact or group is added to the signed-in user's
        /// store. The real request posts the entry to that feed's address.
        /// </summary>
        public T Insert<T>(Feed<T> feed, T entry) where T : Entry =>
            GoogleStore.Change(Service.User, account => (T)Apply(account, entry, GDataBatchOperationType.insert));

        public T Update<T>(T entry) where T : Entry =>
            GoogleStore.Change(Service.User, account => (T)Apply(account, entry, GDataBatchOperationType.update));

        public void Delete<T>(T entry) where T : Entry =>
            GoogleStore.Change(Service.User, account => Apply(account, entry, GDataBatchOperationType.delete));

        /// <summary>Deletes a contact's photo by its photo address; a given etag must be the photo's current one.</summary>
        public void Delete(Uri uri, string etag)
        {
            GoogleStore.Change(Service.User, account =>
            {
                // This stub accepts only photo addresses here and refuses any other with 400. The
                // real request deletes whatever entry the address names.
                if (!GoogleStore.PathOf(uri.AbsoluteUri).Contains("photos")) { throw GoogleStore.Refused("400 Bad Request", "only a photo is deleted by its address"); }
                var contact = FindContact(account, uri.AbsoluteUri);
                if (contact.Photo == null) { throw GoogleStore.Refused("404 Not Found", "the contact has no photo"); }
                if (!string.IsNullOrEmpty(etag) && etag != GoogleStore.PhotoEtag(contact))
                {
                    throw GoogleStore.Refused("412 Precondition Failed", "the photo has changed since it was read");
                }
                contact.Photo = null;
                contact.PhotoEtag = null;
                return contact;
            });
        }

        public void SetPhoto(Contact contact, Stream stream)
        {
            var picture = new MemoryStream();
            stream.CopyTo(picture);
            GoogleStore.Change(Service.User, account =>
            {
                var stored = FindContact(account, contact.Id);
                GoogleStore.WritePhoto(account, stored, picture.ToArray());
                return stored;
            });
        }

        /// <summary>
        /// Both overloads ignore the feed and the batch address, and each entry goes to contacts or
        /// groups by its own type. The real request posts the batch to the feed's or the given
        /// batch address.
        /// </summary>
        public Feed<T> Batch<T>(List<T> entries, Feed<T> feed, GDataBatchOperationType defaultType) where T : Entry => RunBatch(entries, defaultType);
        public Feed<T> Batch<T>(List<T> entries, Uri batchUri, GDataBatchOperationType defaultType) where T : Entry => RunBatch(entries, defaultType);

        /// <summary>
        /// Each entry's BatchData type, else the batch's, else insert. The batch is done whole or not at
        /// all: when an entry is refused, nothing is changed and every entry comes back with an interrupt
        /// (no successes) whose reason names the refused entry.
        /// </summary>
        private Feed<T> RunBatch<T>(List<T> entries, GDataBatchOperationType defaultType) where T : Entry
        {
            GDataBatchOperationType OperationOf(T entry)
            {
                var type = entry.BatchData?.Type ?? GDataBatchOperationType.Default;
                type = type == GDataBatchOperationType.Default ? defaultType : type;
                return type == GDataBatchOperationType.Default ? GDataBatchOperationType.insert : type;
            }
            T Answer(Entry result, T request, GDataBatchInterrupt interrupt)
            {
                result.BatchData = new GDataBatchEntryData(request.BatchData?.Id, OperationOf(request)) { Interrupt = interrupt };
                return (T)result;
            }

            // Here one refused entry undoes the whole batch and interrupts every entry. A real
            // Google batch does each entry on its own and gives each its own status.
            List<T> results;
            try
            {
                results = GoogleStore.Change(Service.User, account =>
                {
                    var done = new List<T>();
                    for (int i = 0; i < entries.Count; i++)
                    {
                        try
                        {
                            done.Add(Answer(Apply(account, entries[i], OperationOf(entries[i])), entries[i], null));
                        }
                        catch (GDataRequestException refusal)
                        {
                            throw new GDataRequestException(refusal.Message) { ResponseString = string.Format("entry {0} ({1}): {2}", i + 1, OperationOf(entries[i]), refusal.ResponseString) };
                        }
                    }
                    return done;
                });
            }
            catch (GDataRequestException refusal)
            {
                var interrupt = new GDataBatchInterrupt(refusal.ResponseString, 0);
                results = GoogleStore.Read(Service.User, account => entries.Select(e => Answer(Copy(account, e), e, interrupt)).ToList());
            }
            return new Feed<T>(results, results.Count, results.Count);
        }

        private static Entry Apply(StoredAccount account, Entry entry, GDataBatchOperationType operation)
        {
            if (entry is Group group) { return ApplyToGroup(account, group, operation); }
            var contact = (Contact)entry;
            switch (operation)
            {
                case GDataBatchOperationType.insert:
                    var added = new StoredContact { Id = GoogleStore.NewId() };
                    CopyInto(contact, added);
                    added.Updated = GoogleStore.Now();
                    account.Contacts.Add(added);
                    return ToContact(account, added);
                case GDataBatchOperationType.update:
                    var changed = FindContact(account, contact.Id);
                    CopyInto(contact, changed);
                    changed.Updated = GoogleStore.Now();
                    return ToContact(account, changed);
                case GDataBatchOperationType.delete:
                    var deleted = FindContact(account, contact.Id);
                    account.Contacts[account.Contacts.IndexOf(deleted)] = new StoredContact { Id = deleted.Id, Deleted = true, Updated = GoogleStore.Now() };
                    return ToContact(account, deleted);
                default:
                    return ToContact(account, FindContact(account, contact.Id));
            }
        }

        /// <summary>System groups can be read but not changed or deleted; deleting a group takes it off its members.</summary>
        private static Entry ApplyToGroup(StoredAccount account, Group group, GDataBatchOperationType operation)
        {
            if (operation == GDataBatchOperationType.insert)
            {
                var added = new StoredGroup { Id = GoogleStore.NewId(), Title = group.Title, Updated = GoogleStore.Now() };
                account.Groups.Add(added);
                return ToGroup(account, added);
            }
            var key = group.Id == null ? null : GoogleStore.LastSegment(group.Id);
            var stored = account.Groups.FirstOrDefault(g => g.Id == key) ?? throw GoogleStore.Refused("404 Not Found", "no group " + key);
            if (operation == GDataBatchOperationType.query) { return ToGroup(account, stored); }
            if (stored.SystemGroup != null) { throw GoogleStore.Refused("403 Forbidden", "system group " + stored.SystemGroup + " cannot be changed"); }
            if (operation == GDataBatchOperationType.update)
            {
                stored.Title = group.Title;
                stored.Updated = GoogleStore.Now();
            }
            else
            {
                account.Groups.Remove(stored);
                foreach (var member in account.Contacts.Where(c => c.Groups.Remove(stored.Id)))
                {
                    member.Updated = GoogleStore.Now();
                }
            }
            return ToGroup(account, stored);
        }

        /// <summary>The live contact with the id (the last part of a contact or photo address).</summary>
        internal static StoredContact FindContact(StoredAccount account, string id)
        {
            var key = id == null ? null : GoogleStore.LastSegment(id);
            return account.Contacts.FirstOrDefault(c => c.Id == key && !c.Deleted)
                ?? throw GoogleStore.Refused("404 Not Found", key == null ? "the entry has no id" : "no contact " + key);
        }

        private static Contact ToContact(StoredAccount account, StoredContact stored)
        {
            var user = GoogleStore.Escape(account.User);
            var contact = new Contact
            {
                Name = GoogleStore.Clone(stored.Name) ?? new Name(),
                Content = stored.Notes,
                PhotoEtag = GoogleStore.PhotoEtag(stored),
            };
            if (stored.Id != null)
            {
                contact.Id = "http://www.google.com/m8/feeds/contacts/" + user + "/base/" + stored.Id;
                contact.PhotoUri = new Uri("https://www.google.com/m8/feeds/photos/media/" + user + "/" + stored.Id);
            }
            contact.AtomEntry.Updated = stored.Updated.ToLocalTime();
            contact.Emails.AddRange(GoogleStore.CloneAll(stored.Emails));
            contact.IMs.AddRange(GoogleStore.CloneAll(stored.IMs));
            contact.Phonenumbers.AddRange(GoogleStore.CloneAll(stored.Phonenumbers));
            contact.PostalAddresses.AddRange(GoogleStore.CloneAll(stored.PostalAddresses));
            contact.Organizations.AddRange(GoogleStore.CloneAll(stored.Organizations));
            contact.GroupMembership.AddRange((stored.Groups ?? new List<string>()).Select(g => new GroupMembership { HRef = GroupId(account, g) }));
            contact.ContactEntry.Nickname = stored.Nickname;
            contact.ContactEntry.Birthday = stored.Birthday;
            contact.ContactEntry.Events.AddRange(GoogleStore.CloneAll(stored.Events));
            contact.ContactEntry.Websites.AddRange(GoogleStore.CloneAll(stored.Websites));
            return contact;
        }

        /// <summary>Stores the contact's values; its photo is kept apart (SetPhoto and Delete by photo address).</summary>
        private static void CopyInto(Contact contact, StoredContact stored)
        {
            stored.Name = GoogleStore.Clone(contact.Name);
            stored.Emails = GoogleStore.CloneAll(contact.Emails);
            stored.IMs = GoogleStore.CloneAll(contact.IMs);
            stored.Phonenumbers = GoogleStore.CloneAll(contact.Phonenumbers);
            stored.PostalAddresses = GoogleStore.CloneAll(contact.PostalAddresses);
            stored.Organizations = GoogleStore.CloneAll(contact.Organizations);
            stored.Groups = contact.GroupMembership.Where(m => !string.IsNullOrEmpty(m.HRef)).Select(m => GoogleStore.LastSegment(m.HRef)).Distinct().ToList();
            stored.Notes = contact.Content;
            stored.Nickname = contact.ContactEntry.Nickname;
            stored.Birthday = contact.ContactEntry.Birthday;
            stored.Events = GoogleStore.CloneAll(contact.ContactEntry.Events);
            stored.Events.Where(e => e.When != null).ToList().ForEach(e => GoogleStore.AsWallTimes(e.When));
            stored.Websites = GoogleStore.CloneAll(contact.ContactEntry.Websites);
        }

        /// <summary>A new entry holding the same values and id as the one sent (for an interrupted batch).</summary>
        private static Entry Copy(StoredAccount account, Entry entry)
        {
            if (entry is Group group)
            {
                return new Group { Id = group.Id, Title = group.Title, SystemGroup = group.SystemGroup };
            }
            var contact = (Contact)entry;
            var values = new StoredContact();
            CopyInto(contact, values);
            var copy = ToContact(account, values);
            copy.Id = contact.Id;
            copy.AtomEntry.Updated = contact.Updated;
            copy.PhotoUri = contact.PhotoUri;
            copy.PhotoEtag = contact.PhotoEtag;
            return copy;
        }

        private static Group ToGroup(StoredAccount account, StoredGroup stored)
        {
            var group = new Group { Id = GroupId(account, stored.Id), Title = stored.Title, SystemGroup = stored.SystemGroup };
            group.AtomEntry.Updated = stored.Updated.ToLocalTime();
            return group;
        }

        private static string GroupId(StoredAccount account, string id) =>
            "http://www.google.com/m8/feeds/groups/" + GoogleStore.Escape(account.User) + "/base/" + id;

        /// <summary>The texts a full-text query searches.</summary>
        private static IEnumerable<string> Texts(StoredContact c)
        {
            var name = c.Name ?? new Name();
            return new[] { name.FullName, name.GivenName, name.AdditionalName, name.FamilyName, name.NamePrefix, name.NameSuffix, c.Notes, c.Nickname }
                .Concat(c.Emails.Select(e => e.Address))
                .Concat(c.Phonenumbers.Select(p => p.Value))
                .Concat(c.IMs.Select(i => i.Address))
                .Concat(c.Organizations.SelectMany(o => new[] { o.Name, o.Title }))
                .Concat(c.PostalAddresses.SelectMany(a => new[] { a.Street, a.Pobox, a.City, a.Region, a.Postcode, a.Country }))
                .Concat(c.Websites.Select(w => w.Href));
        }
    }
}
