/*
 * Runs the agent's support commands as separate processes against a fresh AgentRun settings
 * database and checks what each leaves behind: a log event, stored settings, an Outlook draft or a
 * removed relation. The tests expect exit code 0 when a command does its work and 1 when it is
 * refused or has nothing to act on.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    public class AgentSupportTests
    {
        [Fact]
        public void RequestTrialKeyIsRefusedAndTheRefusalIsLogged()
        {
            using (var run = new AgentRun())
            {
                // The trial key request is refused and exits with 1. The refusal is seen only as a
                // LogEvent in the database, and licensing still fails to verify afterwards.
                Assert.Equal(1, run.Run("request-trial-key", "-m", "me@example.com", "-i", "Me", "-c", "Company"));
                Assert.Contains(run.Database.GetObjects<LogEvent>(), e => e.Message.Contains("refused a trial key"));
                Assert.False(Shared.Core.Licensing.Verify());
            }
        }

        [Fact]
        public void CheckPublicUpdateStoresTheVersionTheUpdateServerOffers()
        {
            using (var run = new AgentRun())
            {
                // The current product version goes in with -v. The LatestProductVersion and
                // LatestProductWhatsNew stored afterwards come from the update server's answer,
                // not from the arguments.
                Assert.Equal(0, run.Run("check-public-update", "-v", ProductInfo.ProductVer, "-l", "Free", "-u", "", "-r", "1"));

                var settings = new Settings();
                run.Database.LoadObject(settings);
                Assert.Equal("5.6.6.0", settings.LatestProductVersion);
                Assert.Equal("Served by the update-server stand-in.", settings.LatestProductWhatsNew);
            }
        }

        [Fact]
        public void SendFeedbackMailLeavesTheSupportMailWithItsReportsInDrafts()
        {
            using (var run = new AgentRun())
            {
                var drafts = (MAPIFolder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                // The draft count is taken before the run so that the test can require exactly one
                // new item rather than a fixed total.
                int before = drafts.Items.Count;

                Assert.Equal(0, run.Run("send-feedback-mail", "-l", "English"));

                // Drafts is read again through a new Application after the agent process has
                // written to it, and its last item is taken as the support mail.
                var mail = new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Cast<MailItem>().Last();
                Assert.Equal(before + 1, new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Count);
                Assert.Equal("RalneLia Support Request", mail.Subject);
                Assert.Contains(mail.Attachments.Cast<Attachment>(), a => a.DisplayName == "EventAndExceptionReports.zip");
            }
        }

        [Fact]
        public void DeleteRelationInfoRemovesTheRule()
        {
            using (var run = new AgentRun())
            {
                var folder = DbObject.Add(run.Database, new OutlookContactFolder { Name = "Contacts", OutlookFolderId = "id", OutlookFolderPath = @"\\Personal Folders\Contacts" });
                var relation = DbObject.Add(run.Database, new GoogleOutlookContactRelation { GoogleAccountId = run.Account.DbId, OutlookFolderId = folder.DbId, IsEnabled = true });

                // With --delete-data True the relation row is removed from the database.
                Assert.Equal(0, run.Run("delete-relation-info", "--id", relation.DbId.ToString(), "--type", "contact", "--delete-data", "True"));

                Assert.Empty(run.Database.GetObjects<GoogleOutlookContactRelation>());
                // A second call with the id that is now gone exits with 1.
                Assert.Equal(1, run.Run("delete-relation-info", "--id", relation.DbId.ToString(), "--type", "contact", "--delete-data", "False"));
            }
        }
    }
}
