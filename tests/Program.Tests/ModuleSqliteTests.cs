/*
 * Checks the module's SQLite helpers against real database files. The Instance helpers share one
 * database under the application's base folder, so each test keys its rows by a GUID or by a path
 * inside its own temporary folder and only looks for those rows, never at totals. The class
 * fixture notes whether iCloudCommondbs existed before the tests and removes it afterwards only if
 * it did not. Every test is a SqliteFact, so none of them runs off x64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The module's SQLite helpers (backup history, config, attachment cache, downloaded-file info).
    /// The attachment cache takes a database path, so it gets a temporary one; the others always
    /// open their fixed database under the base folder's iCloudCommondbs, which the fixture removes
    /// again when it created it.
    /// </summary>
    public class ModuleSqliteTests : IDisposable, IClassFixture<ModuleSqliteTests.CommonDbFolder>
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ModuleSqliteTests_" + Guid.NewGuid().ToString("N"));

        public ModuleSqliteTests()
        {
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// A failed delete is swallowed so that cleanup never fails a test.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        [SqliteFact]
        public void HistoryRecords_OneRecordPerFolder_UpdateAndDelete()
        {
            var helper = HistoryRecordSqliteHelper.Instance;
            // Size starts at -1 so the later update to 4096 is visible in the stored row.
            var record = new HistoryRecord { Uuid = "00008030-0011", DeviceName = "Phone", FolderPath = Path.Combine(_dir, "backup"), Date = new DateTime(2024, 5, 2, 10, 0, 0), Size = -1 };

            int id = helper.Insert(record);
            Assert.True(id > 0);
            // A second insert for the same folder returns the existing id instead of adding a row;
            // the read below shows it also leaves the stored name and date untouched.
            Assert.Equal(id, helper.Insert(new HistoryRecord { FolderPath = record.FolderPath }));

            // Update finds the row by Id and reports one changed row.
            record.Id = id;
            record.Size = 4096;
            Assert.Equal(1, helper.Update(record));
            HistoryRecord stored = Assert.Single(helper.ReadAll(), r => r.FolderPath == record.FolderPath);
            Assert.Equal(4096, stored.Size);
            Assert.Equal("Phone", stored.DeviceName);
            Assert.Equal(record.Date, stored.Date);

            // The second delete returns false because the row is already gone.
            Assert.True(helper.Delete(stored));
            Assert.False(helper.Delete(stored));
            Assert.DoesNotContain(helper.ReadAll(), r => r.FolderPath == record.FolderPath);
        }

        [SqliteFact]
        public void Config_UpdateInsertsThenOverwrites()
        {
            var helper = ConfigSqliteHelper.Instance;
            // A random first value means a value left behind by an earlier run cannot pass the
            // check; UpdateConfig returns 1 both when it inserts and when it overwrites.
            string first = Guid.NewGuid().ToString("N");

            Assert.Equal(1, helper.UpdateConfig(ConfigKey.iCloudUser, first));
            Assert.Equal(first, helper.ReadConfig(ConfigKey.iCloudUser));
            Assert.Equal(1, helper.UpdateConfig(ConfigKey.iCloudUser, "someone@example.com"));
            Assert.Equal("someone@example.com", helper.ReadConfig(ConfigKey.iCloudUser));
        }

        [SqliteFact]
        public void AttachmentCache_InsertsInBatchesAndReadsAllBack()
        {
            var helper = new AttachmentCacheSqliteHelper(Path.Combine(_dir, "attachments.db"));
            // 120 rows go in, and the sequence comparison below also requires them to come back in
            // the order they were inserted.
            var items = Enumerable.Range(0, 120).Select(i => new AttachmentCache { TypeName = "Photo", Json = "{\"n\":" + i + "}" }).ToList();
            try
            {
                helper.Insert(items);

                List<AttachmentCache> all = helper.ReadAll();
                Assert.Equal(120, all.Count);
                Assert.Equal(items.Select(i => i.Json), all.Select(i => i.Json));
            }
            finally
            {
                // Close runs even when an assert fails, before Dispose removes the folder.
                helper.Close();
            }
        }

        [SqliteFact]
        public void NetworkFileInfo_KeepsOnlyRowsWhoseFileExists()
        {
            var helper = NetworkFileInfoSqliteHelper.Instance;
            string id = Guid.NewGuid().ToString("N");
            string file = Path.Combine(_dir, "photo.jpg");
            File.WriteAllText(file, "jpg");

            // The row is written in the background, so it is read back through WaitFor.
            helper.AddOrReplace(id, file);
            NetworkFileInfo stored = WaitFor(() => helper.GetItemByUrl(id), r => r != null);
            Assert.Equal(file, stored.Path);
            Assert.Contains(helper.ReadAll(), r => r.DownloadID == id);
            Assert.Null(helper.GetItemByUrl(""));

            // Once the file is gone, the row is neither found by id nor listed, although nothing
            // removed it through the helper.
            File.Delete(file);
            Assert.Null(helper.GetItemByUrl(id));
            Assert.DoesNotContain(helper.ReadAll(), r => r.DownloadID == id);
        }

        [SqliteFact]
        public void DataCache_GetDataTypeItems_ReturnsTheLatestSave()
        {
            var cache = new DataCacheHelper(_dir);
            try
            {
                // Two saves in a row, and only the second comes back, so a save replaces the
                // stored list instead of adding to it.
                cache.AddDataTypeItems(new List<DataModel> { new DataModel { TypeName = "Photos" } });
                cache.AddDataTypeItems(new List<DataModel> { new DataModel { TypeName = "Notes" } });

                Assert.Equal("Notes", Assert.Single(cache.GetDataTypeItems()).TypeName);
            }
            finally
            {
                cache.Close();
            }
        }

        /// <summary>AddOrReplace starts its write without waiting for it.</summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            // Reads up to 51 times with 100 ms between reads, about 5 s, and returns the last
            // value even when done never held.
            T value = read();
            for (int i = 0; i < 50 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        /// <summary>Removes the base folder's iCloudCommondbs after the tests when they created it.</summary>
        public sealed class CommonDbFolder : IDisposable
        {
            private readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iCloudCommondbs");
            private readonly bool _existed;

            public CommonDbFolder()
            {
                // Recorded when the fixture is created, before the first test of the class runs.
                _existed = Directory.Exists(_path);
            }

            public void Dispose()
            {
                if (!_existed && Directory.Exists(_path))
                {
                    Directory.Delete(_path, true);
                }
            }
        }
    }

    /// <summary>
    /// A fact that needs the native SQLite library: the build provides one only for x86-64 (no
    /// Arm64 SQLite.Interop is served), so elsewhere the test is skipped.
    /// </summary>
    public sealed class SqliteFactAttribute : FactAttribute
    {
        public SqliteFactAttribute()
        {
            // Setting Skip in the constructor makes xUnit report the test as skipped instead of
            // running it.
            if (RuntimeInformation.OSArchitecture != Architecture.X64)
            {
                Skip = "no SQLite.Interop native for " + RuntimeInformation.OSArchitecture;
            }
        }
    }
}
