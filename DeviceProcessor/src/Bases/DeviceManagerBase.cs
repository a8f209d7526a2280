/*
 * Abstract contract for watching devices of one kind. Subclasses raise DeviceStateChanged and
 * answer queries keyed by a device id string. Only IsOpen has storage in this base.
 */
using System;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.EventArgs;
using DeviceProcessor.Interfaces;

namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 设备监听管理基类，每种设备一个实现
    /// </summary>
    public abstract class DeviceManagerBase : IDeviceManager
    {
        /// <summary>
        /// Without an override, this returns the enum's default value.
        /// </summary>
        public virtual DeviceType DeviceType { get; }

        /// <summary>
        /// Only subclasses can set IsOpen, and nothing in this base sets it.
        /// </summary>
        public bool IsOpen { get; protected set; }

        /// <summary>
        /// 设备状态变更事件
        /// </summary>
        public abstract event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        public abstract void Init();

        public abstract void StartListen();

        public abstract void StopListen();

        public abstract int InstallDriver();

        public abstract bool IsTrust(string deviceId);

        public abstract bool IsLocked(string deviceId);

        public abstract bool IsDeviceEncrypted(string deviceId);

        public abstract int KakaotalkDBMessageDectypt(string backupPath, int iDectyptType);

        public abstract void KakaotalkDBDectyptStop();

        public abstract void UpdateDeviceInfoFile();

        /// <summary>
        /// Recovery results arrive through the delegates, not as return values. EnterRecovery's
        /// callback also carries an exception.
        /// </summary>
        public abstract void ExitRecovery(string deviceId, int iTimeOut, Action<bool> objSucceedAction);

        public abstract void EnterRecovery(string deviceId, Action<bool, Exception> callback);
    }
}
