/*
 * Drives the agent's task commands end to end. Each test builds an Outlook tasks folder and a
 * Google account file through AgentRun, runs the agent as a separate process, and then reads both
 * sides back. Titles and AgentRun.OutlookTasks sort by name, so comparisons do not depend on the
 * order either store keeps. RelateTasks stores the relation with a merge direction, and that
 * direction decides which side the sync may write.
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
    public class AgentTasksTests
    {
        /// <summary>
        /// Builds a Google task in the form the store reads, and marks any due date as UTC before
        /// it goes into the JSON.
        /// </summary>
        private static JObject GoogleTask(string title, DateTime? due = null) =>
            due == null ? new JObject { ["title"] = title } : new JObject { ["title"] = title, ["due"] = DateTime.SpecifyKind(due.Value, DateTimeKind.Utc) };

        /// <summary>
        /// Sorted titles, so the comparison ignores the order the Google file keeps.
        /// </summary>
        private static string[] Titles(JArray tasks) => tasks.Select(t => (string)t["title"]).OrderBy(t => t).ToArray();

        [Fact]
        public void CreateAndGetGoogleTaskListsStoreTheAccountsLists()
        {
            using (var run = new AgentRun())
            {
                run.WriteGoogleContacts();
                // The created list appears both in the account file and as a GoogleTasksList row
                // that belongs to the account and is not read-only.
                Assert.Equal(0, run.Run("create-google-task-list", "-a", run.User, "-n", "Errands", "-s", "True"));
                Assert.Equal("Errands", (string)JObject.Parse(File.ReadAllText(run.GoogleFile))["taskLists"].Single()["title"]);
                var created = run.Database.GetObjects<GoogleTasksList>().Single();
                Assert.Equal(run.Account.DbId, created.GoogleAccountId);
                Assert.False(created.IsReadOnly);

                // A list made in Google and a renamed one are stored by the next listing.
                var account = JObject.Parse(File.ReadAllText(run.GoogleFile));
                // The first list is renamed and a "work" list is added directly in the file, as
                // changes made on Google's side. The next listing must update the existing row by
                // its id rather than add a third one.
                account["taskLists"][0]["title"] = "Shopping";
                ((JArray)account["taskLists"]).Add(new JObject { ["id"] = "work", ["title"] = "Work" });
                File.WriteAllText(run.GoogleFile, account.ToString());
                Assert.Equal(0, run.Run("get-google-task-lists", "-a", run.User));

                var lists = run.Database.GetObjects<GoogleTasksList>().OrderBy(l => l.Name).ToList();
                Assert.Equal(new[] { "Shopping", "Work" }, lists.Select(l => l.Name));
                Assert.Equal(new[] { created.GoogleTasksListIdString, "work" }, lists.Select(l => l.GoogleTasksListIdString));
            }
        }

        [Fact]
        public void SyncTasksCopiesBothSidesAndCarriesDueDatesAndCompletion()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewTasksFolder();
                AgentRun.AddTask(folder, "Outlook call");
                AgentRun.AddTask(folder, "Outlook report", DateTime.Today.AddDays(3));
                // The direction is Both: two Outlook tasks, one of them without a due date, and
                // one Google task due in five days.
                run.RelateTasks(folder, CalendarSyncSource.Both, GoogleTask("Google shopping", DateTime.Today.AddDays(5)));

                Assert.Equal(0, run.Run("sync-tasks", "-s", "True"));

                var all = new[] { "Google shopping", "Outlook call", "Outlook report" };
                Assert.Equal(all, AgentRun.OutlookTasks(folder).Select(t => t.Subject));
                Assert.Equal(all, Titles(run.GoogleTasks));
                // After sorting, index 0 is "Google shopping", so its Outlook due date must equal
                // the Google one.
                Assert.Equal(DateTime.Today.AddDays(5), AgentRun.OutlookTasks(folder)[0].DueDate);
                Assert.Equal(DateTime.Today.AddDays(3), (DateTime)run.GoogleTasks.Single(t => (string)t["title"] == "Outlook report")["due"]);

                // Completed in Outlook (which keeps change times to the second, so a second later than
                // the sync wrote Google): completed in Google on the next run.
                System.Threading.Thread.Sleep(1100);
                // After sorting, index 1 is "Outlook call".
                var call = AgentRun.OutlookTasks(folder)[1];
                call.Status = OlTaskStatus.olTaskComplete;
                call.Save();
                // Completed in Google (changed after the Outlook task): completed in Outlook.
                run.ChangeGoogleTasks(tasks =>
                {
                    var report = tasks.Single(t => (string)t["title"] == "Outlook report");
                    report["status"] = "completed";
                    report["completed"] = DateTime.UtcNow;
                    // Setting updated a minute ahead makes Google's change clearly newer than the
                    // Outlook task's.
                    report["updated"] = DateTime.UtcNow.AddMinutes(1);
                });
                Assert.Equal(0, run.Run("sync-tasks", "-s", "True"));

                Assert.Equal("completed", (string)run.GoogleTasks.Single(t => (string)t["title"] == "Outlook call")["status"]);
                // In sorted order (Google shopping, Outlook call, Outlook report) only the first
                // stays incomplete. The count of three on Google shows that the second run made no
                // copies.
                Assert.Equal(new[] { false, true, true }, AgentRun.OutlookTasks(folder).Select(t => t.Status == OlTaskStatus.olTaskComplete));
                Assert.Equal(3, run.GoogleTasks.Count);
            }
        }

        /// <summary>
        /// OutlookToGoogle copies the Outlook task to Google but leaves Outlook with only its own
        /// task, and GoogleToOutlook does the reverse. The side that may not be written keeps just
        /// its starting task.
        /// </summary>
        [Theory]
        [InlineData(CalendarSyncSource.OutlookToGoogle, new[] { "Outlook" }, new[] { "Google", "Outlook" })]
        [InlineData(CalendarSyncSource.GoogleToOutlook, new[] { "Google", "Outlook" }, new[] { "Google" })]
        public void SyncTasksWritesOnlyTheSideTheDirectionAllows(CalendarSyncSource direction, string[] outlook, string[] google)
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewTasksFolder();
                AgentRun.AddTask(folder, "Outlook");
                run.RelateTasks(folder, direction, GoogleTask("Google"));

                Assert.Equal(0, run.Run("sync-tasks", "-s", "True"));

                Assert.Equal(outlook, AgentRun.OutlookTasks(folder).Select(t => t.Subject));
                Assert.Equal(google, Titles(run.GoogleTasks));
            }
        }

        [Fact]
        public void DuplicatesAndATaskDeletedOnOneSideAreDeleted()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewTasksFolder();
                AgentRun.AddTask(folder, "Outlook");
                AgentRun.AddTask(folder, "Outlook");
                run.RelateTasks(folder, CalendarSyncSource.Both, GoogleTask("Google"));
                var settings = new Settings();
                run.Database.LoadObject(settings);
                settings.DeleteTasksResult = true;
                settings.CheckTasksOnDuplicates = true;
                Assert.Equal(0, run.Run("sync-tasks", "-s", "True"));
                // After the first run each side holds one task per title. The second "Outlook"
                // task is gone, and each side has received the other's task.
                Assert.Equal(new[] { "Google", "Outlook" }, AgentRun.OutlookTasks(folder).Select(t => t.Subject));
                Assert.Equal(new[] { "Google", "Outlook" }, Titles(run.GoogleTasks));

                // "Outlook" is deleted in Outlook and "Google" is deleted in Google. The next sync
                // carries each deletion to the other side, which leaves both sides empty.
                AgentRun.OutlookTasks(folder).Single(t => t.Subject == "Outlook").Delete();
                run.ChangeGoogleTasks(tasks => tasks.Single(t => (string)t["title"] == "Google").Remove());
                Assert.Equal(0, run.Run("sync-tasks", "-s", "True"));

                Assert.Empty(AgentRun.OutlookTasks(folder));
                Assert.Empty(run.GoogleTasks);
            }
        }

        [Fact]
        public void BackupTasksThenRestoreTasksIntoAnEmptyFolderBringsThemBack()
        {
            using (var run = new AgentRun())
            {
                // One task has a due date and the other is completed, so the backup must carry
                // both fields.
                var folder = run.NewTasksFolder();
                AgentRun.AddTask(folder, "Pay bills", DateTime.Today.AddDays(2));
                var done = AgentRun.AddTask(folder, "Call mum");
                done.Status = OlTaskStatus.olTaskComplete;
                done.Save();

                string backups = Path.Combine(run.Folder, "backups");
                // -o names the output folder, and -e names the EntryID of the folder to back up.
                Assert.Equal(0, run.Run("backup-tasks", "-s", "True", "-o", backups, "-e", folder.EntryID));
                // Exactly one zip is expected, and its name holds today's date in dd.MM.yyyy form.
                string backup = Directory.GetFiles(backups, "tasks_backup_*.zip").Single();
                Assert.Contains(DateTime.Now.ToString("dd.MM.yyyy"), backup);

                var empty = run.NewTasksFolder();
                // The backup is restored with -i into a new empty folder, so every task found
                // there came from the file.
                Assert.Equal(0, run.Run("restore-tasks", "-s", "True", "-i", backup, "-e", empty.EntryID));

                var restored = AgentRun.OutlookTasks(empty);
                Assert.Equal(new[] { "Call mum", "Pay bills" }, restored.Select(t => t.Subject));
                // Sorted, "Call mum" comes first and keeps its completed status, and "Pay bills"
                // keeps its due date.
                Assert.Equal(OlTaskStatus.olTaskComplete, restored[0].Status);
                Assert.Equal(DateTime.Today.AddDays(2), restored[1].DueDate);
            }
        }
    }
}
