/*
 * Calendars holds the helpers the calendar tests share: it makes uniquely named Outlook calendar
 * folders, adds and rereads appointments, writes one Google calendar into both the account JSON
 * and the database, pairs the two with a relation, and sets the delete answer.
 * AgentCalendarWordsTests runs the calendar commands of the agent (backup and restore, similar and
 * duplicate removal, visibility reset) and checks folders and JSON afterwards.
 * CalendarSyncRulesTests checks what the sync depends on: a recurrence rule kept through Outlook
 * and back, the two one-way directions, the date filter, and when two appointments count as
 * similar.
 */
using System;
using System.IO;
using System.Linq;
using CalendarAPI;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookGmailSync.Core;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    /// <summary>Outlook calendars, Google calendars and calendar relations for the calendar tests.</summary>
    internal static class Calendars
    {
        /// <summary>
        /// A new uniquely named folder under the default calendar, so each test starts with no
        /// appointments from other tests.
        /// </summary>
        public static MAPIFolder NewOutlookCalendar()
        {
            var calendars = (MAPIFolder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            return calendars.Folders.Add("Calendar " + Guid.NewGuid().ToString("N"), OlDefaultFolders.olFolderCalendar);
        }

        /// <summary>
        /// Every appointment lasts exactly one hour, and Location is always set, to "" when no
        /// location is given.
        /// </summary>
        public static AppointmentItem Add(MAPIFolder folder, string subject, DateTime start, string location = "")
        {
            var appointment = (AppointmentItem)folder.Items.Add(OlItemType.olAppointmentItem);
            appointment.Subject = subject;
            appointment.Start = start;
            appointment.End = start.AddHours(1);
            appointment.Location = location;
            appointment.Save();
            return appointment;
        }

        /// <summary>
        /// Items are reread from the saved folder through a new Application and sorted by Subject,
        /// so indexes such as [2] used by tests follow alphabetical order.
        /// </summary>
        public static AppointmentItem[] Items(MAPIFolder folder) =>
            new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<AppointmentItem>().OrderBy(a => a.Subject).ToArray();

        public static string[] Subjects(MAPIFolder folder) => Items(folder).Select(a => a.Subject).ToArray();

        /// <summary>Writes the account's one Google calendar (UTC) with its events and stores it in the database.</summary>
        public static GoogleCalendar WriteGoogleCalendar(AgentRun run, params JObject[] events)
        {
            // The calendars array is replaced below, so any calendar already in the file is
            // dropped and the new one is always at index 0, where GoogleTitles reads.
            run.WriteGoogleContacts();
            // A unique id keeps calendars written by different tests apart.
            string id = "work-" + Guid.NewGuid().ToString("N");
            var account = JObject.Parse(File.ReadAllText(run.GoogleFile));
            account["calendars"] = new JArray(new JObject { ["id"] = id, ["title"] = "Work", ["timeZone"] = "UTC", ["accessLevel"] = "owner", ["events"] = new JArray(events) });
            File.WriteAllText(run.GoogleFile, account.ToString());
            // The stored id is the feed URL ending in the same id written to the file; the reset
            // test's unknown id uses the same prefix with no calendar behind it.
            return DbObject.Add(run.Database, new GoogleCalendar
            {
                GoogleAccountId = run.Account.DbId, Name = "Work", GoogleCalendarIdString = "https://www.google.com/calendar/feeds/default/allcalendars/full/" + id
            });
        }

        /// <summary>
        /// A single one-hour event; the start and end go into a times array, the form the sync
        /// test's own Google event uses.
        /// </summary>
        public static JObject Event(string title, DateTime start) =>
            new JObject { ["title"] = title, ["times"] = new JArray(new JObject { ["startTime"] = start, ["endTime"] = start.AddHours(1) }) };

        /// <summary>
        /// Titles come back sorted, so tests compare against an alphabetical array whatever order
        /// the sync wrote them in.
        /// </summary>
        public static string[] GoogleTitles(AgentRun run) =>
            JObject.Parse(File.ReadAllText(run.GoogleFile))["calendars"][0]["events"].Select(e => (string)e["title"]).OrderBy(t => t).ToArray();

        public static void Relate(AgentRun run, MAPIFolder folder, GoogleCalendar google, CalendarSyncSource direction)
        {
            // The Outlook calendar is stored under the profile name "Outlook" and found by its
            // EntryID.
            var outlook = DbObject.Add(run.Database, new OutlookCalendar { Name = folder.Name, OutlookCalendarIdString = folder.EntryID, OutlookProfileName = "Outlook" });
            DbObject.Add(run.Database, new GoogleOutlookCalendarRelation
            {
                GoogleAccountId = run.Account.DbId, GoogleCalendarId = google.DbId, OutlookCalendarId = outlook.DbId, IsEnabled = true, MergeDirection = direction
            });
        }

        /// <summary>Deletions asked of a silent run are carried out (the stored answer of the delete prompt).</summary>
        public static void AnswerDeletePromptYes(AgentRun run)
        {
            var settings = new Settings();
            // The settings object is filled from the run's database before the answer is set on
            // it.
            run.Database.LoadObject(settings);
            settings.DeleteAppointmentsResult = true;
        }
    }

    /// <summary>The calendar words run through the agent's command line.</summary>
    public class AgentCalendarWordsTests
    {
        /// <summary>
        /// Computed once when the class loads: 10:00 three days after the day the tests start.
        /// </summary>
        private static readonly DateTime Soon = DateTime.Today.AddDays(3).AddHours(10);

        [Fact]
        public void BackupCalendarThenRestoreAppointmentsMergesTheBackupIntoTheFolder()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                var dentist = Calendars.Add(folder, "Dentist", Soon, "Room 1");
                var gym = Calendars.Add(folder, "Gym", Soon.AddDays(1));
                // Setting the day mask makes Gym a series on Mondays and Thursdays, which the
                // restore has to bring back.
                gym.GetRecurrencePattern().DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olThursday;
                gym.Save();
                // Backups go into a folder inside the run's own folder.
                string backups = Path.Combine(run.Folder, "backups");

                Assert.Equal(0, run.Run("backup-calendar", "-o", backups, "-e", folder.EntryID));
                // The backup name is "calendars_backup_", the folder name, anything, "_", today's
                // date and ".zip"; on 4 May 2026 the date part is "04.05.2026". Single requires
                // exactly one such file.
                string backup = Directory.GetFiles(backups, "calendars_backup_" + folder.Name + "*_" + DateTime.Now.ToString("dd.MM.yyyy") + ".zip").Single();

                // After the backup, Dentist is changed and Gym is deleted, so the restore has
                // something to undo.
                dentist.Location = "Room 2";
                dentist.Save();
                gym.Delete();
                Assert.Equal(0, run.Run("restore-appointments", "-i", backup, "-e", folder.EntryID));

                var items = Calendars.Items(folder);
                Assert.Equal(new[] { "Dentist", "Gym" }, items.Select(a => a.Subject));
                // Room 1 again, so the restore put the backup's values over the later change.
                Assert.Equal("Room 1", items[0].Location);
                // Gym comes back as the same Monday and Thursday series.
                Assert.Equal(OlDaysOfWeek.olMonday | OlDaysOfWeek.olThursday, items[1].GetRecurrencePattern().DayOfWeekMask);
            }
        }

        [Fact]
        public void FindSimilarAppointmentsDeletesTheLaterOfTwoWithTheSameSubjectAndStart()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                Calendars.Add(folder, "Standup", Soon, "Room 1");
                // Two appointments share subject and start and differ only in location; the third
                // starts a day later.
                Calendars.Add(folder, "Standup", Soon, "Room 2");
                Calendars.Add(folder, "Standup", Soon.AddDays(1));
                Calendars.Relate(run, folder, Calendars.WriteGoogleCalendar(run), CalendarSyncSource.Both);
                // The stored answer stands in for the user agreeing to delete in this silent run.
                Calendars.AnswerDeletePromptYes(run);

                Assert.Equal(0, run.Run("find-similar-appointments", "-s", "True"));

                // Sorted by start: the Room 1 copy stays, the Room 2 copy is gone, and the next
                // day's Standup, with location "", is untouched.
                Assert.Equal(new[] { "Room 1", "" }, Calendars.Items(folder).OrderBy(a => a.Start).Select(a => a.Location));
            }
        }

        [Fact]
        public void CheckDuplicatesOutlookCalendarKeepsTheFirstOfEqualAppointments()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                // Two identical appointments and a third that differs only in location.
                Calendars.Add(folder, "Lunch", Soon, "Cafe");
                Calendars.Add(folder, "Lunch", Soon, "Cafe");
                Calendars.Add(folder, "Lunch", Soon, "Canteen");
                Calendars.AnswerDeletePromptYes(run);

                Assert.Equal(0, run.Run("check-duplicates-outlook-calendar", "-s", "True", "-e", folder.EntryID));

                // One Cafe copy is removed, but Canteen stays: unlike the similar check, a
                // different location keeps an appointment here.
                Assert.Equal(new[] { "Cafe", "Canteen" }, Calendars.Items(folder).Select(a => a.Location).OrderBy(l => l));
            }
        }

        [Fact]
        public void ResetPublicEventsToDefaultLeavesOtherVisibilitiesAlone()
        {
            using (var run = new AgentRun())
            {
                var party = Calendars.Event("Party", Soon);
                party["visibility"] = "public";
                var doctor = Calendars.Event("Doctor", Soon);
                doctor["visibility"] = "private";
                var calendar = Calendars.WriteGoogleCalendar(run, party, doctor);

                Assert.Equal(0, run.Run("reset-public-events-to-default", "-c", calendar.GoogleCalendarIdString));

                var events = JObject.Parse(File.ReadAllText(run.GoogleFile))["calendars"][0]["events"];
                // The public event's visibility is cleared to null, while the private one keeps
                // its value.
                Assert.Equal(new[] { null, "private" }, events.Select(e => (string)e["visibility"]));
                // A calendar id with no match in the account gives exit code 1.
                Assert.Equal(1, run.Run("reset-public-events-to-default", "-c", "https://www.google.com/calendar/feeds/default/allcalendars/full/unknown"));
            }
        }
    }

    /// <summary>The rules the calendar sync rests on.</summary>
    public class CalendarSyncRulesTests
    {
        /// <summary>A Google rule read into an Outlook series and written back gives the same rule.</summary>
        [Theory]
        [InlineData("FREQ=DAILY;INTERVAL=2;COUNT=5", OlRecurrenceType.olRecursDaily)]
        [InlineData("FREQ=WEEKLY;INTERVAL=1;BYDAY=MO,WE;COUNT=6", OlRecurrenceType.olRecursWeekly)]
        [InlineData("FREQ=MONTHLY;INTERVAL=1;BYMONTHDAY=15", OlRecurrenceType.olRecursMonthly)]
        [InlineData("FREQ=YEARLY;BYMONTH=1;BYMONTHDAY=15;INTERVAL=1", OlRecurrenceType.olRecursYearly)]
        public void RecurrenceGoesToOutlookAndBackToGoogleUnchanged(string rule, OlRecurrenceType outlookType)
        {
            // 09:00 to 10:00 UTC on 15 January 2024, a Monday, so the duration read below is 60
            // minutes.
            var google = new EventEntry { Recurrence = new Recurrence { Value = "DTSTART;TZID=UTC:20240115T090000\r\nDTEND;TZID=UTC:20240115T100000\r\nRRULE:" + rule } };
            var fromGoogle = new AppointmentRecurrence(google, TimeZoneInfo.Utc);
            Assert.Equal(outlookType, fromGoogle.RecurrenceType);
            Assert.Equal(60, fromGoogle.Duration);

            var outlook = (AppointmentItem)(object)new Application().CreateItem(OlItemType.olAppointmentItem);
            // As GeneralAppointment.Update does: the start first, then the series.
            outlook.Start = new DateTime(2024, 1, 15, 9, 0, 0);
            fromGoogle.Update(outlook, false);
            var back = new EventEntry();
            // The series is read back from the Outlook item into a new Google event, closing the
            // round trip.
            new AppointmentRecurrence(outlook).Update(back, false);

            // Only the end of the value is compared, because the DTSTART and DTEND lines before
            // RRULE need not be written the same way; the parts of each rule must appear in the
            // order the writer produces them.
            Assert.EndsWith("RRULE:" + rule, back.Recurrence.Value);
        }

        [Fact]
        public void GoogleToOutlookOnlyBringsSeriesWithoutTheirChangedInstancesAndWritesNothingToGoogle()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                Calendars.Add(folder, "Outlook only", DateTime.Today.AddDays(2).AddHours(9));
                // A weekly Monday and Wednesday series of 15 minutes, plus a moved instance tied
                // to it through originalEvent.
                var series = new JObject { ["id"] = "series", ["title"] = "Standup", ["recurrence"] = "DTSTART;TZID=UTC:20240101T090000\r\nDTEND;TZID=UTC:20240101T091500\r\nRRULE:FREQ=WEEKLY;BYDAY=MO,WE" };
                var moved = Calendars.Event("Standup moved", new DateTime(2024, 1, 3, 11, 0, 0));
                moved["originalEvent"] = "series";
                // Direction GoogleToOutlook, with a one-off lunch as well as the series.
                Calendars.Relate(run, folder, Calendars.WriteGoogleCalendar(run, series, moved, Calendars.Event("Google lunch", DateTime.Today.AddDays(2).AddHours(12))), CalendarSyncSource.GoogleToOutlook);

                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));

                // Standup arrives but Standup moved does not, since changed instances are left
                // out.
                Assert.Equal(new[] { "Google lunch", "Outlook only", "Standup" }, Calendars.Subjects(folder));
                // Index 2 is Standup, the third subject in alphabetical order.
                var pattern = Calendars.Items(folder)[2].GetRecurrencePattern();
                Assert.Equal(OlDaysOfWeek.olMonday | OlDaysOfWeek.olWednesday, pattern.DayOfWeekMask);
                // Google's events are unchanged, and Outlook only was not sent to Google.
                Assert.Equal(new[] { "Google lunch", "Standup", "Standup moved" }, Calendars.GoogleTitles(run));
            }
        }

        [Fact]
        public void OutlookToGoogleOnlySkipsAppointmentsOlderThanTheDateFilterAndWritesNothingToOutlook()
        {
            using (var run = new AgentRun())
            {
                var folder = Calendars.NewOutlookCalendar();
                Calendars.Add(folder, "Fresh", DateTime.Today.AddDays(2).AddHours(9));
                Calendars.Add(folder, "Old", DateTime.Today.AddDays(-60).AddHours(9));
                Calendars.Relate(run, folder, Calendars.WriteGoogleCalendar(run, Calendars.Event("Google only", DateTime.Today.AddDays(1).AddHours(8))), CalendarSyncSource.OutlookToGoogle);
                var settings = new Settings();
                run.Database.LoadObject(settings);
                // These are the settings a new database starts with: date filtering on, with a
                // freshness of one month.
                Assert.True(settings.FilterEventsByDate);
                Assert.Equal(EventFreshness.OneMonth, settings.EventFreshnessValue);

                Assert.Equal(0, run.Run("sync-calendars", "-s", "True"));

                // Old, 60 days back, falls outside one month and is not sent; Google only is not
                // brought to Outlook.
                Assert.Equal(new[] { "Fresh", "Google only" }, Calendars.GoogleTitles(run));
                Assert.Equal(new[] { "Fresh", "Old" }, Calendars.Subjects(folder));
            }
        }

        [Fact]
        public void AppointmentsAreSimilarWithTheSameSubjectAndStart()
        {
            var outlook = new Application();
            // The items are created but never saved; they are only wrapped for comparison.
            Func<string, DateTime, string, GeneralAppointment> appointment = (subject, start, location) =>
            {
                var item = (AppointmentItem)(object)outlook.CreateItem(OlItemType.olAppointmentItem);
                item.Subject = subject;
                item.Start = start;
                item.Location = location;
                return new GeneralAppointment(item);
            };
            var first = appointment("Review", new DateTime(2026, 5, 4, 10, 0, 0), "Room 1");

            // Similar needs only the same subject and start, so a different location still
            // matches.
            Assert.True(first.IsSimilarTo(appointment("Review", new DateTime(2026, 5, 4, 10, 0, 0), "Room 2")));
            // Equals also compares location, so the same pair is not equal.
            Assert.False(first.Equals(appointment("Review", new DateTime(2026, 5, 4, 10, 0, 0), "Room 2")));
            Assert.False(first.IsSimilarTo(appointment("Review", new DateTime(2026, 5, 4, 11, 0, 0), "Room 1")));
            Assert.False(first.IsSimilarTo(appointment("Retro", new DateTime(2026, 5, 4, 10, 0, 0), "Room 1")));
        }
    }
}
