using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    //call type
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum CallHistoryCallType
    {
        /// <summary>
        /// callIn
        /// </summary>
        CallIn,
        /// <summary>
        /// breatheOut
        /// </summary>
        BreatheOut,
    }
}
