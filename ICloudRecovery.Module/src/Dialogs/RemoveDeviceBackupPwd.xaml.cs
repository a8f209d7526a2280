/*
 * Dialog that asks for the device backup password and verifies it, either through DeviceManager
 * directly or through a modal ShowInputPwdDialog, depending on DataSelectVM's BackupSolution. On
 * success it records IsOperateSuccess and closes with ForceClose set, which makes the Closing
 * handler skip its cancel confirmation; a failed check shows a retry message in txt_error. The
 * forget-password link closes this dialog and walks the user through a removal confirmation,
 * listening for device disconnects only while that confirmation is open. Analytics events are sent
 * at each step through SendGAManager.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Themes.Controls;
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.iCloud;
using TS.UI.Controls;
using TS.UI.Presentations;
using TSCommon;
using ILog = log4net.ILog;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// RemoveDeviceBackupPwd.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveDeviceBackupPwd : BaseWindow
    {
        private ILog _logger = LogManager.GetLogger("RemoveDeviceBackupPwd");
        /// <summary>
        /// Kept so OnClosed can close it; stays null until the first check that takes the dialog
        /// path.
        /// </summary>
        private ShowInputPwdDialog showInputPwdDialog;
        public RemoveDeviceBackupPwd()
        {
            InitializeComponent();
            this.DataContext = this;
            this.ForceClose = false;
            // Reports that the backup password prompt was shown, once per constructed window.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Show_BackupPassword, new System.Collections.Generic.Dictionary<string, string>());
        }

      

        protected override void OnClosed(EventArgs e)
        {
            // Closes the password input dialog if one was ever created, so it does not outlive
            // this window.
            if (showInputPwdDialog != null)
            {
                showInputPwdDialog.Close();
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// Read by the caller after the window closes; set to true only on a successful check and
        /// never reset.
        /// </summary>
        public bool IsOperateSuccess
        {
            get;
            private set;
        }

        /// <summary>
        /// 标记是否是内部强制关闭
        /// </summary>
        private bool ForceClose
        {
            get;
            set;
        }
      

        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            string _pwd = this.tb_password.Text;
            // An empty password does nothing: no tip, no check.
            if (_pwd.Length < 1)
                return;
            this.ShowTipText(0, Components.LanSer.GetString("ICR_devicePassword_tips_Verifying"));
            // Value 50 selects verification through DeviceManager in this process; any other value
            // hands the password to ShowInputPwdDialog.
            if (DataSelectVM.Instance.BackupSolution == 50)
            {
                // A return of 0 means the password matched; every other code is treated as an
                // incorrect password.
                int result = Singleton<DeviceManager>.GetInstance().DeviceBackupPasswordOperate(_pwd, string.Empty, BackupPasswordOperation.CheckPassWord);
                if (result == 0)
                {
                    this.IsOperateSuccess = true;
                    // ForceClose must be set before Close so BaseWindow_Closing returns without
                    // prompting.
                    this.ForceClose = true;
                    this.Close();
                }
                else
                {
                    this.ShowTipText(1, Components.LanSer.GetString("ICR_text1036_password_incorrect_retry"));
                }
            }
            else
            {
                // Extra situation reports are sent only in IMBackupRestore mode.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "UnclockScreenTip");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_UnclockScreenTip");
                }
                this.showInputPwdDialog = ShowInputPwdDialog.GetInstance(0, _pwd);
                // ShowDialog blocks until the input dialog closes, after which its IsOperateSucces
                // flag decides the outcome.
                this.showInputPwdDialog.ShowDialog();
                if (this.showInputPwdDialog.IsOperateSucces)
                {
                    this.IsOperateSuccess = true;
                    this.ForceClose = true;
                    this.Close();
                }
                else
                {
                    this.ShowTipText(1, Components.LanSer.GetString("ICR_text1036_password_incorrect_retry"));
                }
            }

        }

        private void tb_Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The decrypt button is enabled only while the box holds text, and any edit hides an
            // earlier error.
            if (tb_password.Text.Length > 0 && tb_password.Text != "")
            {
                this.btn_Decrypt.IsEnabled = true;
            }
            else
            {
                this.btn_Decrypt.IsEnabled = false;
            }
            this.ShowTipText(-1, "");
        }

        private void ShowTipText(int type, string text)
        {
            // Type 1 shows text in txt_error; 0 and every other value collapse it and leave its
            // text unchanged.
            if (type == 1)
            {
                txt_error.Visibility = System.Windows.Visibility.Visible;
                this.txt_error.Text = text;
            }
            else if (type == 0)
            {
                txt_error.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                txt_error.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        RelayCommand import_Jump4uKeyLink_Command;

        public RelayCommand Import_Jump4uKeyLink_Command
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                if (import_Jump4uKeyLink_Command == null)
                {
                    import_Jump4uKeyLink_Command = new RelayCommand(import4uKeyLink);
                }
                return import_Jump4uKeyLink_Command;
            }
        }

        private void import4uKeyLink(object para)
        {
            // Reports the click, then asks AgentSupportImpl to open the iCloudUnlocker product
            // link.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AnalyzingDevice, "ClickToiTunesBackup");
            AgentSupportImpl agentSupport = new AgentSupportImpl();
            agentSupport.JumpLink(ProductLinkType.iCloudUnlocker, "Unlocker");
        }

        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            // Internal closes after a successful check skip the confirmation entirely.
            if (this.ForceClose)
                return;
            // Confirmation is asked only when the data manage view is showing and the scan status
            // is Scanning; answering anything other than Yes cancels the close.
            if (MainViewModel.Instance.MainView is DataManageView && DataManageVM.Instance.ScanResult == ScanResultType.Scanning)
            {
                string tip = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_UserCancelTips");
                string sure = Components.LanSer.GetString("ICR_btn_yes");
                string cancel = Components.LanSer.GetString("ICR_btn_no");
                TS.UI.Controls.MessageBoxResult rt = YesNoMessageDialogCustom.ShowMessage(tip, "", sure, cancel, MessageBoxImage.Question, App.Current.MainWindow);
                if (rt == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Txt_forget_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label for the report: outside IMBackupRestore the selected types are joined with
                // semicolons, so types A and B give "A;B"; in IMBackupRestore it is the selected
                // item's IMType, or null when nothing is selected.
                string typeStr = MainViewModel.Instance.DataRecoveryMode != DataRecoveryMode.IMBackupRestore ? string.Join(";", DataSelectVM.Instance._selectTypes) : IMBackRestoreVM.Instance.SelectedItem?.IMType.ToString();
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Click_ForgetPassword, new System.Collections.Generic.Dictionary<string, string>() { { "Label1", typeStr } });
                // This close goes through BaseWindow_Closing with ForceClose false, so during a
                // scan the user may be asked to confirm; the steps below run after Close returns.
                this.Close();
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Show_BkpPwdConfirm, new System.Collections.Generic.Dictionary<string, string>());
                Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect -= new DeviceManager.DeviceDisconnectEventHandler(this.OnDeviceDisconnectEvent);
                // Removing before adding keeps one subscription; the disconnect handler is active
                // only while the confirmation box below is open.
                Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect += new DeviceManager.DeviceDisconnectEventHandler(this.OnDeviceDisconnectEvent);
                string info = Components.LanSer.GetString("ICR_text1036_sure_to_remove_password");
                TS.UI.Controls.MessageBoxResult rtt = YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_text1036_sure_to_remove_password_tips"), info, Components.LanSer.GetString("ICR_text1036_btn_start_remove"), Components.LanSer.GetString("ICR_text1030_cancel"), MessageBoxImage.Question, App.Current.MainWindow);
                // Unsubscribed again once the box returns, whether it was answered or closed by
                // the disconnect handler.
                Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect -= new DeviceManager.DeviceDisconnectEventHandler(this.OnDeviceDisconnectEvent);
                if (rtt == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Click_StartRemoval, new System.Collections.Generic.Dictionary<string, string>());
                    // When Find My iPhone is on, the user must finish the tutorial dialog; if it
                    // reports no success the method returns without the start-removal report.
                    if (Singleton<DeviceManager>.GetInstance().iCloudOpenStatus(iCloudType.iCloudFindMyIphone))
                    {
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Show_FMI_Tutorial, new System.Collections.Generic.Dictionary<string, string>());
                        CloseFindiPhone cfi = new CloseFindiPhone(Components.LanSer.GetString("ICR_text1036_follow_steps_to_close_fmi"), CloseFmiType.RemoveBackupPassword)
                        {
                            Owner = App.Current.MainWindow,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        cfi.ShowDialog();
                        if (!cfi.IsSuccess)
                            return;
                    }
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.BackupPassword, GAction.Show_StartRem_BkpPwd, new System.Collections.Generic.Dictionary<string, string>());
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow is logged and swallowed, leaving the dialogs as they
                // are.
                _logger.Error("Txt_forget_MouseUp ex: " + ex.ToString());
            }
        }

        private void OnDeviceDisconnectEvent(IDeviceContext obj)
        {
            // Dialog work is marshalled to the UI thread with Dispatcher.Invoke, which blocks the
            // raising thread until it finishes.
            App.Current.Dispatcher.Invoke(() =>
           {
               try
               {
                   // The handler detaches itself first, so a second disconnect during the
                   // reconnect message is not handled again.
                   Singleton<DeviceManager>.GetInstance().eventDeviceDisconnect -= new DeviceManager.DeviceDisconnectEventHandler(this.OnDeviceDisconnectEvent);
                   // Closes the pending Yes/No confirmation, then shows the reconnect notice over
                   // the main window.
                   YesNoMessageDialogCustom.CloseDialog();
                   OkMessageDialogCustom.ShowMessage("", Components.LanSer.GetString("ICR_text1036_btn_reconnect"), Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Asterisk, App.Current.MainWindow);
               }
               catch (Exception ex)
               {
                   _logger.Error("OnDeviceDisconnectEvent ex: " + ex.ToString());
               }
           });
        }
    }
}
