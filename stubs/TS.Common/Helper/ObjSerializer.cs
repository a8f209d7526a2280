// Stand-in for the outside TS.Common library: object serialization helpers (JSON via Newtonsoft.Json,
// binary via BinaryFormatter, XML via XmlSerializer).
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace TS.Common.Helper
{
    public static class ObjSerializer
    {
        public static object JsonToObject(TextReader reader, Type type)
        {
            return JsonSerializer.CreateDefault().Deserialize(reader, type);
        }

        public static byte[] Object2Binary(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static void SaveXml(string path, object obj)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
        }
    }
}
