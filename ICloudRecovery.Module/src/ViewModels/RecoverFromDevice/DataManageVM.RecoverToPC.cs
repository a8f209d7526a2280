/*
 * Runs the "recover to PC" flow for the data-management view. RecoverToPC sends analytics for the
 * current recovery mode and fills DataRecoverVM's selected types, with photo, photo-video and
 * voice-memo types added last. It then calls JudgeRegisterAndRecover, which starts a background
 * size calculation. That method also stops non-paying users and registration-limited devices,
 * checks the output path length and free disk space, configures DataRecoverVM and shows the modal
 * recover dialog. RecoverToPC_Size is shared between the background task and the disk-space check,
 * and -1 means the size is not yet known. The remaining helpers count selected attachments, sum
 * selected iCloud file sizes and decide when scan progress can be hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using AppService.VVM;
using AppService.Component;
using System.Threading.Tasks;
using TS.Common.Helper;
using TS.UI.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Themes.Controls;
using TS.UI.Presentations;
using ICloudRecovery.Module.Helper;
using System.Windows;
using static AppService.Component.Components;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : AppService.VVM.ViewModelBase
    {
        /// <summary>
        /// Returns a count of selected attachment items, not a byte size. For example, two checked
        /// groups holding 3 and 2 selected items of the five handled types give 5. Items of any
        /// other type are ignored.
        /// </summary>
        private int GetAttachmentSize(List<AttachmentsModelVM> item)
        {
            int l = 0;
            // Groups whose IsChecked is false are skipped entirely, even if some of their items
            // are marked selected.
            foreach (var ITEM in item.Where(n => n.IsChecked != false))
            {
                // Each item is tested against the five attachment model types in turn, and only
                // IsSelected == true adds to the count.
                foreach (object i in ITEM.Items)
                {
                    if (i is AttachAudioModel)
                    {
                        if ((i as AttachAudioModel).IsSelected == true)
                        {
                            l++;
                        }
                    }
                    else if (i is AttachDocumentModel)
                    {
                        if ((i as AttachDocumentModel).IsSelected == true)
                        {
                            l++;
                        }
                    }
                    else if (i is AttachPhotoModel)
                    {
                        if ((i as AttachPhotoModel).IsSelected == true)
                        {
                            l++;
                        }
                    }
                    else if (i is AttachVideoModel)
                    {
                        if ((i as AttachVideoModel).IsSelected == true)
                        {
                            l++;
                        }
                    }
                    else if (i is AttachOtherDocModel)
                    {
                        if ((i as AttachOtherDocModel).IsSelected == true)
                        {
                            l++;
                        }
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Handles the recover-to-PC command. It reports the click for the active mode, rebuilds
        /// the selected type list, and warns and stops if nothing is selected. Otherwise it reports
        /// each type and hands off to JudgeRegisterAndRecover.
        /// </summary>
        private void RecoverToPC(object para)
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.DevcieClickRecover, "");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesClickRecover, "");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.RecoveryPc, "Null");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                // With no data type selected in iCloud mode, the click is reported with the label
                // "Null" instead of a type list.
                if (DataTypeItems.Count(x => x.SelectedType != DataSelectedType.UnSelect) == 0)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudClickRecover, "Null");
                }
                else
                {
                    // Builds a slash-joined label from the selected types. Photos plus Notes gives
                    // "Photo/Notes&Attachments/", which is trimmed and has "&" replaced, ending as
                    // "Photo/Notes#Attachments". Types without a case add nothing, so the label
                    // can end up empty.
                    IEnumerable<DataModel> selectedDataTypes = DataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect);
                    StringBuilder sb = new StringBuilder();
                    foreach (DataModel selectedDataTypeGa in selectedDataTypes)
                    {
                        switch (selectedDataTypeGa.SwitchType)
                        {
                            case DataManageType.Photos:
                                sb.Append("Photo/");
                                break;
                            case DataManageType.PhotoVideo:
                                sb.Append("PhotoVideo/");
                                break;
                            case DataManageType.Contacts:
                                sb.Append("Contact/");
                                break;
                            case DataManageType.Notes:
                                sb.Append("Notes&Attachments/");
                                break;
                            case DataManageType.Reminders:
                                sb.Append("Reminder/");
                                break;
                            case DataManageType.Calendars:
                                sb.Append("Calendar&Attachments/");
                                break;
                        }
                    }
                    string intentionRecoverType = sb.ToString().TrimEnd('/').Replace("&", "#");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudClickRecover, intentionRecoverType);
                }
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.ShowDataToRestore, "ToPC");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppShowDataToRestore, $"{GALabel.GetInstance().AppFunctionSelect}_ToPC");
                GALabel.GetInstance().UserClickPage = "RestoreToPC";
            }

            // Clears types left over from an earlier run before adding the current selection.
            DataRecoverVM.Instance.ResetTypes();
            // Marks the total size as unknown; while it stays -1 the free-space check in
            // JudgeRegisterAndRecover is skipped.
            RecoverToPC_Size = -1;

            // Photos, PhotoVideo and VoiceMemos are held back here so they are added after all
            // other device types and all third-party app types.
            List<DataManageType> tmp = new List<DataManageType>();
            foreach (var item in DataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
                var type = item.SwitchType;
                if (type == DataManageType.Photos ||
                    type == DataManageType.PhotoVideo ||
                    type == DataManageType.VoiceMemos)
                {
                    tmp.Add(type);
                }
                else
                {
                    DataRecoverVM.Instance.AddType(type);
                }
            }

            // Third-party app types are added directly, after the non-media device types.
            foreach (var item in ThreePartDataTypeItems.Where(x => x.SelectedType != DataSelectedType.UnSelect))
            {
                var type = item.SwitchType;
                DataRecoverVM.Instance.AddType(type);
            }

            foreach (var item in tmp)
            {
                DataRecoverVM.Instance.AddType(item);
            }

            // Reached when neither list had a selected entry. The warning ends the flow before any
            // per-type analytics or size calculation.
            if (DataRecoverVM.Instance.SelectedTypes.Count < 1)
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToDevice_SelectData"), "", LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                return;
            }

            // Sends one DataType event per selected type, in the order they were added above.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                foreach (var item in DataRecoverVM.Instance.SelectedTypes)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromiTunesRecover, item.ToString());
                }
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                foreach (var item in DataRecoverVM.Instance.SelectedTypes)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceRecover, item.ToString());
                }
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                foreach (var item in DataRecoverVM.Instance.SelectedTypes)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromiCloudRecover, item.ToString());
                }
            }

            // Called with no arguments, so fromRightMenu is false and no single file is targeted.
            JudgeRegisterAndRecover();
        }

        /// <summary>
        /// Shared entry for full recovery and single-file recovery from a context menu. Passing any
        /// of the three optional arguments marks the call as right-menu mode. Every failed gate
        /// returns before the recover dialog opens, and only a paying, non-limited device with
        /// enough space and a short enough path reaches ShowDialog.
        /// </summary>
        public void JudgeRegisterAndRecover(string fileFromRightMenu = null, string fileNameFromRightMenu = null, iCloudFileModel icloudModel = null)
        {
            bool fromRightMenu = fileFromRightMenu != null || fileNameFromRightMenu != null || icloudModel != null;
            // Not awaited. The size is written whenever the task finishes, so the free-space check
            // below reads whatever value is present at that moment.
            Task.Factory.StartNew(() =>
            {
                Logger.Info("RecoverToPC, before calc");
                try
                {
                    // The total is the calculated size of the selected data plus the bytes of
                    // selected iCloud files. Any exception sets the size to 0, which later lets a
                    // right-menu file's own size take its place.
                    long size = CalcSizeAndCount(fromRightMenu) + GetiCloudFileTotalSize();
                    Logger.Info("RecoverToPC, finish calc");
                    RecoverToPC_Size = size;
                }
                catch (Exception ex)
                {
                    RecoverToPC_Size = 0;
                    Logger.Info("RecoverToPC, calc ex: " + ex.ToString());
                }
            });

            // Non-paying users only get purchase analytics and the register-limit dialog, then the
            // method returns. Recovery never starts from this branch.
            if (!iCloudMethodAction.IsPayUser)
            {
                // Only fileFromRightMenu picks the "Right" label here. A call with just a file
                // name or iCloud model still uses the scan or restore labels.
                if (string.IsNullOrEmpty(fileFromRightMenu))
                {
                    // The three backup-related modes label the upgrade prompt as historical or
                    // current, based on Common.IsHistoryBackup.
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History)
                    {
                        bool isHisDevice = Common.IsHistoryBackup();
                        ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                        ICR_GAHelper.Click_Buy_Label2 = isHisDevice ? "Upgrade_Restore_Historical" : "Upgrade_Restore_Current";
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
                        {
                            ["Label1"] = "Upgrade",
                            ["Label2"] = isHisDevice ? "Upgrade_Restore_Historical" : "Upgrade_Restore_Current"
                        });
                        iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                        {
                            ["Label1"] = "Upgrade",
                            ["Label2"] = isHisDevice ? "Upgrade_Restore_Historical" : "Upgrade_Restore_Current"
                        });
                    }
                    else
                    {
                        ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                        ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Recover_Scan";

                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
                        {
                            ["Label1"] = "Upgrade",
                            ["Label2"] = "Upgrade_Recover_Scan"
                        });
                        iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                        {
                            ["Label1"] = "Upgrade",
                            ["Label2"] = "Upgrade_Recover_Scan"
                        });
                    }
                }
                else
                {
                    ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                    ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Recover_Right";

                    iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                    {
                        ["Label1"] = "Upgrade",
                        ["Label2"] = "Upgrade_Recover_Right"
                    });
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
                    {
                        ["Label1"] = "Upgrade",
                        ["Label2"] = "Upgrade_Recover_Right"
                    });
                }

                // LimitValue is "SocialAppResBack" for IMBackupRestore and "RecoverToPC" for every
                // other mode.
                var registerLimitDialogRequest = new RegisterLimitDialogRequest
                {
                    Owner = Application.Current.MainWindow,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    IsClickRecover = true,
                    LimitValue = MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore ? "SocialAppResBack" : "RecoverToPC",
                    GetShowUpgradeSource = ShowUpgradeSource.ClickRecover
                };

                // Only device mode sends an extra TrialBox event before the dialog.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                }
                iCloudMethodAction.iCloudRegisterLimitDialog(registerLimitDialogRequest);
                return;
            }

            // Checks the registration limit for the device identified by iTunesBackupUUID. Every
            // path inside this block ends at the return below.
            if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // In iCloud mode, Yes opens the purchase flow and No opens the feedback link.
                    // Any other result just returns.
                    TS.UI.Controls.MessageBoxResult result = YesNoMessageDialogCustom.ShowMessage(string.Format(LanSer.GetString("ICR_iCloud_AppleIdOverLimit"), AppConfig.Name), "", LanSer.GetString("ICR_menu_buy"), LanSer.GetString("ICR_btn_contact_us"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                    if (result == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        Common.BuyProduct(ClickFunctionType.Public, CoreFunc.None, BuyJumpType.None, BuyIndirectJumpType.None);
                    }
                    else if (result == TS.UI.Controls.MessageBoxResult.No)
                    {
                        new TSCommon.AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.Feedback);
                    }
                }
                else
                {
                    // Other modes show a network error dialog when the limit check failed on the
                    // network. Otherwise they only send an over-limit event and show nothing.
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_iCloud_NetWorkError"), "", LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice, "");
                    }
                }
                return;
            }
            // Joins the recover path, "UltData", the device name and a fixed 19-character
            // date-time-shaped folder name. A result longer than 200 characters stops recovery
            // with a path-too-long warning.
            string unRecoverPath = Path.Combine(DataRecoverVM.Instance.RecoverPath, "UltData", DataRecoverVM.Instance.strDeviceName, "0000-00-00 00.00.00");
            if (unRecoverPath.Length > 200)
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_RecoverToPC_PathTooLong"), "", LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                return;
            }
            else
            {
                // Free space of the drive holding the recover path, compared below against
                // RecoverToPC_Size.
                long driveFree = DiskHelper.GetSpecifyDirectoryFreeSpace(DataRecoverVM.Instance.RecoverPath);

                // A size of 0 comes from a failed or empty calculation. When an existing
                // right-menu file was given, that file's size is used instead.
                if (RecoverToPC_Size == 0)
                {
                    if (!string.IsNullOrWhiteSpace(fileFromRightMenu) && File.Exists(fileFromRightMenu))
                    {
                        RecoverToPC_Size = FileSizeHelper.GetSortSize(fileFromRightMenu);
                    }
                }
                // Skipped while the size is still -1. Otherwise, too little free space names the
                // drive by the first character of the path and stops; for example, "D:\Recover"
                // reports drive "D".
                if (RecoverToPC_Size != -1 && driveFree < RecoverToPC_Size)
                {
                    OkMessageDialogCustom.ShowMessage(string.Format(LanSer.GetString("ICR_RecoverToPC_ChangePath"), DataRecoverVM.Instance.RecoverPath.Substring(0, 1), FileSizeHelper.GetFileSize(RecoverToPC_Size)), "", LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                    return;
                }
            }

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveryRateiCloud, GAction.iCloudStartRecoveryPC, string.Empty);
            }

            // Recover type, right-menu flag and single-file target are all set on DataRecoverVM
            // before the dialog is shown.
            DataRecoverVM.Instance.SetRecoverType(DataRecoverType.RecoverToPC);
            DataRecoverVM.Instance.isRightMenuMode = fromRightMenu;
            DataRecoverVM.Instance.SetSingleFileOnly(fileFromRightMenu, fileNameFromRightMenu, icloudModel);

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.RecoveryPcStart, "Null");
            }

            // Records when recovery was started from this view.
            _startRecover = DateTime.Now;

            // Saves the chosen output folder under the "SelectedRecoverPath" config key.
            ICR_ConfigHelper.AddKey("SelectedRecoverPath", DataRecoverVM.Instance.RecoverPath);

            // Clears the stop flag so a stop request from an earlier run does not carry into this
            // one.
            DataRecoverVM.Instance.StopRecovery = false;
            // ShowDialog blocks until the dialog closes. The finally block drops the reference
            // even if showing it throws.
            _recoverDlg = RecoverDataToPCDialog.GetInstance();
            try
            {
                _recoverDlg.ShowDialog();
            }
            finally
            {
                _recoverDlg = null;
            }
            // Cleared only after a normal return from the dialog, because an exception skips this
            // line.
            DataRecoverVM.Instance.iCloudFileModel = null;
        }

        /// <summary>
        /// Sums the Node.Size of every selected iCloudFileModel under the first iCloud media entry,
        /// across all of its filter lists. With no iCloud entry the result is 0. For example, two
        /// selected files of 1000 and 2500 bytes give 3500.
        /// </summary>
        private long GetiCloudFileTotalSize()
        {
            long size = 0;
            var iCloudMedia = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.iCloud);
            if (iCloudMedia == null)
                return size;
            foreach (var dataItem in iCloudMedia.FilterList)
            {
                foreach (var item in dataItem.ItemsFilter)
                {
                    // Items that are not iCloudFileModel, or whose IsSelected is not true, add
                    // nothing.
                    if (item is iCloudFileModel icm && icm.IsSelected == true)
                    {
                        size += icm.Node.Size;
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Creates the command on first access and returns the same instance afterward.
        /// </summary>
        public RelayCommand SwitchViewCommand
        {
            get
            {
                if (_switchViewCommand == null)
                {
                    _switchViewCommand = new RelayCommand(SwitchView);
                }
                return _switchViewCommand;
            }
        }

        /// <summary>
        /// Returns true only when the scan is not marked completed, no tasks remain, DLL analysis
        /// has finished and no database writes are pending. In that case it also runs
        /// SaveDownLoadDataAction, if one is set, before returning. Any other state returns false
        /// without running that action.
        /// </summary>
        bool ShouldHideProgress()
        {
            if (ScanResult != ScanResultType.Completed &&
                DataSelectVM.Instance.m_UndoneTasks == 0 &&
                DataSelectVM.Instance.AnalysisFinished_Dll &&
                Common.WritingDBCount == 0
                )
            {
                iCloudDataSelectVM.Instance.SaveDownLoadDataAction?.Invoke();
                return true;
            }
            return false;
        }
    }
}
