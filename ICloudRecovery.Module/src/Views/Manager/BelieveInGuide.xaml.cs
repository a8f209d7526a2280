/*
 * While loaded, the control listens for device connect and disconnect events. If the current
 * device is trusted but not yet restart-unlocked, it polls once per second until unlock is
 * reported. It then stops the timer and calls the connect handler with the current device. On
 * unload it drops the subscriptions and the timer.
 */
using ICloudRecovery.Module.Manager;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using TS.Foundation;
using TS.Foundation.Data.Device;
using AppService.Core;

namespace ICloudRecovery.Module.Views.Manager
{
    /// <summary>
    /// BelieveInGuide.xaml 的交互逻辑
    /// </summary>
    public partial class BelieveInGuide : UserControl
    {
        public BelieveInGuide()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Holds the polling timer while it runs. It is null before polling starts and after unlock
        /// or unload.
        /// </summary>
        Timer m_timer = null;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing each handler before adding it keeps a single subscription, even if Loaded
            // fires more than once when the control is re-added to the visual tree.
            Singleton<DeviceManager>.GetInstance().eventDeviceConnect -= DeviceConnectEvent;
            Singleton<DeviceManager>.GetInstance().eventDeviceConnect += DeviceConnectEvent;
            Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect -= DeviceDisconnectEvent;
            Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect += DeviceDisconnectEvent;
            bool ret = Singleton<DeviceManager>.GetInstance().IsDeviceRestartUnlock();
            // The timer is created only in this case. An untrusted or already-unlocked device gets
            // no polling.
            if (Singleton<DeviceManager>.GetInstance().IsDeviceTrusted() && ret == false)
            {
                m_timer = new Timer(1000);
                // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
                // The handler reuses the captured local ret for each check.
                m_timer.Elapsed += new ElapsedEventHandler((x, y) =>
                {
                    ret = Singleton<DeviceManager>.GetInstance().IsDeviceRestartUnlock();
                    if (ret == true)
                    {
                        if (m_timer != null)
                        {
                            m_timer.Stop();
                            m_timer.Close();
                            m_timer = null;
                        }
                        DeviceConnectEvent(Singleton<DeviceManager>.GetInstance().GetCurDeviceObj());
                    }
                });

                m_timer.AutoReset = true;
                m_timer.Enabled = true;
                m_timer.Start();
            }
        }

        /// <summary>
        /// Clearing the timer here stops polling once the control leaves the tree, even if the
        /// device never unlocked.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Singleton<DeviceManager>.GetInstance().eventDeviceConnect -= DeviceConnectEvent;
            Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect -= DeviceDisconnectEvent;
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Close();
                m_timer = null;
            }
        }

        void DeviceDisconnectEvent(IDeviceContext obj)
        {
        }
        void DeviceConnectEvent(IDeviceContext obj)
        {
        }
    }
}
