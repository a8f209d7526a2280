/*
 * Settings an analysis run starts from: log, config and temp paths, the path to analyse, the model
 * that decides how that path is read, and the app types to scan.
 */
using System.Collections.Generic;
using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Models.Infos.Interlayers
{
    /// <summary>
    /// 解析初始化信息
    /// </summary>
    public class AnalysisInitInfo
    {
        public string LogPath { get; set; }
        public string ConfigPath { get; set; }
        public string TempPath { get; set; }
        /// <summary>
        /// 解析目录（BackupFolder 模式）或当前文件（BackupFiles 模式）
        /// </summary>
        public string AnalysisPath { get; set; }
        public AnalysisModel Model { get; set; }
        /// <summary>
        /// ScanTypes is null until set.
        /// </summary>
        public List<AppType> ScanTypes { get; set; }
        /// <summary>
        /// 是否在入队前预先读取媒体的大小、时长和首帧
        /// </summary>
        public bool IsBeforehand { get; set; }
    }
}
