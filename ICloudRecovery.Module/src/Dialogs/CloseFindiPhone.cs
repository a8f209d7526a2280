/*
 * Dialog that asks the user to turn off Find My iPhone and, when its button is clicked, checks the
 * connected device and records in IsSuccess whether the feature is off, for the caller to read
 * after the dialog closes.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AppService;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using TS.UI.Presentations;
using TS.Foundation.Message.Device;
using ICloudRecovery.Themes.Controls;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.iCloud;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// Interaction logic for closefindiphone.xaml
    /// </summary>
    public partial class CloseFindiPhone : BaseWindow
    {
        /// <summary>
        /// Mode given at construction; RemoveBackupPassword changes the button caption and adds a
        /// warning when the feature is still on.
        /// </summary>
        private CloseFmiType _curCft;

        #region Property
        //弹窗成功关闭fmi标识
        public bool IsSuccess;
        #endregion

        public CloseFindiPhone(string titleText, CloseFmiType cft = CloseFmiType.Default)
        {
            InitializeComponent();

            tbTitle.Text = titleText;

            _curCft = cft;

            if (cft == CloseFmiType.RemoveBackupPassword)
            {
                btn_next.Content = Components.LanSer.GetString("ICR_text1036_close_steps_finish");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // In DFU mode the check is skipped: the dialog closes with IsSuccess false and then
            // shows the reconnect message over the main window.
            if (Singleton<DeviceManager>.GetInstance().GetCurDeviceMode() == DeviceMode.DFU)
            {
                IsSuccess = false;

                this.Close();
                OkMessageDialogCustom.ShowMessage("", Components.LanSer.GetString("ICR_text1036_btn_reconnect"), Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Information, App.Current.MainWindow);
                return;
            }

            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
               GACategory.BackupPassword, GAction.Click_Completed_FMI, new Dictionary<string, string>());

            //判断fmi是否关闭
            if (!Singleton<DeviceManager>.GetInstance().iCloudOpenStatus(iCloudType.FindMyIphone))
            {
                IsSuccess = true;
                this.Close();
            }
            else
            {
                // While the feature is still on, the dialog stays open so the user can turn it off
                // and click again; only in RemoveBackupPassword mode is a warning shown and an
                // event reported.
                IsSuccess = false;

                if (_curCft == CloseFmiType.RemoveBackupPassword)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
                      GACategory.BackupPassword, GAction.Show_FMI_NotOff, new Dictionary<string, string>());

                    string title = Components.LanSer.GetString("ICR_text1036_find_fmi_not_closed");
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_text1036_find_fmi_not_closed_retry")
                                                    , title
                                                    , Components.LanSer.GetString("ICR_btn_ok")
                                                    , System.Windows.MessageBoxImage.Warning, this);
                }
            }

        }
    }
}
