using System.Collections.Generic;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// The part of the backup account info that travels over the backup worker's pipe; the worker
    /// compiles this file too, so both sides share one definition.
    /// </summary>
    public partial class ICloudBackupAccountInfoData
    {
        public string DeviceName    { get; set; }
        public string ModelName     { get; set; }
        public string IOSVersion    { get; set; }
        public long   BackupTimestamp { get; set; }
        public ulong  BackupSize    { get; set; }
        public string Udid          { get; set; }
    }

    /// <summary>
    /// iCloud 账号关联手机号（Kotlin 返回：mPhoneNumberList.Data）
    /// </summary>
    public class ICloudBackupPhoneInfoData
    {
        public int    Id                { get; set; }
        public string NumberWithDialCode { get; set; }
    }

    /// <summary>
    /// getBackupList 进度状态（P2B）
    /// 下载用独立类 <see cref="ICloudBackupDownloadStateData"/>，不再共用本类。
    /// </summary>
    public class ICloudBackupListStateData
    {
        /// <summary>状态机是否仍在进行（对应 CallBackStatus.Start）</summary>
        public bool   IsRunning    { get; set; }

        /// <summary>本阶段是否已结束（Kotlin 为 Complete == 3；含错误）。勿用于 P2C+P2D 两阶段下载结束判断。</summary>
        public bool   IsCompleted  { get; set; }

        /// <summary>错误码，无错误为 0（对应 mBackupList.Code）</summary>
        public int    ResultCode   { get; set; }

        /// <summary>整体进度 0~100（对应 mBackupList.Process）</summary>
        public int    Progress     { get; set; }

        /// <summary>提示文案（对应 mBackupList.Message）</summary>
        public string Message      { get; set; }

        /// <summary>阶段简要信息（Kotlin：stageInfo，做日志）</summary>
        public string StageInfo    { get; set; }

        /// <summary>备份列表结果（getBackupList 成功后填充，P2D 选中后读取）</summary>
        public List<ICloudBackupAccountInfoData> BackupInfos { get; set; } = new List<ICloudBackupAccountInfoData>();
    }

    /// <summary>
    /// getBackupFile 拉取文件状态（P2C / P2D，C# 用）
    /// Kotlin 侧仍用 <see cref="ICloudBackupListStateData"/>；独立类避免列表页与下载页共用同一对象。
    /// </summary>
    public class ICloudBackupDownloadStateData
    {
        public bool   IsRunning       { get; set; }
        /// <summary>本阶段下载/统计已结束（Kotlin：加载备份文件成功后即 Complete）</summary>
        public bool   IsCompleted     { get; set; }
        /// <summary>0 成功；3010 用户取消等</summary>
        public int    ResultCode      { get; set; }
        /// <summary>总进度 0~100</summary>
        public int    Progress        { get; set; }
        public string Message         { get; set; }
        public string StageInfo       { get; set; }
        /// <summary>成功后备份根目录（含 domains、snapshot/sms.db 等）</summary>
        public string BackupRootPath  { get; set; }
        public string Udid            { get; set; }
    }
}
