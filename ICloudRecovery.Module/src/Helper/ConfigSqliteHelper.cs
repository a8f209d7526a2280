/*
 * Stores configuration values keyed by ConfigKey as Config rows in SQLite through the shared Db
 * connection of SqliteHelperBase; UpdateConfig upserts one row per key and ReadConfig returns its
 * value.
 */
using ICloudRecovery.Module.Base;

namespace ICloudRecovery.Module.Helper
{
    public class ConfigSqliteHelper : SqliteHelperBase<ConfigSqliteHelper>
    {
        protected override void Create(string dbFile, bool isAutoClose = true)
        {
            // Opens the database under the fixed name "Common" with auto-close on, whatever dbFile
            // and isAutoClose hold.
            base.Create("Common", true);
            try
            {
                Db.CodeFirst.InitTables(typeof(Module.Model.Config));
            }
            catch
            {

            }

        }

        private readonly object _syncRoot = new object();

        public int UpdateConfig(Enum.ConfigKey key, string value)
        {
            lock (_syncRoot)
            {
                // Inside the lock, a missing key gets a new row and an existing one has its Value
                // overwritten; the result is the affected-row count from ExecuteCommand.
                var item = Db.Queryable<Module.Model.Config>().First(x => x.Key == key);
                if (item == null)
                {
                    item = new Module.Model.Config();
                    item.Key = key;
                    item.Value = value;
                    return Db.Insertable(item).ExecuteCommand();
                }
                else
                {
                    item.Value = value;
                    return Db.Updateable(item).ExecuteCommand();
                }
            }
        }

        public string ReadConfig(Enum.ConfigKey key)
        {
            // Returns null when no row has the key.
            return Db.Queryable<Module.Model.Config>().First(x => x.Key == key)?.Value;
        }


    }
}
