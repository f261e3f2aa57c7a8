/*
 * Shapes for reading a Google API error body with Newtonsoft.Json: an outer error object carrying
 * a code, message, status, a list of error items and a list of typed details, each of which may
 * list violations.
 */
using Newtonsoft.Json;
using OutlookGmailSync.Logger;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace OutlookGmailSync.RateLimits
{
    internal class GoogleErrorResponse
    {
        [JsonProperty("error")]
        public GoogleError Error { get; set; }
    }

    internal class GoogleError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// With no JsonProperty attribute this binds by its own name, which Newtonsoft matches to
        /// the JSON key without regard to case when reading.
        /// </summary>
        public IEnumerable<GoogleErrorItem> Errors { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("details")]
        public IEnumerable<GoogleErrorDetail> Details { get; set; }
    }

    internal class GoogleErrorItem
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("domain")]
        public string Domain { get; set; }
        [JsonProperty("reason")]
        public string Reason { get; set; }
    }

    internal class GoogleErrorDetail
    {
        /// <summary>
        /// The JSON key starts with an at sign, which no C# property name can match, so the
        /// attribute is what binds it.
        /// </summary>
        [JsonProperty("@type")]
        public string Type { get; set; }
        [JsonProperty("violations")]
        public IEnumerable<GoogleErrorViolation> Violations { get; set; }
    }
    internal class GoogleErrorViolation
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
