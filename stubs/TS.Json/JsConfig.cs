// Stand-in for TS.Json (JSON text serializer): ServiceStack.Text does the work; these names hand on to it.
using System;

namespace TS.Json
{
    public enum TextCase
    {
        Default = ServiceStack.Text.TextCase.Default,
        CamelCase = ServiceStack.Text.TextCase.CamelCase
    }

    public class Config
    {
        public TextCase TextCase { get; set; }
    }

    public static class JsConfig
    {
        public static bool IncludeNullValues
        {
            get { return ServiceStack.Text.JsConfig.IncludeNullValues; }
            set { ServiceStack.Text.JsConfig.IncludeNullValues = value; }
        }

        public static bool TreatEnumAsInteger
        {
            get { return ServiceStack.Text.JsConfig.TreatEnumAsInteger; }
            set { ServiceStack.Text.JsConfig.TreatEnumAsInteger = value; }
        }

        /// <summary>Applies the settings until the returned scope is disposed.</summary>
        public static IDisposable With(Config config)
        {
            return ServiceStack.Text.JsConfig.With(new ServiceStack.Text.Config { TextCase = (ServiceStack.Text.TextCase)config.TextCase });
        }
    }
}

namespace TS
{
    public static class StringExtensions
    {
        public static string ToJson<T>(this T obj)
        {
            return ServiceStack.Text.JsonSerializer.SerializeToString(obj);
        }

        public static T FromJson<T>(this string json)
        {
            return ServiceStack.Text.JsonSerializer.DeserializeFromString<T>(json);
        }
    }
}
