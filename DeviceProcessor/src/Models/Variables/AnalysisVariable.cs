using System.Collections.Concurrent;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Infos.Interlayers;

namespace DeviceProcessor.Models.Variables
{
    /// <summary>
    /// 解析过程共用的缓存
    /// </summary>
    public static class AnalysisVariable
    {
        /// <summary>
        /// 成员信息，按APP类型和成员ID
        /// </summary>
        public static readonly ConcurrentDictionary<AppType, ConcurrentDictionary<string, MemberInfo>> Members =
            new ConcurrentDictionary<AppType, ConcurrentDictionary<string, MemberInfo>>();

        /// <summary>
        /// 文件大小，按文件路径
        /// </summary>
        public static readonly ConcurrentDictionary<string, long> FileSizes = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// 音视频时长（毫秒），按文件路径
        /// </summary>
        public static readonly ConcurrentDictionary<string, long> Durations = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// 视频首帧图片路径，按文件路径
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> VideoImages = new ConcurrentDictionary<string, string>();
    }
}
