/*
 * Code-behind for the progress window shown while selected data is recovered to the PC or restored
 * to a device; every binding and status text goes through the shared DataRecoverVM singleton set
 * as its DataContext. A static dialogWin field holds the most recently created window and is
 * cleared when a window closes. Loaded resets the stop flag, sets the opening title, subscribes to
 * the recovery-finish and file-error events and sends analytics; Unloaded unsubscribes and calls
 * OpenRecoverPath with the stored result. The finish handler runs on the UI thread, switches
 * panels and titles by result and closes the window on failure. The cancel and close buttons both
 * go through isCancelDialog, which closes directly once finished and otherwise asks the user to
 * confirm stopping.
 */
using AppService.Component;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using TS.UI.Controls;
using AppService.Core;
using System.Collections.Generic;
using ICloudRecovery.Module.Manager;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Windows.Media.Animation;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromiTunes;
using ICloudRecovery.Themes.Controls;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// RecoverDataToPC.xaml 的交互逻辑
    /// </summary>
    public partial class RecoverDataToPCDialog : BaseWindow
    {
        /// <summary>
        /// Set true when the window loads and when the cancel button is clicked, and false when
        /// recovery fails or completes with a non-success result.
        /// </summary>
        public bool isUserClickCloseBtn;
        /// <summary>
        /// Result handed to OpenRecoverPath on unload and on closing after finish; it stays Fail
        /// until the finish event stores the real result, so an unload before that passes Fail.
        /// </summary>
        DataRecoverVM.RecoverResult tempResult = DataRecoverVM.RecoverResult.Fail;
        /// <summary>
        /// Instance reached by GetInstance, CloseWin and CloseButton_Click; both close hooks set it
        /// back to null.
        /// </summary>
        private static RecoverDataToPCDialog dialogWin;

        /// <summary>
        /// Set by a NetworkError file event and read only on success, where it replaces FailTip
        /// with the download-failed text.
        /// </summary>
        private bool _hasNetworkError = false;
        public RecoverDataToPCDialog()
        {
            this.InitializeComponent();
            this.DataContext = DataRecoverVM.Instance;
            this.Owner = App.Current.MainWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.isUserClickCloseBtn = false;
            // Removing before adding keeps WindowOnClosed attached at most once.
            this.Closed -= WindowOnClosed;
            this.Closed += WindowOnClosed;
        }

        /// <summary>
        /// Creates a new window on every call, whether or not one already exists; the earlier
        /// reference is simply replaced and is not closed here.
        /// </summary>
        public static RecoverDataToPCDialog GetInstance()
        {
            if (dialogWin == null)
            {
                dialogWin = new RecoverDataToPCDialog();
            }
            else
            {
                dialogWin = null;
                dialogWin = new RecoverDataToPCDialog();
            }
            return dialogWin;
        }

        /// <summary>
        /// Clearing the static field on close keeps CloseWin and later lookups from reaching a
        /// window that is already closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            dialogWin = null;
        }
        private void WindowOnClosed(object sender, EventArgs e)
        {
            dialogWin = null;
        }
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //重置停止按钮功能
            DataRecoverVM.Instance.StopRecovery = false;
            isUserClickCloseBtn = true;
            //提示txt文本的设置
            SetTipText(0);
            // Both subscriptions are undone in BaseWindow_Unloaded, so the shared singleton and
            // the static error event do not keep a closed window alive.
            DataRecoverVM.Instance.eventRecoverFinish += Instance_eventRecoverFinish;
            ICR_FileHelper.ErrorEvent += FileHelper_ErrorEvent;

            var funcsource = ICR_GAHelper.GetAllCoreFuncSource();
            // Analytics are sent only when the core function source is not the backup-restore
            // module; the same check guards every report below.
            if (!ICR_GAHelper.IsBackRestoreModule(funcsource))
            {
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funcsource, null, 0,
                    GACategory.DataRecover, GAction.TriggerRecover,
                    new Dictionary<string, string>()
                    {
                    { "label1", DataManageVM.Instance.GetTriggerRecoverLabel1() },
                    { "label2", "PC" },
                    { "Label3", iCloudListVM.Instance.IsScanLocalFileGA }
                    });

                iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_Recover", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                {
                { "Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                { "Label2", iCloudMethodAction.GetICloudRecoverSource() }
                });
            }
            //导出模式下没有取消按钮
            if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
            {
                // In PC export mode this text element is hidden.
                expot_txt.Visibility = Visibility.Hidden;
            }

        }

        private void BaseWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            DataRecoverVM.Instance.eventRecoverFinish -= Instance_eventRecoverFinish;
            ICR_FileHelper.ErrorEvent -= FileHelper_ErrorEvent;
            // Runs on every unload with whatever result was last stored, including the Fail
            // default if the finish event never arrived.
            DataRecoverVM.Instance.OpenRecoverPath(tempResult);
        }

        private void FileHelper_ErrorEvent(object sender, DownloadErrorType e)
        {
            // The title is set to the lack-of-space text for every error type, NetworkError
            // included.
            DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_InsFileDownLackOfSpaceTip");
            switch (e)
            {
                case DownloadErrorType.LackOfSpace:
                    // Inserts the first character of the sender's text into the tip; for a sender
                    // whose text is a path like D:\Backup that is D.
                    DataRecoverVM.Instance.FailTip = string.Format(LanSer.GetString("ICR_InsFileDownLackOfSpaceTip1"), sender.ToString().Substring(0, 1));
                    break;
                case DownloadErrorType.NoPermissions:
                    DataRecoverVM.Instance.FailTip = string.Format(LanSer.GetString("ICR_NoPermissionsTip"), sender.ToString().Substring(0, 1));
                    break;
                case DownloadErrorType.NetworkError:
                    // A network error only raises the flag; it is shown later when the recovery
                    // finishes.
                    _hasNetworkError = true;
                    break;
            }
        }

        private void Instance_eventRecoverFinish(object sender, DataRecoverVM.RecoverResult result)
        {
            // Set before switching to the UI thread so the progress reads as full, e.g. 250 of
            // 250.
            DataRecoverVM.Instance.Current = DataRecoverVM.Instance.Total;
            Execute.OnUIThread(() =>
            {
                // ga触发条件
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudRecoveryDeviceSuccess,
                            string.Empty);
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudRecoveryPCSuccess,
                            string.Empty);
                    }
                }
                var yesNoMessgeDialog = ICR_WindowsHelper.GetWindowByTypeName("YesNoMessageDialogCustom");
                // Closes any open stop-confirmation prompt, since the recovery it asked about has
                // already ended.
                yesNoMessgeDialog?.Close();

                // Stored for Unloaded and isCancelDialog, which pass it to OpenRecoverPath.
                tempResult = result;
                string scanResult = string.Empty;
                // Three outcomes: Success shows the finished panel, Fail closes the window and
                // shows a message, and any other result shows the partial-finish panel with the
                // confirm button.
                if (result == DataRecoverVM.RecoverResult.Success)
                {
                    scanResult = "successfully";
                    //提示txt文本的设置
                    SetTipText(1);
                    DataRecoverVM.Instance.RecoverPercent = 100;
                    // The cancel button becomes a confirm button; clicking it then goes through
                    // the FinishFlag path in isCancelDialog.
                    this.btn_Cancel.Content = LanSer.GetString("ICR_SocialApp_Confirm");
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                    {
                        if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.RecoveryDeviceStart, "Null");
                        }
                        else if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.RecoveryPcSucc, "Null");
                        }
                    }
                    if (_hasNetworkError)
                    {
                        DataRecoverVM.Instance.FailTip = LanSer.GetString("ICR_InsFileDownFailedTip");
                    }
                    DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_DataRecoveryComplete");
                    // SuccessNum is formatted into the save-tips text.
                    DataRecoverVM.Instance.SuccessTip = string.Format(LanSer.GetString("ICR_Save_tips"), DataRecoverVM.Instance.SuccessNum);
                    scan_Finish.Visibility = Visibility.Visible;
                    saving_stc.Visibility = Visibility.Collapsed;
                    if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        // Restores to a device hide the success count.
                        Succ_Num.Visibility = Visibility.Collapsed;
                    }
                }
                else if (result == DataRecoverVM.RecoverResult.Fail)
                {
                    scanResult = "failed";
                    this.isUserClickCloseBtn = false;
                    // Exceptions from the analytics call are swallowed so closing the window and
                    // showing the failure message below still happen.
                    try
                    {
                        // Whole seconds since the recovery started, e.g. 83.7 seconds gives 83.
                        double info_eclipsedTime = Math.Floor((DateTime.Now - DataManageVM.Instance._startRecover).TotalSeconds);
                        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                        {
                           { "Label1",iCloudMethodAction.GetICloudScanCategoryLabel()},
                           { "Label2",iCloudMethodAction.GetICloudRecoverSource()},
                           { "Label3",info_eclipsedTime.ToString()},
                           { "Label4","Fail"},
                           { "Label5",  "null"},
                        });
                    }
                    catch (Exception)
                    {
                    }

                    // Closes the instance held in the static field before the modal failure
                    // message appears over the main window.
                    CloseWin();
                    ShowFailMessage();
                }
                else
                {
                    scanResult = "completely";
                    this.isUserClickCloseBtn = false;
                    DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_DataRecoveryComplete");
                    this.btn_Cancel.Content = LanSer.GetString("ICR_SocialApp_Confirm");
                    scan_Fail_Finish.Visibility = Visibility.Visible;
                    saving_stc.Visibility = Visibility.Collapsed;
                }
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // ga触发条件
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudRecoverFinsh, scanResult);
                }
                // Same elapsed-time value as in the Fail branch, kept as text for the reports
                // below; every outcome reaches this point.
                string info_eclipsedTime2 = Math.Floor((DateTime.Now - DataManageVM.Instance._startRecover).TotalSeconds).ToString();

                var funcsource = ICR_GAHelper.GetAllCoreFuncSource();
                if (!ICR_GAHelper.IsBackRestoreModule(funcsource))
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funcsource, null, 0,
                        GACategory.DataRecover, GAction.ResultRecover,
                        new Dictionary<string, string>()
                        {
                        { "Label1", info_eclipsedTime2 },
                        { "Label2", result == DataRecoverVM.RecoverResult.Success ? "Success" : "Fail" },
                        { "Label3", result.ToString() },
                        { "Label4", iCloudListVM.Instance.IsScanLocalFileGA }
                        });

                    iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_iCloudRecoverEnd", iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
                    {
                       { "Label1", iCloudMethodAction.GetICloudScanCategoryLabel()},
                       { "Label2", iCloudMethodAction.GetICloudRecoverSource()},
                       { "Label3", info_eclipsedTime2},
                        { "Label4", result == DataRecoverVM.RecoverResult.Success ? "Success" : "Fail" },
                       { "Label5",  "null"},
                    });
                }
                // Backup export reports are sent only when the function source is the iPhone
                // backup feature, regardless of the backup-restore check above.
                if (Equals(CoreFunc.Backup_iPhone, funcsource))
                {
                    if (Equals(DataRecoverVM.RecoverResult.Success, result))
                    {
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, null, 0,
                        GACategory.iPhoneBackup, GAction.ExportSuccessful,
                        new Dictionary<string, string>() { { "label1", DataRecoverVM.Instance.Total.ToString() }, { "label2", (DataRecoverVM.Instance.TotalSize / 1024 / 1024).ToString("f2") + "MB" }, { "Label3", info_eclipsedTime2 } });
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, null, 0,
                        GACategory.iPhoneBackup, GAction.ExportFailed,
                        new Dictionary<string, string>() { { "label1", DataRecoverVM.Instance.Total.ToString() }, { "label2", (DataRecoverVM.Instance.TotalSize / 1024 / 1024).ToString("f2") + "MB" }, { "Label3", info_eclipsedTime2 } });
                    }
                }

            });
        }

        /// <summary>
        /// Closes whichever window the static field holds, which after GetInstance is the most
        /// recently created one, not necessarily this instance.
        /// </summary>
        private void CloseWin()
        {
            if (dialogWin != null)
            {
                dialogWin.Close();
            }

        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set just before it is checked, so closing depends only on
            // isCancelDialog.
            isUserClickCloseBtn = true;
            if (isUserClickCloseBtn)
            {
                if (isCancelDialog())
                {
                    CloseWin();
                }

            }
        }

        /// <summary>
        /// Returns true when the window should close. Once the recovery has finished it opens the
        /// output path and returns true without asking; otherwise it shows a modal yes/no prompt
        /// and stops the work only on Yes.
        /// </summary>
        private bool isCancelDialog()
        {
            if (DataRecoverVM.Instance.FinishFlag)
            {
                // Opens the output location for the stored result.
                DataRecoverVM.Instance.OpenRecoverPath(tempResult);
                var funcsource = ICR_GAHelper.GetAllCoreFuncSource();
                if (!ICR_GAHelper.IsBackRestoreModule(funcsource))
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(funcsource, null, 0,
                        GACategory.Popup_Recover, GAction.Click_View, new Dictionary<string, string>());
                }
                return true;
            }
            // Modal prompt owned by the main window; the finish handler closes it by type name if
            // the recovery ends while it is open.
            var btnResult = YesNoMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_Canel_StopSaveTips"), LanSer.GetString("ICR_Canel_StopSaveTitles"),
                   LanSer.GetString("ICR_btn_yes"), LanSer.GetString("ICR_btn_no"), System.Windows.MessageBoxImage.Question, App.Current.MainWindow);
            if (btnResult == TS.UI.Controls.MessageBoxResult.Yes)
            {
                // Checked again because the recovery can finish while the prompt is waiting for an
                // answer.
                if (DataRecoverVM.Instance.FinishFlag)
                {
                    DataRecoverVM.Instance.OpenRecoverPath(tempResult);
                }
                //停止下载txt等
                DataRecoverVM.Instance.StopRecovery = true;

                //中断恢复函数线程
                ICR_FileHelper.Stop();
                //中断取消
                if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice && DataRecoverVM.Instance.SelectedTypes.FirstOrDefault() == DataManageType.Messages)
                {
                    DeviceManager.GetInstance().StopRestoreMessageToDevice();
                }

                return true;
            }

            // No closes nothing and the recovery continues.
            return false;
        }

        /// <summary>
        /// Sets ExportTitle on the UI thread: stage 0 gives the in-progress text, stage 1 the
        /// finished text, and any other value changes nothing.
        /// </summary>
        private void SetTipText(int iStage)
        {
            Execute.OnUIThread(() =>
            {
                if (iStage == 0)//显示**正在导出
                {
                    if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        // Only the first selected type decides the title; types other than
                        // Messages and Contacts leave the title unchanged.
                        var item = DataRecoverVM.Instance.SelectedTypes.FirstOrDefault();
                        if (item == DataManageType.Messages)
                        {
                            DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_RecoverToDevice_Messages_Restoring");
                        }
                        else if (item == DataManageType.Contacts)
                        {
                            DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_RecoverToDevice_Contacts_Restoring");
                        }
                    }
                    else if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
                    {
                        DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_RecoverToPC_Exporting");
                    }
                }
                else if (iStage == 1)//导出完成**已验证
                {
                    if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
                    {
                        var item = DataRecoverVM.Instance.SelectedTypes.FirstOrDefault();
                        if (item == DataManageType.Messages)
                        {
                            DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_RecoverToDevice_Messages_RestoreSuccess");
                        }
                        else if (item == DataManageType.Contacts)
                        {
                            DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_RecoverToDevice_Contacts_RestoreSuccess");
                        }
                    }
                    else if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
                    {
                        DataRecoverVM.Instance.ExportTitle = LanSer.GetString("ICR_DataRecoveryComplete");
                    }
                }
            });
        }

        /// <summary>
        /// True only in iTunes mode when the selected backup's owner equals ICR_iCloud; any null
        /// along the chain compares unequal and yields false.
        /// </summary>
        private bool IsICloudBackupRecoverContext()
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                return BackupBrowserViewModel.Instance?.ViewData?.SelectedInfo?.Info?.Owner == "ICR_iCloud";
            }

            return false;
        }

        /// <summary>
        /// Acts only for a device restore whose first selected type is Messages: it closes the
        /// window, then shows the device-restart warning; every other case does nothing.
        /// </summary>
        private void ShowSuccessMessage()
        {
            string message = string.Empty;
            string okBtn = LanSer.GetString("ICR_btn_ok");
            if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
            {
                var item = DataRecoverVM.Instance.SelectedTypes.FirstOrDefault();
                if (item == DataManageType.Messages)
                {
                    string messageRestart = LanSer.GetString("ICR_RecoverToDevice_Messages_TipsDeviceRestart");
                    // Cleared before closing, as the failure path also does.
                    isUserClickCloseBtn = false;
                    CloseWin();
                    OkMessageDialogCustom.ShowMessage(messageRestart, "", okBtn, MessageBoxImage.Warning, App.Current.MainWindow);
                }
            }

        }

        /// <summary>
        /// Picks the message by recovery type and first selected type, then always shows the
        /// warning box; combinations not matched leave the message empty.
        /// </summary>
        private void ShowFailMessage()
        {
            string message = string.Empty;
            string okBtn = LanSer.GetString("ICR_btn_ok");
            if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
            {
                var item = DataRecoverVM.Instance.SelectedTypes.FirstOrDefault();
                if (item == DataManageType.Messages)
                {
                    message = LanSer.GetString("ICR_RecoverToDevice_Messages_RestoreFailed");
                }
                else if (item == DataManageType.Contacts)
                {

                    message = LanSer.GetString("ICR_RecoverToDevice_Contacts_RestoreComplete");
                }
            }
            else if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
            {
                message = LanSer.GetString("ICR_RecoverToPC_RecoverFailed");
            }
            OkMessageDialogCustom.ShowMessage(message, "", okBtn, MessageBoxImage.Warning, App.Current.MainWindow);
        }
        /// <summary>
        /// Follows the same selection as ShowFailMessage and differs only in the PC text.
        /// </summary>
        private void ShowCompleteMessage()
        {
            string message = string.Empty;
            string okBtn = LanSer.GetString("ICR_btn_ok");
            if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToDevice)
            {
                var item = DataRecoverVM.Instance.SelectedTypes.FirstOrDefault();
                if (item == DataManageType.Messages)
                {
                    message = LanSer.GetString("ICR_RecoverToDevice_Messages_RestoreFailed");
                }
                else if (item == DataManageType.Contacts)
                {

                    message = LanSer.GetString("ICR_RecoverToDevice_Contacts_RestoreComplete");
                }
            }
            else if (DataRecoverVM.Instance.RecoverType == DataRecoverType.RecoverToPC)
            {
                message = LanSer.GetString("ICR_RecoverToPC_RecoverCompletely");//恢复结束
            }
            OkMessageDialogCustom.ShowMessage(message, "", okBtn, MessageBoxImage.Warning, Application.Current.MainWindow);
        }

        /// <summary>
        /// Same close path as the cancel button, but leaves isUserClickCloseBtn as it is.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCancelDialog())
            {
                if (dialogWin != null)
                {
                    dialogWin.Close();
                }
            }
        }
    }
}
