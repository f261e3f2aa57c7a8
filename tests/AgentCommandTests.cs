/*
 * Checks AgentCommand from the command line's side. Parse takes the first argument as the command
 * word and reads the rest as key and value pairs, and Run rejects bad input with exit code 2 and a
 * message on standard error. The last test runs the agent as a separate process through AgentRun,
 * so parsing is checked by what reaches the database.
 */
using System;
using System.IO;
using System.Linq;
using OutlookGmailSync;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    public class AgentCommandTests
    {
        [Fact]
        public void TheWordAndItsParametersAreReadAsTheLauncherWritesThem()
        {
            // The arguments end with the launcher's own --db-path, --outlookVersion and --profile,
            // and the empty profile value is still read as the value of --profile.
            var command = AgentCommand.Parse(new[] { "create-google-calendar", "-a", "user@example.com", "-n", "Work", "-s", "True",
                "--db-path", @"C:\Users\me\Settings.db", "--outlookVersion", "11.0", "--profile", "" });

            Assert.Equal("create-google-calendar", command.Word);
            Assert.Equal("user@example.com", command.Get("-a"));
            Assert.Equal("Work", command.Get("-n"));
            Assert.Equal(@"C:\Users\me\Settings.db", command.DbPath);
            Assert.Equal(string.Empty, command.Profile);
            Assert.True(command.Silent);

            // Silent follows the -s value, so "False" gives false, while the bare --silent flag
            // with no value after it gives true.
            Assert.False(AgentCommand.Parse(new[] { "sync-contacts", "-s", "False", "--db-path", "db" }).Silent);
            Assert.True(AgentCommand.Parse(new[] { "sync-contacts", "--silent", "--db-path", "db" }).Silent);
            // Without --db-path, DbPath is null, not an empty string.
            Assert.Null(AgentCommand.Parse(new[] { "send-feedback-mail", "-l", "English" }).DbPath);
        }

        [Fact]
        public void AnUnknownWordOrAMissingParameterIsReportedWithExitCodeTwo()
        {
            var error = new StringWriter();
            TextWriter standardError = Console.Error;
            // Standard error goes into a StringWriter so the messages can be checked, and the
            // finally block puts it back even when an assertion fails.
            Console.SetError(error);
            try
            {
                Assert.Equal(2, AgentCommand.Run(new[] { "no-such-word" }));
                // get-google-groups has --db-path but lacks -a, and sync-contacts has -s but lacks
                // --db-path, so each fails on a different missing parameter.
                Assert.Equal(2, AgentCommand.Run(new[] { "get-google-groups", "--db-path", "db" }));
                Assert.Equal(2, AgentCommand.Run(new[] { "sync-contacts", "-s", "True" }));
            }
            finally
            {
                Console.SetError(standardError);
            }

            Assert.Contains("Unknown command word \"no-such-word\"", error.ToString());
            Assert.Contains("\"get-google-groups\" needs the parameter -a", error.ToString());
            Assert.Contains("\"sync-contacts\" needs the parameter --db-path", error.ToString());
        }

        [Fact]
        public void AValueThatBeginsWithADashIsStillTheValueOfItsKey()
        {
            using (var run = new AgentRun())
            {
                run.WriteGoogleContacts();
                // "-Urgent" follows -n, so it is taken as the name, not as a new key.
                // WriteGoogleContacts runs first so that the account file exists.
                Assert.Equal(0, run.Run("create-google-task-list", "-a", run.User, "-n", "-Urgent"));
                Assert.Equal("-Urgent", run.Database.GetObjects<GoogleTasksList>().Single().Name);
            }
        }
    }
}
