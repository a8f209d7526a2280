/*
 * Checks and starts a recovery of the selected data onto the connected device, and exposes the
 * commands that lead there. RecoverCommand picks RecoverToDevice or RecoverToPC from
 * CurrentRecoverType. RecoverToDevice sends GA reports for the current
 * MainViewModel.Instance.DataRecoveryMode. In IMBackupRestore mode it swaps the main view and
 * stops. In other modes it runs a chain of guards: selection, paid user, registration limit,
 * device mode, trust and unlock, and for messages the FindMyiPhone status, disk space and backup
 * password. Only after every guard passes does it pass the file count and recover type to the
 * DataRecoverVM singleton and open the modal RecoverDataToPCDialog. ShowSettingsDialog sets
 * MainViewModel.Instance.IsOcclusion before its own modal dialog opens and clears it after the
 * dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using TS.Common.Helper;
using TS.UI.Presentations;
using TS.Foundation.Data.Device;
using ICloudRecovery.Themes.Controls;
using TS.UI.Controls;
using AppService.Component;
using TS.Common;
using TS.Foundation.Data.iCloud;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using System.Printing;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.Views.Manager.IMBackRestore;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using TSCommon;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        /// <summary>
        /// Each failed guard below shows a message, sends a report or does nothing visible, then
        /// returns before DataRecoverVM receives the file count and recover type. This keeps the
        /// recover dialog closed unless every check passed. The para argument is not read.
        /// </summary>
        private void RecoverToDevice(object para)
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.DevcieClickRecover, "");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.DevcieClickRecoverToDevice, "Null");
                ICR_LogHelper.WriteLog("DevcieClickRecoverToDevice");

            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesClickRecover, "");

                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes,
                   GAction.RecoveryDevice, "Null");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                // The label is "Message" only when SelectedModel is non-null and shows Messages.
                // Any other case, including a null SelectedModel, gives "Contact".
                var modeltype = "";
                if (SelectedModel?.SwitchType == DataManageType.Messages)
                {
                    modeltype = "Message";
                }
                else
                {
                    modeltype = "Contact";
                }

                // With a null SelectedModel this comparison is false, so the report carries
                // modeltype rather than "Null".
                if (SelectedModel?.SelectedType == DataSelectedType.UnSelect)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudClickRecover, "Null");
                }
                else
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudClickRecover, modeltype);

                }
            }

            // The two IMBackupRestore blocks run one after the other. Together they send their
            // reports, set the page label and hand the selected item to the restore view.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                //restore to  device
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.ShowDataToRestore, "ToDevice");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppShowDataToRestore, GALabel.GetInstance().AppFunctionSelect + "_ToDevice");
                GALabel.GetInstance().UserClickPage = "RestoreToDevice";


            }

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.FromPrevioustoRestorePage, "ShowData");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppFromPrevioustoRestorePage, GALabel.GetInstance().AppFunctionSelect + "_ShowData");

                IMBackRestoreVM.Instance.ReadyToRestoreFrom = 2; //来自设备解析
                // Marks the item ready before the view is built, so the new view opens on the
                // ready-to-restore state.
                IMBackRestoreVM.Instance.SelectedItem.State = BackUpOrRestoreState.ReadyToRestore;

                var device = IMBackRestoreVM.Instance.SelectedItem;
                // The localized templates take the item's ConnectDeviceInfo and IMName as format
                // arguments.
                IMBackRestoreVM.Instance.SelectedItem.ReadyRestoreDeviceInfo = string.Format(LanSer.GetString("ICR_SocialApp_RestoreAppDataInfo"), device.ConnectDeviceInfo, device.IMName);
                IMBackRestoreVM.Instance.SelectedItem.ReadyRestoreDataTip = string.Format(LanSer.GetString("ICR_SocialApp_RestoreRiskTip"), device.IMName);
                IMBackRestoreVM.Instance.SelectedItem.ReadyRestoreRiskTip = string.Format(LanSer.GetString("ICR_SocialApp_RestoreRiskClear"), device.IMName);
                // The view is bound to the selected item itself, not to IMBackRestoreVM.
                MainViewModel.Instance.MainView = new IMBackupRestoreView { DataContext = IMBackRestoreVM.Instance.SelectedItem };
             

          
                // Returning here skips the type reset, every guard and the recover dialog for
                // backup-restore mode.
                return;
            }

            // Runs before the selection and license guards, so the reset has already happened even
            // when a later guard returns. AddType below then records only the category currently
            // shown.
            DataRecoverVM.Instance.ResetTypes();

            // Stays 0 when SelectedModel is null or shows neither Contacts nor Messages, and
            // AddFileCount then receives 0.
            int fileCount = 0;

            if (Instance.SelectedModel?.SwitchType == DataManageType.Contacts)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverProportion, GAction.Contact, "RecoverToDevice002");
                // The category entry is looked up in DataTypeItems. If its SelectedType is
                // UnSelect, the user is asked to select data and nothing else happens.
                DataModel model = DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Contacts);
                if (model.SelectedType == DataSelectedType.UnSelect)
                {
                    var result = OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_SelectData"), "", LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return;
                }
                // Contacts are counted by IsSelected. For example, 5 checked entries in
                // ContactsFileterList give fileCount 5.
                fileCount = ContactsVM.Instance.ContactsFileterList.Where(y => y.IsSelected).Count();
                DataRecoverVM.Instance.AddType(DataManageType.Contacts);


            }
            else if (Instance.SelectedModel?.SwitchType == DataManageType.Messages)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverProportion, GAction.Message, "RecoverToDevice");
                DataModel model = DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messages);
                if (model.SelectedType == DataSelectedType.UnSelect)
                {
                    var result = OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_SelectData"), "", LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return;
                }
                // Chats count once each when their SelectedType is anything other than UnSelect.
                // So 3 such chats give fileCount 3, however many messages each holds.
                fileCount = MessageVM.Instance.ChatsFileterList.Where(y => y.SelectedType != DataSelectedType.UnSelect).Count();
                DataRecoverVM.Instance.AddType(DataManageType.Messages);


            }

            GA_SizeAndCount();

            #region 免费用户
            // Unpaid users always stop here. Two purchase reports with the same labels are sent,
            // plus a TrialBox report in FromDevice mode, then the register-limit dialog opens and
            // the method returns, whatever that dialog's outcome.
            if (!iCloudMethodAction.IsPayUser)
            {
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Recover_Scan";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                    null, 0, GACategory.AllPurchase, GAction.Show_Buy,
                    new Dictionary<string, string>()
                    {
                    {"Label1","Upgrade"},
                    {"Label2","Upgrade_Recover_Scan"}
                    }, null);
                iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                {
                    {"Label1","Upgrade"},
                    {"Label2","Upgrade_Recover_Scan"}
                });

                RegisterLimitDialogRequest request = new RegisterLimitDialogRequest();
                request.Owner = Application.Current.MainWindow;
                request.LimitValue = "RecoverToDevice";
                request.IsClickRecover = true;
                request.GetShowUpgradeSource = ShowUpgradeSource.ClickRecover;
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                }
                iCloudMethodAction.iCloudRegisterLimitDialog(request);

                return;
            }
            #endregion
            #region 设备绑定数量
            #region 超量List赋值和超量判断
            // The limit check is keyed on DataSelectVM.Instance.iTunesBackupUUID. When it returns
            // false, every branch below returns.
            if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // In iCloud mode, Yes opens the purchase flow and No opens the feedback link.
                    var result = YesNoMessageDialogCustom.ShowMessage(string.Format(LanSer.GetString("ICR_iCloud_AppleIdOverLimit"), AppConfig.Name), "",
                       LanSer.GetString("ICR_menu_buy"), LanSer.GetString("ICR_btn_contact_us"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    if (result == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        Common.BuyProduct(ClickFunctionType.Public);
                        return;
                    }
                    if (result == TS.UI.Controls.MessageBoxResult.No)
                    {
                        new AgentSupportImpl().JumpLink(ProductLinkType.ProductID_Feedback, ProductLinkTypeNameList.ProductIDFeedbackDirectTicketCreate);
                        return;
                    }
                    // Closing the dialog without Yes or No also ends the recovery.
                    return;
                }
                else
                {
                    // Outside iCloud mode, the dialog only appears when the helper reports a
                    // network error.
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        var result = OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_iCloud_NetWorkError"), "",
                            LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        return;
                    }
                    else
                    {
                        // For other limit failures outside iCloud mode, only a report is sent and
                        // no message is shown before returning.
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice, "");
                        return;
                    }
                }
            }
            #endregion
            #endregion 设备绑定超量

            // The mode is read once and tested against three states, each with its own message.
            DeviceMode curMode = DeviceManager.GetInstance().GetCurDeviceMode();
            if (curMode == DeviceMode.Disconnected)
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_PleaseConnect"), "",
                LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                return;
            }
            if (curMode == DeviceMode.DFU)
            {
                // The DFU and Recovery messages add the fix-system text after a blank line.
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_PleaseExitDFU") + "\n\n" +
                                                    LanSer.GetString("ICR_RecoverToDevice_PleaseFixSystem"), "",
                LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                return;
            }
            if (curMode == DeviceMode.Recovery)
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_PleaseExitRecovery") + "\n\n" +
                                                    LanSer.GetString("ICR_RecoverToDevice_PleaseFixSystem"), "",
                LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                return;
            }

            IDeviceContext dobj = DeviceManager.GetInstance().GetCurDeviceObj();
            var islock = DeviceManager.GetInstance().IsDeviceRestartUnlock();
            // Both conditions are required. An untrusted device, or one not unlocked since
            // restart, ends the method with no message from this code.
            if (!dobj.IsTrust || !islock)
            {
                return;
            }

            if (Instance.SelectedModel?.SwitchType == DataManageType.Messages)
            {
                #region 关闭查找功能

                // The dialog gives the user a chance to turn the feature off. The status is read
                // again after the dialog closes, and the method returns if it is still on.
                if (DeviceManager.GetInstance().iCloudOpenStatus(iCloudType.FindMyiPhone))
                {
                    //提示先去关闭查找iPhone，因为查找了这个会影响恢复云端信息
                    Window win = new CloseFindiPhone(LanSer.GetString("ICR_RecoverToDevice_Close_FindmyiPhone"), CloseFmiType.Default);
                    win.Owner = Application.Current.MainWindow;
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.ShowDialog();

                    //查找iPhone还是开启的时候
                    if (DeviceManager.GetInstance().iCloudOpenStatus(iCloudType.FindMyiPhone))
                    {
                        return;
                    }
                }

                #endregion
                #region 容量判断
                // When no disk info is returned, the device-space check is skipped and the flow
                // goes on to the PC-space check.
                DeviceDiskInfo dinfo = DeviceManager.GetInstance().GetCurDeviceDiskInfo();
                if (dinfo != null)
                {
                    Logger.Info("Recover msg to device, diskinfo: " + dinfo.TotalDataAvailable);

                    // Logs the available value first, so the log records the number that was
                    // compared against DEVICE_RESERVED_SPACE.
                    if (dinfo.TotalDataAvailable < ICloudRecovery.Service.ApplicationContext.DEVICE_RESERVED_SPACE)
                    {
                        Logger.Info("Recover msg to device, device space too small: " + dinfo.TotalDataAvailable);

                        OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_NoDeviceSpace_Two"), "",
                        LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        return;
                    }
                }

                // Free space is measured for the directory returned by GetUltdataSavePath, not for
                // the system drive.
                long diskFreeSpace = DiskHelper.GetSpecifyDirectoryFreeSpace(ICR_DiskSpaceHelper.GetUltdataSavePath());
                // The threshold is 2 * 1024 * 1024 * 1024 = 2,147,483,648 bytes. Casting 2 to long
                // first keeps the product in 64-bit arithmetic; as int it would exceed the int
                // maximum of 2,147,483,647.
                if (diskFreeSpace < (long)2 * 1024 * 1024 * 1024)
                {
                    Logger.Info("Recover msg to device, pc space too small: " + diskFreeSpace);

                    OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_NoDiskSpace"), "",
                    LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return;
                }

                #endregion

                #region 聊天记录支持设置密码备份
                //恢复聊天记录到设备的时候，设备上如果有密码。 那么弹出"设置/还原密码"提示，让用户输入正确的密码才能去还原信息到设备上
                if (DeviceManager.GetInstance().DeviceHaveBackupPassword())
                {
                    Logger.Info("Have backup pwd, need to remove device backup pwd first!");

                    RemoveDeviceBackupPwd rdbpwdWin = new RemoveDeviceBackupPwd();
                    rdbpwdWin.Owner = Application.Current.MainWindow;
                    rdbpwdWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rdbpwdWin.ShowDialog();
                    if (!rdbpwdWin.IsOperateSuccess)
                    {
                        return;
                    }
                }
                #endregion
            }


            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudStartRecoveryDevice, string.Empty);
            }

            // Reached only after all guards pass. The count and recover type are set right before
            // the dialog that runs the recovery opens.
            DataRecoverVM.Instance.AddFileCount(fileCount, 0);
            DataRecoverVM.Instance.SetRecoverType(DataRecoverType.RecoverToDevice);



            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes,
                   GAction.RecoveryDeviceStart, "Null");
            }


            // The start time is recorded just before the modal dialog opens.
            _startRecover = DateTime.Now;

            // ShowDialog blocks until the dialog closes. The finally block clears _recoverDlg even
            // if ShowDialog throws, so the field refers to the dialog only while it is open.
            _recoverDlg = RecoverDataToPCDialog.GetInstance();
            try
            {
                _recoverDlg.ShowDialog();
            }
            finally
            {
                _recoverDlg = null;
            }
        }

        /// <summary>
        /// Each getter creates its command on first access and returns that same instance
        /// afterwards.
        /// </summary>
        public RelayCommand RecoverToPCCommand
        {
            get
            {
                if (_recoverToPCCommand == null)
                {
                    _recoverToPCCommand = new RelayCommand(RecoverToPC);
                }
                return _recoverToPCCommand;
            }
        }

        public RelayCommand RecoverCommand
        {
            get
            {
                if (_recoverCommand == null)
                {
                    // Sets the recover source, reports the scan-category label, and calls
                    // CommonAccountCenterPoll before dispatching. CurrentRecoverType values Device
                    // and SaveDevice go to RecoverToDevice; every other value goes to RecoverToPC.
                    _recoverCommand = new RelayCommand(p =>
                        {
                            iCloudMethodAction.SetICloudRecoverSource(("Recover"));
                            //将扫描场景传给埋点
                            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Click_iCloudRecover",
                                iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                                {
                                {"Label1",iCloudMethodAction.GetICloudScanCategoryLabel()},
                                {"Label2","Recover"}
                                });

                            iCloudMethodAction.CommonAccountCenterPoll();

                            switch (CurrentRecoverType)
                            {
                                case RecoverType.Device:
                                case RecoverType.SaveDevice:
                                    RecoverToDevice(null);
                                    break;
                                default:
                                    RecoverToPC(null);
                                    break;
                            }
                        });
                }

                return _recoverCommand;
            }
        }

        public RelayCommand ShowSettingsCommand
        {
            get
            {
                if (_showSettingsCommand == null)
                {
                    _showSettingsCommand = new RelayCommand(ShowSettingsDialog);
                }
                return _showSettingsCommand;
            }
        }
        private void ShowSettingsDialog(object para)
        {
            // Label1 becomes null when Instance or SelectedModel is null.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null,
                            0, GACategory.RAClick, GAction.RASettingClick, new Dictionary<string, string>()
            {
                        {"Label1", Instance?.SelectedModel?.SwitchType.ToString()},
            });
            RecoverSettingVM.Instance.SetShowedDataTypes(null); //reset
            // Set before the modal settings dialog opens and cleared after ShowDialog returns, so
            // it is true only while the dialog is shown.
            MainViewModel.Instance.IsOcclusion = true;
            var win = new RecoverSettingDialog();
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();

            MainViewModel.Instance.IsOcclusion = false;
        }
    }
}
