// Stand-in for ServiceStack.OrmLite's dialect provider and converters: the column definitions and the
// conversions between .NET values and database values that the module's tables use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite.Converters;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteConfig
    {
        public static IOrmLiteDialectProvider DialectProvider { get; set; }
    }

    public interface IOrmLiteConverter
    {
        IOrmLiteDialectProvider DialectProvider { get; set; }
        string ColumnDefinition { get; }
        object ToDbValue(Type fieldType, object value);
        object FromDbValue(Type fieldType, object value);
    }

    public abstract class OrmLiteConverter : IOrmLiteConverter
    {
        public IOrmLiteDialectProvider DialectProvider { get; set; }

        public abstract string ColumnDefinition { get; }

        public virtual object ToDbValue(Type fieldType, object value) => value;

        public virtual object FromDbValue(Type fieldType, object value) => value;
    }

    public interface IOrmLiteDialectProvider
    {
        string GetColumnDefinition(PropertyInfo property);
        object ToDbValue(Type fieldType, object value);
        object FromDbValue(Type fieldType, object value);
    }

    public abstract class OrmLiteDialectProviderBase : IOrmLiteDialectProvider
    {
        private readonly Dictionary<Type, IOrmLiteConverter> _converters = new Dictionary<Type, IOrmLiteConverter>();

        public void RegisterConverter<T>(IOrmLiteConverter converter)
        {
            converter.DialectProvider = this;
            _converters[typeof(T)] = converter;
        }

        public abstract IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options);

        /// <summary>
        /// Only converters added through RegisterConverter are found, so built-in types fall
        /// through to the fixed mappings below, whereas the library registers a converter for every
        /// built-in type.
        /// </summary>
        private IOrmLiteConverter GetConverter(Type type)
        {
            return _converters.TryGetValue(Nullable.GetUnderlyingType(type) ?? type, out var converter) ? converter : null;
        }

        internal static bool IsEnumAsInt(Type type)
        {
            return type.IsDefined(typeof(EnumAsIntAttribute), false) || type.IsDefined(typeof(FlagsAttribute), false);
        }

        /// <summary>The column type, or null for a property type that is not stored.</summary>
        public virtual string GetColumnDefinition(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(string))
            {
                var length = property.GetCustomAttribute<StringLengthAttribute>()?.MaximumLength ?? StringConverter.DefaultStringLength;
                return GetConverter(type) is StringConverter sc ? sc.GetColumnDefinition(length) : new StringConverter().GetColumnDefinition(length);
            }
            var converter = GetConverter(type);
            if (converter != null)
                return converter.ColumnDefinition;
            if (type.IsEnum)
                return IsEnumAsInt(type) ? "INTEGER" : "VARCHAR(255)";
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long)
                || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
                return "INTEGER";
            if (type == typeof(float) || type == typeof(double))
                return "DOUBLE";
            if (type == typeof(decimal))
                return "DECIMAL";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(Guid))
                return "CHAR(36)";
            if (type == typeof(byte[]))
                return "BLOB";
            return null;
        }

        public virtual object ToDbValue(Type fieldType, object value)
        {
            if (value == null)
                return DBNull.Value;
            var converter = GetConverter(fieldType);
            if (converter != null)
                return converter.ToDbValue(fieldType, value);
            if (value is Enum)
                return IsEnumAsInt(value.GetType()) ? (object)Convert.ToInt64(value) : value.ToString();
            if (value is Guid)
                return value.ToString();
            return value;
        }

        public virtual object FromDbValue(Type fieldType, object value)
        {
            if (value == null || value is DBNull)
                return null;
            var type = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
            var converter = GetConverter(type);
            if (converter != null)
                return converter.FromDbValue(type, value);
            if (type.IsEnum)
                return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type);
        }
    }
}

namespace ServiceStack.OrmLite.Converters
{
    public class StringConverter : OrmLiteConverter
    {
        public const int DefaultStringLength = 8000;

        public virtual string MaxColumnDefinition => "VARCHAR(MAX)";

        public override string ColumnDefinition => GetColumnDefinition(DefaultStringLength);

        public virtual string GetColumnDefinition(int length)
        {
            return length == int.MaxValue ? MaxColumnDefinition : "VARCHAR(" + length + ")";
        }
    }

    public class DateTimeConverter : OrmLiteConverter
    {
        public override string ColumnDefinition => "DATETIME";

        /// <summary>
        /// Parses text with the invariant culture and keeps Kind as parsed, and with no ToDbValue
        /// override a DateTime goes to the driver unchanged; the library's converter applies its
        /// DateStyle setting.
        /// </summary>
        public override object FromDbValue(Type fieldType, object value)
        {
            return value is DateTime ? value : DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
