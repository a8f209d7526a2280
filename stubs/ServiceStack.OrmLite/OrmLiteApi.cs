// Stand-in for ServiceStack.OrmLite's IDbConnection/IDbCommand extension methods that the module calls:
// each runs parameterised SQL over the ADO.NET connection it is given, using OrmLiteConfig.DialectProvider.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteReadExpressionsApi
    {
        public static SqlExpression<T> From<T>(this IDbConnection dbConn)
        {
            return new SqlExpression<T>();
        }

        public static List<T> Select<T>(this IDbConnection dbConn, SqlExpression<T> expression) where T : new()
        {
            var model = ModelDefinition.Get(typeof(T));
            return Read(dbConn, expression, reader => model.Read<T>(reader));
        }

        public static long Count<T>(this IDbConnection dbConn, SqlExpression<T> expression)
        {
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.CommandText = expression.ToCountStatement();
                expression.AddParams(cmd);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Every row is read from its first column and converted to T, even when T is a class; the
        /// library maps such rows onto T's properties.
        /// </summary>
        public static List<T> SqlList<T>(this IDbConnection dbConn, ISqlExpression expression)
        {
            return Read(dbConn, expression, reader => (T)ModelDefinition.Dialect.FromDbValue(typeof(T), reader.GetValue(0)));
        }

        private static List<T> Read<T>(IDbConnection dbConn, ISqlExpression expression, Func<IDataReader, T> read)
        {
            var list = new List<T>();
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.CommandText = expression.ToSelectStatement();
                expression.AddParams(cmd);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(read(reader));
                }
            }
            return list;
        }
    }

    public static class OrmLiteSchemaApi
    {
        /// <summary>
        /// Returns nothing here, while the library returns whether it created the table.
        /// </summary>
        public static void CreateTableIfNotExists<T>(this IDbConnection dbConn)
        {
            var model = ModelDefinition.Get(typeof(T));
            var columns = model.Fields.Select(f => ModelDefinition.Quote(f.Name) + " "
                + (f.IsPrimaryKey && f.AutoIncrement ? "INTEGER PRIMARY KEY AUTOINCREMENT" : f.ColumnDefinition + (f.IsPrimaryKey ? " PRIMARY KEY" : ""))
                + (f.Required || f.IsPrimaryKey ? " NOT NULL" : ""));
            dbConn.ExecuteSql("CREATE TABLE IF NOT EXISTS " + ModelDefinition.Quote(model.TableName) + " (" + string.Join(", ", columns) + ");");
            foreach (var f in model.Fields.Where(f => f.Index != null))
            {
                dbConn.ExecuteSql("CREATE " + (f.Index.Unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS "
                    + ModelDefinition.Quote("idx_" + model.TableName.ToLowerInvariant() + "_" + f.Name.ToLowerInvariant())
                    + " ON " + ModelDefinition.Quote(model.TableName) + " (" + ModelDefinition.Quote(f.Name) + ");");
            }
        }
    }

    public static class OrmLiteWriteApi
    {
        public static int ExecuteSql(this IDbConnection dbConn, string sql)
        {
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecNonQuery();
            }
        }

        public static int ExecNonQuery(this IDbCommand dbCmd)
        {
            return dbCmd.ExecuteNonQuery();
        }

        /// <summary>Returns the new row id when selectIdentity is set, else the rows inserted.</summary>
        public static long Insert<T>(this IDbConnection dbConn, T obj, bool selectIdentity = false)
        {
            return Insert(dbConn, null, obj, selectIdentity);
        }

        public static void InsertAll<T>(this IDbConnection dbConn, IEnumerable<T> objs)
        {
            InTransaction(dbConn, tran =>
            {
                foreach (var obj in objs)
                    Insert(dbConn, tran, obj, false);
                return 0;
            });
        }

        public static int Update<T>(this IDbConnection dbConn, T obj)
        {
            return Update(dbConn, null, obj);
        }

        public static int UpdateAll<T>(this IDbConnection dbConn, IEnumerable<T> objs)
        {
            return InTransaction(dbConn, tran => objs.Sum(obj => Update(dbConn, tran, obj)));
        }

        public static int DeleteAll<T>(this IDbConnection dbConn)
        {
            return dbConn.ExecuteSql("DELETE FROM " + ModelDefinition.Quote(ModelDefinition.Get(typeof(T)).TableName));
        }

        private static int InTransaction(IDbConnection dbConn, Func<IDbTransaction, int> work)
        {
            using (var tran = dbConn.BeginTransaction())
            {
                var result = work(tran);
                tran.Commit();
                return result;
            }
        }

        private static long Insert<T>(IDbConnection dbConn, IDbTransaction tran, T obj, bool selectIdentity)
        {
            var model = ModelDefinition.Get(typeof(T));
            var fields = model.Fields.Where(f => !f.AutoIncrement).ToList();
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.Transaction = tran;
                cmd.CommandText = "INSERT INTO " + ModelDefinition.Quote(model.TableName) + " (" + string.Join(", ", fields.Select(f => ModelDefinition.Quote(f.Name)))
                    + ") VALUES (" + string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
                for (int i = 0; i < fields.Count; i++)
                    model.AddParam(cmd, "@p" + i, fields[i], fields[i].Property.GetValue(obj));
                long rows = cmd.ExecuteNonQuery();
                if (!selectIdentity)
                    return rows;
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT last_insert_rowid()";
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        private static int Update<T>(IDbConnection dbConn, IDbTransaction tran, T obj)
        {
            var model = ModelDefinition.Get(typeof(T));
            var key = model.PrimaryKey;
            var fields = model.Fields.Where(f => !f.IsPrimaryKey).ToList();
            using (var cmd = dbConn.CreateCommand())
            {
                cmd.Transaction = tran;
                cmd.CommandText = "UPDATE " + ModelDefinition.Quote(model.TableName) + " SET "
                    + string.Join(", ", fields.Select((f, i) => ModelDefinition.Quote(f.Name) + " = @p" + i))
                    + " WHERE " + ModelDefinition.Quote(key.Name) + " = @key";
                for (int i = 0; i < fields.Count; i++)
                    model.AddParam(cmd, "@p" + i, fields[i], fields[i].Property.GetValue(obj));
                model.AddParam(cmd, "@key", key, key.Property.GetValue(obj));
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
