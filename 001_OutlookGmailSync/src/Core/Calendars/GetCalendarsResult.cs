/*
 * Holds the outcome of fetching calendars: whether verification with calendars passed, the Google
 * calendars found, and on failure the error kind, exception and message.
 */
using SqliteProcessing.DbObjects;

using System;
using System.Collections.Generic;

using static Shared.Constants;


namespace OutlookGmailSync.Core.Calendars
{
	public class GetCalendarsResult
	{
		public bool fVerifiedWithCalendars { get; set; } = false;
		public List<GoogleCalendar> CalendarFolders { get; set; }
		public VerificationExceptions ErrorType { get; set; }
		public Exception VerificationException { get; set; } = null;
		public string EventMessage { get; set; } = null;
	}
}
