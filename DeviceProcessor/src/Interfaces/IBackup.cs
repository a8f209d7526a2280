/*
 * Contract for a backup configured through InitInfo, then started and stopped.
 */
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Infos.Interlayers;

namespace DeviceProcessor.Interfaces
{
    public interface IBackup
    {
        DeviceType DeviceType { get; }
        /// <summary>
        /// 获取或设置 备份信息
        /// </summary>
        BackupInitInfo InitInfo { get; set; }

        /// <summary>
        /// Result is a plain int status.
        /// </summary>
        int StartBackup();

        void StopBackup();
    }
}
