using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OutlookGmailSync.Core;
using Shared.Communication;
using Shared.Core;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync
{
    /// <summary>
    /// One job handed to the agent on its command line by the add-in (SyncAgentLauncher.RunProcess):
    /// <c>word --key "value" ... --db-path "Settings.db" --outlookVersion "v" --profile "name"</c>, with
    /// <c>-s</c>/<c>--silent</c> for a silent run. Results go back through the database at --db-path.
    /// </summary>
    public class AgentCommand
    {
        /// <summary>
        /// Each word the add-in sends, with the parameters it always passes besides --db-path,
        /// --outlookVersion and --profile.
        /// </summary>
        public static readonly Dictionary<string, string[]> Words = new Dictionary<string, string[]>
        {
            { "add-update-account", new string[0] },
            { "sync-contacts", new string[0] },
            { "sync-calendars", new string[0] },
            { "sync-tasks", new string[0] },
            { "fix-birthdays", new[] { "-a" } },
            { "backup-contacts", new[] { "-o", "-e" } },
            { "backup-calendar", new[] { "-o", "-e" } },
            { "backup-tasks", new[] { "-o", "-e" } },
            { "restore-contacts", new[] { "-i", "-e" } },
            { "restore-appointments", new[] { "-i", "-e" } },
            { "restore-tasks", new[] { "-i", "-e" } },
            { "generate-file-as-field", new[] { "-e" } },
            { "find-similar-appointments", new string[0] },
            { "check-duplicates-outlook-calendar", new[] { "-e" } },
            { "reset-public-events-to-default", new[] { "-c" } },
            { "request-trial-key", new[] { "-m", "-i", "-c" } },
            { "check-public-update", new[] { "-v", "-l", "-u", "-r" } },
            { "create-google-calendar", new[] { "-a", "-n" } },
            { "create-google-task-list", new[] { "-a", "-n" } },
            { "create-google-contacts-group", new[] { "-a", "-n" } },
            { "get-google-calendars", new[] { "--google-account" } },
            { "get-google-groups", new[] { "-a" } },
            { "get-google-task-lists", new[] { "-a" } },
            { "send-feedback-mail", new string[0] },
            { "delete-relation-info", new[] { "--id", "--type", "--delete-data" } },
        };

        /// <summary>The one word that runs without a settings database.</summary>
        private const string WordWithoutDatabase = "send-feedback-mail";

        /// <summary>The keys of a silent run, the only ones that may stand without a value.</summary>
        private static readonly string[] SilentKeys = { "-s", "--silent" };

        public string Word { get; private set; }

        public Dictionary<string, string> Parameters { get; private set; }

        public bool Silent { get; private set; }

        public string DbPath
        {
            get { return Get("--db-path"); }
        }

        public string Profile
        {
            get { return Get("--profile") ?? string.Empty; }
        }

        /// <summary>The settings database, opened (and brought to the newest schema) by Run.</summary>
        public SqliteProcessing.DBWrapper Database { get; private set; }

        public Settings Settings { get; private set; }

        /// <summary>The settings of the run, as the add-in would hand them to the agent.</summary>
        public SyncSettings SyncSettings { get; private set; }

        public string Get(string key)
        {
            string value;
            return Parameters.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Reads the word and its parameters. A key is followed by its value, whatever it begins with
        /// (the launcher writes every parameter as key "value"); only -s and --silent may be followed
        /// by the next key instead, and they count as given unless their value is "false".
        /// Throws ArgumentException for an unknown word or a missing parameter.
        /// </summary>
        public static AgentCommand Parse(string[] args)
        {
            var command = new AgentCommand() { Word = args[0], Parameters = new Dictionary<string, string>() };
            if (!Words.ContainsKey(command.Word))
            {
                throw new ArgumentException(string.Format("Unknown command word \"{0}\".", command.Word));
            }

            for (int i = 1; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                {
                    throw new ArgumentException(string.Format("Unexpected argument \"{0}\" after \"{1}\".", args[i], command.Word));
                }
                bool fHasValue = i + 1 < args.Length && !(SilentKeys.Contains(args[i]) && args[i + 1].StartsWith("-"));
                command.Parameters[args[i]] = fHasValue ? args[++i] : string.Empty;
            }

            command.Silent = SilentKeys.Any(k => command.Parameters.ContainsKey(k) &&
                !"false".Equals(command.Parameters[k], StringComparison.OrdinalIgnoreCase));

            // A word's own parameters may be empty (the launcher passes what it has); the database may not.
            string missing = Words[command.Word].FirstOrDefault(k => command.Get(k) == null);
            if (missing == null && command.Word != WordWithoutDatabase && string.IsNullOrEmpty(command.DbPath))
            {
                missing = "--db-path";
            }
            if (missing != null)
            {
                throw new ArgumentException(string.Format("\"{0}\" needs the parameter {1}.", command.Word, missing));
            }
            return command;
        }

        /// <summary>
        /// Runs the command line's word; the exit code is 0 when the job succeeded, 1 when it failed
        /// and 2 when the command line itself is wrong (reported on standard error).
        /// </summary>
        public static int Run(string[] args)
        {
            AgentCommand command;
            try
            {
                command = Parse(args);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }

            InternalLogger.Log(string.Format("+ Command line: {0}", command.Word));
            try
            {
                command.OpenDatabase();
                var result = AgentCommandHandlers.Run(command);
                if (result != null && result.HasError)
                {
                    Console.Error.WriteLine(result.ErrorString);
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                InternalLogger.Log(ex);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private void OpenDatabase()
        {
            if (string.IsNullOrEmpty(DbPath))
            {
                return;
            }
            Database = new SqliteProcessing.DBWrapper(DbPath);
            Settings = new Settings();
            Database.LoadObject(Settings);
            SyncSettings = Settings.ToSyncSettings(Path.GetDirectoryName(Path.GetFullPath(DbPath)), Profile);
        }
    }
}
