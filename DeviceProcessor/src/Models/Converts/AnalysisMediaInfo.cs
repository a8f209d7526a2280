/*
 * One parsed media file. Size, duration and video image are not stored; each read goes to
 * AnalysisUtil with BackupPath.
 */
using System;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Utils;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 媒体解析结果。文件大小、时长和视频首帧按 BackupPath 从 AnalysisUtil 的缓存读取，首次读取时才计算。
    /// </summary>
    public class AnalysisMediaInfo
    {
        public AppType AppType { get; set; }
        public MediaType MediaType { get; set; }
        public string MediaName { get; set; }
        public string BackupPath { get; set; }
        public string RelativePath { get; set; }
        /// <summary>
        /// Nullable, so a missing time stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? CreateTime { get; set; }
        public bool IsDeleted { get; set; }

        public long FileSize => AnalysisUtil.GetFileSize(BackupPath);

        public long Duration => AnalysisUtil.GetDuration(BackupPath, MediaExtension);

        public string VideoImage => AnalysisUtil.GetVideoImage(BackupPath, MediaExtension);

        /// <summary>
        /// MediaName wins whenever it is set. For example, MediaName "a.mp4" is used even when
        /// RelativePath is "x/b.mov".
        /// </summary>
        private string MediaExtension => FileUtil.GetExtension(string.IsNullOrEmpty(MediaName) ? RelativePath : MediaName);
    }
}
