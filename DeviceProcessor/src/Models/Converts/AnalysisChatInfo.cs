/*
 * Holds parsed chat data for one app, as a list of sessions that each hold messages. The
 * collections start as empty lists, so they can be filled without null checks. A message's size,
 * duration and video image are computed properties. Each read calls AnalysisUtil with MediaBackup,
 * plus an extension taken from RelativePath.
 */
using System;
using System.Collections.Generic;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Utils;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 聊天解析结果：一个应用的会话
    /// </summary>
    public class AnalysisChatInfo
    {
        public List<AnalysisChatSessionInfo> Sessions { get; set; } = new List<AnalysisChatSessionInfo>();
    }

    /// <summary>
    /// 会话信息
    /// </summary>
    public class AnalysisChatSessionInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public SessionType SessionType { get; set; }
        public string HeadImg { get; set; }
        public bool IsDelete { get; set; }
        public bool IsLock { get; set; }
        /// <summary>
        /// LastTime starts at the object's creation time, not at any message time, until a parser
        /// sets it.
        /// </summary>
        public DateTime LastTime { get; set; } = DateTime.Now;
        public string LastMessage { get; set; }
        public List<AnalysisChatMessageInfo> Messages { get; set; } = new List<AnalysisChatMessageInfo>();
    }

    /// <summary>
    /// 聊天消息。文件大小、时长和视频首帧按 MediaBackup 从 AnalysisUtil 的缓存读取，首次读取时才计算。
    /// </summary>
    public class AnalysisChatMessageInfo
    {
        /// <summary>
        /// Only AppType and SendName are set here; every other field is assigned afterwards through
        /// its setter.
        /// </summary>
        public AnalysisChatMessageInfo(AppType appType, string sendName)
        {
            AppType = appType;
            SendName = sendName;
        }

        public AppType AppType { get; set; }
        public string Id { get; set; }
        public string SendName { get; set; }
        public bool IsMe { get; set; }
        public DateTime SendTime { get; set; }
        public SendState SendState { get; set; }
        public ChatContentType ContentType { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// MediaBackup is the key that all three media properties pass to AnalysisUtil.
        /// </summary>
        public string MediaBackup { get; set; }
        public string RelativePath { get; set; }

        public long FileSize => AnalysisUtil.GetFileSize(MediaBackup);

        /// <summary>
        /// Duration and VideoImage also pass MediaExtension, which is null when RelativePath is
        /// null or empty.
        /// </summary>
        public long Duration => AnalysisUtil.GetDuration(MediaBackup, MediaExtension);

        public string VideoImage => AnalysisUtil.GetVideoImage(MediaBackup, MediaExtension);

        /// <summary>
        /// The extension of RelativePath, when it has one; backup files are often stored without.
        /// </summary>
        private string MediaExtension => string.IsNullOrEmpty(RelativePath) ? null : FileUtil.GetExtension(RelativePath);
    }
}
