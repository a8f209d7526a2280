/*
 * Finishes a scan and turns the result screen on. It first sets DataManageVM.Instance.ScanResult
 * from a stop flag, and every later branch reads that value, so it must be set first. Next it sets
 * the title for the current mode and, in Backup mode, saves a history record. A UI-thread callback
 * then enables the result buttons, adds up the item counts and sends analytics. It also picks
 * which data view to show and, when needed, shows a disk-space, purchase or registration-limit
 * dialog. MainViewModel.Instance.DataRecoveryMode picks the branch at each step, so the same mode
 * value has to hold for the whole call.
 */
using AppService;
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using DeviceProcessor.Extends;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.UserControls;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TS.ControlLibV2.Extends;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.Foundation.Message.iTunesDecrypt;
using TS.UI.Controls;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, TS.Foundation.IHandle<iTunesBackupDecryptBeginMessage>, TS.Foundation.IHandle<iTunesBackupDecryptEndMessage>, TS.Foundation.IHandle<iTunesBackupDecryptProgressMessage>, TS.Foundation.IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Called when scanning, loading or backing up ends. The title and history work runs on
        /// every call. The UI part stops early once DataManageVM.Instance.ButtonsEnable is already
        /// true, so repeat calls redo only the first half.
        /// </summary>
        public void BeginShowDataView()
        {
            Logger.Info("Begin show data");
            // The scan result is only ever Stoped or Completed here. Which stop flag is read
            // depends on whether the mode is FromiCloud.
            if (DataRecoveryMode.FromiCloud == MainViewModel.Instance.DataRecoveryMode)
            {
                // iCloud mode takes the stop flag from the iCloud selector. Every other
                // mode uses this view model's own m_bStopped.
                DataManageVM.Instance.ScanResult = iCloudDataSelectVM.Instance.IsStopped ? ScanResultType.Stoped : ScanResultType.Completed;
            }
            else
            {
                // Used by every mode except FromiCloud, including History, FromiTunes and
                // IMBackupRestore.
                DataManageVM.Instance.ScanResult = m_bStopped ? ScanResultType.Stoped : ScanResultType.Completed;
            }
            // Only a fully completed scan marks FolderToAnalysis as scanned in the iCloud backup
            // history. A stopped scan leaves it unmarked.
            if (ScanResultType.Completed == DataManageVM.Instance.ScanResult)
                ICloudBackupHistoryHelper.MarkScanCompleted(FolderToAnalysis);
            // FromDevice and Backup share the size report and the title logic. Only Backup then
            // goes on to write a history record.
            if (DataRecoveryMode.FromDevice == MainViewModel.Instance.DataRecoveryMode || DataRecoveryMode.Backup == MainViewModel.Instance.DataRecoveryMode)
            {
                // The folder-size walk runs on a background task, so a large backup does not hold
                // up the rest of this method. The report may therefore be sent after the UI
                // callback has already run.
                Task.Factory.StartNew(() =>
                {
                    // Any error from the size walk or the report is caught and logged as info
                    // only. It never reaches the caller or stops the result screen from opening.
                    try
                    {
                        // Stays 0 if Instance.FinalBackupPath does not exist, so a missing folder
                        // is reported as size "0".
                        long int64 = 0;
                        if (Directory.Exists(Instance.FinalBackupPath))
                            int64 += TS.Common.Helper.DiskHelper.GetFolderSize(Instance.FinalBackupPath);
                        // Divides the byte count by 536870912 (2^29) and truncates toward zero.
                        // For example, 1610612736 bytes gives 3, and anything under 536870912
                        // bytes gives 0.
                        int iSize = (int)(int64 / 536870912.0);
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BackupSize, iSize.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged; the stack trace is dropped.
                        Logger.Info(ex.Message);
                    }
                });
                // The completed title depends on the mode: Backup shows "backup finished" and
                // FromDevice shows "scan completed". Both modes share the same stopped title.
                if (ScanResultType.Completed == DataManageVM.Instance.ScanResult)
                {
                    DataManageVM.Instance.SetSacnTitleKey(MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup ? "ICR_BackupFinish" : "ICR_ScanCompleted");
                }
                else
                {
                    DataManageVM.Instance.SetSacnTitleKey("ICR_ScanStoped");
                }

                // Only Backup mode writes a history record, and only when a current device object
                // is available. With no device connected, nothing is stored.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
                {
                    var device = DeviceManager.GetInstance().GetCurDeviceObj();
                    if (device != null)
                    {
                        // The record takes its device fields from DeviceManager's current device.
                        // The UUID comes from a separate call, not from the device object.
                        HistoryRecord record = new HistoryRecord();
                        record.Uuid = DeviceManager.GetInstance().GetCurDeviceUuid();
                        record.DeviceName = device.DeviceName;
                        record.DeviceModel = device.DeviceType;

                        // With no FinalBackupPath, the folder path is built as save path plus
                        // "DeviceID_timestamp" and the date is set to now. The size is the size of
                        // that path's parent, which is the save-path folder itself.
                        if (string.IsNullOrEmpty(FinalBackupPath))
                        {
                            string udidPath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), string.Format("{0}_{1}", device.DeviceID, DateTime.Now.ToTimestamp()));
                            record.FolderPath = udidPath;
                            record.Date = DateTime.Now;
                            // Path.GetDirectoryName of the new path is the save path, so this
                            // measures everything stored under it, not just this backup.
                            record.Size = TS.Common.Helper.DiskHelper.GetFolderSize(Path.GetDirectoryName(record.FolderPath));
                        }
                        else
                        {
                            // With a FinalBackupPath, the date is that folder's creation time. The
                            // size comes from the folder two levels up: for "X\A\B" it measures
                            // "X".
                            record.FolderPath = FinalBackupPath;
                            record.Date = Directory.GetCreationTime(record.FolderPath);
                            record.Size = TS.Common.Helper.DiskHelper.GetFolderSize(Path.GetDirectoryName(Path.GetDirectoryName(record.FolderPath)));
                        }
                        // The selected scan types are stored as JSON so the record can later show
                        // what was scanned.
                        record.ScanTypes = _selectTypes.ToJson();

                        // The record is added in a fixed order. The SQLite row is inserted first
                        // and its returned id assigned, then the record goes to the history list,
                        // and only then is its folder added to the cache.
                        if (!string.IsNullOrEmpty(record.FolderPath))
                        {
                            record.Id = HistoryRecordSqliteHelper.Instance.Insert(record);
                            BackupHistoryVM.Instance.AddRecord(record);
                            AddCache(record.FolderPath);
                        }
                    }
                }
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                // Set in FromiCloud mode whether the scan stopped or completed, so the iCloud
                // selector treats both as finished.
                iCloudDataSelectVM.Instance.IsDownloadOrScanComplete = true;
                // The scan result and whether a local file was loaded give four possible titles.
                // Loading a local file uses "Loaded" keys, and a cloud scan uses "Scan" keys.
                if (ScanResultType.Completed == DataManageVM.Instance.ScanResult)
                    DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadedCompleted" : "ICR_ScanCompleted");
                else
                    DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadedStop" : "ICR_ScanStoped");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History)
            {
                // History mode uses the device name from the selected record as a literal title
                // rather than a resource key. If no record is selected, the `?.` passes null.
                if (ScanResultType.Completed == DataManageVM.Instance.ScanResult)
                {
                    // Passes the raw name rather than a resource key, unlike the other branches.
                    DataManageVM.Instance.SetSacnTitle(BackupHistoryVM.Instance.Record?.DeviceName);

                    // Sends a view-success event. Label2 is the whole seconds since startTime,
                    // including any fraction, written in the default number format.
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                        CoreFunc.Backup_iPhone,
                        null,
                        0,
                        GACategory.HistoricalBackup,
                        GAction.ViewSuccessful,
                        new Dictionary<string, string>
                        {
                            { "label1", "初次查看-" },
                            { "label2", (DateTime.Now - startTime).TotalSeconds.ToString() }
                        },
                        null);
                }
                else
                {
                    // A stopped History scan gets the same stopped title as the other modes.
                    DataManageVM.Instance.SetSacnTitleKey("ICR_ScanStoped");
                }
            }
            else
            {
                // FromiTunes, IMBackupRestore and any other mode not listed above get the plain
                // completed or stopped title.
                if (ScanResultType.Completed == DataManageVM.Instance.ScanResult)
                {
                    DataManageVM.Instance.SetSacnTitleKey("ICR_ScanCompleted");
                }
                else
                {
                    DataManageVM.Instance.SetSacnTitleKey("ICR_ScanStoped");
                }
            }

            // Everything below touches UI-bound state and may open dialogs, so it is run through
            // Execute.OnUIThread.
            Execute.OnUIThread(() =>
            {
                // ButtonsEnable works as a run-once guard. It is set true just below, so a later
                // call skips all counting, analytics, view switching and dialogs.
                if (DataManageVM.Instance.ButtonsEnable)
                {
                    return;
                }

                // The "no data found" tip is hidden only for IMBackupRestore and shown for every
                // other mode.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    DataManageVM.Instance.IsShowDataRevTip = false;
                }
                else
                {
                    DataManageVM.Instance.IsShowDataRevTip = true;
                }

                DataManageVM.Instance.ButtonsEnable = true;

                // total adds up TypeDataCount across the listed type items. It feeds the
                // end-of-scan analytics and the DataCount of the purchase dialog, and it stays 0
                // in modes that match no branch below.
                var total = 0;
                var datatype = new List<string>();

                // The selected type names come from this view model's own lists. The counts come
                // from DataManageVM.Instance's lists, which are separate collections.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
                {
                    // Main data types and third-party app types are both added to datatype. Later
                    // they are joined with ";" for the analytics labels.
                    datatype.AddRange(DataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType.ToString()));
                    datatype.AddRange(ThreePartDataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType.ToString()));
                    DataManageVM.Instance.DataRevTipText = Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsOne");

                    foreach (var item in DataManageVM.Instance.DataTypeItems)
                    {
                        // Sends one count event per data type in this mode, using the type name as
                        // the action and the count as the label.
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataNumber, item.SwitchType.ToString(),item.TypeDataCount.ToString());
                        if (item.SwitchType == DataManageType.CalendarsAttachment)
                        {
                            // Builds a label from the three calendar attachment counters, joined
                            // with "/". For example, 10, 2 and 1 give "10/2/1".
                            var label = $"{Instance.countCalAttach}/{Instance.countCalAttachInvalid}/{Instance.countCalAttachNoPath}";
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataNumber, "InvalidCalendarAttachements", label);
                        }
                        total += item.TypeDataCount;
                    }
                    foreach (var item in DataManageVM.Instance.ThreePartDataTypeItems)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DataNumber, item.SwitchType.ToString(), item.TypeDataCount.ToString());
                        // Third-party app counts are reported and added to the total the same way
                        // as the main types.
                        total += item.TypeDataCount;
                    }


                }
                else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History)
                {
                    // FromiTunes and History collect the selected types and the total the same way
                    // but send no per-type count events. They also use the second tip text.
                    datatype.AddRange(DataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType.ToString()));
                    datatype.AddRange(ThreePartDataTypeItems.Where(x => x.IsSelected).Select(x => x.DataType.ToString()));
                    DataManageVM.Instance.DataRevTipText = Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsTwo");

                    foreach (var item in DataManageVM.Instance.DataTypeItems)
                    {
                        total += item.TypeDataCount;
                    }
                    foreach (var item in DataManageVM.Instance.ThreePartDataTypeItems)
                    {
                        total += item.TypeDataCount;
                    }
                    // In History mode, FolderToAnalysis is cached only when the data was not read
                    // from the cache already, so cached data is not added twice.
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History && !DataManageVM.Instance.IsReadCache)
                        AddCache(FolderToAnalysis);
                }
                else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // iCloud types come from the iCloud selector. When a type has no DataType (the
                    // enum default), its DataCategoryType name is used in its place.
                    datatype.AddRange(iCloudDataSelectVM.Instance.DataTypes.Where(x => x.IsSelected).Select(x => x.DataType == default(BackupOptionType) ? x.DataCategoryType.ToString() : x.DataType.ToString()));
                    DataManageVM.Instance.DataRevTipText = Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsThree");
                    foreach (var item in DataManageVM.Instance.DataTypeItems)
                    {
                        // For notes attachments, the largest count of note items with NoteType 2
                        // or 4 in any single NoteFilterList entry is reported, not TypeDataCount.
                        // For example, entries with 3 and 5 such items report "5".
                        if (item.SwitchType == DataManageType.NotesAttachment)
                        {
                            var maxNoteCount = 0;
                            foreach (var noteItem in NoteVM.Instance.NoteFilterList)
                            {
                                var count = noteItem.NoteItems.Count(x => x.NoteType == 2 || x.NoteType == 4);
                                if (count > maxNoteCount)
                                {
                                    maxNoteCount = count;
                                }
                            }
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iCloudDataNumber, "NoteAttachements-Photo", maxNoteCount.ToString());
                        }
                        else
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iCloudDataNumber, item.SwitchType.ToString(), item.TypeDataCount.ToString());
                        }
                        // The total still adds TypeDataCount for notes attachments, so the
                        // reported number and the total can differ.
                        total += item.TypeDataCount;
                    }
                }
                // The duration is measured from _startBackupTime to now, across the backup and the
                // analysis.
                _endAnalysisTime = DateTime.Now;
                var timeSpan = _endAnalysisTime - _startBackupTime;
                // Rounds down to whole seconds, so 125.9 seconds becomes "125".
                var label1 = ((long)Math.Floor(timeSpan.TotalSeconds)).ToString();
                var category = ICR_GAHelper.GetAllCoreFuncSource();

                // An empty or null error code becomes "0". Every check below treats "0" as
                // success.
                if (string.IsNullOrEmpty(_errorCode))
                    _errorCode = "0";

                // The end-of-scan reports are skipped for categories that ICR_GAHelper marks as
                // the back/restore module.
                if (!ICR_GAHelper.IsBackRestoreModule(category))
                {
                    // Label2 uses IsStopping rather than ScanResult, and Label4/Label5 come from
                    // _errorCode. A stopped scan with no error code is therefore reported as
                    // "Stopped" with "Success".
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                       category,
                       null,
                       0,
                       GACategory.DataRecover,
                       GAction.TriggerScanEnd,
                       new Dictionary<string, string>
                       {
                           { "Label1", label1 },
                           { "Label2", DataManageVM.Instance.IsStopping ? "Stopped" : "Finish" },
                           { "Label3", total.ToString() },
                           { "Label4", _errorCode == "0" ? "Success" : "Fail" },
                           { "Label5", _errorCode },
                           { "Label6", string.Join(";", datatype) },
                           { "Label7", iCloudListVM.Instance.IsScanLocalFileGA },
                           { "Label8", DataManageVM.Instance.Title }
                       },
                       null);

                    // In an iCloud backup scan context, the summary is stored first and the iCloud
                    // scan-end event sent after. Error code "0" becomes "Success" (or "Stopped" if
                    // stopping) with error "null"; any other code gives "Fail" along with the
                    // code.
                    if (IsICloudBackupScanContext())
                    {
                        string result = _errorCode == "0" ? (DataManageVM.Instance.IsStopping ? "Stopped" : "Success") : "Fail";
                        string errorParam = _errorCode == "0" ? "null" : _errorCode;
                        string numberParam = total.ToString();

                        iCloudMethodAction.SetICloudScanSummary(result, errorParam, numberParam);
                        iCloudMethodAction.NotifyGa(
                            "iCloudV1_DataRecover",
                            "Trigger_iCloudScanEnd",
                            iCloudMethodAction.ResolveFuncName(true),
                            new Dictionary<string, string>
                            {
                                { "Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                                { "Label2", iCloudMethodAction.GetICloudScanSource() },
                                { "Label3", result },
                                { "Label4", errorParam },
                                { "Label5", numberParam }
                            });
                    }

                    //fixbug:9391--应该所有点击加载都需要上报最后一层的数据统计
                    if (ICloudRecovery.Module.Helper.ICR_GAHelper.isLastList && CoreFunc.Device_iCloud.Equals(category))
                    {
                        // Result_Load is sent only when ICR_GAHelper.isLastList is set and the
                        // category is Device_iCloud. Label3 holds the duration in whole seconds.
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                           category,
                           null,
                           0,
                           GACategory.iCloud,
                           GAction.Result_Load,
                           new Dictionary<string, string>
                           {
                               { "Label1", DataManageVM.Instance.Title },
                               { "Label2", string.Join(";", datatype) },
                               { "Label3", label1 },
                               { "Label4", total.ToString() },
                               { "Label5", DataManageVM.Instance.FindFileSize },
                               { "Label6", _errorCode }
                           },
                           null);
                    }
                }
                // Skipped when ScanResult is Opened by the time this callback runs. In that case
                // the progress bar, view switching, timing reports and every dialog are skipped
                // too.
                if (DataManageVM.Instance.ScanResult != ScanResultType.Opened)
                {
                    DataManageVM.Instance.SetProgressValue(100);
                    // When the empty placeholder view is showing, the first type with data is
                    // chosen. The main list is searched first, then the third-party list.
                    if (DataManageVM.Instance.SelectedDataTypeView is ScanEmptyView)
                    {
                        DataModel m = null;
                        if (DataManageVM.Instance.DataTypeItems.Count > 0)
                        {
                            m = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.TypeDataCount > 0);
                            if (m != null)
                                DataManageVM.Instance.SwitchViewCommand.Execute(m);
                        }

                        if (m == null && DataManageVM.Instance.ThreePartDataTypeItems.Count > 0)
                        {
                            m = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.TypeDataCount > 0);
                            if (m != null)
                                DataManageVM.Instance.SwitchViewCommand.Execute(m);
                        }

                        // With no type holding data, the filter view is cleared and the "no
                        // result" view is shown.
                        if (m == null)
                        {
                            DataManageVM.Instance.DataFileterView = null;
                            DataManageVM.Instance.SelectedDataTypeView = new SearchWithNoResult();
                        }
                    }
                    else
                    {
                        // Otherwise the current selection is run through SwitchViewCommand again,
                        // so its view reloads with the final data. A null selection leaves the
                        // view as it is.
                        var m = DataManageVM.Instance.SelectedModel;
                        if (m != null)
                            DataManageVM.Instance.SwitchViewCommand.Execute(m);
                    }

                    #region iOS13统计
                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                    {
                        // Device scan time is measured from m_dtDeviceStartScan and rounded to
                        // whole minutes. Math.Round rounds halves to even, so 2.5 becomes 2 and
                        // 3.5 becomes 4.
                        TimeSpan span = DateTime.Now - m_dtDeviceStartScan;
                        int iMinute = (int)Math.Round(span.TotalMinutes, 0);
                        // m_bOverIOS13 decides whether the time is sent under the iOS 13 actions
                        // or the pre-iOS 13 actions. Each case sends a plain minute value and one
                        // prefixed with the selected app function.
                        if (m_bOverIOS13)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.iOS13BackupTime, iMinute.ToString());
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AppiOS13BackupTime, GALabel.GetInstance().AppFunctionSelect + "_" + iMinute.ToString());
                        }
                        else
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.UnderiOS13BackupTime, iMinute.ToString());
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AppUnderiOS13BackupTime, GALabel.GetInstance().AppFunctionSelect + "_" + iMinute.ToString());
                        }
                    }
                    else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.iTunesBackupScanComplete, "");
                    }
                    #endregion

                    #region PC磁盘空间不足弹窗
                    // Error code 74 together with m_bPCSpaceNotEnough shows the disk-space
                    // warning. The return then skips every purchase and limit dialog.
                    if (74 == Instance.m_iAnalysisError && Instance.m_bPCSpaceNotEnough)
                    {
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_RecoverDevice_Analysis_DiskNoSpace"), "", Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                        return;
                    }
                    #endregion


                    // Users who have not paid get purchase analytics and the register-limit
                    // dialog, which is given the total item count.
                    if (!iCloudMethodAction.IsPayUser)
                    {
                        // The ICR_GAHelper purchase labels are set before the dialog, so purchase
                        // events that follow carry the scan-end source.
                        ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                        ICR_GAHelper.Click_Buy_Label2 = "Upgrade_ScanEnd";
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>
                        {
                            { "Label1", "Upgrade" },
                            { "Label2", "Upgrade_ScanEnd" }
                        }, null);
                        iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>
                        {
                            { "Label1", "Upgrade" },
                            { "Label2", "Upgrade_ScanEnd" }
                        });

                        // The upgrade source is Auto_ScanStopped while stopping and
                        // Auto_ScanCompleted otherwise.
                        var request = new RegisterLimitDialogRequest()
                        {
                            Owner = App.Current.MainWindow,
                            StartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                            DataCount = total,
                            GetShowUpgradeSource = DataManageVM.Instance.IsStopping ? ShowUpgradeSource.Auto_ScanStopped : ShowUpgradeSource.Auto_ScanCompleted
                        };
                        // The limit value depends on the mode. Any mode not listed, including
                        // FromiCloud, Backup and History, falls to the iCloud value.
                        switch (MainViewModel.Instance.DataRecoveryMode)
                        {
                            case DataRecoveryMode.FromiTunes:
                                request.LimitValue = "ScanDataFromiTunes";
                                break;
                            case DataRecoveryMode.FromDevice:
                                request.LimitValue = "ScanDataFromDevice";
                                break;
                            case DataRecoveryMode.IMBackupRestore:
                                request.LimitValue = "SocialAppResBack";
                                break;
                            default:
                                request.LimitValue = "ScanDataFromiCloud";
                                break;
                        }

                        Logger.Info($"DataTotalNumber:{total}");

                        //试用弹出限制弹窗数据统计
                        if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.TrialBox, "Null");
                        }
                        else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                        }
                        else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.TrialBox, "Null");
                        }
                        else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                        {
                            // For IMBackupRestore, the selected app's IMType is the label. With no
                            // selection it formats as an empty string.
                            var imType = IMBackRestoreVM.Instance.SelectedItem?.IMType;
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppScan, GAction.TrialBox, string.Format("{0}", imType));
                        }

                        // The dialog is opened only after every trial-box event has been queued.
                        iCloudMethodAction.iCloudRegisterLimitDialog(request);
                    }
                    else
                    {
                        //扫描完成统计
                        if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                        {
                            // Paid users send a scan-finish event only in the iCloud, device and
                            // iTunes modes.
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ScanFinish, "Null");
                        }
                        else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ScanFinish, "Null");
                        }
                        else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoveriTunes, GAction.ScanFinish, "Null");
                        }

                        //限制文件数弹窗
                        if (!ICR_RegisterLimitHelper.isRegDeviceLimit(Instance.iTunesBackupUUID))
                        {
                            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                            {
                                // In FromiCloud mode, Yes on the over-limit dialog opens the
                                // purchase flow and No opens the account-limitation link. Any
                                // other result does nothing.
                                var result = YesNoMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_iCloud_AppleIdOverLimit"), Components.AppConfig.Name),
                                                            "",
                                                            Components.LanSer.GetString("ICR_menu_buy"),
                                                            Components.LanSer.GetString("ICR_btn_contact_us"),
                                                            System.Windows.MessageBoxImage.Warning,
                                                            App.Current.MainWindow);

                                if (result == MessageBoxResult.Yes)
                                {
                                    Common.BuyProduct(ClickFunctionType.Public, CoreFunc.None, BuyJumpType.None, BuyIndirectJumpType.None);
                                }
                                else if (result == MessageBoxResult.No)
                                {
                                    new TSCommon.AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.AccountLimitation, "");
                                }
                            }
                            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                            {
                                // IMBackupRestore shows no limit dialog at all.
                                return;
                            }
                            else
                            {
                                // The other modes show a network-error dialog if the limit check
                                // failed on the network. Otherwise they only send an over-limit
                                // analytics event.
                                if (ICR_RegisterLimitHelper.GetIsNetworkError())
                                {
                                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloud_NetWorkError"), "", Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                                }
                                else
                                {
                                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice, "");
                                }
                                return;
                            }
                        }
                    }
                }
            });
        }
    }
}
