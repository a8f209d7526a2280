/*
 * Contract for an analyzer configured through InitInfo and fed backed-up files one by one through
 * AddAnalysisFile.
 */
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Infos.Interlayers;

namespace DeviceProcessor.Interfaces
{
    public interface IAnalysis
    {
        DeviceType DeviceType { get; }
        /// <summary>
        /// 获取或设置 分析信息
        /// </summary>
        AnalysisInitInfo InitInfo { get; set; }
        /// <summary>
        /// 初始化分析器
        /// </summary>
        void Init();
        /// <summary>
        /// 开始分析数据
        /// </summary>
        void StartAnalysis();
        /// <summary>
        /// Receives a single file from a backup's finished-file event.
        /// </summary>
        void AddAnalysisFile(BackupFinishOneFileEventArgsBase file);
        void AddAnalysisFileFinish();
    }
}
