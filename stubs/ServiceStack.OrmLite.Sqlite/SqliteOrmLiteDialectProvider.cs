// Stand-in for ServiceStack.OrmLite.Sqlite: the SQLite dialect (connections from System.Data.SQLite) and its
// string and bool converters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace ServiceStack.OrmLite.Sqlite
{
    public class SqliteOrmLiteDialectProvider : OrmLiteDialectProviderBase
    {
        /// <summary>
        /// Ignores options and needs a full connection string; the library also takes a bare file
        /// path and applies options.
        /// </summary>
        public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options)
        {
            return new SQLiteConnection(connectionString);
        }
    }
}

namespace ServiceStack.OrmLite.Sqlite.Converters
{
    public class SqliteStringConverter : ServiceStack.OrmLite.Converters.StringConverter
    {
        public override string MaxColumnDefinition => "VARCHAR(1000000)";
    }

    /// <summary>Stores bool as INTEGER 1/0.</summary>
    public class SqliteBoolConverter : OrmLiteConverter
    {
        public override string ColumnDefinition => "INTEGER";

        public override object ToDbValue(Type fieldType, object value) => (bool)value ? 1 : 0;

        public override object FromDbValue(Type fieldType, object value) => Convert.ToInt64(value) != 0;
    }
}
