using DeviceProcessor.Bases;
using DeviceProcessor.EventArgs;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Factorys;
using DeviceProcessor.Extends;
using DeviceProcessor.Models.Variables;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DeviceProcessor.Managers
{
    /// <summary>
    ///  设备监听管理类
    /// </summary>
    public class DeviceManager
    {
        private static DeviceManager getInstance = null;
        private static object obj = new object();
        private DeviceManager()
        {
        }
        /// <summary>
        /// Double-checked lock: the outer null test skips the lock once the instance exists, the
        /// inner one stops two threads that both saw null from each creating one.
        /// </summary>
        public static DeviceManager GetInstance()
        {
            if (getInstance == null)
            {
                lock (obj)
                {
                    if (getInstance == null)
                    {
                        getInstance = new DeviceManager();
                    }
                }
            }
            return getInstance;
        }
        /// <summary>
        /// 各设备监听管理类
        /// </summary>
        private ConcurrentDictionary<DeviceType, DeviceManagerBase> _deviceManagers = new ConcurrentDictionary<DeviceType, DeviceManagerBase>();

        /// <summary>
        /// 设备状态变更事件
        /// </summary>
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        /// <summary>
        /// 监听指定设备
        /// </summary>
        /// <param name="deviceTypes">要监听的设备类型</param>
        public void StartListening(List<DeviceType> deviceTypes)
        {
            if (deviceTypes == null || 0 == deviceTypes.Count)
            {
                return;
            }

            // Duplicates are dropped so a type listed twice does not start its manager twice or
            // attach the handler twice.
            deviceTypes = deviceTypes.Distinct().ToList();

            //停止监听未监听的设备
            foreach (var dt in _deviceManagers)
            {
                if (deviceTypes.Contains(dt.Key))
                {
                    continue;
                }

                dt.Value.StopListen();
                dt.Value.DeviceStateChanged -= Device_DeviceStateChanged;
            }

            //监听指定设备
            foreach (var deviceType in deviceTypes)
            {
                DeviceManagerBase deviceManager = null;
                // A manager that already exists is restarted instead of rebuilt, keeping any state
                // it holds.
                if (_deviceManagers.ContainsKey(deviceType) && _deviceManagers.TryGetValue(deviceType, out deviceManager))
                {
                    deviceManager.StartListen();
                }
                else
                {
                    // The factory may return null when no implementation for the type exists;
                    // StartListen would then throw here.
                    deviceManager = DeviceManagerFactory.Create(deviceType);
                    deviceManager.StartListen();
                    _deviceManagers.AddOrReplace(deviceType, deviceManager);
                }

                // The handler is detached before it is added, so calling StartListening again for
                // a type still listening does not attach it twice.
                deviceManager.DeviceStateChanged -= Device_DeviceStateChanged;
                deviceManager.DeviceStateChanged += Device_DeviceStateChanged;
            }
        }

        /// <summary>
        /// 终止监听指定设备
        /// </summary>
        /// <param name="deviceTypes"> 要终止监听的设备类型列表</param>
        public void StopListening(List<DeviceType> deviceTypes = null)
        {
            if (deviceTypes == null)
            {
                foreach (var dt in _deviceManagers)
                {
                    dt.Value.StopListen();
                    dt.Value.DeviceStateChanged -= Device_DeviceStateChanged;
                }
                return;
            }

            foreach (var dt in _deviceManagers)
            {
                if (!deviceTypes.Contains(dt.Key))
                {
                    continue;
                }

                dt.Value.StopListen();
                dt.Value.DeviceStateChanged -= Device_DeviceStateChanged;
            }
        }


        /// <summary>
        /// Returns -100 when no manager for the type has been created yet; otherwise the manager's
        /// own result.
        /// </summary>
        public int InstallDriver(DeviceType deviceType)
        {
            DeviceManagerBase deviceManager;
            if (_deviceManagers.TryGetValue(deviceType, out deviceManager))
            {
                return deviceManager.InstallDriver();
            }
            return -100;
        }

        #region Common device method
        /// <summary>
        /// The indexer throws KeyNotFoundException if no manager for the type has been created yet.
        /// </summary>
        internal bool IsTrust(DeviceType type, string deviceId)
        {
            return _deviceManagers[type].IsTrust(deviceId);
        }

        internal bool IsLocked(DeviceType type, string deviceId)
        {
            return _deviceManagers[type].IsLocked(deviceId);
        }

        internal bool IsDeviceEncrypted(DeviceType type, string deviceId)
        {
            return _deviceManagers[type].IsDeviceEncrypted(deviceId);
        }

        /// <summary>
        /// Returns -1 when no manager exists for the type or when the call throws.
        /// </summary>
        public int KakaotalkDBMessageDectypt(DeviceType type, string backupPath, int iDectyptType)
        {
            int iResult = -1;
            try
            {
                DeviceManagerBase deviceManager;
                if (_deviceManagers.TryGetValue(type, out deviceManager))
                {
                    iResult = deviceManager.KakaotalkDBMessageDectypt(backupPath, iDectyptType);
                }
            }
            catch { }

            return iResult;
        }

        public void KakaotalkDBDectyptStop(DeviceType type)
        {
            try
            {
                DeviceManagerBase deviceManager;
                if (_deviceManagers.TryGetValue(type, out deviceManager))
                {
                    deviceManager.KakaotalkDBDectyptStop();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// An empty or null list falls back to iOS only. Unlike the listening methods, this creates
        /// a manager for a type that has none yet.
        /// </summary>
        public void UpdateDeviceInfoFile(List<DeviceType> deviceTypes = null)
        {
            if (deviceTypes == null || 0 == deviceTypes.Count)
            {
                deviceTypes = new List<DeviceType>() { DeviceType.IOS };
            }

            foreach (var deviceType in deviceTypes)
            {
                GetDeviceManagerBase(deviceType).UpdateDeviceInfoFile();
            }
        }

        /// <summary>
        /// Does nothing when the device id is not among the known devices, and the callback is then
        /// never called.
        /// </summary>
        public void ExitRecovery(string deviceId, int iTimeOut = 3000, Action<bool> objSucceedAction = null)
        {
            string strDeviceId = deviceId;

            DeviceContextBase deviceContext;
            if (DeviceVariable.Devices.TryGetValue(strDeviceId, out deviceContext))
            {
                _deviceManagers[deviceContext.DeviceType].ExitRecovery(deviceId, iTimeOut, objSucceedAction);
            }
        }

        /// <summary>
        /// A null device id makes TryGetValue throw ArgumentNullException, so despite the default a
        /// device id must be given.
        /// </summary>
        public void EnterRecovery(string deviceId = null, Action<bool, Exception> callback = null)
        {
            string strDeviceId = deviceId;

            DeviceContextBase deviceContext;
            if (DeviceVariable.Devices.TryGetValue(strDeviceId, out deviceContext))
            {
                _deviceManagers[deviceContext.DeviceType].EnterRecovery(deviceId, callback);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Relays every per-type manager's event to this single public event, with the original
        /// sender kept.
        /// </summary>
        private void Device_DeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            DeviceStateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The contains test and the add are separate steps, so two threads asking for a new type
        /// at once can each create a manager and the later add wins.
        /// </summary>
        private DeviceManagerBase GetDeviceManagerBase(DeviceType deviceType)
        {
            DeviceManagerBase deviceManagerBase;
            if (!_deviceManagers.ContainsKey(deviceType))
            {
                deviceManagerBase = DeviceManagerFactory.Create(deviceType);
                _deviceManagers.AddOrReplace(deviceType, deviceManagerBase);
            }
            else
            {
                _deviceManagers.TryGetValue(deviceType, out deviceManagerBase);
            }
            return deviceManagerBase;
        }

      
        #endregion
    }
}
