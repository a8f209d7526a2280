using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    //Source of backup data
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum BackUpModelType
    {
        None,//unknown
        /// <summary>
        /// demote backup
        /// </summary>
        Demote,
        /// <summary>
        ///  google backup
        /// </summary>
        Google,
        /// <summary>
        /// key backup
        /// </summary>
        Key,
        /// <summary>
        /// password backup
        /// </summary>
        Password,
        /// <summary>
        /// device backup
        /// </summary>
        Device,
        /// <summary>
        /// iCloud
        /// </summary>
        iCloud
    }
}
