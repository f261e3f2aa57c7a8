/*
 * Tests static helpers from the shared code: the exception aggregator, attribute-driven enum
 * lookups, Retry, the named-mutex singleton runner and the contact folder listing.
 * ExceptionAgregator holds static state, so its test depends on the order of calls. Items added
 * before Initialize are dropped, and GetComplexEventLog both builds the report and resets the
 * count and the initialized flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Shared.Constants;
using Shared.Core;
using Xunit;
using Exception = System.Exception;

namespace Tests
{
    public class SharedTests
    {
        /// <summary>
        /// The exception is thrown and caught so the inner one carries a stack trace, then it is
        /// wrapped under the same message, which gives the aggregator an outer exception with a
        /// real inner one.
        /// </summary>
        private static Exception Wrapped(string message)
        {
            try { throw new InvalidOperationException(message); }
            catch (Exception inner) { return new Exception(message, inner); }
        }

        [Fact]
        public void ExceptionAgregatorGroupsAlikeExceptionsAndResetsAfterTheReport()
        {
            ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(Wrapped("before initialize")));
            Assert.Equal(0, ExceptionAgregator.Count);

            ExceptionAgregator.Initialize();
            ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(Wrapped("first")));
            ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(Wrapped("second")));
            // A log event added without the second argument is left out of the report. Passing
            // false records it, and the input's four dots and two spaces come out as "recorded..
            // event", so the text is altered on the way in.
            ExceptionAgregator.AddLogEvent("not recorded");
            ExceptionAgregator.AddLogEvent("recorded....  event", false);
            Assert.Equal(2, ExceptionAgregator.Count);

            // The "Message #2: second" check shows that messages are numbered from 1 in the order
            // they were added.
            string report = ExceptionAgregator.GetComplexEventLog();
            Assert.Contains("Message #2: second", report);
            Assert.Contains("recorded.. event", report);
            Assert.DoesNotContain("not recorded", report);
            Assert.Equal(0, ExceptionAgregator.Count);
            Assert.False(ExceptionAgregator.Initialized);
        }

        [Fact]
        public void EnumLookupsFollowTheirAttributes()
        {
            // An unknown tag returns default(T) instead of throwing. GetTimeValue gives seconds,
            // so EveryHour yields 3600.
            Assert.Equal(EnumSchedulePeriod.EveryHour, EnumUtlity.GetEnumValueByMsoTag<EnumSchedulePeriod>("ol4gmMenuEveryHour"));
            Assert.Equal(default(EnumSchedulePeriod), EnumUtlity.GetEnumValueByMsoTag<EnumSchedulePeriod>("no-such-tag"));
            Assert.Contains("ol4gmMenuEvery24Hours", EnumUtlity.GetAllMsoTags(typeof(EnumSchedulePeriod)));
            Assert.Equal(3600, EnumSchedulePeriod.EveryHour.GetTimeValue());

            // The list is indexed by each member's int value and holds 4 texts.
            var texts = EnumUtlity.GetAllTexts<EnumConflictTypes>();
            Assert.Equal("Newest always wins", texts[(int)EnumConflictTypes.NewestAlwaysWins]);
            Assert.Equal(4, texts.Count);

            Assert.Equal("<->", CalendarSyncSource.Both.GetDirectionString());
            Assert.Equal("-", CalendarSyncSource.None.GetDirectionString());
            Assert.Equal(EnumContactsSourceTypes.Google, CalendarSyncSource.Google.ToContactsSourceType());
            Assert.Equal(EnumContactsSourceTypes.BothGmailAndOutlook, CalendarSyncSource.Both.ToContactsSourceType());
        }

        [Fact]
        public void RetryRunsUntilTheActionSucceedsOrGathersEveryFailure()
        {
            int calls = 0;
            // calls becomes 1 on the first run, which is below 2 and so throws. The second run
            // returns 2, within the 3 attempts. A count of 0 returns default(int), while a count
            // of 1 rethrows its single failure inside an AggregateException.
            Assert.Equal(2, Retry.Do(() => { if (++calls < 2) throw new TimeoutException(); return calls; }, 3));
            Assert.Equal(0, Retry.Do<int>(() => throw new TimeoutException(), 0));

            var failure = Assert.Throws<AggregateException>(() => Retry.Do(() => throw new TimeoutException(), 1));
            Assert.IsType<TimeoutException>(failure.InnerExceptions.Single());
        }

        [Fact]
        public void RunSingletonActionRunsTheActionWhenTheMutexWasAbandoned()
        {
            string name = "O4G-TEST-ABANDONED-" + Guid.NewGuid().ToString("N");
            using (var abandoned = new System.Threading.Mutex(false, name))
            {
                // The owning thread ends without releasing the mutex, which leaves it abandoned.
                var owner = new System.Threading.Thread(() => abandoned.WaitOne());
                owner.Start();
                owner.Join();

                bool ran = false;
                // Waiting on an abandoned mutex raises AbandonedMutexException in .NET. The test
                // expects RunSingletonAction to treat that as having taken the mutex, run the
                // action and return true.
                Assert.True(Shared.Managers.SynchronizationProcessesManager.RunSingletonAction(() => ran = true, name));
                Assert.True(ran);
            }
        }

        [Fact]
        public void OutlookFoldersListsTheContactFoldersOfTheProfile()
        {
            // A uniquely named contacts subfolder is added under the default Contacts folder. The
            // listing must hold both folders but not the default calendar, so it reaches nested
            // folders and filters by item type.
            Application application = new Application();
            var contacts = (MAPIFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            string name = "Friends " + Guid.NewGuid().ToString("N");
            var friends = contacts.Folders.Add(name, OlDefaultFolders.olFolderContacts);

            List<OutlookFolderInfo> folders = OutlookFolders.GetAllContactFoldersAsList(application, application.Session);

            Assert.Contains(folders, f => f.FolderId == contacts.EntryID);
            Assert.Contains(folders, f => f.FolderId == friends.EntryID);
            Assert.DoesNotContain(folders, f => f.FolderId == ((MAPIFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar)).EntryID);
        }
    }
}
