/*
 * Runs the agent's contacts words end to end through the AgentRun harness, which supplies the
 * settings database, a Google account backed by a JSON file, and new Outlook contacts folders.
 * Each test stores a relation or settings, calls a word with its arguments, and expects exit code
 * 0 for success or 1 for failure. It then reads names back from Google (GoogleNames, GoogleFile)
 * and from Outlook (OutlookNames or a fresh Application session). One test sets
 * MergeRulesManager's static rules directly instead of running a word.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookGmailSync.Managers;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    public class AgentContactsTests
    {
        /// <summary>
        /// The folder row is stored first because the relation refers to it by DbId. The relation
        /// is enabled so that SyncContacts loads it, and its conflict rule defaults to newest-wins.
        /// </summary>
        private static GoogleOutlookContactRelation Relate(AgentRun run, MAPIFolder folder, CalendarSyncSource direction,
            EnumConflictTypes conflict = EnumConflictTypes.NewestAlwaysWins)
        {
            var stored = DbObject.Add(run.Database, new OutlookContactFolder { Name = folder.Name, OutlookFolderId = folder.EntryID, OutlookFolderPath = folder.FolderPath });
            return DbObject.Add(run.Database, new GoogleOutlookContactRelation
            {
                GoogleAccountId = run.Account.DbId, OutlookFolderId = stored.DbId, IsEnabled = true, MergeDirection = direction, ConflictResolutionType = conflict
            });
        }

        [Fact]
        public void SyncContactsBringsBothSidesTogetherAndCarriesChangesAndDeletions()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Alice", "Outlook", "alice@example.com");
                var bob = AgentRun.AddContact(folder, "Bob", "Outlook", "bob@example.com");
                run.WriteGoogleContacts(("Carol", "Google", "carol@example.com"), ("Dave", "Google", "dave@example.com"));
                Relate(run, folder, CalendarSyncSource.Both);
                var settings = new Settings();
                run.Database.LoadObject(settings);
                // The silent runs below show no prompt and pass the stored answer on, so deletions
                // go through without asking.
                settings.ShowDeleteContacts = false;
                settings.DeleteContactsResult = true;

                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));
                // Names are compared in alphabetical order, and both sides must hold the union of
                // the two starting sets.
                Assert.Equal(new[] { "Alice", "Bob", "Carol", "Dave" }, run.GoogleNames);
                Assert.Equal(new[] { "Alice", "Bob", "Carol", "Dave" }, AgentRun.OutlookNames(folder));

                // Outlook keeps change times to the second: the change must come a second after the sync to be the newest.
                System.Threading.Thread.Sleep(1100);
                bob.FirstName = "Robert";
                bob.Save();
                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));
                // The rename made after the first sync is the newest change, so Google's Bob
                // becomes Robert.
                Assert.Equal(new[] { "Alice", "Carol", "Dave", "Robert" }, run.GoogleNames);

                // A fresh session reads the folder again. Deleting Alice there must remove her
                // from Google on the next run, because the stored answer allows deletions.
                new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().First(c => c.FirstName == "Alice").Delete();
                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));
                Assert.Equal(new[] { "Carol", "Dave", "Robert" }, run.GoogleNames);
                // Every progress report of these runs went through UpdateState, which adds
                // LogEvent rows.
                Assert.NotEmpty(run.Database.GetObjects<LogEvent>());
            }
        }

        [Fact]
        public void TheAnswerToTheDeletePromptIsKeptForTheNextSync()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Alice", "Outlook", "alice@example.com");
                Relate(run, folder, CalendarSyncSource.Both);
                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));
                new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().Single().Delete();
                var settings = new Settings();
                run.Database.LoadObject(settings);
                // This run passes no -s, so with ShowDeleteContacts true the prompt is shown.
                settings.ShowDeleteContacts = true;
                settings.DeleteContactsResult = true;

                // The user closes the delete prompt without deleting.
                new System.Threading.Thread(() =>
                {
                    System.Windows.Forms.Form prompt;
                    // Polls every 100 ms until a form of type DeleteItemsPrompt is open, then
                    // closes it on its own UI thread through Invoke. IsBackground lets the process
                    // end even if the prompt never appears.
                    while ((prompt = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.GetType().Name == "DeleteItemsPrompt")) == null)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    prompt.Invoke((Action)prompt.Close);
                }) { IsBackground = true }.Start();
                // Called directly with the agent's full argument list and no -s. Because the run
                // is not silent, the answer from the closed prompt is written back to the
                // settings.
                Assert.Equal(0, OutlookGmailSync.AgentCommand.Run(new[] { "sync-contacts", "--db-path", run.DatabasePath, "--outlookVersion", "11.0", "--profile", "Outlook" }));

                run.Database.LoadObject(settings);
                // Closing the prompt counts as not deleting: the stored answer turns false, and
                // Alice stays in Google.
                Assert.False(settings.DeleteContactsResult);
                Assert.Equal(new[] { "Alice" }, run.GoogleNames);
            }
        }

        [Fact]
        public void AOneWayRelationWritesOnlyItsTargetAndMatchesTheSamePerson()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Erin", "Outlook", "erin@example.com");
                AgentRun.AddContact(folder, "Frank", "Both", "frank@example.com");
                run.WriteGoogleContacts(("Gina", "Google", "gina@example.com"), ("Frank", "Both", "frank@example.com"));
                // With Google as the source, Erin stays in Outlook only and Gina is copied to
                // Outlook. Frank, who has the same name and address on both sides, is matched
                // rather than copied twice.
                Relate(run, folder, CalendarSyncSource.Google);

                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));

                Assert.Equal(new[] { "Frank", "Gina" }, run.GoogleNames);
                Assert.Equal(new[] { "Erin", "Frank", "Gina" }, AgentRun.OutlookNames(folder));
            }
        }

        [Fact]
        public void TwoGoogleGroupsWithTheSameTitleDoNotStopTheSync()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                run.WriteGoogleContacts(("Gina", "Google", "gina@example.com"), ("Hugo", "Google", "hugo@example.com"));
                // Two groups share the title Team but have different IDs, and each contact belongs
                // to one of them. The sync must still succeed and bring both contacts over.
                var account = JObject.Parse(File.ReadAllText(run.GoogleFile));
                ((JArray)account["groups"]).Add(new JObject { ["id"] = "team1", ["title"] = "Team" });
                ((JArray)account["groups"]).Add(new JObject { ["id"] = "team2", ["title"] = "Team" });
                ((JArray)account["contacts"][0]["groups"]).Add("team1");
                ((JArray)account["contacts"][1]["groups"]).Add("team2");
                File.WriteAllText(run.GoogleFile, account.ToString());
                Relate(run, folder, CalendarSyncSource.Both);

                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));

                Assert.Equal(new[] { "Gina", "Hugo" }, AgentRun.OutlookNames(folder));
            }
        }

        [Fact]
        public void AnEmailRemovedInGoogleIsClearedInOutlook()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                var frank = AgentRun.AddContact(folder, "Frank", "Both", "frank@example.com");
                frank.Email2Address = "old@example.com";
                frank.Save();
                run.WriteGoogleContacts(("Frank", "Both", "frank@example.com"));
                // Google to Outlook only: Google's single address replaces Outlook's two, so the
                // second address must end up empty, with null counting as empty.
                Relate(run, folder, CalendarSyncSource.GoogleToOutlook);

                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));

                var synced = new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().Single();
                Assert.Equal("frank@example.com", synced.Email1Address);
                Assert.Equal("", synced.Email2Address ?? "");
            }
        }

        [Fact]
        public void TheAddinsSourceChoiceSetsEveryContactsRuleThatTheSyncFollows()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Hank", "Outlook", "hank@example.com");
                run.WriteGoogleContacts(("Iris", "Google", "iris@example.com"));
                Relate(run, folder, CalendarSyncSource.Both);
                var settings = new Settings();
                run.Database.LoadObject(settings);

                // The source choice and conflict rule are changed on the loaded settings. The test
                // expects the sync to follow them: Iris is copied to Outlook and Hank is not sent
                // to Google. It also expects the relation to end up with GoogleDataAlwaysWins
                // instead of the NewestAlwaysWins it was made with.
                settings.SourceType = EnumContactsSourceTypes.GmailOnly;
                settings.ConflictType = EnumConflictTypes.ReplaceOutlook;
                Assert.Equal(0, run.Run("sync-contacts", "-s", "True"));

                Assert.Equal(new[] { "Iris" }, run.GoogleNames);
                Assert.Equal(new[] { "Hank", "Iris" }, AgentRun.OutlookNames(folder));
                Assert.Equal(EnumConflictTypes.GoogleDataAlwaysWins, run.Database.GetObjects<GoogleOutlookContactRelation>().Single().ConflictResolutionType);
            }
        }

        [Fact]
        public void TheSourceSideOrTheNewestChangeWinsAConflict()
        {
            // MergeRulesManager keeps its rules in static members. Each step below sets a rule and
            // then checks both the winner and which side may be written.
            DateTime older = new DateTime(2024, 1, 1), newer = new DateTime(2024, 2, 1);
            MergeRulesManager.SourceType = EnumContactsSourceTypes.Both;

            MergeRulesManager.ConflictResolutionType = EnumConflictTypes.GoogleDataAlwaysWins;
            // GoogleDataAlwaysWins picks the Google value even when it is a month older, and
            // Google may not be updated.
            Assert.Equal("google", MergeRulesManager.MergeObjects("google", older, "outlook", newer));
            Assert.False(MergeRulesManager.CanUpdateGoogle);

            MergeRulesManager.ConflictResolutionType = EnumConflictTypes.MyDataAlwaysWins;
            // MyDataAlwaysWins picks Outlook even when it is older, and Outlook may not be
            // updated.
            Assert.Equal("outlook", MergeRulesManager.MergeObjects("google", newer, "outlook", older));
            Assert.False(MergeRulesManager.CanUpdateOutlook);

            MergeRulesManager.ConflictResolutionType = EnumConflictTypes.NewestAlwaysWins;
            // NewestAlwaysWins picks the later date on either side and lets both sides be written.
            Assert.Equal("google", MergeRulesManager.MergeObjects("google", newer, "outlook", older));
            Assert.Equal("outlook", MergeRulesManager.MergeObjects("google", older, "outlook", newer));
            Assert.True(MergeRulesManager.CanUpdateGoogle && MergeRulesManager.CanUpdateOutlook);

            // A relation with Outlook as the source lets only Google be written.
            MergeRulesManager.InitializeByCalendarSyncSource(CalendarSyncSource.Outlook);
            Assert.True(MergeRulesManager.CanUpdateGoogle);
            Assert.False(MergeRulesManager.CanUpdateOutlook);
        }

        [Fact]
        public void BackupContactsThenRestoreContactsIntoAnEmptyFolderBringsThemBack()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Hank", "Outlook", "hank@example.com");
                AgentRun.AddContact(folder, "Ivy", "Outlook", "ivy@example.com");
                string backups = Path.Combine(run.Folder, "backups");

                // The file name follows BackupFileName's contacts_backup_<folder>_<date>.zip
                // pattern, so exactly one such zip is expected in the new directory.
                Assert.Equal(0, run.Run("backup-contacts", "-s", "True", "-o", backups, "-e", folder.EntryID));
                string backup = Directory.GetFiles(backups, "contacts_backup_*.zip").Single();

                var empty = run.NewContactsFolder();
                // Restoring into a second, empty folder must recreate both contacts.
                Assert.Equal(0, run.Run("restore-contacts", "-s", "True", "-i", backup, "-e", empty.EntryID));
                Assert.Equal(new[] { "Hank", "Ivy" }, AgentRun.OutlookNames(empty));
            }
        }

        [Fact]
        public void RestoreContactsGivesAChangedContactTheBackupsValueBack()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                var mona = AgentRun.AddContact(folder, "Mona", "Outlook", "mona@example.com");
                mona.JobTitle = "Engineer";
                mona.Save();
                string backups = Path.Combine(run.Folder, "backups");
                Assert.Equal(0, run.Run("backup-contacts", "-s", "True", "-o", backups, "-e", folder.EntryID));
                // This change, made after the backup, is what the restore must undo.
                mona.JobTitle = "Manager";
                mona.Save();

                // A restore sets no merge rules: by their default the merge's Outlook side, which the backup's card is, wins.
                Assert.Equal(0, run.Run("restore-contacts", "-s", "True", "-i", Directory.GetFiles(backups).Single(), "-e", folder.EntryID));

                var restored = new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().Single();
                Assert.Equal("Engineer", restored.JobTitle);
            }
        }

        [Fact]
        public void FixBirthdaysWritesGoogleBirthdaysInTheFormTheSyncReads()
        {
            using (var run = new AgentRun())
            {
                run.WriteGoogleContacts(("Jill", "Google", "jill@example.com"), ("Kurt", "Google", "kurt@example.com"));
                var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(run.GoogleFile));
                // One birthday is in month/day/year form and one is not a date. fix-birthdays must
                // rewrite the first as year-month-day and leave the second unchanged.
                account["contacts"][0]["birthday"] = "12/24/1980";
                account["contacts"][1]["birthday"] = "no date";
                File.WriteAllText(run.GoogleFile, account.ToString());

                Assert.Equal(0, run.Run("fix-birthdays", "-a", run.User));

                Assert.Equal(new[] { "1980-12-24", "no date" }, run.GoogleContacts.Select(c => (string)c["birthday"]));
            }
        }

        [Fact]
        public void GenerateFileAsFieldFilesContactsByLastThenFirstName()
        {
            using (var run = new AgentRun())
            {
                var folder = run.NewContactsFolder();
                AgentRun.AddContact(folder, "Liam", "Outlook", "liam@example.com");
                // A contact with no first or last name is filed under its e-mail address; a named
                // one under "Last, First". AddContact takes first name, last name and address, in
                // that order.
                AgentRun.AddContact(folder, null, null, "nameless@example.com");

                Assert.Equal(0, run.Run("generate-file-as-field", "-e", folder.EntryID));

                var fileAs = new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().Select(c => c.FileAs).OrderBy(f => f);
                Assert.Equal(new[] { "nameless@example.com", "Outlook, Liam" }, fileAs);
            }
        }

        [Fact]
        public void AccountAndGroupWordsStoreWhatTheyName()
        {
            using (var run = new AgentRun())
            {
                // A named account goes through StoreAccount, so exactly one row with that user
                // name must exist afterwards.
                string added = "new-" + run.User;
                Assert.Equal(0, run.Run("add-update-account", "--google-account", added));
                Assert.Single(run.Database.GetObjects<GoogleAccount>(conditions: new System.Collections.Generic.Dictionary<string, object> { { "username", added } }));

                // WriteGoogleContacts with no contacts still writes the Google file that the group
                // words read and write.
                run.WriteGoogleContacts();
                Assert.Equal(0, run.Run("create-google-contacts-group", "-a", run.User, "-n", "Team"));
                var groups = run.Database.GetObjects<GoogleGroup>();
                // Team is a user group, so it is writable, and the root row is named after the
                // account.
                Assert.Contains(groups, g => g.Name == "Team" && !g.IsReadOnly);
                Assert.Contains(groups, g => g.IsRoot && g.Name == run.User);
                Assert.Contains("Team", File.ReadAllText(run.GoogleFile));

                // An account not in the database makes StoreGroups return an error, which the
                // agent reports as exit code 1.
                Assert.Equal(1, run.Run("get-google-groups", "-a", "nobody@example.com"));
            }
        }

        [Fact]
        public void AddingAnAccountWithoutWpfFailsWithTheReasonLogged()
        {
            using (var run = new AgentRun())
            {
                // Without --google-account, the sign-in path fails here with exit code 1. It logs
                // a reason that names PresentationFramework and stores no account beyond the one
                // the harness made.
                Assert.Equal(1, run.Run("add-update-account"));
                Assert.Contains(run.Database.GetObjects<LogEvent>(), e => e.Message.Contains("No Google account was added") && e.Message.Contains("PresentationFramework"));
                Assert.Single(run.Database.GetObjects<GoogleAccount>());
            }
        }
    }
}
