/*
 * Runs the agent's calendar commands through AgentRun and checks the results in three places: the
 * run's database, the Google account kept as JSON at run.GoogleFile, and Outlook calendar folders.
 * The tests edit the Google JSON with JObject before a run and parse it again after. Outlook
 * folders are created with unique names under the default calendar, and each is paired with a
 * Google calendar by adding OutlookCalendar and GoogleOutlookCalendarRelation rows to the
 * database. Every run is expected to return exit code 0.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    public class AgentCalendarTests
    {
        [Fact]
        public void CreateAndGetGoogleCalendarsStoreTheAccountsCalendars()
        {
            using (var run = new AgentRun())
            {
                // Writes the account file, which the assertion at the end reads for the new
                // calendar's name.
                run.WriteGoogleContacts();
                Assert.Equal(0, run.Run("create-google-calendar", "-a", run.User, "-n", "Work", "-s", "True"));
                Assert.Equal(0, run.Run("get-google-calendars", "--google-account", run.User));

                // Single requires exactly one stored calendar, so listing the calendars after
                // creating one must not store it a second time.
                var calendar = run.Database.GetObjects<GoogleCalendar>().Single();
                Assert.Equal("Work", calendar.Name);
                Assert.Equal(run.Account.DbId, calendar.GoogleAccountId);
                Assert.False(calendar.IsReadOnly);
                // The quoted name in the file shows the calendar was also added on the Google
                // side, not only in the database.
                Assert.Contains("\"Work\"", File.ReadAllText(run.GoogleFile));
            }
        }

        [Fact]
        public void SyncCalendarsCopiesEachSidesAppointmentsToTheOther()
        {
            using (var run = new AgentRun())
            {
                run.WriteGoogleContacts();
                Assert.Equal(0, run.Run("create-google-calendar", "-a", run.User, "-n", "Work", "-s", "True"));
                var account = JObject.Parse(File.ReadAllText(run.GoogleFile));
                // The calendar just created is the last entry in the array; its events are
                // replaced by one one-hour lunch at 12:00 three days from today.
                account["calendars"].Last()["events"] = new JArray(new JObject
                {
                    ["title"] = "Google lunch",
                    ["times"] = new JArray(new JObject { ["startTime"] = DateTime.Today.AddDays(3).AddHours(12), ["endTime"] = DateTime.Today.AddDays(3).AddHours(13) })
                });
                // Writing the edited JSON back is what lets the sync see the Google event.
                File.WriteAllText(run.GoogleFile, account.ToString());

                var calendars = (MAPIFolder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
                // The "N" format gives 32 hex digits without hyphens, so each run gets a new,
                // empty folder.
                var folder = calendars.Folders.Add("Calendar " + Guid.NewGuid().ToString("N"), OlDefaultFolders.olFolderCalendar);
                var meeting = (AppointmentItem)folder.Items.Add(OlItemType.olAppointmentItem);
                meeting.Subject = "Outlook meeting";
                meeting.Start = DateTime.Today.AddDays(2).AddHours(10);
                meeting.End = meeting.Start.AddHours(1);
                meeting.Save();

                // The folder's EntryID is stored, and the sync later finds the folder by it.
                var outlookCalendar = DbObject.Add(run.Database, new OutlookCalendar { Name = folder.Name, OutlookCalendarIdString = folder.EntryID, OutlookProfileName = "Outlook" });
                DbObject.Add(run.Database, new GoogleOutlookCalendarRelation
                {
                    GoogleAccountId = run.Account.DbId, GoogleCalendarId = run.Database.GetObjects<GoogleCalendar>().Single().DbId,
                    OutlookCalendarId = outlookCalendar.DbId, IsEnabled = true, MergeDirection = CalendarSyncSource.Both
                });

                // Both directions are enabled for this pair, so one run should copy each side's
                // appointment to the other.
                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));

                // The folder is reopened by EntryID through a new Application, so what the sync
                // saved is read rather than the items held above.
                var subjects = new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<AppointmentItem>().Select(a => a.Subject).OrderBy(s => s);
                Assert.Equal(new[] { "Google lunch", "Outlook meeting" }, subjects);
                var events = JObject.Parse(File.ReadAllText(run.GoogleFile))["calendars"].Last()["events"].Select(e => (string)e["title"]).OrderBy(s => s);
                // Each side ends with exactly these two titles, so no appointment was copied
                // twice.
                Assert.Equal(new[] { "Google lunch", "Outlook meeting" }, events);
            }
        }

        [Fact]
        public void SyncCalendarsCarriesTheIntervalOfAMonthlyNthWeekdaySeriesBothWays()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                // 9 January 2024 is the second Tuesday of its month, matching Instance 2 with a
                // Tuesday mask.
                var review = Calendars.Add(folder, "Outlook review", new DateTime(2024, 1, 9, 10, 0, 0));
                var pattern = review.GetRecurrencePattern();
                pattern.RecurrenceType = OlRecurrenceType.olRecursMonthNth;
                pattern.Instance = 2;
                pattern.DayOfWeekMask = OlDaysOfWeek.olTuesday;
                pattern.Interval = 2;
                review.Save();
                // The Google series has the same shape: BYDAY=2TU is the second Tuesday and
                // INTERVAL=2 is every two months.
                var series = new JObject { ["title"] = "Google review", ["recurrence"] = "DTSTART;TZID=UTC:20240109T090000\r\nDTEND;TZID=UTC:20240109T100000\r\nRRULE:FREQ=MONTHLY;INTERVAL=2;BYDAY=2TU" };
                Calendars.Relate(run, folder, Calendars.WriteGoogleCalendar(run, series), CalendarSyncSource.Both);

                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));

                var fromGoogle = Calendars.Items(folder).Single(a => a.Subject == "Google review").GetRecurrencePattern();
                Assert.Equal(OlRecurrenceType.olRecursMonthNth, fromGoogle.RecurrenceType);
                Assert.Equal(2, fromGoogle.Interval);
                var fromOutlook = JObject.Parse(File.ReadAllText(run.GoogleFile))["calendars"][0]["events"].Single(e => (string)e["title"] == "Outlook review");
                // Only the interval is checked, so other parts of the written rule may vary.
                Assert.Contains("INTERVAL=2", (string)fromOutlook["recurrence"]);
            }
        }

        [Fact]
        public void AnAppointmentWhoseGooglePartnerFailsToParseIsNotSentToGoogleAgain()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                Calendars.Add(folder, "Outlook review", DateTime.Today.AddDays(2).AddHours(10));
                // Direction OutlookToGoogle, so the first run should send the Outlook appointment
                // to Google.
                Calendars.Relate(run, folder, Calendars.WriteGoogleCalendar(run), CalendarSyncSource.OutlookToGoogle);
                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));
                Assert.Equal(new[] { "Outlook review" }, Calendars.GoogleTitles(run));

                // The Google copy stops parsing: its pair stands, so only Google may change yet nothing is added to it.
                var account = JObject.Parse(File.ReadAllText(run.GoogleFile));
                // Replacing the recurrence makes the Google event impossible to parse while it
                // stays in the file.
                account["calendars"][0]["events"][0]["recurrence"] = "DTSTART:broken";
                File.WriteAllText(run.GoogleFile, account.ToString());
                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));

                // Still one title, so the second run sent no new copy for the appointment already
                // paired with the broken event.
                Assert.Equal(new[] { "Outlook review" }, Calendars.GoogleTitles(run));
            }
        }
    }
}
