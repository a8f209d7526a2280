using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    //call type
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum CallType
    {
        /// <summary>
        /// Finish
        /// </summary>
        Finish,
        /// <summary>
        /// NoAnswer
        /// </summary>
        NoAnswer,
        /// <summary>
        /// Canceled
        /// </summary>
        Canceled,
    }
}
