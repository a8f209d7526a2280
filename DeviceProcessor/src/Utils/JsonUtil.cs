using Newtonsoft.Json;

namespace DeviceProcessor.Utils
{
    /// <summary>
    /// Json 序列化
    /// </summary>
    public static class JsonUtil
    {
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
