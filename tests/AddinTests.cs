/*
 * Checks parts of the add-in and agent that run without WPF: the launcher's and agent's
 * command-line contract, the sync timer, a config update and the default licence. The first test
 * reads source files as text and matches them with regular expressions. It therefore depends on
 * the repository layout one directory above the test assembly's folder. Private members
 * (PrepareArguments and the scheduler's timer) are reached through reflection, and tests that
 * touch Outlook set OutlookFactory.Application first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Addin.Common.Core;
using Shared.Constants;
using Xunit;
using AddinSettings = Addin.Common.Configuration.Settings;

namespace Tests
{
    /// <summary>
    /// What runs of the add-in without WPF: the agent's command lines, the schedule and the licence.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// Paths are resolved from the parent of the directory that holds the test assembly.
        /// </summary>
        private static string RepositoryFile(string path) =>
            File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(AddinTests).Assembly.Location), "..", path));

        [Fact]
        public void EveryWordThatSyncManagerHandsOverHasAHandlerInTheAgent()
        {
            var sources = new[] { "004_AddinCommon/src/RalneLia/Communication/SyncManager.cs", "004_AddinCommon/src/ViewModels/GmailAccountsViewModel.cs",
                "004_AddinCommon/src/ViewModels/ChooseFoldersWizardViewModel.cs", "004_AddinCommon/src/ViewModels/AddCalendarsRelationViewModel.cs" };
            // Captures the first literal of each RunProcess( call when it is made of lowercase
            // letters and hyphens. The three sync words are added to that list by hand.
            var launched = sources.SelectMany(f => Regex.Matches(RepositoryFile(f), @"RunProcess\(\s*""([a-z-]+)""").Cast<Match>())
                .Select(m => m.Groups[1].Value).Concat(new[] { "sync-contacts", "sync-calendars", "sync-tasks" }).Distinct().ToList();
            var handled = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(AddinTests).Assembly.Location), "..", "010_OutlookGmailSync/src/OutlookGmailSync"), "AgentCommandHandlers*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"case ""([a-z-]+)"":").Cast<Match>()).Select(m => m.Groups[1].Value).ToList();

            // Three checks: there are exactly 25 words, every launched word is one of them, and
            // every word has a case label in the AgentCommandHandlers files.
            Assert.Equal(25, OutlookGmailSync.AgentCommand.Words.Count);
            Assert.Empty(launched.Except(OutlookGmailSync.AgentCommand.Words.Keys));
            Assert.Empty(OutlookGmailSync.AgentCommand.Words.Keys.Except(handled));
        }

        [Fact]
        public void TheLauncherWritesTheWordItsParametersTheDatabaseAndTheProfile()
        {
            RalneLia.Factories.Outlook.OutlookFactory.Application = new Microsoft.Office.Interop.Outlook.Application();
            var prepare = typeof(Addin.Common.Communication.SyncAgentLauncher).GetMethod("PrepareArguments", BindingFlags.NonPublic | BindingFlags.Static);
            var parameters = new System.Collections.Generic.Dictionary<string, string> { { "-s", "True" }, { "-a", "user@example.com" }, { "-n", "Work" } };

            string withSilent = (string)prepare.Invoke(null, new object[] { "create-google-calendar", parameters, null, false, false });
            // Listing -s and --silent as left out drops the -s "True" pair, as the second
            // StartsWith expects.
            string withoutSilent = (string)prepare.Invoke(null, new object[] { "create-google-calendar", parameters, new System.Collections.Generic.List<string> { "-s", "--silent" }, false, false });
            string withoutDatabase = (string)prepare.Invoke(null, new object[] { "send-feedback-mail", null, null, true, false });

            // The expected order is the word, then the parameters in dictionary order with quoted
            // values, --db-path ending in Settings.db, --outlookVersion, and --profile last.
            Assert.StartsWith("create-google-calendar -s \"True\" -a \"user@example.com\" -n \"Work\" --db-path \"", withSilent);
            Assert.Contains("Settings.db\" --outlookVersion \"" + RalneLia.Factories.Outlook.OutlookFactory.OutlookVersion + "\"", withSilent);
            Assert.EndsWith("--profile \"Outlook\"", withSilent);
            Assert.StartsWith("create-google-calendar -a \"user@example.com\" -n \"Work\" --db-path", withoutSilent);
            Assert.DoesNotContain("--db-path", withoutDatabase);
            Assert.Equal("send-feedback-mail", OutlookGmailSync.AgentCommand.Parse(Split(withoutDatabase)).Word);
            Assert.True(OutlookGmailSync.AgentCommand.Parse(Split(withSilent)).Silent);
        }

        /// <summary>
        /// Splits like a command line without escapes. A quoted run becomes one argument without
        /// its quotes; anything else splits on whitespace. For example, -n "Work" gives -n and
        /// Work.
        /// </summary>
        private static string[] Split(string arguments) =>
            Regex.Matches(arguments, @"""([^""]*)""|(\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();

        [Fact]
        public void TheScheduleRunsEveryPeriodAndStopsWhenItIsOff()
        {
            var scheduler = new SyncScheduler();
            var timer = (System.Windows.Forms.Timer)typeof(SyncScheduler).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scheduler);

            scheduler.UpdateSchedule(true, EnumSchedulePeriod.Every4Hours);
            Assert.True(timer.Enabled);
            // Every4Hours is 4 × 3600 × 1000 = 14,400,000 ms on the timer.
            Assert.Equal(4 * 3600 * 1000, timer.Interval);

            scheduler.UpdateSchedule(false, EnumSchedulePeriod.Every4Hours);
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void AConfigUpdateWithoutTheGroupCleanupValueKeepsTheCategoryCleanup()
        {
            RalneLia.Factories.Outlook.OutlookFactory.Application = new Microsoft.Office.Interop.Outlook.Application();
            AddinSettings.Instance.CleanCategories = true;

            // The update carries only ShowDeleteDialog, so CleanCategories must keep the true
            // value set above.
            new RalneLia.Communication.CallbackReciever().UpdateConfigOptions(new Shared.Communication.ConfigChangesInfo { ShowDeleteDialog = true });

            Assert.True(AddinSettings.Instance.CleanCategories);
        }

        [Fact]
        public void TheFreeEditionIsWhatTheSettingsReport()
        {
            // A new profile folder name with a GUID gives each run its own settings location, and
            // a new settings object there is expected to report the free licence.
            AddinSettings.SetCurrentProfileFolderName("tests-" + Guid.NewGuid().ToString("N"));
            var settings = new AddinSettings();

            Assert.Equal(EnumLicenseType.Free, settings.LicenseType);
            Assert.False(settings.IsLicensed);
            Assert.True(settings.IsFreeLicense);
            Assert.False(settings.IsTrialLicense || settings.IsFullLicense);
        }
    }
}
