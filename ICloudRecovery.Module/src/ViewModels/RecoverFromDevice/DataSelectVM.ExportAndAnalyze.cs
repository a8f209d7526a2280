/*
 * Copies chosen device folders and database files into one local folder per device, then starts
 * the analysis or device-backup stage of a scan from a device, all off the UI thread. The export
 * part runs in a Task: voice recordings, photo thumbnails, DCIM and the photo database, then the
 * media library and music. Its ContinueWith then switches the UI to the scanning view, splits
 * progress between backup and analysis, and starts file-only analysis, DoBackupSecond or a
 * DeviceBackupHelper. Both parts share the partial class's fields: m_bStopExport, the
 * ScanDataTypeOthers and ScanDataTypeIOS13 type lists, the finished flags and TvVideoPath.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Svg;
using System.Windows.Shapes;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.File;
using ICloudRecovery.Module.Helper;
using UltDataLibs.DataAnalysis;
using System.Threading;
using Path = System.IO.Path;
using FileInfo = TS.Foundation.Data.File.FileInfo;
using System.Threading.Tasks;

using AppService.VVM;

using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Views.Manager;
using TS.Foundation;

using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using System.Windows;
using TS.Foundation.Message.iTunesDecrypt;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Message;
using ICloudRecovery.Module.ViewModels.Manager;


namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        /// <summary>
        /// Returns at once after queuing the work. EncryptMode decides whether DeviceBackupHelper
        /// gets a DataAnalysisHelper, and uiDataType decides whether a device backup is needed at
        /// all. uiSecondDataType picks DoBackupSecond on the file-only path. iBackupType picks the
        /// type lists handed to analysis: 0 adds both, 1 only ScanDataTypeIOS13, 2 only
        /// ScanDataTypeOthers.
        /// </summary>
        private void ActionExportAndAnalyze(bool EncryptMode, uint uiDataType, uint uiSecondDataType, bool bGetVoiceMemo, bool bGetPhotos, int iBackupType, Action action)
        {
            // The stop flag set by StopOperate is only checked once here; after the task starts,
            // only m_bStopExport stops the export loops.
            if (m_bStopped)
            {
                Logger.Info("User Canceled");
                return;
            }
            // An early return inside this body only ends this task; the ContinueWith below still
            // runs and checks m_bStopExport again itself.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var curTime = DateTime.Now;
                    if (bGetVoiceMemo || bGetPhotos)
                    {
                        Logger.Info("Begin export VoiceMemo or Photos");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.BeginExportPhoto, "");
                    }
                    m_iSecondDataType = uiSecondDataType;
                    // All exported files land under this single folder, named from the current
                    // device id; CreateDirectory does nothing when it already exists, so the same
                    // device reuses it.
                    var EconomicalBackupSavePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Export_" + DeviceManager.GetInstance().GetCurDeviceId());
                    Directory.CreateDirectory(EconomicalBackupSavePath);
                    if (bGetVoiceMemo)
                    {
                        List<FileInfo> lstRecording = DeviceManager.GetInstance().ListFileByDir("/Recordings");
                        if (lstRecording.Count == 0)
                        {
                            Logger.Info("ListFileByDir: count of Recordings is 0");
                        }
                        // m_bIsExporting brackets the loop and is cleared after it ends, including
                        // when m_bStopExport breaks out early.
                        m_bIsExporting = true;
                        foreach (var item in lstRecording)
                        {
                            if (m_bStopExport)
                            {
                                break;
                            }
                            var fileName = item.Name;
                            // item.Name serves both as the device path for ExportFileFromDevice
                            // and as a suffix of the local path, so the device tree is mirrored on
                            // disk. Device paths like the fixed ones below start with '/', and
                            // Path.Combine would drop the base for a rooted second part, hence
                            // plain concatenation. For example, C:\Save\Export_X plus
                            // /Recordings/a.m4a becomes C:\Save\Export_X\Recordings\a.m4a after
                            // the slash swap.
                            var oneFile = EconomicalBackupSavePath + fileName;
                            oneFile = oneFile.Replace("/", "\\");
                            // Creates the mirrored parent folders so that nested device
                            // directories exist locally before the file is written.
                            Directory.CreateDirectory(Path.GetDirectoryName(oneFile));
                            var ret = DeviceManager.GetInstance().ExportFileFromDevice(fileName, oneFile);
                            // A failed file is only logged and the loop moves on, so one
                            // unreadable file does not end the export.
                            if (ret != 0)
                            {
                                Logger.Info("Export failed: " + ret + ", " + fileName);
                            }
                        }
                        m_bIsExporting = false;
                    }
                    // These checks between sections let a stop request skip every later section;
                    // the continuation then handles the stopped state.
                    if (m_bStopExport)
                    {
                        return;
                    }
                    if (bGetPhotos)
                    {
                        // Both sources are listed before anything is copied; an empty list is
                        // logged but not treated as an error.
                        List<FileInfo> lstData = DeviceManager.GetInstance().ListFileByDir("/PhotoData/Thumbnails/V2");
                        List<FileInfo> lstData1 = DeviceManager.GetInstance().ListFileByDir("/DCIM");
                        if (lstData.Count == 0)
                        {
                            Logger.Info("ListFileByDir: count of PhotoData/Thumbnails is 0");
                        }
                        if (lstData1.Count == 0)
                        {
                            Logger.Info("ListFileByDir: count of DCIM is 0");
                        }
                        // One m_bIsExporting span covers both photo loops and the fixed database
                        // files, and it is cleared only after the last of them.
                        m_bIsExporting = true;
                        foreach (var item in lstData)
                        {
                            if (m_bStopExport)
                            {
                                break;
                            }
                            var fileName = item.Name;
                            var oneFile = EconomicalBackupSavePath + fileName;
                            oneFile = oneFile.Replace("/", "\\");
                            Directory.CreateDirectory(Path.GetDirectoryName(oneFile));
                            var ret = DeviceManager.GetInstance().ExportFileFromDevice(fileName, oneFile);
                            if (ret != 0)
                            {
                                Logger.Info("Export failed: " + ret + ", " + fileName);
                            }
                        }

                        foreach (var item in lstData1)
                        {
                            if (m_bStopExport)
                            {
                                break;
                            }
                            var fileName = item.Name;
                            var oneFile = EconomicalBackupSavePath + fileName;
                            // DCIM entries whose path contains "APPLE" (case-sensitive Contains)
                            // are skipped; every other entry is mirrored like the thumbnails.
                            if (!fileName.Contains("APPLE"))
                            {
                                oneFile = oneFile.Replace("/", "\\");
                                Directory.CreateDirectory(Path.GetDirectoryName(oneFile));
                                var ret = DeviceManager.GetInstance().ExportFileFromDevice(fileName, oneFile);
                                if (ret != 0)
                                {
                                    Logger.Info("Export failed: " + ret + ", " + fileName);
                                }
                            }
                        }
                        // ret1 starts as a failure value and changes only when an export runs.
                        EnumDevice ret1 = EnumDevice.iTunes_Restore_Failed;
                        // The photo database is copied together with its -wal and -shm companions,
                        // since SQLite can keep recent writes in the WAL file rather than in the
                        // main file.
                        string fileName1 = "/PhotoData/Photos.sqlite";
                        var oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        fileName1 = "/PhotoData/Photos.sqlite-wal";
                        oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        fileName1 = "/PhotoData/Photos.sqlite-shm";
                        oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        fileName1 = "/PhotoData/Thumbnails/thumbnailConfiguration";
                        oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        m_bIsExporting = false;
                    }
                    if (m_bStopExport)
                    {
                        return;
                    }
                    // m_bHaveExportTvVideos and m_bHaveExportMusic are class fields, not
                    // parameters, so these sections depend on how the class was set before this
                    // call.
                    if (m_bHaveExportTvVideos)
                    {
                        var videos = DeviceManager.GetInstance().ListFileByDir("/iTunes_Control");
                        foreach (var item in videos)
                        {
                            if (m_bStopExport)
                            {
                                break;
                            }
                            var fileName = item.Name;
                            var oneFile = EconomicalBackupSavePath + fileName;
                            oneFile = oneFile.Replace("/", "\\");
                            Directory.CreateDirectory(Path.GetDirectoryName(oneFile));
                            var ret = DeviceManager.GetInstance().ExportFileFromDevice(fileName, oneFile);
                            if (ret != 0)
                            {
                                Logger.Info("Export failed: " + ret + ", " + fileName);
                            }
                        }
                        EnumDevice ret1 = EnumDevice.iTunes_Restore_Failed;
                        // The media library's -shm and -wal companions are copied before the main
                        // file. Only a main copy that returns OK sets TvVideoPath, so a failed or
                        // skipped main copy leaves TvVideoPath as it was.
                        string fileName1 = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm";
                        var oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        fileName1 = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal";
                        oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if ((int)ret1 != 0)
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                        fileName1 = "/iTunes_Control/iTunes/MediaLibrary.sqlitedb";
                        oneFile1 = EconomicalBackupSavePath + fileName1;
                        oneFile1 = oneFile1.Replace("/", "\\");
                        if (!m_bStopExport)
                        {
                            ret1 = DeviceManager.GetInstance().ExportFileFromDevice(fileName1, oneFile1);
                            if (ret1 == EnumDevice.OK)
                            {
                                TvVideoPath = oneFile1;
                            }
                            else
                            {
                                Logger.Info("Export failed: " + ret1 + ", " + fileName1);
                            }
                        }
                    }
                    if (m_bStopExport)
                    {
                        return;
                    }
                    // Music files are mirrored the same way as the other folders; no fixed
                    // database files follow this loop.
                    if (m_bHaveExportMusic)
                    {
                        var musics = DeviceManager.GetInstance().ListFileByDir("/Music");
                        foreach (var item in musics)
                        {
                            if (m_bStopExport)
                            {
                                break;
                            }
                            var fileName = item.Name;
                            var oneFile = EconomicalBackupSavePath + fileName;
                            oneFile = oneFile.Replace("/", "\\");
                            Directory.CreateDirectory(Path.GetDirectoryName(oneFile));
                            var ret = DeviceManager.GetInstance().ExportFileFromDevice(fileName, oneFile);
                            if (ret != 0)
                            {
                                Logger.Info("Export failed: " + ret + ", " + fileName);
                            }
                        }
                    }
                    // Music joins the scan types whenever either media section was enabled, even
                    // if every file in it failed to export.
                    if (m_bHaveExportMusic || m_bHaveExportTvVideos)
                    {
                        ScanDataTypeOthers.Add(EnumScanType.Music);
                    }
                    if (m_bStopExport)
                    {
                        return;
                    }
                    // DataManageVM's timer is stopped here; the continuation may start it again
                    // through IncreaseTimer.
                    Execute.OnUIThread(() =>
                    {
                        DataManageVM.Instance.KillTimer();
                    });
                    if (m_bStopExport)
                    {
                        return;
                    }
                    if (bGetVoiceMemo || bGetPhotos)
                    {
                        Logger.Info("Finish export VoiceMemo or Photos");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ExportPhotoFinish, "");
                        // Elapsed export time is reported in whole minutes with Math.Round's
                        // default to-even rounding: 150 seconds is 2.5 minutes and reports 2, and
                        // 210 seconds is 3.5 minutes and reports 4.
                        var interval = DateTime.Now - curTime;
                        int i = (int)Math.Round(interval.TotalMinutes, 0);
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ExportPhotoTime, i.ToString());
                    }
                    if (m_bStopExport)
                    {
                        return;
                    }
                    // Once photos and voice memos are on disk, their scan types leave
                    // ScanDataTypeOthers, so the analysis helpers built from that list below do
                    // not add them.
                    if (bGetPhotos)
                    {
                        ScanDataTypeOthers.Remove(EnumScanType.Photo);
                        ScanDataTypeOthers.Remove(EnumScanType.Photo);
                    }
                    if (m_bStopExport)
                    {
                        return;
                    }
                    if (bGetVoiceMemo)
                    {
                        ScanDataTypeOthers.Remove(EnumScanType.VoiceMemo);
                    }
                }
                catch (Exception ioex)
                {
                    // Only an IOException is logged; any other exception ends the task without a
                    // log. In both cases the continuation still runs.
                    if (ioex is IOException)
                    {
                        Logger.Error("Backup abort because of IOError!", ioex);
                    }
                }
            }).ContinueWith(p =>
            {
                // ContinueWith without options runs however the task ended, so the stop flag is
                // checked here again. BeginShowDataView is called only when DataManageView is the
                // current main view.
                if (m_bStopExport)
                {
                    Logger.Info("Backup abort because of user stopped");
                    if (MainViewModel.Instance.MainView is DataManageView)
                        BeginShowDataView();
                    return;
                }
                // The stage goes on only when GetCurDeviceMode returns DeviceMode.None; any other
                // mode ends it here. curMode is later passed to StartBackup.
                var curMode = DeviceManager.GetInstance().GetCurDeviceMode();
                if (curMode != DeviceMode.None)
                {
                    Logger.Info("Backup abort because of no device: " + curMode);
                    if (MainViewModel.Instance.MainView is DataManageView)
                        BeginShowDataView();
                    return;
                }

                Execute.OnUIThread(() =>
                {
                    // The scanning view is built only when it is not already shown. A repeat pass
                    // therefore keeps the existing view, its recover types and its title.
                    if (!(MainViewModel.Instance.MainView is DataManageView))
                    {
                        KillTimer();
                        SendAnalyzetimeGA();
                        GA_StartScan(ICR_GAHelper.GetAllCoreFuncSource());
                        MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
                        DataManageVM.Instance.SelectedDataTypeView = new ScanEmptyView();
                        DataManageVM.Instance.RecoverTypes.Clear();
                        DataManageVM.Instance.ButtonsEnable = false;
                        DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
                        DataManageVM.Instance.Title = DeviceManager.GetInstance().GetCurDeviceModel(1);
                        DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadingRecord" : "ICR_Scanning");
                        DataManageVM.Instance.ShowRecoverToDeviceBtn = System.Windows.Visibility.Hidden;
                        // The progress timer is started only while AnalysisPercent is below 100.
                        if (AnalysisPercent < 100)
                        {
                            DataManageVM.Instance.IncreaseTimer(40, 5, 0.1);
                        }
                    }
                });
                // Encrypted solution 2 creates the shared analysisHelperSolution2 on first use. If
                // no other scan types remain, BackupSolution drops to 0, which sends the split
                // below to the 0.75/0.20 branch.
                if (BackupSolution == 2 && EncryptMode)
                {
                    if (analysisHelperSolution2 == null)
                        analysisHelperSolution2 = new DataAnalysisHelper(this);
                    if (ScanDataTypeOthers.Count == 0)
                        BackupSolution = 0;
                }
                var dbBackupRatio = 0.0;
                var dbAnalysisRatio = 0.0;
                // The two shares divide DataManageVM's progress between backup and analysis.
                // Solutions 2 and 5 give backup 0.30 and analysis 0.15 when encrypted or 0.20 when
                // plain. Their m_dbStageMaxProgressValue (encrypted/plain) is 50/100 for solution
                // 2 and 100/55 for solution 5. Every other solution gets 0.75, 0.20 and a maximum
                // of 100.
                if (BackupSolution == 2 || BackupSolution == 5)//rec com- backup-analysis
                {
                    dbBackupRatio = 0.30;
                    dbAnalysisRatio = EncryptMode ? 0.15 : 0.20;
                    if (BackupSolution == 2)//rec com
                        m_dbStageMaxProgressValue = EncryptMode ? 50 : 100;
                    else if (BackupSolution == 5)//rec note
                        m_dbStageMaxProgressValue = EncryptMode ? 100 : 55;
                }
                else
                {
                    dbBackupRatio = 0.75;
                    dbAnalysisRatio = 0.20;
                    m_dbStageMaxProgressValue = 100;
                }
                // Solution 3 and encrypted solution 5 take one point off the backup share, so 0.75
                // becomes 0.74 and 0.30 becomes 0.29.
                if (BackupSolution == 3 || (BackupSolution == 5 && EncryptMode))
                {
                    dbBackupRatio -= 0.01;
                }

                // Bits of this mask are cleared from uiDataType, and only what remains goes to
                // DeviceBackupHelper. With CanExportVoiceMemo the 2048 bit joins the mask, so a
                // uiDataType of exactly 2048 leaves 0 and takes the path below.
                var backupDataTypes = 1050368u;
                if (CanExportVoiceMemo)
                {
                    backupDataTypes |= 2048u;
                }
                //DUMP need backup data
                var uiNotZipDataTypes = uiDataType & (~backupDataTypes);
                // No DeviceBackupHelper is created here. The branch runs analysis over the
                // exported files, runs DoBackupSecond or does nothing, and every path ends at the
                // return before the backup code.
                if (uiNotZipDataTypes == 0)
                {   //只需要备份文件
                    // Solution 666 first clears both finished flags, then, like the
                    // uiSecondDataType 0 branch, analyzes only when music or TV videos were
                    // exported.
                    if (BackupSolution == 666)
                    {

                        AnalysisFinished = false;
                        AnalysisFinished_Dll = false;

                        // Uses a fixed 0.95 analysis share instead of dbAnalysisRatio.
                        DataAnalysisHelper analysisHelper = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFiles, this, 0.95, false);
                        if (m_bHaveExportMusic || m_bHaveExportTvVideos)
                        {
                            if (iBackupType == 0 || iBackupType == 1)
                            {
                                foreach (var type in ScanDataTypeIOS13)
                                {
                                    analysisHelper.AddAnalysisType(type);
                                }
                            }
                            if (iBackupType == 0 || iBackupType == 2)
                            {
                                foreach (var type in ScanDataTypeOthers)
                                {
                                    analysisHelper.AddAnalysisType(type);
                                }
                            }
                            // The order is: types, then AddTvVideo, then a one-second Thread.Sleep
                            // that blocks this continuation thread, then AddAnalysisFileFinish.
                            analysisHelper.AddTvVideo();
                            Thread.Sleep(1000);
                            analysisHelper.AddAnalysisFileFinish();
                        }
                    }
                    else
                    {
                        // When uiSecondDataType is 0 and neither music nor TV videos were
                        // exported, nothing runs and control falls through to the return.
                        if (uiSecondDataType == 0)
                        {
                            if (m_bHaveExportMusic || m_bHaveExportTvVideos)
                            {
                                DataAnalysisHelper analysisHelper = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFiles, this, 0.95, false);
                                if (iBackupType == 0 || iBackupType == 1)
                                {
                                    foreach (var type in ScanDataTypeIOS13)
                                    {
                                        analysisHelper.AddAnalysisType(type);
                                    }
                                }
                                if (iBackupType == 0 || iBackupType == 2)
                                {
                                    foreach (var type in ScanDataTypeOthers)
                                    {
                                        analysisHelper.AddAnalysisType(type);
                                    }
                                }
                                analysisHelper.AddTvVideo();
                                Thread.Sleep(1000);
                                analysisHelper.AddAnalysisFileFinish();
                            }
                        }
                        else
                        {
                            // Progress jumps by both shares before DoBackupSecond, for example
                            // 0.75*100 + 0.20*100 = 95, or 30 + 20 = 50 for plain solution 2 or 5.
                            Execute.OnUIThread(() =>
                            {
                                DataManageVM.Instance.ProgressIncrease(dbBackupRatio * 100 + dbAnalysisRatio * 100);
                            });
                            DoBackupSecond();
                        }
                    }

                    return;
                }

                DeviceBackupHelper backupHelper = null;
                // Encrypted backups get no analysis helper. Plain ones build a DataAnalysisHelper,
                // scaled by dbAnalysisRatio, with the same iBackupType type selection as the
                // file-only path, and hand it to DeviceBackupHelper with the backup share.
                if (EncryptMode)
                {
                    backupHelper = new DeviceBackupHelper(uiNotZipDataTypes, EncryptMode, null, this, dbBackupRatio);
                }
                else
                {
                    AnalysisFinished = false;
                    AnalysisFinished_Dll = false;
                    DataAnalysisHelper analysisHelper = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFiles, this, dbAnalysisRatio, false);
                    if (iBackupType == 0 || iBackupType == 1)
                    {
                        foreach (var type in ScanDataTypeIOS13)
                        {
                            analysisHelper.AddAnalysisType(type);
                        }
                    }
                    if (iBackupType == 0 || iBackupType == 2)
                    {
                        foreach (var type in ScanDataTypeOthers)
                        {
                            analysisHelper.AddAnalysisType(type);
                        }
                    }
                    analysisHelper.AddTvVideo();
                    backupHelper = new DeviceBackupHelper(uiNotZipDataTypes, EncryptMode, analysisHelper, this, dbBackupRatio);
                }

                // BackupFinished is cleared after the helper exists and before any backup start
                // below.
                BackupFinished = false;

                // SecondBeginBackup is reported for plain solution 2 and encrypted solution 5, the
                // same two cases that set m_dbStageMaxProgressValue to 100 above; every other case
                // reports StartBackup.
                if (BackupSolution == 2 && !EncryptMode)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.SecondBeginBackup, "");
                }
                else if (BackupSolution == 5 && EncryptMode)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.SecondBeginBackup, "");
                }
                else
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.StartBackup, "");
                }

                Logger.Info("Backup Start");

                // A null device object or an empty ProductVersion skips the passcode dialog and
                // reaches the direct StartBackup at the end.
                var model = DeviceManager.GetInstance().GetCurDeviceObj();
                if (model != null)
                {
                    var _v_t = model?.Property?.ProductVersion;
                    if (!string.IsNullOrWhiteSpace(_v_t))
                    {
                        Version v_t = new Version(_v_t);
                        // The passcode dialog appears for version 16.1 and later, and for 15.7.1
                        // up to but not including 16.0. So 15.7.1 and 16.2 show it, while 15.7 and
                        // 16.0.3 do not.
                        if (v_t >= new Version(16, 1) || (v_t >= new Version(15, 7, 1) && v_t < new Version(16, 0)))
                        {
                            Execute.OnUIThread(() =>
                            {
                                var Ret = ShowInputPwdDialog.GetInstance(2, string.Empty);
                                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                                {
                                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
                                }
                                // The backup is queued on the thread pool before ShowDialog,
                                // because ShowDialog blocks the UI thread until the dialog closes;
                                // the backup therefore runs while the passcode is asked for.
                                Task.Run(() =>
                                {
                                    StartBackup(EncryptMode, curMode, dbAnalysisRatio, backupHelper);
                                });

                                Ret.ShowDialog();
                                // If the dialog closes without IsOperateSucces, the running backup
                                // is stopped through StopBackup; a successful dialog leaves it
                                // running.
                                if (!Ret.IsOperateSucces)
                                {
                                    Logger.Info("User closed 16.1 passcode dialog_1");
                                    if (backupHelper != null)
                                    {
                                        backupHelper.StopBackup();
                                    }
                                }
                            });

                            // Returning here keeps the direct StartBackup below from starting a
                            // second backup.
                            return;
                        }
                    }
                }

                // Devices outside the passcode range start the backup directly on this
                // continuation thread, with curMode and the analysis share.
                StartBackup(EncryptMode, curMode, dbAnalysisRatio, backupHelper);
            });
        }
    }
}
