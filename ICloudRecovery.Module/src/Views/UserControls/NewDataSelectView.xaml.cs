/*
 * Code-behind for the new data selection view. On load it checks the shared main view model's
 * recovery mode against the modes that need device monitoring. On unload it proceeds only when
 * device events are marked as subscribed.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels;
using TS.MvvmLight.Messaging;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.UserControls
{
    /// <summary>
    /// NewDataSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class NewDataSelectView : UserControl
    {
        /// <summary>
        /// Starts false, and Unloaded returns early while it stays false.
        /// </summary>
        private bool _deviceEventsSubscribed;

        public NewDataSelectView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RequiresDeviceMonitoring();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!_deviceEventsSubscribed)
            {
                return;
            }

        }

        /// <summary>
        /// Reads the mode from the shared MainViewModel. It returns true only for Backup and
        /// IMBackupRestore, and false for every other DataRecoveryMode.
        /// </summary>
        private bool RequiresDeviceMonitoring()
        {
            var selectedMode = MainViewModel.Instance.DataRecoveryMode;
            return selectedMode == DataRecoveryMode.Backup ||
                   selectedMode == DataRecoveryMode.IMBackupRestore;
        }

    }
}
