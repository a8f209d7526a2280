// Stand-in for the control library's JSON extension methods (TS.ControlLibV2.Extends): hands on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace TS.ControlLibV2.Extends
{
    public static class JsonExtends
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
