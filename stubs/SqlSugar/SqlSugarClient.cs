// Stand-in for SqlSugar (the SqlSugarClient ORM), SQLite only: the members the module calls, doing the work
// with parameterised SQL over a System.Data.SQLite connection. A table is named after its class; its columns are
// the public read/write properties of simple types; the key is the property marked [SugarColumn(IsPrimaryKey = true)].
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SqlSugar
{
    /// <summary>
    /// Works only with SQLite, and each table takes exactly its class's name, whereas SqlSugar
    /// supports many database types and lets a SugarTable attribute rename a table.
    /// </summary>
    public enum DbType
    {
        Sqlite
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    /// <summary>
    /// Only IsPrimaryKey and IsIdentity exist here. SqlSugar's SugarColumn also has settings such
    /// as ColumnName and IsIgnore, so in this stub every public read/write property of a simple
    /// type becomes a column under its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class SqlSugarClient : IDisposable
    {
        private readonly ConnectionConfig _config;
        private readonly object _sync = new object();
        private SQLiteConnection _conn;

        public SqlSugarClient(ConnectionConfig config)
        {
            _config = config;
            DbMaintenance = new DbMaintenanceProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public DbMaintenanceProvider DbMaintenance { get; }

        public CodeFirstProvider CodeFirst { get; }

        public QueryableProvider<T> Queryable<T>() where T : class, new() => new QueryableProvider<T>(this);

        public InsertableProvider<T> Insertable<T>(T insertObj) where T : class, new() => new InsertableProvider<T>(this, new List<T> { insertObj });

        public InsertableProvider<T> Insertable<T>(List<T> insertObjs) where T : class, new() => new InsertableProvider<T>(this, insertObjs);

        public UpdateableProvider<T> Updateable<T>(T updateObj) where T : class, new() => new UpdateableProvider<T>(this, new List<T> { updateObj });

        public DeleteableProvider<T> Deleteable<T>(T deleteObj) where T : class, new() => new DeleteableProvider<T>(this, new List<T> { deleteObj });

        public DeleteableProvider<T> Deleteable<T>(List<T> deleteObjs) where T : class, new() => new DeleteableProvider<T>(this, deleteObjs);

        public void Close()
        {
            lock (_sync)
            {
                _conn?.Close();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _conn?.Dispose();
                _conn = null;
            }
        }

        internal string DataSource => new SQLiteConnectionStringBuilder(_config.ConnectionString).DataSource;

        /// <summary>Runs work on the open connection, one call at a time; closes it afterwards when auto-close is set.</summary>
        internal R Run<R>(Func<SQLiteConnection, R> work)
        {
            lock (_sync)
            {
                if (_conn == null)
                    _conn = new SQLiteConnection(_config.ConnectionString);
                if (_conn.State != System.Data.ConnectionState.Open)
                    _conn.Open();
                try
                {
                    return work(_conn);
                }
                finally
                {
                    if (_config.IsAutoCloseConnection)
                        _conn.Close();
                }
            }
        }

        internal int Execute(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            return Run(conn =>
            {
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    foreach (var p in parameters)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    return cmd.ExecuteNonQuery();
                }
            });
        }
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient _client;

        internal DbMaintenanceProvider(SqlSugarClient client) => _client = client;

        /// <summary>Makes sure the database file and its folder exist.</summary>
        public bool CreateDatabase()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(_client.DataSource));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return _client.Run(conn => true);
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient _client;

        internal CodeFirstProvider(SqlSugarClient client) => _client = client;

        public void InitTables(params Type[] entityTypes)
        {
            foreach (var type in entityTypes)
            {
                var table = EntityInfo.Get(type);
                var cols = table.Columns.Select(c => "\"" + c.Name + "\" " + c.SqlType
                    + (c.IsPrimaryKey ? " PRIMARY KEY" : "") + (c.IsIdentity ? " AUTOINCREMENT" : ""));
                _client.Execute("CREATE TABLE IF NOT EXISTS \"" + table.Name + "\" (" + string.Join(", ", cols) + ")",
                    Enumerable.Empty<KeyValuePair<string, object>>());
            }
        }
    }

    public class QueryableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;

        internal QueryableProvider(SqlSugarClient client) => _client = client;

        public List<T> ToList()
        {
            var table = EntityInfo.Get(typeof(T));
            return _client.Run(conn =>
            {
                var list = new List<T>();
                using (var cmd = new SQLiteCommand("SELECT * FROM \"" + table.Name + "\"", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var col = table.Find(reader.GetName(i));
                            col?.Property.SetValue(item, EntityInfo.FromDb(col.Property.PropertyType, reader.GetValue(i)));
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        /// <summary>The first row matching the condition, or null.</summary>
        public T First(Expression<Func<T, bool>> expression)
        {
            // SqlSugar turns the condition into a SQL WHERE and fetches a single row. This stub
            // instead reads the whole table and filters it in memory with the compiled predicate,
            // so the cost grows with the table's size rather than with the number of matches.
            return ToList().FirstOrDefault(expression.Compile());
        }
    }

    public class InsertableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _items;

        internal InsertableProvider(SqlSugarClient client, List<T> items)
        {
            _client = client;
            _items = items;
        }

        public int ExecuteCommand() => Insert(false);

        public Task<int> ExecuteCommandAsync() => Task.Run(() => ExecuteCommand());

        public int ExecuteReturnIdentity() => Insert(true);

        private int Insert(bool returnIdentity)
        {
            var table = EntityInfo.Get(typeof(T));
            var cols = table.Columns.Where(c => !c.IsIdentity).ToList();
            var sql = "INSERT INTO \"" + table.Name + "\" (" + string.Join(", ", cols.Select(c => "\"" + c.Name + "\""))
                + ") VALUES (" + string.Join(", ", cols.Select(c => "@" + c.Name)) + ")";
            return _client.Run(conn =>
            {
                int result = 0;
                using (var tran = conn.BeginTransaction())
                {
                    foreach (var item in _items)
                    {
                        using (var cmd = new SQLiteCommand(sql, conn, tran))
                        {
                            foreach (var c in cols)
                                cmd.Parameters.AddWithValue("@" + c.Name, EntityInfo.ToDb(c.Property.GetValue(item)));
                            result += cmd.ExecuteNonQuery();
                        }
                        if (returnIdentity)
                            result = (int)conn.LastInsertRowId;
                    }
                    tran.Commit();
                }
                return result;
            });
        }
    }

    public class UpdateableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _items;

        internal UpdateableProvider(SqlSugarClient client, List<T> items)
        {
            _client = client;
            _items = items;
        }

        public int ExecuteCommand()
        {
            var table = EntityInfo.Get(typeof(T));
            var key = table.PrimaryKey;
            var cols = table.Columns.Where(c => !c.IsPrimaryKey).ToList();
            var sql = "UPDATE \"" + table.Name + "\" SET " + string.Join(", ", cols.Select(c => "\"" + c.Name + "\" = @" + c.Name))
                + " WHERE \"" + key.Name + "\" = @" + key.Name;
            int result = 0;
            foreach (var item in _items)
                result += _client.Execute(sql, table.Columns.Select(c => new KeyValuePair<string, object>("@" + c.Name, EntityInfo.ToDb(c.Property.GetValue(item)))));
            return result;
        }

        public Task<int> ExecuteCommandAsync() => Task.Run(() => ExecuteCommand());
    }

    public class DeleteableProvider<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _items;

        internal DeleteableProvider(SqlSugarClient client, List<T> items)
        {
            _client = client;
            _items = items;
        }

        public int ExecuteCommand()
        {
            var table = EntityInfo.Get(typeof(T));
            var key = table.PrimaryKey;
            var sql = "DELETE FROM \"" + table.Name + "\" WHERE \"" + key.Name + "\" = @" + key.Name;
            int result = 0;
            foreach (var item in _items)
                result += _client.Execute(sql, new[] { new KeyValuePair<string, object>("@" + key.Name, EntityInfo.ToDb(key.Property.GetValue(item))) });
            return result;
        }

        public Task<int> ExecuteCommandAsync() => Task.Run(() => ExecuteCommand());
    }
}
