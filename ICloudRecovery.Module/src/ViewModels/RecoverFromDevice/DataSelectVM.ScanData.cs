/*
 * Starts a data scan after the user has picked what to recover, and resets the shared state that a
 * scan relies on. In the iCloud backup flow, ScanData checks that at least one of the four
 * category selections is set, saves the selections and starts the download. In every other flow it
 * clears counters, stop flags and per-category completion flags on several singleton view models.
 * It also deletes the temporary "messges" database, reports the chosen types to analytics and
 * hands off by DataRecoveryMode to the device, iTunes or iCloud scan routine. The reset has to run
 * before that hand-off, because the scan routines read the same singleton state through
 * DataSelectVM.Instance.
 */
using AppService;
using AppService.Core;
using AppService.VVM;
using DeviceProcessor;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using log4net;
using SqlSugar;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TS.Base;
using TS.Common;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Device;
using TS.Foundation.Message.iTunesDecrypt;
using TS.Json;
using TS.Foundation.Data.Backup;
using AppService.Component;
using System.Windows.Media.Effects;
using DataRecoveryMode = ICloudRecovery.Module.Enum.DataRecoveryMode;
using System.Collections.Concurrent;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Entry point for the scan command; para is an optional string saved as the scan command
        /// parameter, and the current DataRecoveryMode chooses which branch runs.
        /// </summary>
        private void ScanData(object para = null)
        {
            // save ICloud backup data selected
            if (this.IsICloudBackupFlow)
            {
                // If all four category selections are UnSelect, the user has chosen nothing, so a
                // warning dialog is shown and the method returns without saving or downloading.
                if (this.VideoPhotoSelectType == DataSelectedType.UnSelect &&
                    this.SmsCallHistorySelectType == DataSelectedType.UnSelect &&
                    this.MemOtherSelectType == DataSelectedType.UnSelect &&
                    this.ThirdPartAppSelectType == DataSelectedType.UnSelect
                    )
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AnalyzingDevice, "SelectFileType");
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_RecoverDevice_Tips_PleaseSelect"), "", Components.LanSer.GetString("ICR_btn_ok"), MessageBoxImage.Exclamation, App.Current.MainWindow);
                    return;
                }

                // The selections are saved before the download starts, and the return means none
                // of the reset or analytics code below runs in this flow.
                this.SaveICloudBackupSelectedTypes();
                this.BeginICloudBackupDownload();
                return;
            }

            // A non-string or null para is stored as an empty string, so later readers never see
            // null.
            DataSelectVM.Instance.scanCommandParam = (para as string) ?? "";

            // The null-conditional Count checks evaluate to false when a list is null, so
            // selection analytics are sent only when at least one list exists and has items.
            if (this.ThreePartDataTypeItems?.Count > 0 || this.DataTypeItems?.Count > 0)
            {
                this.SendselectGA();
            }

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.ClickScan, "Null");
            }

            // Records the current time as the backup time before any scan branch starts.
            ICR_DiskSpaceHelper.SetBackupTime(DateTime.Now);

            DataManageVM dataManageVM = DataManageVM.Instance;
            // Clears the message-checked state and sets the database write counter to zero so
            // counts from an earlier scan do not carry over.
            Common.InitMessageChecked();
            Common.WritingDBCount = 0;
            // Deletes the "messges" database that InitLocalDB creates, so each scan starts without
            // rows from the previous run.
            SqliteDBHelper.Instance.DeleteDatabase("messges");

            // get deviceUUID
            var uuid = string.Empty;
            // Device and Backup modes read the UUID of the connected device and also store it as
            // iTunesBackupUUID. FromiTunes reuses the stored value. History and FromiCloud leave
            // uuid empty.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
            {
                uuid = DeviceManager.GetInstance().GetCurDeviceUuid();
                this.iTunesBackupUUID = uuid;
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                uuid = this.iTunesBackupUUID;
            }

            // Runs in the background without being awaited, so ScanData does not wait for it. The
            // condition narrows to paying users in FromiTunes mode, and the captured uuid is
            // passed to the registration limit check.
            Task.Run(() =>
            {
                if (iCloudMethodAction.IsPayUser && MainViewModel.Instance.DataRecoveryMode != DataRecoveryMode.FromDevice && MainViewModel.Instance.DataRecoveryMode != DataRecoveryMode.Backup && MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                {
                    ICR_RegisterLimitHelper.isRegDeviceLimit(uuid);
                }
            });
            // Resets the task, error and calendar-attachment counters and the stop flag on the
            // shared instance, so a previous or stopped scan does not affect this one.
            Instance.m_UndoneTasks = 0;
            Instance.m_iAnalysisError = 0;
            Instance.m_bStopped = false;
            Instance.countCalAttach = 0;
            Instance.countCalAttachInvalid = 0;
            Instance.countCalAttachNoPath = 0;
            iCloudDataSelectVM.Instance.IsStopped = false;
            iCloudListVM.Instance.IsScanLocalFile = false;
            // Re-enables the stop button and shows the scanning tip on the data management view
            // before the scan begins.
            dataManageVM.StopAnalysisBtnEnable = true;
            dataManageVM.IsStopping = false;
            dataManageVM.ScanDownDataTip = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_Scaning");
            this.ResetAnalysisCompleted();
            // Clears the backup path so a path left from an earlier scan is not reused.
            FinalBackupPath = null; // reset backup path
            SaveCurTypes();
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
            {
                // When no device object is available or its version is blank, the version falls
                // back to "99.0.0". For example, a missing version gives Version 99.0.0, which
                // compares greater than 13.0.
                var curUiDeviceObj = DeviceManager.GetInstance().GetCurDeviceObj();
                string version = curUiDeviceObj == null ? string.Empty : curUiDeviceObj.Property.ProductVersion;
                Version deviceVersion = new Version(string.IsNullOrWhiteSpace(version) ? "99.0.0" : version);
                // When all four categories are AllSelect, a single "All" event is sent instead of
                // one event per item.
                if (VideoPhotoSelectType == DataSelectedType.AllSelect &&
                    SmsCallHistorySelectType == DataSelectedType.AllSelect &&
                    MemOtherSelectType == DataSelectedType.AllSelect &&
                    ThirdPartAppSelectType == DataSelectedType.AllSelect)
                {
                    // 4 big checkbox are checked
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, "All");
                }
                else
                {
                    if (deviceVersion >= new Version(13, 0) &&
                        VideoPhotoSelectType == DataSelectedType.AllSelect &&
                        SmsCallHistorySelectType == DataSelectedType.AllSelect &&
                        MemOtherSelectType == DataSelectedType.AllSelect &&
                        ThirdPartAppSelectType == DataSelectedType.AllSelect)
                    {
                        if (DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.SafariHistory).IsSelected == false
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CallHistory).IsSelected == false
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.FaceTime).IsSelected == false
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Photos).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.PhotoVideo).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Contacts).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Messages).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Voicemails).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Notes).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Reminders).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Calendars).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.VoiceMemos).IsSelected
                            && DataSelectVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Bookmarks).IsSelected)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, "Default");
                        }
                        else
                        {
                            // There are individual files selected
                            foreach (var itm in DataSelectVM.Instance.DataTypeItems.Where(x => x.IsSelected))
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, itm.SwitchType.ToString());
                            }

                            foreach (var itm in DataSelectVM.Instance.ThreePartDataTypeItems.Where(x => x.IsSelected))
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, itm.SwitchType.ToString());
                            }
                        }
                    }
                    else
                    {
                        // Sends one analytics event per selected item, first the built-in types
                        // and then the third-party app types, using the SwitchType name as the
                        // label.
                        foreach (var itm in DataSelectVM.Instance.DataTypeItems.Where(x => x.IsSelected))
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, itm.SwitchType.ToString());
                        }

                        foreach (var itm in DataSelectVM.Instance.ThreePartDataTypeItems.Where(x => x.IsSelected))
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromDeviceSelect, itm.SwitchType.ToString());
                        }
                    }
                }
                // Send scan GA
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.StartScanDevice001, "");
                // Reports the scan click with the core-function source given by the GA helper.
                GA_ClickScanBut(ICR_GAHelper.GetAllCoreFuncSource());

                // Send scan GA
                var count = ICR_ConfigHelper.GetKeyValue("DeviceScanCnt_" + uuid);
                if (String.IsNullOrEmpty(count))
                {
                    count = "0";
                }
                int deviceScanCnt = int.Parse(count) + 1;
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ScanDeviceSituation, deviceScanCnt.ToString());
                ICR_ConfigHelper.AddKey("DeviceScanCnt_" + uuid, deviceScanCnt.ToString());

                // Sets the search flag before the device scan starts so results are searched once
                // analysis runs.
                Common.IsNeedExecuteSearch = true;
                this.ScanDataFromDevice();
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History)
            {
                // Mirrors the device branch, but uses the iTunes action and the "AlliTunes" label
                // when all four categories are selected.
                if (VideoPhotoSelectType == DataSelectedType.AllSelect &&
                    SmsCallHistorySelectType == DataSelectedType.AllSelect &&
                    MemOtherSelectType == DataSelectedType.AllSelect &&
                    ThirdPartAppSelectType == DataSelectedType.AllSelect)
                {
                    // four big buttons are checked
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromiTunesSelect, "AlliTunes");
                }
                else
                {
                    // There are individual files selected
                    foreach (var itm in DataSelectVM.Instance.DataTypeItems.Where(x => x.IsSelected))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromiTunesSelect, itm.SwitchType.ToString());
                    }

                    foreach (var itm in DataSelectVM.Instance.ThreePartDataTypeItems.Where(x => x.IsSelected))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataType, GAction.DataTypeFromiTunesSelect, itm.SwitchType.ToString());
                    }
                }

                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.ClickScan, "");
                // The iTunes and History modes both report Device_iTunes as the click source.
                GA_ClickScanBut(CoreFunc.Device_iTunes);
                // Sets the search flag, then sends the scan-start event, then starts the iTunes
                // scan, in that order.
                Common.IsNeedExecuteSearch = true;
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.ScanStart, "Null");
                this.ScanDataFromiTunes();
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                this.ScanDataFromiCloud();
            }
        }



        /// <summary>
        /// Marks every category view model as not yet analysed (fifteen singletons in all) so their
        /// views do not treat results from a previous scan as complete.
        /// </summary>
        private void ResetAnalysisCompleted()
        {
            ViberCallVM.Instance.IsAnalysisCompleted = false;
            VoiceMemoVM.Instance.IsAnalysisCompleted = false;
            VoiceMailVM.Instance.IsAnalysisCompleted = false;
            CallVM.Instance.IsAnalysisCompleted = false;
            FaceTimeVM.Instance.IsAnalysisCompleted = false;
            SafariBookmarkVM.Instance.IsAnalysisCompleted = false;
            ContactsVM.Instance.IsAnalysisCompleted = false;
            MessageVM.Instance.IsAnalysisCompleted = false;
            NoteVM.Instance.IsAnalysisCompleted = false;
            CalendarVM.Instance.IsAnalysisCompleted = false;
            RemindersVM.Instance.IsAnalysisCompleted = false;
            SafariHistoryVM.Instance.IsAnalysisCompleted = false;
            MessengerVM.Instance.IsAnalysisCompleted = false;
            PhotoManagerVM.Instance.IsAnalysisCompleted = false;
            PhotoVideoManageVM.Instance.IsAnalysisCompleted = false;
        }

        /// <summary>
        /// Creates the "messges" database that ScanData deletes and returns the InitDb result
        /// unchanged to the caller.
        /// </summary>
        private int InitLocalDB()
        {
            var ret = SqliteDBHelper.Instance.InitDb("messges");
            return ret;
        }

        /// <summary>
        /// Reports how long analysis took, and only in FromDevice mode, so Backup-mode scans send
        /// nothing here.
        /// </summary>
        private void SendAnalyzetimeGA()
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                // Sets endTime here and measures from the startTime field, which has to be set
                // before this call for the duration to mean anything.
                endTime = DateTime.Now;
                // Convert.ToInt32 rounds the total seconds to the nearest integer, with halves
                // going to the even value. For example, 12.6 seconds becomes 13 and is sent as
                // "13s", and 12.5 becomes 12.
                int seconds = Convert.ToInt32((endTime - startTime).TotalSeconds);
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AnalyzeDeviceSucc, string.Format("{0}s", seconds));
            }
        }

        public void UpdateStartTime()
        {
            // Records the backup start time in _startBackupTime, a separate field from the
            // startTime that SendAnalyzetimeGA uses.
            _startBackupTime = DateTime.Now;
        }

        private void ScanDataFromiCloud()
        {

        }
    }
}
