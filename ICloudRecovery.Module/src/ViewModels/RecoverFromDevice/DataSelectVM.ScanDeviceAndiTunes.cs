/*
 * Starts a scan of the selected data types, either from the connected device or from a backup
 * folder already on disk. ScanDataFromDevice checks the selection, the device, its activation
 * state, device free space and PC free space. It then picks a numeric backup solution from the iOS
 * version, whether the device has a backup password, and which type bit masks are set, and hands
 * off to DoBackup with arguments that match that solution. ScanDataFromiTunes puts DataManageView
 * into its scanning state and runs a DataAnalysisHelper over FolderToAnalysis on a worker task,
 * calling KakaoDecrypt first inside that task. The methods share the class's fields: _selectTypes,
 * the m_bHaveExport flags, BackupSolution, m_bOverIOS13 and the dialog fields, which are reset to
 * null once their dialog has closed.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromiTunes;
using ICloudRecovery.Module.ViewModels.UserControls;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Manager;
using ICloudRecovery.Themes;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.Foundation.Message.iTunesDecrypt;
using TS.UI.Controls;
using UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, ICloudRecovery.Service.Core.IProgressor,
        IHandle<iTunesBackupDecryptBeginMessage>, IHandle,
        IHandle<iTunesBackupDecryptEndMessage>,
        IHandle<iTunesBackupDecryptProgressMessage>,
        IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Works as a chain of guards, each of which can end the scan early. The guards before
        /// UpdateCtrl only report and return. Every guard after UpdateCtrl also calls
        /// SendAnalyzetimeGA and RestoreCtrl, so the controls changed by UpdateCtrl are put back.
        /// Once all guards pass, the method chooses exactly one DoBackup call, or a dialog flow
        /// that ends in DoBackup or RestoreCtrl.
        /// </summary>
        private void ScanDataFromDevice()
        {
            // The scan goes on as soon as any one of the four groups has something other than
            // UnSelect; only when all four are UnSelect is the user warned.
            if (
                   this.VideoPhotoSelectType == DataSelectedType.UnSelect &&
                   this.SmsCallHistorySelectType == DataSelectedType.UnSelect &&
                   this.MemOtherSelectType == DataSelectedType.UnSelect &&
                   this.ThirdPartAppSelectType == DataSelectedType.UnSelect)
            {
                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                    ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                    "SelectFileType");
                ICloudRecovery.Themes.Controls.OkMessageDialogCustom.ShowMessage(
                                                     AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_PleaseSelect"),
                                                     "",
                                                     AppService.Component.Components.LanSer.GetString("ICR_btn_ok"),
                                                     System.Windows.MessageBoxImage.Warning,
                                                     App.Current.MainWindow);
                return;
            }

            // Cleared first so that repeated scans don't pile up old types. The joined list is
            // sent as Label1 in the begin report and in every end report below.
            _selectTypes.Clear();
            _selectTypes.AddRange(
                             this.DataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType));

            _selectTypes.AddRange(
                             this.ThreePartDataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType));

            // The begin report is sent before any device check. The later end reports carry Label2
            // "Fail" with Label3 codes 101, 103, 105 and 106 for the device, activation,
            // device-space and PC-space failures, or "Success" once the version string is known.
            ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeBegin,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) } });

            Logger.Info("ScanDataFromDevice: 834");
            // With no current device, the user sees no dialog. Only the reports are sent, and the
            // InputFailed one only in the FromDevice recovery mode.
            IDeviceContext deviceObj = DeviceManager.GetInstance().GetCurDeviceObj();
            if (deviceObj == null)
            {
                Logger.Info("ScanDataFromDevice: deviceObj is null");
                if (MainViewModel.Instance.DataRecoveryMode == ICloudRecovery.Module.Enum.DataRecoveryMode.FromDevice)
                {
                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.InputFailed,
                        "error-1");
                }

                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeEnd,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) }, { "Label2", "Fail" }, { "Label3", "101" } });

                return;
            }

            Logger.Info("ScanDataFromDevice: 843");

            Logger.Info("ScanDataFromDevice: 852");
            // An inactive device gets a warning dialog and the 103 end report. Controls are not
            // restored here because UpdateCtrl has not run yet.
            if (!DeviceManager.GetInstance().IsDeviceActived())
            {
                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                    ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                    "ActivateTip");
                ICloudRecovery.Themes.Controls.OkMessageDialogCustom.ShowMessage(
                                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_DeviceNotActive"),
                                                    "",
                                                    AppService.Component.Components.LanSer.GetString("ICR_btn_ok"),
                                                    System.Windows.MessageBoxImage.Warning,
                                                    App.Current.MainWindow);

                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeEnd,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) }, { "Label2", "Fail" }, { "Label3", "103" } });

                return;
            }

            Logger.Info("ScanDataFromDevice: 860");
            // The start time is stamped just before UpdateCtrl, so every later abort path is timed
            // from here by SendAnalyzetimeGA.
            m_dtDeviceStartScan = DateTime.Now;
            ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                ICloudRecovery.Module.Manager.GAction.StartAnalysisDevice,
                "");
            // From this call on, every early return must call RestoreCtrl, or the controls stay in
            // their scanning state.
            UpdateCtrl();
            Logger.Info("ScanDataFromDevice: 864");
            // A null disk-info result aborts without a dialog, in the same way as a missing
            // device.
            DeviceDiskInfo ddi = DeviceManager.GetInstance().GetCurDeviceDiskInfo(false);
            if (ddi == null)
            {
                Logger.Info("ScanDataFromDevice: ddi is null");
                SendAnalyzetimeGA();
                RestoreCtrl();

                if (MainViewModel.Instance.DataRecoveryMode == ICloudRecovery.Module.Enum.DataRecoveryMode.FromDevice)
                {
                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.InputFailed,
                        "error-1");
                }
                return;
            }

            Logger.Info("ScanDataFromDevice: 875");
            // DEVICE_RESERVED_SPACE is the 100 MB of free device space the message text asks for.
            // Below that the scan stops before any backup starts.
            if (ddi.TotalDataAvailable < ICloudRecovery.Service.ApplicationContext.DEVICE_RESERVED_SPACE)
            {
                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                    ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                    "NoEnoughDeviceSpace");
                Logger.Info("Device space too small: " + ddi.TotalDataAvailable);

                SendAnalyzetimeGA();
                RestoreCtrl();

                ICloudRecovery.Themes.Controls.OkMessageDialogCustom.ShowMessage(
                                                                            AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_Need_100MB"),
                                                                            "",
                                                                            AppService.Component.Components.LanSer.GetString("ICR_btn_ok"),
                                                                            System.Windows.MessageBoxImage.Warning,
                                                                            App.Current.MainWindow);

                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeEnd,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) }, { "Label2", "Fail" }, { "Label3", "105" } });

                return;
            }

            Logger.Info("ScanDataFromDevice: 884");
            // GetDataTypeDetail fills four bit masks. Two of them are the type groups that apply
            // (those split off for iOS 13 and later, and the rest), and two are the subsets the
            // user selected. The groups decide the solution below; the selected subsets are what
            // actually gets backed up.
            uint iOS13OverBackupDataTypes = 0;
            uint iOS13OverBackupDataTypesSelected = 0;
            uint BackupDataTypes = 0;
            uint BackupDataTypesSelected = 0;
            GetDataTypeDetail(out iOS13OverBackupDataTypesSelected, out BackupDataTypesSelected, out iOS13OverBackupDataTypes, out BackupDataTypes);
            InitDataManageVMDataTypes();
            Logger.Info("ScanDataFromDevice: 888");
            // The size estimate covers the union of both selected masks and is compared with the
            // free space of the save folder. For example, 5 GB of selected items against 4 GB free
            // aborts the scan with code 106.
            long backupItemsSize = GetBackupItemsSize(iOS13OverBackupDataTypesSelected | BackupDataTypesSelected);
            long diskAvailableSpace = TS.Common.Helper.DiskHelper.GetSpecifyDirectoryFreeSpace(ICR_DiskSpaceHelper.GetUltdataSavePath());
            if (diskAvailableSpace < backupItemsSize)
            {
                Logger.Info("pc space too small: " + diskAvailableSpace + " < " + backupItemsSize);
                SendAnalyzetimeGA();
                RestoreCtrl();

                ICloudRecovery.Themes.Controls.OkMessageDialogCustom.ShowMessage(
                                                                                AppService.Component.Components.LanSer.GetString("ICR_RecoverToDevice_NoDiskSpace"),
                                                                                "",
                                                                                AppService.Component.Components.LanSer.GetString("ICR_btn_ok"),
                                                                                System.Windows.MessageBoxImage.Warning,
                                                                                App.Current.MainWindow);

                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeEnd,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) }, { "Label2", "Fail" }, { "Label3", "106" } });

                return;
            }

            if (deviceObj == null)
            {
                Logger.Info("ScanDataFromDevice: deviceObj is null again");
            }

            Logger.Info("ScanDataFromDevice: 911");
            // The version string must parse as major.minor with optional build parts, for example
            // "14.8.1". An empty or blank value is caught first; a string that still doesn't parse
            // makes the Version constructor throw.
            string strVersion = deviceObj.Property.ProductVersion;
            if (string.IsNullOrWhiteSpace(strVersion))
            {
                Logger.Info("ScanDataFromDevice: strVersion is NullOrWhiteSpace");
                SendAnalyzetimeGA();
                RestoreCtrl();

                if (MainViewModel.Instance.DataRecoveryMode == ICloudRecovery.Module.Enum.DataRecoveryMode.FromDevice)
                {
                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.InputFailed,
                        "error-1");
                }
                return;
            }

            ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(),
                null, 0,
                ICloudRecovery.Module.Manager.GACategory.DataRecover,
                ICloudRecovery.Module.Manager.GAction.Trigger_AnalyzeEnd,
                new Dictionary<string, string>() { { "Label1", string.Join(";", _selectTypes) }, { "Label2", "Success" }, { "Label3", "null" } });


            Version deviceVersion = new Version(strVersion);
            // Voice memos count as exportable only below 15.0. For example, 14.8 gives true and
            // 15.0 gives false. This flag shapes both the 666 check and HaveSelectVoiceMemo.
            CanExportVoiceMemo = (deviceVersion < new Version(15, 0));

            // The password state is read once and drives both version branches. Solutions 0 to 2
            // and 50 need it to be true; solutions 3 to 5 and 51 need it to be false.
            bool iOS13DeviceHaveBackupPassword = DeviceManager.GetInstance().DeviceHaveBackupPassword();

            Logger.Info("ScanDataFromDevice: 924");
            int nBackupSolution = -1;
            analysisHelperSolution2 = null;

            // On 13.0 or later, the solution depends on which of the two type groups are non-zero.
            // Only the iOS13 group gives 0 or 3, only the other group gives 1 or 4, and both give
            // 2 or 5, where the lower number applies when a backup password exists. If both groups
            // are 0, the value stays -1 and none of the dispatch blocks below match.
            if (deviceVersion >= new Version(13, 0))
            {
                m_bOverIOS13 = true;
                if (iOS13DeviceHaveBackupPassword)//already have password
                {
                    if (iOS13OverBackupDataTypes != 0 && BackupDataTypes == 0)
                    {
                        nBackupSolution = 0;//solution 0
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "iOS13SelectPassword");
                    }
                    else if (iOS13OverBackupDataTypes == 0 && BackupDataTypes != 0)
                    {
                        nBackupSolution = 1;//solution 1
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "iOS13NoSelectPassword");
                    }
                    else if (iOS13OverBackupDataTypes != 0 && BackupDataTypes != 0)
                    {
                        nBackupSolution = 2;//solution 2
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "iOS13SelectPassword");
                    }
                }
                else // no password
                {
                    if (iOS13OverBackupDataTypes != 0 && BackupDataTypes == 0)
                    {
                        nBackupSolution = 3;//solution 3
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "iOS13SelectNoPassword");
                    }
                    else if (iOS13OverBackupDataTypes == 0 && BackupDataTypes != 0)
                    {
                        nBackupSolution = 4;//solution 4
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "iOS13NoSelectNoPassword");
                    }
                    else if (iOS13OverBackupDataTypes != 0 && BackupDataTypes != 0)
                    {
                        nBackupSolution = 5;//solution 5
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                           ICloudRecovery.Module.Manager.GAction.BackupScenario,
                           "iOS13SelectNoPassword");
                    }
                }
                Logger.Info("ScanDataFromDevice: 966");
            }
            else
            {
                // Below 13.0 the groups don't matter: the solution is 50 with a backup password
                // and 51 without one.
                m_bOverIOS13 = false;
                if (iOS13DeviceHaveBackupPassword)
                {
                    nBackupSolution = 50;
                }
                else
                {
                    nBackupSolution = 51;
                }

                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.BackupScenario,
                        "UnderiOS13Backup");
                Logger.Info("ScanDataFromDevice: 976");
            }

            // Overrides the choice on either version branch when only the non-iOS13 group applies
            // and every selected bit lies within the photo types, plus VoiceMemo when exportable.
            // For example, a selection of CameraPhoto alone leaves no bits after masking and
            // becomes 666. Adding ITunesMusic leaves a bit set and keeps the earlier value. An
            // empty selection also gives 666.
            if (iOS13OverBackupDataTypes == 0 && BackupDataTypes != 0)
            {
                uint uBackupTypes = (uint)(BackupOptionType.CameraPhoto | BackupOptionType.PhotoAlbum);

                if (CanExportVoiceMemo)
                {
                    uBackupTypes |= (uint)BackupOptionType.VoiceMemo;
                }

                if ((BackupDataTypesSelected & (~uBackupTypes)) == 0)
                {
                    nBackupSolution = 666;
                }
            }
            Logger.Info("ScanDataFromDevice: 987");
            // The chosen value is stored in BackupSolution before dispatch, so other members of
            // the class can read which path this scan took.
            BackupSolution = nBackupSolution;
            Logger.Info("BackupSolution is " + BackupSolution);

            // These flags are taken from the non-iOS13 selected mask only. The voice memo flag
            // also needs CanExportVoiceMemo, so on 15.0 or later it is always false.
            bool HaveSelectPhoto = ((BackupDataTypesSelected & (uint)(BackupOptionType.CameraPhoto | BackupOptionType.PhotoAlbum)) != 0);
            bool HaveSelectVoiceMemo = (CanExportVoiceMemo && ((BackupDataTypesSelected & (uint)BackupOptionType.VoiceMemo) != 0));
            bool HaveSelectTvVideos = ((BackupDataTypesSelected & (uint)BackupOptionType.ITunesVideo) != 0);
            bool HaveSelectMusic = ((BackupDataTypesSelected & (uint)BackupOptionType.ITunesMusic) != 0);

            m_bHaveExportVoiceMemo = HaveSelectVoiceMemo;
            m_bHaveExportPhoto = HaveSelectPhoto;
            m_bHaveExportTvVideos = HaveSelectTvVideos;
            m_bHaveExportMusic = HaveSelectMusic;

            // Cleared before any DoBackup call so that a stop request from an earlier scan doesn't
            // carry over.
            m_bStopExport = false;

            // The DoBackup calls follow three patterns. Solutions 0, 2 and 3 pass the iOS13
            // selected mask with 1 and true. Solutions 1, 4 and 5 pass the other selected mask
            // with 2 and false. Solutions 50, 51 and 666 pass the union with 0 and false. Only
            // solutions 2 and 5 pass a non-zero last argument, which is the opposite group's
            // selected mask.
            if (nBackupSolution == 0)
            {
                DoBackup(iOS13OverBackupDataTypesSelected,
                    HaveSelectVoiceMemo,
                    HaveSelectPhoto,
                    true,
                    1,
                    true,
                    0);
                Logger.Info("ScanDataFromDevice: 999");
                return;
            }

            if (nBackupSolution == 1)
            {
                // With a backup password present, NeedBackup decides whether the password-removal
                // dialog must come first. The timer is paused while that modal dialog is open.
                if (NeedBackup(BackupDataTypesSelected))
                {
                    EnableTimer(false);
                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "DeviceBackupEncrypt");
                    removeDeviceBackupPwdDialog = new RemoveDeviceBackupPwd();
                    removeDeviceBackupPwdDialog.Owner = App.Current.MainWindow;
                    removeDeviceBackupPwdDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    removeDeviceBackupPwdDialog.ShowDialog();

                    // The backup only runs if the dialog reports success. Closing it any other way
                    // restores the controls and sends the CloseBackupEncrypt report instead.
                    if ((null != removeDeviceBackupPwdDialog) && removeDeviceBackupPwdDialog.IsOperateSuccess)
                    {
                        EnableTimer(true);

                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "DeviceBackupEncryptSucces");
                        DoBackup(BackupDataTypesSelected,
                            HaveSelectVoiceMemo,
                            HaveSelectPhoto,
                            true,
                            2, false,
                            0);
                    }
                    else
                    {
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "CloseBackupEncrypt");
                        RestoreCtrl();
                    }
                    Logger.Info("ScanDataFromDevice: 999");
                    // The field is cleared on both outcomes, so a later scan always creates a new
                    // dialog.
                    removeDeviceBackupPwdDialog = null;
                    return;
                }


                // When NeedBackup is false, the password doesn't block the backup, and it runs at
                // once with the same arguments as the success path above.
                DoBackup(BackupDataTypesSelected,
                    HaveSelectVoiceMemo,
                    HaveSelectPhoto,
                    true,
                    2, false,
                    0);
                Logger.Info("ScanDataFromDevice: 1029");
                return;
            }

            if (nBackupSolution == 2)
            {
                DoBackup((iOS13OverBackupDataTypesSelected),
                    HaveSelectVoiceMemo,
                    HaveSelectPhoto,
                    true,
                    1,
                    true,
                    BackupDataTypesSelected);

                Logger.Info("ScanDataFromDevice: 1037");
                return;
            }

            // No password on iOS 13 or later, with only iOS13 types: the user must first confirm
            // that an encrypted backup is required, then enter a password. Cancelling at either
            // step falls through to RestoreCtrl below.
            if (nBackupSolution == 3)
            {
                EnableTimer(false);
                if (ICloudRecovery.Themes.Controls.YesNoMessageDialogCustom.ShowMessage_BBCode(
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_RequiresEncrypted")
                                                    + "\n" +
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_RememberPassword"),
                                    "",
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_Continue"),
                                    AppService.Component.Components.LanSer.GetString("ICR_btn_cancel"),
                                    MessageBoxImage.Question,
                                    App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    // The dialog opens in the FirstBackup scene, prefilled with the preset
                    // password from DeviceManager.
                    inputPwdDialog = ShowInputPwdDialog.GetInstance(
                           (int)BackupScene.FirstBackup,
                             AppService.Core.Singleton<DeviceManager>.GetInstance().GetPresetPassword());
                    // The InputPass report is sent only in the FromDevice recovery mode, as with
                    // the other mode-guarded reports in this method.
                    if (MainViewModel.Instance.DataRecoveryMode == ICloudRecovery.Module.Enum.DataRecoveryMode.FromDevice)
                    {
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                            ICloudRecovery.Module.Manager.GAction.InputPass,
                            "Null");
                    }
                    inputPwdDialog.ShowDialog();

                    // The backup starts only after a confirmed password entry. The timer is
                    // re-enabled before DoBackup, and the dialog field is cleared on every exit
                    // from this block.
                    if ((null != inputPwdDialog) && inputPwdDialog.IsOperateSucces)
                    {
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.Encrypt1Success, "");

                        EnableTimer(true);
                        DoBackup(iOS13OverBackupDataTypesSelected,
                            HaveSelectVoiceMemo,
                            HaveSelectPhoto,
                            true,
                            1,
                            true,
                            0);

                        inputPwdDialog = null;
                        return;
                    }

                    inputPwdDialog = null;
                }
                // Reached when the user cancels either dialog. No backup has started, so only the
                // controls are restored.
                Logger.Info("ScanDataFromDevice: 1064");
                RestoreCtrl();
                return;
            }

            // No password with only non-iOS13 types: the backup runs directly, because no
            // encryption step is needed.
            if (nBackupSolution == 4)
            {
                DoBackup(BackupDataTypesSelected,
                    HaveSelectVoiceMemo,
                    HaveSelectPhoto,
                    true,
                    2, false,
                    0);
                Logger.Info("ScanDataFromDevice: 1071");
                return;
            }

            // No password with both groups set: only the confirmation is shown, with no password
            // dialog. The backup passes the non-iOS13 mask first and the iOS13 mask last, the
            // reverse of solution 2.
            if (nBackupSolution == 5)
            {
                EnableTimer(false);
                if (ICloudRecovery.Themes.Controls.YesNoMessageDialogCustom.ShowMessage_BBCode(
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_RequiresEncrypted")
                                                    + "\n" +
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_RememberPassword"),
                                    "",
                                    AppService.Component.Components.LanSer.GetString("ICR_RecoverDevice_Tips_Continue"),
                                    AppService.Component.Components.LanSer.GetString("ICR_btn_cancel"),
                                    MessageBoxImage.Question,
                                    App.Current.MainWindow)
                                                                        ==
                    TS.UI.Controls.MessageBoxResult.Yes)
                {
                    EnableTimer(true);
                    DoBackup(BackupDataTypesSelected,
                             HaveSelectVoiceMemo,
                             HaveSelectPhoto,
                             true,
                             2, false,
                             iOS13OverBackupDataTypesSelected);
                }
                else
                {

                    Logger.Info("ScanDataFromDevice: 1086");
                    RestoreCtrl();
                }

                return;
            }

            // Below iOS 13 with a backup password, NeedBackup is asked about the union of both
            // selections, not just one group.
            if (nBackupSolution == 50)
            {
                if (NeedBackup(iOS13OverBackupDataTypesSelected | BackupDataTypesSelected))
                {
                    EnableTimer(false);
                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "DeviceBackupEncrypt");
                    removeDeviceBackupPwdDialog = new RemoveDeviceBackupPwd();
                    removeDeviceBackupPwdDialog.Owner = App.Current.MainWindow;
                    removeDeviceBackupPwdDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    removeDeviceBackupPwdDialog.ShowDialog();

                    // As in solution 1, only a successful removal dialog leads to DoBackup.
                    // Otherwise the dialog field is cleared, the close report is sent and the
                    // controls are restored.
                    if (removeDeviceBackupPwdDialog.IsOperateSuccess)
                    {
                        EnableTimer(true);
                        ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "DeviceBackupEncryptSucces");
                        DoBackup((iOS13OverBackupDataTypesSelected | BackupDataTypesSelected),
                            HaveSelectVoiceMemo,
                            HaveSelectPhoto,
                            true,
                            0, false,
                            0);

                        removeDeviceBackupPwdDialog = null;
                        return;
                    }
                    removeDeviceBackupPwdDialog = null;

                    ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFormDevice,
                        ICloudRecovery.Module.Manager.GAction.AnalyzingDevice,
                        "CloseBackupEncrypt");
                    RestoreCtrl();
                    Logger.Info("ScanDataFromDevice: 1112");
                    return;
                }

                // When NeedBackup is false, the union is backed up directly with the same
                // arguments as the success path.
                DoBackup((iOS13OverBackupDataTypesSelected | BackupDataTypesSelected),
                            HaveSelectVoiceMemo,
                            HaveSelectPhoto,
                            true,
                            0, false,
                            0);
                return;
            }

            // 51 and the photo-only override 666 share one call on the union. For 666 that union
            // holds only the photo and voice memo bits, plus whatever iOS13 bits are selected.
            if (nBackupSolution == 51 || nBackupSolution == 666)
            {
                DoBackup((iOS13OverBackupDataTypesSelected | BackupDataTypesSelected),
                            HaveSelectVoiceMemo,
                            HaveSelectPhoto,
                            true,
                            0, false,
                            0);
                Logger.Info("ScanDataFromDevice: 1121");
            }
        }

        /// <summary>
        /// Scans a backup already on disk, so there are no device, activation or disk-space checks.
        /// It prepares the shared DataManageVM on the calling thread and then returns, while the
        /// analysis runs on a worker task.
        /// </summary>
        private void ScanDataFromiTunes()
        {
            if (
                this.VideoPhotoSelectType == DataSelectedType.UnSelect &&
                this.SmsCallHistorySelectType == DataSelectedType.UnSelect &&
                this.MemOtherSelectType == DataSelectedType.UnSelect &&
                this.ThirdPartAppSelectType == DataSelectedType.UnSelect)
            {
                // The empty-selection warning matches the device path, but the report goes under
                // the RecoverFromiTunes category.
                ICloudRecovery.Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(ICloudRecovery.Module.Manager.GACategory.RecoverFromiTunes,
                     ICloudRecovery.Module.Manager.GAction.SelectDataTypeTip, "");

                OkMessageDialogCustom.ShowMessage(
                                                    Components.LanSer.GetString("ICR_RecoverDevice_Tips_PleaseSelect"),
                                                    "",
                                                    Components.LanSer.GetString("ICR_btn_ok"),
                                                    MessageBoxImage.Warning,
                                                    App.Current.MainWindow);
                return;
            }

            // Here the data-manage types are set up before GetDataTypeDetail. The four masks are
            // filled but not read again in this method.
            InitDataManageVMDataTypes();

            uint iOS13OverBackupDataTypes = 0;
            uint iOS13OverBackupDataTypesSelected = 0;
            uint BackupDataTypes = 0;
            uint BackupDataTypesSelected = 0;
            GetDataTypeDetail(out iOS13OverBackupDataTypes, out iOS13OverBackupDataTypesSelected, out BackupDataTypes, out BackupDataTypesSelected);

            GA_StartScan(CoreFunc.Device_iTunes);

            // The main view is replaced with a new DataManageView bound to the DataManageVM
            // singleton. The lines that follow reset that singleton's leftover state: an empty
            // result view, no filter, no recover types, disabled buttons and a hidden
            // recover-to-device button.
            MainViewModel.Instance.MainView = new DataManageView() { DataContext = DataManageVM.Instance };
            DataManageVM.Instance.SelectedDataTypeView = new ScanEmptyView();
            DataManageVM.Instance.DataFileterView = null;
            DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
            // In History mode the title is the device name of the selected history record, which
            // is null when there is no record. In other modes it is the name of the backup
            // selected in the browser.
            DataManageVM.Instance.Title = Equals(DataRecoveryMode.History, MainViewModel.Instance.DataRecoveryMode) ? BackupHistoryVM.Instance.Record?.DeviceName : BackupBrowserViewModel.Instance.ViewData.SelectedInfo.Info.Name;
            DataManageVM.Instance.RecoverTypes.Clear();

            DataManageVM.Instance.ButtonsEnable = false;
            DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
            // The scanning title key switches to the loading-record text when the iCloud list is
            // scanning a local file.
            DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadingRecord" : "ICR_Scanning");
            DataManageVM.Instance.ShowRecoverToDeviceBtn = Visibility.Hidden;
            // 由于已经备份到电脑，扫描速度感觉非常快。
            // （实际是iTunes备份效率很高）
            // 因此，这里放慢显示扫描进度。
            DataManageVM.Instance.IncreaseTimer(100, 5, 0.1);
            // Everything below runs on a thread-pool task, so the UI stays responsive. The class
            // itself is passed to the helper as its IProgressor, which is how progress reaches
            // this view model.
            Task.Factory.StartNew(() => 
            {  
                // The local database is set up before the helper is built and any type is added.
                InitLocalDB();

                DataAnalysisHelper analysisHelper = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFolder, this,0.95);
                // Both type lists are added to the same helper, so one pass over FolderToAnalysis
                // covers the iOS13 and the other types.
                foreach (var item in ScanDataTypeIOS13)
                {
                    analysisHelper.AddAnalysisType(item);
                }
                foreach (var item in ScanDataTypeOthers)
                {
                    analysisHelper.AddAnalysisType(item);
                }

                // TvVideo 需要特殊处理
                analysisHelper.AddTvVideo();

                // Runs synchronously in the task before StartAnalysis. Any decryption call it
                // starts is made before the folder is analysed.
                KakaoDecrypt();

                // 开始iTunes备份分析
                Logger.Info("Begin analysis iTunes Backup: " + FolderToAnalysis);

                // Both completion flags are reset just before analysis starts, so they only turn
                // true for this run.
                AnalysisFinished = false;
                AnalysisFinished_Dll = false;

                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.BeginScaniTunesBackup, "");

                analysisHelper.StartAnalysis(FolderToAnalysis);
            });
        }

        /// <summary>
        /// Builds two source paths and their "_dectypt" counterparts under FolderToAnalysis. If
        /// both counterpart files already exist, it returns without doing anything, so repeated
        /// scans of the same folder skip the work.
        /// </summary>
        public void KakaoDecrypt()
        {
            string string_file_db_share = Path.Combine(FolderToAnalysis, "91", "9189ef375615d2753145ff806c3db665db1351e1");
            string string_file_db = Path.Combine(FolderToAnalysis, "af", "afa978f1197afbd514c9e4e34df6106631538347");
            string string_file_db_share_dec = Path.Combine(FolderToAnalysis, "91", "9189ef375615d2753145ff806c3db665db1351e1_dectypt");
            string string_file_db_dec = Path.Combine(FolderToAnalysis, "af", "afa978f1197afbd514c9e4e34df6106631538347_dectypt");
            if (File.Exists(string_file_db_share_dec) && File.Exists(string_file_db_dec))
            {
                return;
            }

            // The entry is looked up by its numeric DataType among the third-party items. If there
            // is no entry, or it is not selected, no decryption is attempted.
            DataModel dataModel = ThreePartDataTypeItems.FirstOrDefault(x => (int)x.DataType == 0x10000000);
            if (dataModel == null)
            {
                return;
            }
            if (dataModel.IsSelected == true)
            {
                // Each source file is handled separately with its own index, 1 or 2. When only one
                // of the two files exists, only that one is passed to KakaotalkDBMessageDectypt.
                if (File.Exists(string_file_db_share))
                {
                    var taskKakaotalkDBDecrypt = DeviceManager.GetInstance().KakaotalkDBMessageDectypt(FolderToAnalysis, 1);
                    // The return value is not awaited or checked here; it is only written to the
                    // log through its string form.
                    Logger.Info(string.Format("iTunes 9189ef375615d2753145ff806c3db665db1351e1 KakaotalkDBMessageDectypt .{0} ",
                        taskKakaotalkDBDecrypt));
                }
                if (File.Exists(string_file_db))
                {
                    var taskKakaotalkDBDecrypt = DeviceManager.GetInstance().KakaotalkDBMessageDectypt(FolderToAnalysis, 2);
                    Logger.Info(string.Format("iTunes afa978f1197afbd514c9e4e34df6106631538347 KakaotalkDBMessageDectypt .{0} ",
                        taskKakaotalkDBDecrypt));
                }
            }
        }
    }
}
