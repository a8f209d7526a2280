// Stand-in for ServiceStack.OrmLite's model definition: a table named after the class, a column for each
// public read/write property of a stored type that has no [Ignore], its key from [PrimaryKey]/[AutoIncrement]
// or the Id property.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;

namespace ServiceStack.OrmLite
{
    internal class FieldDefinition
    {
        public string Name;
        public PropertyInfo Property;
        public string ColumnDefinition;
        public bool IsPrimaryKey;
        public bool AutoIncrement;
        public bool Required;
        public IndexAttribute Index;
    }

    internal class ModelDefinition
    {
        private static readonly ConcurrentDictionary<Type, ModelDefinition> Cache = new ConcurrentDictionary<Type, ModelDefinition>();

        public string TableName;
        public List<FieldDefinition> Fields;

        public FieldDefinition PrimaryKey => Fields.First(f => f.IsPrimaryKey);

        public static IOrmLiteDialectProvider Dialect => OrmLiteConfig.DialectProvider
            ?? throw new InvalidOperationException("OrmLiteConfig.DialectProvider is not set.");

        /// <summary>
        /// Names are taken straight from the class and its properties, with no [Alias] support, and
        /// a property whose type gets no column definition is dropped, where the library would
        /// store complex types as serialized text.
        /// </summary>
        public static ModelDefinition Get(Type type) => Cache.GetOrAdd(type, t =>
        {
            var fields = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(IgnoreAttribute), true))
                .Select(p => new FieldDefinition
                {
                    Name = p.Name,
                    Property = p,
                    ColumnDefinition = Dialect.GetColumnDefinition(p),
                    AutoIncrement = p.IsDefined(typeof(AutoIncrementAttribute), true),
                    IsPrimaryKey = p.IsDefined(typeof(PrimaryKeyAttribute), true),
                    Required = p.IsDefined(typeof(RequiredAttribute), true),
                    Index = p.GetCustomAttribute<IndexAttribute>(true)
                })
                .Where(f => f.ColumnDefinition != null)
                .ToList();
            if (!fields.Any(f => f.IsPrimaryKey))
            {
                var key = fields.FirstOrDefault(f => f.AutoIncrement) ?? fields.FirstOrDefault(f => f.Name == "Id") ?? fields.FirstOrDefault();
                if (key != null)
                    key.IsPrimaryKey = true;
            }
            return new ModelDefinition { TableName = t.Name, Fields = fields };
        });

        public FieldDefinition Find(string column) => Fields.FirstOrDefault(f => string.Equals(f.Name, column, StringComparison.OrdinalIgnoreCase));

        public static string Quote(string name) => "\"" + name + "\"";

        public void AddParam(IDbCommand cmd, string name, FieldDefinition field, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = Dialect.ToDbValue(field.Property.PropertyType, value);
            cmd.Parameters.Add(p);
        }

        public T Read<T>(IDataReader reader) where T : new()
        {
            var row = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var field = Find(reader.GetName(i));
                field?.Property.SetValue(row, Dialect.FromDbValue(field.Property.PropertyType, reader.GetValue(i)));
            }
            return row;
        }
    }
}
