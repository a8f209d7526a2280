/*
 * Marks a step as starting or failing; JSON carries the name, so renaming members changes output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StepType
    {
        /// <summary>
        /// 开始的步骤
        /// </summary>
        Start,
        /// <summary>
        /// 失败步骤
        /// </summary>
        Fail
    }
}
