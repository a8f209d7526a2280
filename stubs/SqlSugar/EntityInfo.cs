// Stand-in for SqlSugar's entity mapping (see SqlSugarClient.cs): class -> table, simple properties -> columns.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    internal class EntityColumn
    {
        public string Name;
        public PropertyInfo Property;
        public string SqlType;
        public bool IsPrimaryKey;
        public bool IsIdentity;
    }

    internal class EntityInfo
    {
        private static readonly ConcurrentDictionary<Type, EntityInfo> Cache = new ConcurrentDictionary<Type, EntityInfo>();

        public string Name;
        public List<EntityColumn> Columns;

        public EntityColumn PrimaryKey
        {
            get
            {
                var key = Columns.FirstOrDefault(c => c.IsPrimaryKey);
                if (key == null)
                    throw new InvalidOperationException(Name + " has no primary key ([SugarColumn(IsPrimaryKey = true)]).");
                return key;
            }
        }

        public EntityColumn Find(string name) => Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Names come straight from the class and its properties; the library also honours
        /// [SugarTable] and SugarColumn's ColumnName and IsIgnore, which are not read here.
        /// </summary>
        public static EntityInfo Get(Type type) => Cache.GetOrAdd(type, t => new EntityInfo
        {
            Name = t.Name,
            Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && SqlTypeOf(p.PropertyType) != null)
                .Select(p =>
                {
                    var attr = p.GetCustomAttribute<SugarColumn>();
                    return new EntityColumn
                    {
                        Name = p.Name,
                        Property = p,
                        SqlType = SqlTypeOf(p.PropertyType),
                        IsPrimaryKey = attr != null && attr.IsPrimaryKey,
                        IsIdentity = attr != null && attr.IsIdentity
                    };
                }).ToList()
        });

        private static string SqlTypeOf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long)
                || type == typeof(uint) || type == typeof(ushort) || type == typeof(ulong))
                return "INTEGER";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "REAL";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(string) || type == typeof(Guid))
                return "TEXT";
            if (type == typeof(byte[]))
                return "BLOB";
            return null;
        }

        public static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ToInt64(value);
            if (value is Guid)
                return value.ToString();
            return value;
        }

        public static object FromDb(Type type, object value)
        {
            if (value == null || value is DBNull)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type);
        }
    }
}
