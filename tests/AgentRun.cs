using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using SqliteProcessing.DbObjects;

namespace Tests
{
    /// <summary>
    /// A settings database with one Google account, and the agent run on it as SyncAgentLauncher
    /// runs it. The Outlook and Google stand-in stores are the ones tests/run names
    /// (OUTLOOK_STANDIN_DIR, GOOGLE_STANDIN_DIR), shared with the agent process.
    /// </summary>
    public class AgentRun : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        public readonly string User = Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        public readonly SqliteProcessing.DBWrapper Database;
        public readonly GoogleAccount Account;

        public AgentRun()
        {
            Directory.CreateDirectory(Folder);
            Database = new SqliteProcessing.DBWrapper(DatabasePath);
            Account = DbObject.Add(Database, new GoogleAccount { UserName = User, RefreshToken = "token" });
        }

        public string DatabasePath => Path.Combine(Folder, "Settings.db");

        public string GoogleFile => Path.Combine(Environment.GetEnvironmentVariable("GOOGLE_STANDIN_DIR"), User + ".json");

        public void Dispose() { try { Directory.Delete(Folder, true); } catch (IOException) { } }

        /// <summary>A new Outlook contacts folder under the default one.</summary>
        public MAPIFolder NewContactsFolder()
        {
            var contacts = (MAPIFolder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            return contacts.Folders.Add("Contacts " + Guid.NewGuid().ToString("N"), OlDefaultFolders.olFolderContacts);
        }

        public static ContactItem AddContact(MAPIFolder folder, string first, string last, string email)
        {
            var contact = (ContactItem)folder.Items.Add(OlItemType.olContactItem);
            contact.FirstName = first;
            contact.LastName = last;
            contact.Email1Address = email;
            contact.Save();
            return contact;
        }

        /// <summary>Writes the account's Google contacts by hand, as the store reads them.</summary>
        public void WriteGoogleContacts(params (string First, string Last, string Email)[] contacts)
        {
            var account = new JObject
            {
                ["user"] = User,
                ["groups"] = new JArray(new JObject { ["id"] = "contacts", ["title"] = "System Group: My Contacts", ["systemGroup"] = "Contacts" }),
                ["contacts"] = new JArray(contacts.Select(c => new JObject
                {
                    ["name"] = new JObject { ["givenName"] = c.First, ["familyName"] = c.Last, ["fullName"] = c.First + " " + c.Last },
                    ["emails"] = new JArray(new JObject { ["address"] = c.Email, ["rel"] = "http://schemas.google.com/g/2005#home" }),
                    ["groups"] = new JArray("contacts")
                }))
            };
            Directory.CreateDirectory(Path.GetDirectoryName(GoogleFile));
            File.WriteAllText(GoogleFile, account.ToString());
        }

        /// <summary>A new Outlook tasks folder under the default one.</summary>
        public MAPIFolder NewTasksFolder()
        {
            var tasks = (MAPIFolder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
            return tasks.Folders.Add("Tasks " + Guid.NewGuid().ToString("N"), OlDefaultFolders.olFolderTasks);
        }

        public static TaskItem AddTask(MAPIFolder folder, string subject, DateTime? due = null)
        {
            var task = (TaskItem)folder.Items.Add(OlItemType.olTaskItem);
            task.Subject = subject;
            task.DueDate = due ?? new DateTime(4501, 1, 1);
            task.Save();
            return task;
        }

        public static TaskItem[] OutlookTasks(MAPIFolder folder) =>
            new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<TaskItem>().OrderBy(t => t.Subject).ToArray();

        /// <summary>
        /// Writes the account's Google task list "list" with the tasks given, as the store reads them, and stores it
        /// with an enabled tasks relation between it and the Outlook folder.
        /// </summary>
        public void RelateTasks(MAPIFolder folder, Shared.Constants.CalendarSyncSource direction, params JObject[] googleTasks)
        {
            WriteGoogleContacts();
            var account = JObject.Parse(File.ReadAllText(GoogleFile));
            account["taskLists"] = new JArray(new JObject { ["id"] = "list", ["title"] = "Google", ["tasks"] = new JArray(googleTasks) });
            File.WriteAllText(GoogleFile, account.ToString());
            var list = DbObject.Add(Database, new GoogleTasksList { GoogleAccountId = Account.DbId, Name = "Google", GoogleTasksListIdString = "list", IsReadOnly = false });
            var tasksFolder = DbObject.Add(Database, new OutlookTasksFolder { Name = folder.Name, OutlookFolderId = folder.EntryID });
            DbObject.Add(Database, new GoogleOutlookTasksRelation
            {
                GoogleAccountId = Account.DbId, GoogleTasksListId = list.DbId, OutlookTasksFolderId = tasksFolder.DbId, IsEnabled = true, MergeDirection = direction
            });
        }

        /// <summary>The tasks of the account's first Google task list.</summary>
        public JArray GoogleTasks => (JArray)JObject.Parse(File.ReadAllText(GoogleFile))["taskLists"][0]["tasks"] ?? new JArray();

        /// <summary>Changes the account's Google tasks by hand, as the store reads them.</summary>
        public void ChangeGoogleTasks(Action<JArray> change)
        {
            var account = JObject.Parse(File.ReadAllText(GoogleFile));
            var tasks = (JArray)account["taskLists"][0]["tasks"] ?? new JArray();
            change(tasks);
            account["taskLists"][0]["tasks"] = tasks;
            File.WriteAllText(GoogleFile, account.ToString());
        }

        public JArray GoogleContacts => (JArray)JObject.Parse(File.ReadAllText(GoogleFile))["contacts"];

        public string[] GoogleNames => GoogleContacts.Where(c => c["deleted"] == null).Select(c => (string)c["name"]["givenName"]).OrderBy(n => n).ToArray();

        public static string[] OutlookNames(MAPIFolder folder) =>
            new Application().Session.GetFolderFromID(folder.EntryID).Items.Cast<ContactItem>().Select(c => c.FirstName).OrderBy(n => n).ToArray();

        /// <summary>Runs the agent with the word, its parameters and the ones the launcher adds.</summary>
        public int Run(string word, params string[] parameters)
        {
            var arguments = new[] { word }.Concat(parameters).Concat(new[] { "--db-path", DatabasePath, "--outlookVersion", "11.0", "--profile", "Outlook" });
            var start = new ProcessStartInfo("mono", "OutlookGmailSync.x64.exe " + string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(AgentRun).Assembly.Location),
                UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                process.WaitForExit(120000);
                return process.ExitCode;
            }
        }
    }
}
