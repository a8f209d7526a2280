/*
 * Abstract backup contract that each device kind implements: InitInfo names the device, and
 * subclasses supply Init, StartBackup and StopBackup.
 */
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Interfaces;
using DeviceProcessor.Models.Infos.Interlayers;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 备份基类，每种设备一个实现
    /// </summary>
    public abstract class BackupBase : IBackup
    {
        /// <summary>
        /// Without an override, this returns the enum's default value.
        /// </summary>
        public virtual DeviceType DeviceType { get; }

        public BackupInitInfo InitInfo { get; set; }

        public abstract void Init();

        public abstract int StartBackup();

        public abstract void StopBackup();
    }
}
