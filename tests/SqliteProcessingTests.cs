/*
 * Exercises the SQLite settings store through DBWrapper. xUnit builds a new instance per test, so
 * each test works on its own database file in a temp folder that Dispose removes. The tests cover
 * the schema built on a new file, the upgrade of a file left at step 20, property changes on
 * DbObject instances written straight to the database, a write made while the named write mutex is
 * held elsewhere, null bool columns, hash relations and the conversion to sync settings. The
 * expected upgrade steps are read through reflection from DBWrapper's private dbUpdateQueries
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Shared.Constants;
using SqliteProcessing.DbObjects;
using Xunit;

namespace Tests
{
    public class SqliteProcessingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sqlite-tests-" + Guid.NewGuid().ToString("N"));

        public SqliteProcessingTests() { Directory.CreateDirectory(folder); }

        /// <summary>
        /// An IOException during cleanup is ignored, so the folder stays behind rather than failing
        /// the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        /// <summary>
        /// If the private field is renamed, GetField returns null and the test fails with a
        /// NullReferenceException instead of an assertion message.
        /// </summary>
        private static List<string> SchemaQueries(SqliteProcessing.DBWrapper wrapper) =>
            (List<string>)typeof(SqliteProcessing.DBWrapper).GetField("dbUpdateQueries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);

        /// <summary>
        /// Each CREATE TABLE, with or without IF NOT EXISTS, gives its name in lower case. "CREATE
        /// TABLE IF NOT EXISTS GoogleAccounts" yields "googleaccounts". Names starting with tmp or
        /// new, or ending with _old, are left out of the expected set.
        /// </summary>
        private static IEnumerable<string> SchemaTables(IEnumerable<string> queries) =>
            queries.SelectMany(q => Regex.Matches(q, @"CREATE TABLE (?:IF NOT EXISTS )?(\w+)", RegexOptions.IgnoreCase).Cast<Match>())
                .Select(m => m.Groups[1].Value.ToLowerInvariant()).Where(t => !t.StartsWith("tmp") && !t.EndsWith("_old") && !t.StartsWith("new")).Distinct();

        /// <summary>
        /// Names are lowercased to match the regex output, because SQLite keeps table names in the
        /// case they were declared.
        /// </summary>
        private static List<string> Tables(SqliteProcessing.DBWrapper wrapper) =>
            wrapper.GetDataTable("SELECT name FROM sqlite_master WHERE type='table'").Rows.Cast<System.Data.DataRow>()
                .Select(r => r[0].ToString().ToLowerInvariant()).ToList();

        [Fact]
        public void NewDatabaseRunsEveryUpgradeStepAndHoldsEveryTable()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            var queries = SchemaQueries(wrapper);

            // The version equals the step count, so each query counts as one version. Except only
            // checks that the expected tables exist, so extra tables pass, and a new database is
            // expected to hold exactly one Settings row.
            Assert.Equal(queries.Count, wrapper.GetDBCurrentVersion());
            Assert.Empty(SchemaTables(queries).Except(Tables(wrapper)));
            Assert.Equal(1, wrapper.GetCount<Settings>());
        }

        [Fact]
        public void DatabaseLeftAtAnEarlyVersionIsUpgraded()
        {
            string path = Path.Combine(folder, "Settings.db");
            var fresh = new SqliteProcessing.DBWrapper(Path.Combine(folder, "fresh.db"));
            var queries = SchemaQueries(fresh);

            // Lay down only the first 20 steps, as an old release would have left the file.
            using (var cnn = new System.Data.SQLite.SQLiteConnection("Data Source=" + path))
            {
                cnn.Open();
                // The loop runs steps 0 to 19 and then sets the version to 20 by hand. This relies
                // on the info table and its dbversion column being created within those first 20
                // steps.
                for (int i = 0; i < 20; i++)
                {
                    using (var cmd = cnn.CreateCommand()) { cmd.CommandText = queries[i]; cmd.ExecuteNonQuery(); }
                }
                using (var cmd = cnn.CreateCommand()) { cmd.CommandText = "UPDATE info SET dbversion = 20;"; cmd.ExecuteNonQuery(); }
            }

            // Opening the file is expected to run steps 20 onward, bringing it to the same version
            // and table set as the fresh database.
            var upgraded = new SqliteProcessing.DBWrapper(path);

            Assert.Equal(queries.Count, upgraded.GetDBCurrentVersion());
            Assert.Equal(Tables(fresh).OrderBy(t => t), Tables(upgraded).OrderBy(t => t));
        }

        [Fact]
        public void DbObjectChangesAreWrittenThroughAndReload()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            // Add returns the stored object with its DbId set. Setters that follow write through
            // to the database with no save call, as the reads through the wrapper show.
            var account = DbObject.Add(wrapper, new GoogleAccount { UserName = "first@example.com" });
            var relation = DbObject.Add(wrapper, new GoogleOutlookContactRelation { GoogleAccountId = account.DbId });

            account.UserName = "second@example.com";
            relation.MergeDirection = CalendarSyncSource.Google;
            relation.ConflictResolutionType = EnumConflictTypes.MyDataAlwaysWins;

            Assert.Equal("second@example.com", wrapper.GetObjectById<GoogleAccount>(account.DbId).UserName);
            var reloaded = wrapper.GetObjects<GoogleOutlookContactRelation>(new List<long> { relation.DbId }).Single();
            Assert.Equal(CalendarSyncSource.Google, reloaded.MergeDirection);
            Assert.Equal(EnumConflictTypes.MyDataAlwaysWins, reloaded.ConflictResolutionType);

            account.Delete();
            Assert.Equal(0, wrapper.GetCount<GoogleAccount>());
        }

        [Fact]
        public void WriteMadeWhileAnotherThreadBrieflyHoldsTheWriteMutexIsNotLost()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            var account = DbObject.Add(wrapper, new GoogleAccount { UserName = "first@example.com" });
            var held = new System.Threading.ManualResetEventSlim();
            var holder = new System.Threading.Thread(() =>
            {
                // The holder takes the same global mutex name that DBWrapper writes are expected
                // to use, and keeps it for 300 ms. held.Wait makes the following setter run while
                // that mutex is held, and the final read checks that the write waited rather than
                // being dropped.
                using (var mutex = new System.Threading.Mutex(false, "Global\\O4G-SQLITE-{22E95FDB-05B8-42F7-97EF-7BEFA3F727D6}"))
                {
                    mutex.WaitOne();
                    held.Set();
                    System.Threading.Thread.Sleep(300);
                    mutex.ReleaseMutex();
                }
            });
            holder.Start();
            held.Wait();

            account.UserName = "second@example.com";
            holder.Join();

            Assert.Equal("second@example.com", wrapper.GetObjectById<GoogleAccount>(account.DbId).UserName);
        }

        [Fact]
        public void NullInABoolColumnReadsAsFalse()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            // Only username is given, so the bool columns receive no value from this insert, yet
            // reading them must produce false.
            wrapper.ExecuteNonQuery("INSERT INTO GoogleAccounts(username) VALUES('legacy@example.com');");

            var account = wrapper.GetObjects<GoogleAccount>().Single();

            Assert.Equal("legacy@example.com", account.UserName);
            Assert.False(account.IsLiteRules);
            Assert.False(account.IsVerified);
        }

        [Fact]
        public void HashRelationsAreStoredUnderTheirStorageKey()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            // GetOrInsertByKey returns the storage row for the key, inserting one if needed.
            // GetByKey later finds the same DbId, and the condition dictionary filters by the
            // storage_key column.
            var storage = HashStorageInfo.GetOrInsertByKey(wrapper, "contacts-key", "source");
            var relation = DbObject.Add(wrapper, new HashStringRelation { StorageKey = storage.DbId, ItemId = "a", Value = "hash" });

            relation.ItemId = "b";

            Assert.Equal(storage.DbId, HashStorageInfo.GetByKey(wrapper, "contacts-key").DbId);
            Assert.Equal("b", wrapper.GetObjects<HashStringRelation>(conditions: new Dictionary<string, object> { { "storage_key", storage.DbId } }).Single().ItemId);
        }

        [Fact]
        public void FreeEditionTurnsCalendarsAndCategoriesOff()
        {
            var wrapper = new SqliteProcessing.DBWrapper(Path.Combine(folder, "Settings.db"));
            // The new Settings is filled from the row seeded when the database was created.
            // Setting SyncCategories to true shows that the unlicensed conversion forces it off
            // regardless of the stored value.
            var settings = new Settings();
            wrapper.LoadObject(settings);
            settings.SyncCategories = true;

            var syncSettings = settings.ToSyncSettings(folder, "Outlook");

            Assert.False(syncSettings.IsLicensed);
            Assert.False(syncSettings.SyncCalendars);
            Assert.False(syncSettings.SyncCategories);
            Assert.False(syncSettings.IsTrial);
        }
    }
}
