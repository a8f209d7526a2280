/*
 * Code-behind whose Loaded and Unloaded handlers do nothing. On device disconnect it closes the
 * view model's password-input, backup-password-removal and yes/no dialogs.
 */
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Windows;
using System.Windows.Controls;
using TS.Base;
using TS.Foundation;
using TS.Foundation.Data.Device;
using AppService;
using AppService.Core;

namespace ICloudRecovery.Module.Views.Manager
{
    /// <summary>
    /// DataSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class DataSelectView : UserControl
    {
        public DataSelectView()
        {
            InitializeComponent();
        }
        private void UsCT_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UsCT_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        private void DeviceDisconnectEvent(IDeviceContext obj)
        {
            // Dispatcher.Invoke runs the closes on the UI thread and blocks the calling thread
            // until they finish, so the dialogs can be closed from wherever the event is raised.
            App.Current.Dispatcher.Invoke(() =>
            {
                DataSelectVM.Instance.CloseInputPwdDialog();
                DataSelectVM.Instance.CloseRemoveDeviceBackupPwdDialog();
                DataSelectVM.Instance.CloseYesNoMessageDialogCustom();
            });
        }
    }
}
