/*
 * Backs the backup home page by exposing the current device's model as DeviceName, refreshing it
 * on device connect and disconnect and whenever one of its commands runs.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.UserControls;
using System.Windows;
using TS.ControlLibV2.Commands;
using TS.Foundation.Data.Device;

namespace ICloudRecovery.Module.ViewModels.UserControls
{
    public class BackupHomeVM : ViewModelBase
    {
        /// <summary>
        /// The constructor is public, so every instance, not only the one from Instance, subscribes
        /// its own handlers to the DeviceManager connect and disconnect events.
        /// </summary>
        public BackupHomeVM()
        {
            Singleton<DeviceManager>.GetInstance().eventDeviceConnect += (s) =>
            {
                this.DeviceName = Singleton<DeviceManager>.GetInstance().GetCurDeviceModel(3);
            };

            Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect += (s) =>
            {
                this.DeviceName = Singleton<DeviceManager>.GetInstance().GetCurDeviceModel(3);
            };
        }
        /// <summary>
        /// Double-checked locking on _lockObj builds the shared instance once.
        /// </summary>
        public static BackupHomeVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new BackupHomeVM();
                        }
                    }
                }

                return _instance;
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _deviceName = value; RaisePropertyChanged("DeviceName"); }
        }

        public RelayCommand LoadedCmd
        {
            get
            {
                return new RelayCommand(Loaded);
            }
        }


        /// <summary>
        /// BackupCmd and HistoryCmd, like LoadedCmd, wrap Loaded, so running either refreshes
        /// DeviceName; each get returns a new command.
        /// </summary>
        public RelayCommand BackupCmd
        {
            get
            {
                return new RelayCommand(Loaded);
            }
        }
        public RelayCommand HistoryCmd
        {
            get
            {
                return new RelayCommand(Loaded);
            }
        }

        /// <summary>
        /// Reads the current device's model from DeviceManager with argument 3, the same call the
        /// event handlers make.
        /// </summary>
        private void Loaded()
        {
            this.DeviceName = Singleton<DeviceManager>.GetInstance().GetCurDeviceModel(3);
        }



        private static readonly object _lockObj = new object();
        private static BackupHomeVM _instance;
        private string _deviceName;

    }
}
