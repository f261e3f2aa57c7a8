/*
 * Keeps per-category request quotas for the Google People API and answers how long a caller must
 * wait before its next request of a category. The static constructor turns a table of (count,
 * window) pairs into RequestRateLimitHandler instances, kept as a list per category so one
 * category could hold several windows. Wait queries and request records share one lock and reach
 * every handler in the category's list; a request counts against the quota only once OnRequestDone
 * records it.
 */
using OutlookGmailSync.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace OutlookGmailSync.RateLimits
{
    /// <summary>
    /// A class for manage contact group batch get request rate-limit problem
    /// ref: https://developers.google.com/people/v1/contacts
    /// ref: https://developers.google.com/adwords/api/docs/quotas#formulas
    /// </summary>
    public static class PeopleApiRequestRateLimitManager
    {
        /// <summary>
        /// Each member keys one handler list in the table built by the static constructor.
        /// </summary>
        public enum ERateLimitType : int
        {
            GetContactOrProfileData = 0,
            CreateOrUpdateContacts = 1,
            UpdatePhoto = 2,
            ContactGroupRead = 3,
            DeleteContactORUpdateGroupData = 4
        }

        private static readonly Dictionary<PeopleApiRequestRateLimitManager.ERateLimitType, List<RequestRateLimitHandler>>
            _requestRateLimitHandlersByRateLimitType;

        /// <summary>
        /// Returns the longest queue among the category's handlers, read as it stands without
        /// pruning, so it can still include times older than the window until a wait query drops
        /// them; an unknown category gives 0.
        /// </summary>
        public static int GettRequestCount(ERateLimitType rateLimitType)
        {
            List<RequestRateLimitHandler> handlers;
            if (_requestRateLimitHandlersByRateLimitType.TryGetValue(rateLimitType,
                out handlers))
            {
                return handlers.Max(wrapper => wrapper.RequestTimes.Count);
            }
            return 0;
        }

        /// <summary>
        /// Serializes wait queries and request records, since RequestRateLimitHandler queues have
        /// no locking of their own.
        /// </summary>
        private static object _syncObject = new object();

        public static TimeSpan GetTimeWaitForNextRequest(ERateLimitType rateLimitType)
        {
            lock (_syncObject)
            {
                List<RequestRateLimitHandler> handlers;
                if (_requestRateLimitHandlersByRateLimitType.TryGetValue(rateLimitType,
                    out handlers))
                {
                    // The longest wait among the handlers wins, so every window holds; with one
                    // handler of 90 per minute holding 90 times whose oldest is 40 seconds old,
                    // the wait is 20 seconds.
                    return handlers.Max(wrapper => wrapper.GetTimeWaitForNextRequest());
                }
                return TimeSpan.Zero;
            }
        }
        public static void OnRequestDone(ERateLimitType rateLimitType)
        {
            lock (_syncObject)
            {
                List<RequestRateLimitHandler> handlers;
                if (_requestRateLimitHandlersByRateLimitType.TryGetValue(rateLimitType,
                    out handlers))
                {
                    // Stamps the current UTC time into every handler of the category, so each
                    // window counts this request.
                    handlers.ForEach(wrapper => { wrapper.OnRequestDone(); });
                }

            }
        }

        static PeopleApiRequestRateLimitManager()
        {
            //get_contact						90/1min
            //create_or_update_contact			90/1min
            //update_photo                      40/60s
            //contact.group						120/60s
            //delete_contact					300/60s
            //contact_group.commit				300/60s 
            var quotaDataByRateLimitType = new Dictionary<PeopleApiRequestRateLimitManager.ERateLimitType, Tuple<int, TimeSpan>[]>()
            {
                {
                    PeopleApiRequestRateLimitManager.ERateLimitType.GetContactOrProfileData,
                    new Tuple<int, TimeSpan>[]
                    {
                        Tuple.Create<int, TimeSpan>(90, TimeSpan.FromMinutes(1))
                    }
                },
                {
                    PeopleApiRequestRateLimitManager.ERateLimitType.CreateOrUpdateContacts,
                    new Tuple<int, TimeSpan>[]
                    {
                        Tuple.Create<int, TimeSpan>(90, TimeSpan.FromMinutes(1))
                    }
                },
                {
                    PeopleApiRequestRateLimitManager.ERateLimitType.UpdatePhoto,
                    new Tuple<int, TimeSpan>[]
                    {
                        Tuple.Create<int, TimeSpan>(40, TimeSpan.FromSeconds(60))
                    }
                },
                {
                    PeopleApiRequestRateLimitManager.ERateLimitType.ContactGroupRead,
                    new Tuple<int, TimeSpan>[]
                    {
                        Tuple.Create<int, TimeSpan>(120, TimeSpan.FromMinutes(1))
                    }
                },
                {
                    PeopleApiRequestRateLimitManager.ERateLimitType.DeleteContactORUpdateGroupData,
                    new Tuple<int, TimeSpan>[]
                    {
                        Tuple.Create<int, TimeSpan>(300, TimeSpan.FromMinutes(1))
                    }
                },
            };
            // Each tuple becomes one handler with Item1 as the allowed count and Item2 as the
            // window; every category here has exactly one tuple, so each list holds one handler
            // and Max never runs on an empty list.
            _requestRateLimitHandlersByRateLimitType
                = new Dictionary<PeopleApiRequestRateLimitManager.ERateLimitType, List<RequestRateLimitHandler>>();

            foreach (var keyValuePair in quotaDataByRateLimitType)
            {
                _requestRateLimitHandlersByRateLimitType
                    .Add(keyValuePair.Key,
                        keyValuePair.Value.Select(o => new RequestRateLimitHandler(o.Item1, o.Item2)).ToList());
            }

        }
    }
}
