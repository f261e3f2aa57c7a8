/*
 * Result of fetching an account's Google calendars: a verified flag, the calendars found, and the
 * error category, exception and message when it fails.
 */
namespace Shared.Core
{
    using System;
    using System.Collections.Generic;

    public class GetCalendarsResult
    {
        public bool fVerifiedWithCalendars { get; set; }

        public List<GoogleCalendarInfo> CalendarFolders { get; set; }

        public VerificationExceptions ErrorType { get; set; }

        public Exception VerificationException { get; set; }

        public string EventMessage { get; set; }
    }
}
