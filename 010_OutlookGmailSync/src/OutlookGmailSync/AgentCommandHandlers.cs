/*
 * Runs one agent command. Run points CommunicationManager's static callback at a new
 * CommandLineCallback, picks a handler by the command word, and calls
 * CommunicationManager.WaitForRunningActions before returning the handler's result. Handlers read
 * accounts, relations and settings from command.Database and build GmailAccount, folder or
 * calendar objects from them. They pass those objects to a CommunicationManager operation.
 * Operations report back through the callback, which writes progress to the console and to
 * LogSession/LogEvent rows and keeps any calendars or objects returned; handlers then store those
 * calendars, accounts or groups in the database. Stored prompt answers are written back only on
 * runs that are not silent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OutlookGmailSync.Managers;
using Shared.Communication;
using Shared.Constants;
using Shared.Core;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync
{
    /// <summary>
    /// The handler of each command word: it reads what the job needs from the settings database,
    /// runs the agent's operation for it (CommunicationManager) and stores the result back.
    /// </summary>
    public static partial class AgentCommandHandlers
    {
        /// <summary>
        /// An unknown word gets a result that carries an error; it does not throw. The callback and
        /// the tray's silence are static and are set before the CommunicationManager is created, so
        /// every operation of this run reports to this command's callback.
        /// </summary>
        public static ServiceReturnObject<bool> Run(AgentCommand command)
        {
            var callback = new CommandLineCallback(command);
            CommunicationManager.CommandLineCallbacks = callback;
            Tray.Message.TrayMessageWindow.Silent = command.Silent;
            var operations = new CommunicationManager();

            ServiceReturnObject<bool> result;
            switch (command.Word)
            {
                case "sync-contacts":
                    result = SyncContacts(command, operations);
                    break;
                case "sync-calendars":
                    // A silent run never shows the appointment delete prompt. With Silent true,
                    // ShowDeleteAppointments becomes false whatever it was (true & !true = false);
                    // otherwise it keeps its value.
                    command.SyncSettings.ShowDeleteAppointments &= !command.Silent;
                    result = operations.SyncCalendars(CalendarRelations(command), command.SyncSettings, command.Silent);
                    break;
                case "get-google-calendars":
                    result = operations.GetGoogleCalendars(new List<GmailAccount> { Account(command, command.Get("--google-account")) }, command.SyncSettings, command.Silent);
                    // Stores the calendars the operation handed to the callback, for the account
                    // named by --google-account.
                    StoreCalendars(command, callback);
                    break;
                case "create-google-calendar":
                    result = operations.CreateGoogleCalendar(Account(command, command.Get("-a")), command.Get("-n"), command.SyncSettings);
                    // Result holds whatever the operation last passed to ActionResult or
                    // ReturnAccount. Only a GoogleCalendarInfo is added and stored, so null or any
                    // other object stores nothing.
                    if (callback.Result is GoogleCalendarInfo createdCalendar)
                    {
                        callback.Calendars.Add(createdCalendar);
                        StoreCalendars(command, callback);
                    }
                    break;
                case "backup-contacts":
                    result = new ServiceReturnObject<bool>();
                    // -e holds folder IDs separated by commas. Each folder gets its own backup
                    // file in the -o directory, and the run waits for running actions after each
                    // folder before starting the next.
                    foreach (var sFolderId in command.Get("-e").Split(','))
                    {
                        var folderResult = operations.BackupContacts(BackupFileName("contacts", sFolderId, command.Get("-o")), Folder(sFolderId), command.SyncSettings);
                        CommunicationManager.WaitForRunningActions();
                        // The returned result is the last failing folder's. With "a,b", if a fails
                        // and b succeeds, a's error is returned; if both fail, b's is. With no
                        // failure, the empty result created above is kept.
                        result = folderResult.HasError ? folderResult : result;
                    }
                    break;
                case "restore-contacts":
                    result = operations.RestoreContacts(command.Get("-i"), Folder(command.Get("-e")), command.SyncSettings);
                    break;
                case "delete-relation-info":
                    result = DeleteRelationInfo(command);
                    break;
                case "check-public-update":
                    result = CheckPublicUpdate(command);
                    break;
                case "request-trial-key":
                    result = operations.RequestTrialKey(command.Get("-m"), command.Get("-i"), command.Get("-c"), command.SyncSettings);
                    break;
                case "send-feedback-mail":
                    result = SendFeedbackMail(command);
                    break;
                case "fix-birthdays":
                    result = FixBirthdays(command);
                    break;
                case "generate-file-as-field":
                    result = operations.GenerateContactsFileAsField(Folder(command.Get("-e")), command.SyncSettings);
                    break;
                case "add-update-account":
                    result = AddUpdateAccount(command, operations, callback);
                    break;
                case "get-google-groups":
                    result = StoreGroups(command, command.Get("-a"), null);
                    break;
                case "create-google-contacts-group":
                    result = StoreGroups(command, command.Get("-a"), command.Get("-n"));
                    break;
                case "backup-calendar":
                    result = BackupCalendar(command, operations);
                    break;
                case "restore-appointments":
                    result = RestoreAppointments(command, operations);
                    break;
                case "find-similar-appointments":
                    result = FindSimilarAppointments(command, operations);
                    break;
                case "check-duplicates-outlook-calendar":
                    result = CheckDuplicatesOutlookCalendar(command, operations);
                    break;
                case "reset-public-events-to-default":
                    result = ResetPublicEventsToDefault(command);
                    break;
                // All five task words pass the command on to one shared handler.
                case "sync-tasks":
                case "get-google-task-lists":
                case "create-google-task-list":
                case "backup-tasks":
                case "restore-tasks":
                    result = RunTaskWord(command);
                    break;
                default:
                    result = new ServiceReturnObject<bool>();
                    // AddinTests reads the case labels of these handler files to check that every
                    // word in AgentCommand.Words has one. The switch above has 25 labels, the
                    // count that test expects.
                    result.AddError(string.Format("\"{0}\" has no handler in this agent.", command.Word));
                    break;
            }

            CommunicationManager.WaitForRunningActions();
            return result;
        }

        /// <summary>
        /// Each enabled contacts relation is synced on its own, with its own merge direction and
        /// conflict rule; the delete prompt's answers are kept in the settings.
        /// </summary>
        private static ServiceReturnObject<bool> SyncContacts(AgentCommand command, CommunicationManager operations)
        {
            // Starts with no error added. When no enabled relation has both an account and a
            // folder, nothing is synced and no error is added. A failing relation adds its error
            // and stack trace here, and the loop goes on to the next relation.
            var result = new ServiceReturnObject<bool>();
            // Relations are loaded with their associations so that GoogleAccount and
            // OutlookContactFolder are filled. A relation whose account or folder came back null
            // is skipped.
            var relations = command.Database.GetObjects<GoogleOutlookContactRelation>(conditions: new Dictionary<string, object> { { "is_enabled", 1 } }, loadAssociations: true);
            foreach (var relation in relations.Where(r => r.GoogleAccount != null && r.OutlookContactFolder != null))
            {
                // These six fields are set from the current relation before its sync, so each
                // relation runs with its own direction, conflict rule, picture, category and
                // filter choices. The rest of SyncSettings comes from the command.
                SyncSettings settings = command.SyncSettings;
                settings.SourceType = relation.MergeDirection.ToContactsSourceType();
                settings.ConflictType = relation.ConflictResolutionType;
                settings.SyncPictures = relation.IsPictureSync;
                settings.CleanCategories = relation.IsGroupCleaning;
                settings.FilterContactsByEmail = relation.IsEmailFilter;
                settings.FilterContactsByPhone = relation.IsPhoneFilter;

                var account = ContactsAccount(command, relation);

                // A silent run shows no delete prompt: it follows the answer stored last time.
                bool fShowDeleteDialog = command.Settings.ShowDeleteContacts && !command.Silent;
                // The stored answer is passed in on every run. Both flags go by ref so the
                // operation can hand back the prompt's new state and the user's answer.
                bool fDeleteDialogResult = command.Settings.DeleteContactsResult;
                var relationResult = operations.SyncContacts(new List<GmailAccount> { account }, settings, command.Silent, ref fShowDeleteDialog, ref fDeleteDialogResult);
                // Only a non-silent run writes the flags back, so the next sync follows the user's
                // last choice. TheAnswerToTheDeletePromptIsKeptForTheNextSync closes the prompt
                // and expects DeleteContactsResult to be false afterwards.
                if (!command.Silent)
                {
                    command.Settings.ShowDeleteContacts = fShowDeleteDialog;
                    command.Settings.DeleteContactsResult = fDeleteDialogResult;
                }
                if (relationResult.HasError)
                {
                    result.AddError(relationResult.ErrorString, relationResult.StackTrace);
                }
            }
            return result;
        }

        /// <summary>
        /// The relation's Google account, with the Outlook folder it is synced with.
        /// </summary>
        private static GmailAccount ContactsAccount(AgentCommand command, GoogleOutlookContactRelation relation)
        {
            // Account looks up the stored token by the relation's user name. The folder's ID, path
            // and name come from the stored OutlookContactFolder row.
            var account = Account(command, relation.GoogleAccount.UserName);
            account.Folder = new OutlookFolderInfo
            {
                FolderId = relation.OutlookContactFolder.OutlookFolderId,
                FolderPath = relation.OutlookContactFolder.OutlookFolderPath,
                Name = relation.OutlookContactFolder.Name
            };
            return account;
        }

        /// <summary>
        /// IsEnabled is set to true because CalendarRelations passes only relations loaded with
        /// is_enabled = 1. IDs, names and read-only flags are copied from both sides' stored
        /// calendars.
        /// </summary>
        private static CalendarSyncRelation ToCalendarSyncRelation(GoogleOutlookCalendarRelation r)
        {
            return new CalendarSyncRelation
            {
                IsEnabled = true,
                MergeDirection = r.MergeDirection,
                GoogleCalendar = new GoogleCalendarInfo { Id = r.GoogleCalendar.GoogleCalendarIdString, Name = r.GoogleCalendar.Name, IsReadOnly = r.GoogleCalendar.IsReadOnly },
                OutlookCalendar = new OutlookCalendarInfo { Id = r.OutlookCalendar.OutlookCalendarIdString, Name = r.OutlookCalendar.Name, IsReadOnly = r.OutlookCalendar.IsReadOnly }
            };
        }

        /// <summary>
        /// Relations are grouped by the account's user name, giving one dictionary entry and one
        /// Account lookup per account. Two relations for one account and one for another give two
        /// keys, with lists of two and one. Relations missing an account or either calendar are
        /// left out.
        /// </summary>
        private static Dictionary<GmailAccount, List<CalendarSyncRelation>> CalendarRelations(AgentCommand command)
        {
            var relations = command.Database.GetObjects<GoogleOutlookCalendarRelation>(conditions: new Dictionary<string, object> { { "is_enabled", 1 } }, loadAssociations: true);
            return relations.Where(r => r.GoogleAccount != null && r.GoogleCalendar != null && r.OutlookCalendar != null)
                .GroupBy(r => r.GoogleAccount.UserName)
                .ToDictionary(g => Account(command, g.Key), g => g.Select(ToCalendarSyncRelation).ToList());
        }

        /// <summary>
        /// The account as the database holds it (with its refresh token); an account the database
        /// doesn't hold is passed on by its name.
        /// </summary>
        private static GmailAccount Account(AgentCommand command, string sUserName)
        {
            // The user name must match exactly. When no row matches, the refresh token is the
            // empty string.
            var stored = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", sUserName } }).FirstOrDefault();
            return new GmailAccount(sUserName, string.Empty, true) { RefreshToken = stored == null ? string.Empty : stored.RefreshToken };
        }

        /// <summary>
        /// Signs the account in (Google's sign-in) and stores it with its token. Without
        /// --google-account the account is chosen on Google's sign-in page (CommunicationManager.AddNewAccount).
        /// </summary>
        private static ServiceReturnObject<bool> AddUpdateAccount(AgentCommand command, CommunicationManager operations, CommandLineCallback callback)
        {
            string sUserName = command.Get("--google-account");
            if (string.IsNullOrEmpty(sUserName))
            {
                var added = operations.AddNewAccount(command.SyncSettings);
                // AddNewAccount hands the signed-in account to the callback's ReturnAccount. Only
                // a GmailAccount found there is stored. This path returns AddNewAccount's own
                // result, not StoreAccount's.
                if (callback.Result is GmailAccount account)
                {
                    StoreAccount(command, account.Username, account.RefreshToken);
                }
                return added;
            }
            // The named account is signed in with an empty password, and the token
            // QueryClientLoginToken returns is stored as its refresh token. Once that call
            // returns, this path reports success, because StoreAccount always initializes its
            // result to true.
            var service = new Google.GData.Contacts.ContactsService("google-ContactsClient");
            service.setUserCredentials(sUserName, string.Empty);
            return StoreAccount(command, sUserName, service.QueryClientLoginToken());
        }

        /// <summary>
        /// Stores the account with its token; an account the database holds already gets the new token.
        /// </summary>
        private static ServiceReturnObject<bool> StoreAccount(AgentCommand command, string sUserName, string sToken)
        {
            var result = new ServiceReturnObject<bool>();
            var stored = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", sUserName } }).FirstOrDefault();
            if (stored == null)
            {
                DbObject.Add(command.Database, new GoogleAccount { UserName = sUserName, RefreshToken = sToken, IsVerified = true, IsNew = true });
            }
            else
            {
                stored.RefreshToken = sToken;
                stored.IsVerified = true;
            }
            result.Initialize(true);
            return result;
        }

        /// <summary>
        /// Stores the account's Google groups (after making the named one, when a name is given):
        /// the account's root, Google's system groups and the user's own groups.
        /// </summary>
        private static ServiceReturnObject<bool> StoreGroups(AgentCommand command, string sUserName, string sNewGroupName)
        {
            var result = new ServiceReturnObject<bool>();
            var account = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", sUserName } }).FirstOrDefault();
            // An unknown user name ends with an error before any Google wrapper is made. The agent
            // test expects exit code 1 for it.
            if (account == null)
            {
                result.AddError(string.Format("The account \"{0}\" is not in the database.", sUserName));
                return result;
            }
            var google = Wrappers.GmailWrapper.GetWrapper(sUserName, account.RefreshToken, command.SyncSettings);
            if (!string.IsNullOrEmpty(sNewGroupName))
            {
                // GetGroup is called with the new title and its return value is not used. The
                // agent test then expects "Team" to be stored and to be present in the Google
                // file.
                google.GetGroup(title: sNewGroupName);
            }

            // The account's groups already in the database are read once, before any insert. store
            // adds a row only when no stored row has the same root flag and Google ID, so running
            // the word again does not copy rows stored by earlier runs.
            var stored = command.Database.GetObjects<GoogleGroup>(conditions: new Dictionary<string, object> { { "google_account_id", account.DbId } });
            Action<string, string, string, bool> store = (sName, sId, sSystemGroup, fRoot) =>
            {
                if (!stored.Any(g => g.IsRoot == fRoot && g.GoogleIdString == sId))
                {
                    DbObject.Add(command.Database, new GoogleGroup { GoogleAccountId = account.DbId, Name = sName, GoogleIdString = sId, SystemGroup = sSystemGroup, IsRoot = fRoot, IsReadOnly = !string.IsNullOrEmpty(sSystemGroup) });
                }
            };
            var systemGroups = google.GetGroups(true);
            // The root row is named after the account and takes the ID of the "My Contacts" system
            // group. Without that group, the default pair's null value becomes the empty string.
            // Because it is a root row, it does not clash with the non-root row the loop below
            // writes for the same ID.
            store(sUserName, systemGroups.FirstOrDefault(g => g.Key == "My Contacts").Value ?? string.Empty, string.Empty, true);
            foreach (var group in systemGroups)
            {
                // System groups keep their key as SystemGroup, so they are stored read-only. The
                // user's own groups below get an empty SystemGroup and stay writable. For example,
                // {"My Contacts": "id1"} gives a root row (user name, id1) and a read-only row
                // ("My Contacts", id1).
                store(group.Key, group.Value, group.Key, false);
            }
            foreach (var group in google.GetGroups(false))
            {
                store(group.Key, group.Value, string.Empty, false);
            }
            result.Initialize(true);
            return result;
        }

        /// <summary>
        /// A backup is written into the chosen directory as "contacts_backup_[folder]_[date].zip".
        /// </summary>
        private static string BackupFileName(string sKind, string sFolderId, string sDirectory)
        {
            // Reads the folder's name through a new Outlook Application session, using its entry
            // ID. The directory is created before the path is returned, so -o may name a directory
            // that does not exist yet.
            var folder = new Microsoft.Office.Interop.Outlook.Application().Session.GetFolderFromID(sFolderId);
            Directory.CreateDirectory(sDirectory);
            // The date is written as two-digit day, two-digit month and four-digit year, separated
            // by dots, with leading zeros.
            return Path.Combine(sDirectory, string.Format("{0}_backup_{1}_{2:dd.MM.yyyy}.zip", sKind, OutlookFolders.GetFolderNameWithStorageName(null, folder), DateTime.Now));
        }

        /// <summary>
        /// Only the ID is set; the name and path stay unset.
        /// </summary>
        private static OutlookFolderInfo Folder(string sFolderId)
        {
            return new OutlookFolderInfo { FolderId = sFolderId };
        }

        /// <summary>
        /// The calendars that came back are stored for the account, as the add-in lists them.
        /// </summary>
        private static void StoreCalendars(AgentCommand command, CommandLineCallback callback)
        {
            // The account is named by --google-account (get-google-calendars) or, when that gives
            // null, by -a (create-google-calendar). An account not in the database stores nothing.
            var account = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", callback.Command.Get("--google-account") ?? callback.Command.Get("-a") } }).FirstOrDefault();
            if (account == null)
            {
                return;
            }
            foreach (var calendar in callback.Calendars)
            {
                // Each calendar is converted to the database project's GoogleCalendarInfo type
                // before it goes to GetOrCreate with the account.
                GoogleCalendar.GetOrCreate(command.Database, new SqliteProcessing.RestoreObjects.GoogleCalendarInfo { Id = calendar.Id, Name = calendar.Name, IsReadOnly = calendar.IsReadOnly }, account);
            }
        }

        /// <summary>
        /// Takes what the operations report: progress goes to the log the add-in shows (a log
        /// session named by the word) and to standard output; results are kept for the handler.
        /// </summary>
        private class CommandLineCallback : IStateCallback
        {
            /// <summary>
            /// Made at the first progress report and reused for the rest of the run, so a run gives
            /// one LogSession with one LogEvent per report.
            /// </summary>
            private LogSession mSession;

            public CommandLineCallback(AgentCommand command)
            {
                Command = command;
            }

            public AgentCommand Command { get; private set; }

            public List<GoogleCalendarInfo> Calendars { get; } = new List<GoogleCalendarInfo>();

            public object Result { get; private set; }

            public void UpdateState(int percent, string state)
            {
                // The percent is right-aligned in three characters: 5 and "Reading" print "  5%
                // Reading".
                Console.WriteLine("{0,3}% {1}", percent, state);
                // Without a database, only the console line is written.
                if (Command.Database == null)
                {
                    return;
                }
                if (mSession == null)
                {
                    mSession = DbObject.Add(Command.Database, new LogSession { ActionTimestamp = DateTime.Now, Action = Command.Word });
                }
                DbObject.Add(Command.Database, new LogEvent { LogSessionId = mSession.DbId, Message = state, Timestamp = DateTime.Now });
            }

            public void UpdateConfigOptions(ConfigChangesInfo info)
            {
                // A silent run shows no prompt, so it changes none of the prompts' stored answers.
                if (Command.Silent)
                {
                    return;
                }
                // A null in ConfigChangesInfo means no change: the ?? keeps the stored value.
                Command.Settings.ShowDeleteAppointments = info.ShowDeleteAppointmentsDialog ?? Command.Settings.ShowDeleteAppointments;
                Command.Settings.DeleteAppointmentsResult = info.DeleteAppointmentsDialogResult ?? Command.Settings.DeleteAppointmentsResult;
            }

            public void ReturnResult(SyncCalendarsResult result)
            {
                // Each report adds to Calendars, so calendars from several reports are stored
                // together by StoreCalendars.
                Calendars.AddRange(result.retrievedGoogleCalendars);
            }

            public void ReturnCalendars(GetCalendarsResult result)
            {
                Calendars.AddRange(result.CalendarFolders);
            }

            public void ReturnAccount(GmailAccount result)
            {
                // ReturnAccount and ActionResult share Result, so the last call wins.
                Result = result;
            }

            public void ActionResult(object result)
            {
                Result = result;
            }

            public void WorkCompleted()
            {
            }

            public void UpdateCurrentDate(string sOnlineCurDate)
            {
            }
        }
    }
}
