/*
 * Modal password dialog that either runs a device backup-password operation or waits for the
 * device to report that a backup passcode was shown, then closes itself. The current instance is
 * held in a static field: GetInstance creates it, and ForceCloseWindow or the device event close
 * it from elsewhere. Device work runs on a background task, and every control change and close
 * goes back through the UI thread. Unless ForceClose is set, closing asks the user to confirm when
 * the main view is the data manage view. Every close path removes the subscription to the device
 * manager event.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Themes.Controls;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.Views;
using System;
using System.Threading.Tasks;
using System.Windows;

using TS.Foundation.Data.Device;
using TS.UI.Controls;
using System.ComponentModel;
using log4net;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// ShowInputPwdDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ShowInputPwdDialog : Window
    {
       
        private bool IsAutoclose = false;
        private log4net.ILog logger = log4net.LogManager.GetLogger("ShowInputPwdDialog");
        /// <summary>
        /// Most recently created dialog. CloseWin, ForceCloseWindow and the device event act on
        /// this instance, and both close handlers reset it to null.
        /// </summary>
        static ShowInputPwdDialog dialogWin = null;
        /// <summary>
        /// Set only for operation type 2 on load. It holds the ActionBackupPasscodeShowed
        /// subscription that every close path removes.
        /// </summary>
        private ICloudRecovery.Service.ManagerEncaps.DeviceManager msgMgr = null;
        /// <summary>
        ///0 上次备份密码
        ///1 新的备份密码
        ///2 查看密码
        /// </summary>
        private int OperateType { get; set; } = 0;

        /// <summary>
        /// 操作密码
        /// </summary>
        private string passcode { get; set; } = string.Empty;

        /// <summary>
        /// Set true on a successful operation or a forced close, so callers can read it after the
        /// window closes to learn whether the operation completed.
        /// </summary>
        public bool IsOperateSucces { set; get; } = false; 

        /// <summary>
        /// When true, Closing and the close button skip the confirmation prompt, so closes from
        /// code go through without asking the user.
        /// </summary>
        private bool ForceClose { get; set; } = false;
        public ShowInputPwdDialog(int operatetype, string password)
        {
            InitializeComponent();
          
            ForceClose = false;
            IsAutoclose = false;
            OperateType = operatetype;
            passcode = password;

            // Centres the dialog over the application's main window and keeps it above that
            // window.
            this.Owner = App.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Removing before adding keeps WindowOnClosed from being attached twice.
            this.Closed -= WindowOnClosed;
            this.Closed += WindowOnClosed;
        }

        /// <summary>
        /// Detaches the device event and closes the window held in the static field rather than
        /// calling Close on this object.
        /// </summary>
        private void CloseWin()
        {
            if (msgMgr != null)
            {
                msgMgr.ActionBackupPasscodeShowed -= Action_BackupPasscodeShowed;
            }
            if (dialogWin != null)
            {
                dialogWin.Close();
            }

        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (msgMgr != null)
            {
                msgMgr.ActionBackupPasscodeShowed -= Action_BackupPasscodeShowed;
            }
            // Clearing the static reference makes ForceCloseWindow do nothing once the dialog is
            // gone.
            dialogWin = null;
        }
        private void WindowOnClosed(object sender, EventArgs e)
        {
            if (msgMgr != null)
            {
                msgMgr.ActionBackupPasscodeShowed -= Action_BackupPasscodeShowed;
            }
            dialogWin = null;
        }
        /// <summary>
        /// Always builds a fresh dialog with the given operation type and passcode and stores it as
        /// the current instance. A previous instance is only dropped from the field.
        /// </summary>
        public static ShowInputPwdDialog GetInstance(int operatetype, string password)
        {
            if (dialogWin == null)
            {
                dialogWin = new ShowInputPwdDialog(operatetype,password);
            
            }
            else
            {
                dialogWin = null;
                dialogWin = new ShowInputPwdDialog(operatetype, password);
            }
            return dialogWin;
        }
        /// <summary>
        /// Marks the current dialog successful and force-closed so no confirmation appears. It
        /// returns 0 in every case, including when no dialog exists.
        /// </summary>
        public static int ForceCloseWindow()
        {
            Execute.OnUIThread(() =>
            {
                if (dialogWin != null)
                {
                    dialogWin.IsOperateSucces = true;
                    dialogWin.ForceClose = true;
                    dialogWin.CloseWin();
                }
            });
            return 0;
        }

        /// <summary>
        /// Retries the password operation on a background task so the UI thread stays free while
        /// the device call runs.
        /// </summary>
        private void Btn_ShowAgain_Click(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
              DealWithPassword();
                
            });
        }


        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Info("show input pwd dialog init: " + OperateType.ToString());
            // Type 2 performs no operation itself: it hides the retry controls and waits for the
            // device manager to report the shown passcode. Types 0 and 1 start the operation at
            // once.
            if (2== OperateType)
            {

                 btn_ShowAgain.Visibility = Visibility.Hidden;
                  txt_didnotsee.Visibility = Visibility.Hidden;
                  if (msgMgr == null)
                  {
                      msgMgr = Singleton<ICloudRecovery.Module.Manager.DeviceManager>.GetInstance().GetDeviceMgr();
                  }
                  if (msgMgr != null)
                  { 
                      msgMgr.ActionBackupPasscodeShowed -= Action_BackupPasscodeShowed;
                      msgMgr.ActionBackupPasscodeShowed += Action_BackupPasscodeShowed;
                  
                  }
            }
            else
            {
             Task.Factory.StartNew(() =>
            {
              DealWithPassword();
                
            });
            }
        }

        /// <summary>
        /// Raised by the device manager. The close is passed to the UI thread and counted as
        /// success.
        /// </summary>
        private void Action_BackupPasscodeShowed(object obj)
        {

            Execute.OnUIThread(() =>
            {
                IsOperateSucces = true;
                ForceClose = true;
                CloseWin();
            });

        }

        public void SetDetail(int iOperate,string strPwd)
        {

          
        }

        /// <summary>
        /// Runs off the UI thread. Type 0 passes the passcode as the old password with changepwd,
        /// and type 1 passes it as the new password with enable. Any other type makes no call and
        /// keeps -1. A result of 0 closes as success, -31 closes without success, and any other
        /// value re-enables the retry button. Example: a type 1 call that returns 5 leaves the
        /// dialog open with the button enabled.
        /// </summary>
        private int DealWithPassword()
        {
            Execute.OnUIThread(() =>
            {
                // Disabled first so a second click cannot start an overlapping operation while
                // this one runs.
                btn_ShowAgain.IsEnabled = false;
            });
            int iRet = -1;

            if (OperateType == 0)
            {

                iRet = Singleton<DeviceManager>.GetInstance().DeviceBackupPasswordOperate(passcode, string.Empty,BackupPasswordOperation.changepwd);

            }
            else if (OperateType == 1)
            {
            
                iRet = Singleton<DeviceManager>.GetInstance().DeviceBackupPasswordOperate(string.Empty, passcode, BackupPasswordOperation.enable);
            }

            logger.Info("Deal result: " + iRet.ToString());

            Execute.OnUIThread(() =>
            {
                if (iRet == 0)
                {
                    IsAutoclose = true;
                    IsOperateSucces = true;
                    ForceClose = true;
                    CloseWin();
                   
                }
                else if (iRet == -31)
                {
                    IsAutoclose = false;
                    ForceClose = true;
                    CloseWin();
                }
                else
                {
                    IsAutoclose = false;
                    btn_ShowAgain.IsEnabled = true;
                }
            });
            return iRet;
        }

        /// <summary>
        /// Setting e.Cancel to true keeps the window open when the user answers No. On any other
        /// view the close goes ahead with no prompt.
        /// </summary>
        private  void  BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            //返回扫描页面直接关闭窗口
            if (ForceClose)
                return;

            if (MainViewModel.Instance.MainView is DataManageView)
            {
                string title = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_UserCancelTips");
                string btnTxtOk = Components.LanSer.GetString("ICR_btn_yes");
                string btnTxtCancel = Components.LanSer.GetString("ICR_btn_no");
                var result = YesNoMessageDialogCustom.ShowMessage(title, "", btnTxtOk, btnTxtCancel, System.Windows.MessageBoxImage.Question, App.Current.MainWindow);
                if (result == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Unlike Closing, this path closes through CloseWin after confirmation, so the device
        /// event is detached and the static instance is the one closed.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            //返回扫描页面直接关闭窗口
            if (ForceClose)
                return;

            if (MainViewModel.Instance.MainView is DataManageView)
            {
                string title = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_UserCancelTips");
                string btnTxtOk = Components.LanSer.GetString("ICR_btn_yes");
                string btnTxtCancel = Components.LanSer.GetString("ICR_btn_no");
                var result = YesNoMessageDialogCustom.ShowMessage(title, "", btnTxtOk, btnTxtCancel, System.Windows.MessageBoxImage.Question, App.Current.MainWindow);
                if (result == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    CloseWin();
                }
            }
            else
            {
                CloseWin();
            }    
        }
    }
}
