/*
 * SQLite access through a SqlSugar client. A generic subclass gives each derived helper one lazily
 * created shared instance, backed by the Common database.
 */
using System.IO;
using SqlSugar;

namespace ICloudRecovery.Module.Base
{
    public abstract class SqliteHelperBase
    {
        protected const string DatabaseDirectoryName = "iCloudCommondbs";
        protected SqlSugarClient Db;

        /// <summary>
        /// Create is virtual and runs from this constructor, so an override runs before the derived
        /// constructor body.
        /// </summary>
        public SqliteHelperBase(string dbFile)
        {
            this.Create(dbFile);
        }

        /// <summary>
        /// Does nothing once Db exists. A rooted dbFile is used as given, and any other name maps
        /// to name.db under BaseDirectory\iCloudCommondbs; for example, Common maps to
        /// iCloudCommondbs\Common.db. FailIfMissing=false together with CreateDatabase creates the
        /// database when it is absent.
        /// </summary>
        protected virtual void Create(string dbFile = "Common", bool isAutoClose = true)
        {
            if (this.Db != null) return;
            var filename = Path.IsPathRooted(dbFile) ? dbFile : Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, DatabaseDirectoryName, dbFile + ".db");
            var connString = "Data Source=" + filename + ";Pooling=true;FailIfMissing=false";
            this.Db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = connString,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = isAutoClose
            });
            this.Db.DbMaintenance.CreateDatabase();
        }

        public void Close()
        {
            this.Db.Close();
            this.Db.Dispose();
        }
    }

    public abstract class SqliteHelperBase<T> : SqliteHelperBase where T : SqliteHelperBase<T>, new()
    {
        public SqliteHelperBase() : base("Common") { }

        private static object _lock = new object();

        private static T _t;

        public static T Instance
        {
            get { return GetInstance(); }
        }
        private static T GetInstance()
        {
            // The lock ensures that concurrent first calls construct only one T.
            lock (_lock)
            {
                if (_t == null)
                    _t = new T();
                return _t;
            }
        }
    }
}
