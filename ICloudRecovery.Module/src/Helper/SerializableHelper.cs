/*
 * Extension methods that turn objects into protobuf bytes or JSON text and back, in memory or
 * through files. The static constructor sets JSON options once, before any member runs: null
 * values are written, and enums are written as integers. The JSON writers come in a default-name
 * form and a camel-case form. The readers return null for null input, and for files also for a
 * missing file or any failure.
 */
using ProtoBuf;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using TS;
using TS.Json;

namespace ICloudRecovery.Module.Helper
{
    internal static class SerializableHelper
    {
        /// <summary>
        /// Both options are set on the static JsConfig, so they apply to more than the calls made
        /// through this class.
        /// </summary>
        static SerializableHelper()
        {
            JsConfig.IncludeNullValues = true;
            JsConfig.TreatEnumAsInteger = true;
        }

        public static byte[] ProtoBufSerialize<T>(this T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The stream is already at position 0 after construction, and Deserialize reads the whole
        /// buffer. A null buffer throws from the MemoryStream constructor.
        /// </summary>
        public static T ProtoBufDerialize<T>(this byte[] buffer) where T : class
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                ms.Seek(0L, SeekOrigin.Begin);
                T t = Serializer.Deserialize<T>(ms);
                return t;
            }
        }

        /// <summary>
        /// A null object gives null rather than JSON text, which is how a request with no payload
        /// keeps Data null.
        /// </summary>
        public static string JsonSerialize(this object obj)
        {
            if (obj == null)
            {
                return null;
            }
            string json = obj.ToJson();
            return json;
        }

        /// <summary>
        /// Creates the parent folder when it is missing and overwrites any existing file. Returns
        /// false for a null object or any failure; a bare file name has an empty directory part,
        /// whose creation throws, so it also gives false.
        /// </summary>
        public static bool JsonSerializeToFile(this object obj, string jsonFile)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                string dir = Path.GetDirectoryName(jsonFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (FileStream fs = new FileStream(jsonFile, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.Write(obj.ToJson());
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// The camel-case setting lasts only inside the using block and reverts when it ends; a
        /// null object gives null.
        /// </summary>
        public static string JsonSerializeCaseName(this object obj)
        {
            using (JsConfig.With(new Config { TextCase = TextCase.CamelCase }))
            {
                return obj?.ToJson();
            }
        }

        /// <summary>
        /// Follows the same file rules as JsonSerializeToFile; the camel-case scope covers only the
        /// write itself.
        /// </summary>
        public static bool JsonSerializeCaseNameToFile(this object obj, string jsonFile)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                string dir = Path.GetDirectoryName(jsonFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (FileStream fs = new FileStream(jsonFile, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        using (JsConfig.With(new Config { TextCase = TextCase.CamelCase }))
                        {
                            sw.Write(obj.ToJson());
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Only null input returns early; errors raised by FromJson are not caught here.
        /// </summary>
        public static T JsonDerialize<T>(this string json) where T : class
        {
            if (json == null)
            {
                return null;
            }
            T t = json.FromJson<T>();
            return t;
        }

        /// <summary>
        /// Returns null for a missing file or for any error while reading or parsing.
        /// </summary>
        public static T JsonFileDerialize<T>(this string jsonFile)where T:class
        {
            try
            {
                if (!File.Exists(jsonFile))
                {
                    return null;
                }
                using (FileStream fs = new FileStream(jsonFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        string json = sr.ReadToEnd();

                        T t = json?.FromJson<T>();
                        return t;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
