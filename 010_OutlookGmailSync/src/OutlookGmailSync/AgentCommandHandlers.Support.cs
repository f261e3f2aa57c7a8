/*
 * Handlers for four agent words: deleting a sync rule (and, on request, its stored item
 * relations), checking the update server, rewriting Google contact birthdays and building the
 * support mail. Each handler reads the Database, Settings and SyncSettings that AgentCommand.Run
 * opens before dispatching. Each returns a ServiceReturnObject<bool> that is initialized to true
 * on success or carries an error text when a lookup or step fails. Exceptions are not caught here;
 * Run logs them and exits with 1.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DBWrapper.Interfaces;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;
using RalneLia.Factories.Outlook;
using Shared.Communication;
using Shared.Constants;
using SqliteProcessing.DbObjects;

namespace OutlookGmailSync
{
    /// <summary>
    /// The handlers of the words that serve the licence, the updates, support and the removal of a
    /// sync rule.
    /// </summary>
    public static partial class AgentCommandHandlers
    {
        /// <summary>
        /// Removes a sync rule from the database; with --delete-data true also the relations between
        /// its items that later runs would compare against.
        /// </summary>
        private static ServiceReturnObject<bool> DeleteRelationInfo(AgentCommand command)
        {
            var result = new ServiceReturnObject<bool>();
            // A non-numeric --id makes long.Parse throw a FormatException, which Run turns into
            // exit code 1 before anything is deleted.
            long id = long.Parse(command.Get("--id"));
            // Only "true", in any letter case, removes the item relations; any other value, empty
            // included, keeps them.
            bool fDeleteData = "true".Equals(command.Get("--delete-data"), StringComparison.OrdinalIgnoreCase);
            string sFolder = command.SyncSettings.SettingsFolderPath;

            IRelationRecord relation = null;
            // The match is case-sensitive: a value such as "Contact" or any unknown type leaves
            // relation null and ends in the error below.
            switch (command.Get("--type"))
            {
                case "contact":
                    var contactRelation = command.Database.GetObjectById<GoogleOutlookContactRelation>(id);
                    // When any linked account, folder or list record is missing, the item
                    // relations are skipped and only the rule row is removed.
                    if (fDeleteData && contactRelation != null && contactRelation.GoogleAccount != null && contactRelation.OutlookContactFolder != null)
                    {
                        var contacts = AccountContactsRelations.Get(sFolder, ContactsAccount(command, contactRelation));
                        // Passing every Outlook-side key clears all stored item pairs of the rule;
                        // ToList takes a snapshot of the keys first.
                        contacts.RemoveRelationsByOutlookId(contacts.OutlookToGmail.Keys.ToList());
                    }
                    relation = contactRelation;
                    break;
                case "calendar":
                    var calendarRelation = command.Database.GetObjectById<GoogleOutlookCalendarRelation>(id);
                    if (fDeleteData && calendarRelation != null && calendarRelation.GoogleAccount != null && calendarRelation.GoogleCalendar != null && calendarRelation.OutlookCalendar != null)
                    {
                        var appointments = Managers.CalendarRelations.Get(sFolder, Account(command, calendarRelation.GoogleAccount.UserName), ToCalendarSyncRelation(calendarRelation));
                        appointments.RemoveRelationsByOutlookId(appointments.OutlookToGoogle.Keys.ToList());
                    }
                    relation = calendarRelation;
                    break;
                case "task":
                    var taskRelation = command.Database.GetObjectById<GoogleOutlookTasksRelation>(id);
                    if (fDeleteData && taskRelation != null && taskRelation.GoogleAccount != null && taskRelation.OutlookTasksFolder != null && taskRelation.GoogleTasksList != null)
                    {
                        var tasks = TaskRelations.Get(sFolder, taskRelation);
                        tasks.RemoveRelationsByOutlookId(tasks.OutlookToGoogle.Keys.ToList());
                    }
                    relation = taskRelation;
                    break;
            }

            // Reached when the id has no row of that type or the type is unknown, giving, for
            // example, "There is no task rule 7."
            if (relation == null)
            {
                result.AddError(string.Format("There is no {0} rule {1}.", command.Get("--type"), id));
                return result;
            }
            // The rule row is deleted only after its item relations, so it is still available
            // while they are being removed.
            relation.DeleteFromDB();
            result.Initialize(true);
            return result;
        }

        /// <summary>
        /// Asks the update server for its newest version (ActualVersion.xml, as the add-in's
        /// ProductUpdater reads it) and stores it where the add-in looks for it.
        /// </summary>
        private static ServiceReturnObject<bool> CheckPublicUpdate(AgentCommand command)
        {
            var result = new ServiceReturnObject<bool>();
            // A relative UpdateServerUri is resolved against the program folder, while an absolute
            // one replaces that base. The trailing slash on the fallback makes "downloads/..."
            // append to its last segment, so ".../app/" gives ".../app/downloads/...", whereas
            // ".../app" would give ".../downloads/...".
            var server = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), ConfigurationManager.AppSettings["UpdateServerUri"] ?? ProductInfo.uriProduct + "/");
            string sAnswer;
            using (var client = new WebClient())
            {
                // A failed download throws before any setting changes, and Run reports it as exit
                // code 1.
                sAnswer = client.DownloadString(new Uri(server, "downloads/ActualVersion.xml"));
            }

            // The check date is stored even when the server has nothing newer.
            command.Settings.LatestProductUpdateDate = DateTime.Now;
            // A missing root, Program_Info or Program_Version element leaves sVersion null, so no
            // version is stored.
            var programInfo = XDocument.Parse(sAnswer).Root?.Element("Program_Info");
            string sVersion = programInfo?.Element("Program_Version")?.Value;
            var checkedVersion = new Version(string.IsNullOrEmpty(command.Settings.CheckedProductVersion) ? "0.0.0.0" : command.Settings.CheckedProductVersion);
            // As in ProductUpdater: only a version newer than the last one checked is stored.
            if (sVersion != null && new Version(sVersion) > checkedVersion)
            {
                command.Settings.LatestProductVersion = sVersion;
                string sWhatsNew = programInfo.Element("Program_WhatsNew")?.Value;
                // An empty or missing what's-new text keeps the earlier one.
                if (!string.IsNullOrEmpty(sWhatsNew))
                {
                    command.Settings.LatestProductWhatsNew = sWhatsNew;
                }
            }
            result.Initialize(true);
            return result;
        }

        /// <summary>
        /// Rewrites the birthdays of the account's Google contacts in the form the sync reads and
        /// writes (Constants.ShortDateFormat), so that they reach Outlook; a birthday that is no
        /// date is left as it is.
        /// </summary>
        private static ServiceReturnObject<bool> FixBirthdays(AgentCommand command)
        {
            var result = new ServiceReturnObject<bool>();
            // The account is matched by username, and the first match is used.
            var account = command.Database.GetObjects<GoogleAccount>(conditions: new Dictionary<string, object> { { "username", command.Get("-a") } }).FirstOrDefault();
            if (account == null)
            {
                result.AddError(string.Format("The account \"{0}\" is not in the database.", command.Get("-a")));
                return result;
            }
            var google = Wrappers.GmailWrapper.GetWrapper(account.UserName, account.RefreshToken, command.SyncSettings);
            google.ActionCanceled = CommunicationManager.IsActionCanceled;
            var changed = new List<GeneralContact>();
            foreach (var contact in google.GetAllContacts().Where(c => !string.IsNullOrEmpty(c.Birthday)))
            {
                DateTime birthday;
                // The birthday is parsed with the invariant culture. Birthdays already written in
                // the short date form fail the second test and are not sent again.
                if (DateTime.TryParse(contact.Birthday, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out birthday)
                    && contact.Birthday != birthday.ToString(Managers.Constants.ShortDateFormat))
                {
                    contact.Birthday = birthday.ToString(Managers.Constants.ShortDateFormat);
                    changed.Add(contact);
                }
            }
            // Only the changed contacts go out, in one batch call, and their count is reported.
            google.BatchUpdateContacts(changed);
            CommunicationManager.CommandLineCallbacks.UpdateState(100, string.Format("{0} birthdays set", changed.Count));
            result.Initialize(true);
            return result;
        }

        /// <summary>
        /// Makes the support mail, with the logs attached, in Outlook (OutlookFactory.GenerateSupportMail).
        /// </summary>
        private static ServiceReturnObject<bool> SendFeedbackMail(AgentCommand command)
        {
            var result = new ServiceReturnObject<bool>();
            // Without --profile, the folder and the mail use the name "Default".
            string sProfile = string.IsNullOrEmpty(command.Profile) ? "Default" : command.Profile;
            // The profile's settings folder, where the add-in keeps its files and the mail's reports are put together.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Outlook", "RalneLia", sProfile));
            var errors = OutlookFactory.GenerateSupportMail(new Microsoft.Office.Interop.Outlook.Application(),
                new Dictionary<string, string> { { sProfile, string.Format("Language: {0}", command.Get("-l")) } },
                new Dictionary<string, List<string>>(), new List<string> { sProfile });
            if (errors.Count > 0)
            {
                // The error texts are joined one per line.
                result.AddError(string.Join(Environment.NewLine, errors.Select(e => e.Message)));
            }
            result.Initialize(errors.Count == 0);
            return result;
        }
    }
}
