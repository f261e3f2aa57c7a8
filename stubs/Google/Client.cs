// Stand-in for Google's GData .NET client (see the README); not the real library. Google.GData.Client:
// services and their ClientLogin sign-in, Atom entries and feeds, queries, request settings, typed feeds,
// batch data and the exceptions, as far as the agent calls them. Sign-in is a plain stand-in: any user
// name and password are accepted, and the user's account is made in the stand-in store (Store.cs) when
// absent; the token it gives signs in as that account (SetAuthenticationToken); no network is used.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Google.GData.Client
{
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message) : base(message) { }
        public GDataRequestException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>The refusal's status and reason, e.g. "404 Not Found: no contact abc".</summary>
        public string ResponseString { get; internal set; }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException() : base("Authentication failed.") { }
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class InvalidCredentialsException : AuthenticationException
    {
        public InvalidCredentialsException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Google asking for a captcha; the stand-in's sign-in never asks for one.</summary>
    public class CaptchaRequiredException : AuthenticationException
    {
        internal CaptchaRequiredException(string url, string token) : base("A captcha is required.", null)
        {
            Url = url;
            Token = token;
        }

        public string Url { get; }
        public string Token { get; }
    }

    public class GDataCredentials
    {
        internal GDataCredentials(string username) => Username = username;

        internal string Username { get; }
        public string CaptchaToken { get; set; }
        public string CaptchaAnswer { get; set; }
    }

    public class GDataRequestFactory
    {
        public bool KeepAlive { get; set; }
    }

    /// <summary>A Google service signed in with ClientLogin.</summary>
    public class Service
    {
        public Service(string applicationName) { }

        public GDataCredentials Credentials { get; private set; }
        public GDataRequestFactory RequestFactory { get; } = new GDataRequestFactory();

        private string token;

        public void setUserCredentials(string username, string password) => Credentials = new GDataCredentials(username);

        /// <summary>Signs in with a token that QueryClientLoginToken gave, as the account it was given to.</summary>
        public void SetAuthenticationToken(string token) => this.token = token;

        /// <summary>Signs in: makes the user's account in the store when absent and returns a new token, kept with the account.</summary>
        public string QueryClientLoginToken()
        {
            return GoogleStore.Change(User, account => account.Token = Guid.NewGuid().ToString("N"));
        }

        /// <summary>The signed-in user; a missing user name (or unknown token) is refused as invalid credentials.</summary>
        internal string User
        {
            get
            {
                var user = Credentials?.Username ?? (token == null ? null : GoogleStore.UserOf(token));
                if (string.IsNullOrWhiteSpace(user)) { throw new InvalidCredentialsException("No user name or known token was given to sign in with.", null); }
                return user;
            }
        }

        internal virtual AtomEntry UpdateEntry(AtomEntry entry) => throw new NotSupportedException("This service does not update entries one by one.");
        internal virtual void DeleteEntry(AtomEntry entry) => throw new NotSupportedException("This service does not delete entries one by one.");
    }

    public class AtomId
    {
        public AtomId(string uri) => AbsoluteUri = uri;

        public string AbsoluteUri { get; }
        public override string ToString() => AbsoluteUri;
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
        public override string ToString() => Text;
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    /// <summary>An Atom entry; one read from a service updates and deletes itself through it.</summary>
    public class AtomEntry
    {
        public AtomId Id { get; set; }
        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct();
        public AtomContent Content { get; set; } = new AtomContent();
        public DateTime Updated { get; internal set; }
        /// <summary>The feed the entry was read in; null for an entry made or retrieved alone.</summary>
        public AtomFeed Feed { get; internal set; }
        internal Service Service { get; set; }

        public AtomEntry Update() => BoundService().UpdateEntry(this);
        public void Delete() => BoundService().DeleteEntry(this);

        private Service BoundService() => Service ?? throw new InvalidOperationException("The entry was not read from a service.");
    }

    public class AtomFeed
    {
        public AtomId Id { get; internal set; }
        public int TotalResults { get; internal set; }
        public int ItemsPerPage { get; set; }
        public List<AtomEntry> Entries { get; } = new List<AtomEntry>();

        /// <summary>Fills the feed with the first page of the entries (25 when no number is asked).</summary>
        internal void Fill(IEnumerable<AtomEntry> entries, int numberToRetrieve)
        {
            var all = entries.ToList();
            TotalResults = all.Count;
            ItemsPerPage = numberToRetrieve >= 0 ? numberToRetrieve : FeedQuery.DefaultPageSize;
            foreach (var entry in all.Take(ItemsPerPage))
            {
                entry.Feed = this;
                Entries.Add(entry);
            }
        }
    }

    public class FeedQuery
    {
        internal const int DefaultPageSize = 25;

        public FeedQuery() { }
        public FeedQuery(string baseUri) => Uri = new Uri(baseUri);

        public Uri Uri { get; set; }
        /// <summary>Entries per page; -1 (not set) leaves the request's page size.</summary>
        public int NumberToRetrieve { get; set; } = -1;
        /// <summary>Only entries updated at or after this time (updated-min).</summary>
        public DateTime StartDate { get; set; }
        /// <summary>Full-text search: every word must occur in the entry.</summary>
        public string Query { get; set; }

        internal bool UpdatedSince(DateTime updatedUtc) =>
            StartDate == default(DateTime) || updatedUtc >= StartDate.ToUniversalTime();

        internal static bool Matches(string words, IEnumerable<string> texts)
        {
            if (string.IsNullOrWhiteSpace(words)) { return true; }
            var text = string.Join("\n", texts.Where(t => t != null)).ToLowerInvariant();
            return words.ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).All(text.Contains);
        }
    }

    public class RequestSettings
    {
        public RequestSettings(string applicationName, string user, string password)
        {
            ApplicationName = applicationName;
            User = user;
            Password = password;
        }

        internal string ApplicationName { get; }
        internal string User { get; }
        internal string Password { get; }
        /// <summary>When true a feed's Entries run through every page; otherwise only the first.</summary>
        public bool AutoPaging { get; set; }
        /// <summary>Entries per page; -1 (not set) means 25.</summary>
        public int PageSize { get; set; } = -1;
        /// <summary>Most entries a feed gives in all; -1 (not set) means no limit.</summary>
        public int Maximum { get; set; } = -1;
    }

    /// <summary>An entry of a typed feed, over its Atom entry.</summary>
    public abstract class Entry
    {
        protected Entry(AtomEntry atomEntry) => AtomEntry = atomEntry;

        public AtomEntry AtomEntry { get; }
        public string Id
        {
            get => AtomEntry.Id?.AbsoluteUri;
            set => AtomEntry.Id = value == null ? null : new AtomId(value);
        }
        public DateTime Updated => AtomEntry.Updated;
        public GDataBatchEntryData BatchData { get; set; }
    }

    /// <summary>A typed feed: the matching entries of one query, paged by the request's settings.</summary>
    public class Feed<T> where T : Entry
    {
        private readonly List<T> entries;

        internal Feed(List<T> entries, int totalResults, int itemsPerPage)
        {
            this.entries = entries;
            TotalResults = totalResults;
            var atomFeed = new AtomFeed { TotalResults = totalResults, ItemsPerPage = itemsPerPage };
            foreach (var entry in entries)
            {
                entry.AtomEntry.Feed = atomFeed;
                atomFeed.Entries.Add(entry.AtomEntry);
            }
        }

        /// <summary>
        /// The entries a query gives: one page (the query's number, else the settings' page size, else
        /// 25), or with AutoPaging every page, and no more than the settings' Maximum.
        /// </summary>
        internal static Feed<T> Paged(List<T> matching, FeedQuery query, RequestSettings settings)
        {
            int pageSize = query.NumberToRetrieve >= 0 ? query.NumberToRetrieve
                : settings.PageSize >= 0 ? settings.PageSize : FeedQuery.DefaultPageSize;
            int count = settings.AutoPaging && pageSize > 0 ? matching.Count : pageSize;
            if (settings.Maximum >= 0) { count = Math.Min(count, settings.Maximum); }
            return new Feed<T>(matching.Take(count).ToList(), matching.Count, pageSize);
        }

        public int TotalResults { get; }
        public IEnumerable<T> Entries => entries;
    }

    public enum GDataBatchOperationType
    {
        /// <summary>Each entry's own operation; an entry without one is inserted.</summary>
        Default,
        insert,
        update,
        delete,
        query,
    }

    public class GDataBatchEntryData
    {
        public GDataBatchEntryData(string id, GDataBatchOperationType type)
        {
            Id = id;
            Type = type;
        }

        public string Id { get; }
        public GDataBatchOperationType Type { get; }
        /// <summary>Set on every entry of a batch that was interrupted; nothing of that batch was done.</summary>
        public GDataBatchInterrupt Interrupt { get; internal set; }
    }

    public class GDataBatchInterrupt
    {
        internal GDataBatchInterrupt(string reason, int successes)
        {
            Reason = reason;
            Successes = successes;
        }

        public string Reason { get; }
        public int Successes { get; }
    }
}
