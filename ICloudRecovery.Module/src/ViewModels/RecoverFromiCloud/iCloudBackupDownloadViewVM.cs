/*
 * Downloads one chosen iCloud backup through NamedPipeiCloudBackup, shows its progress, and hands
 * the downloaded folder to the data scan. OnLoaded starts BeginDownload once per visit.
 * BeginDownload asks the pipe to start, then a long-running task polls the download state and
 * passes each result to the UI thread through RunOnUI. A shared _loadVersion counter ties each
 * poll loop to one download; start, retry, cancel and back each raise it, so older loops and
 * queued UI callbacks stop. Failures and cancels delete the partial folder held in _backupPath on
 * a background task, and OnScanPreview checks the finished folder before switching to the data
 * view.
 */
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppService.Core;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.UI.Controls;


namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Has a private constructor and is reached only through Instance, so state such as
    /// _hasAutoLoaded and the chosen download survives navigation away from the page and back.
    /// </summary>
    public class iCloudBackupDownloadViewVM : ViewModelBase
    {
        #region 单例
        private static iCloudBackupDownloadViewVM _instance;
        private static readonly object LockObj = new object();

        /// <summary>
        /// Double-checked lock: the outer null test skips locking once the instance exists, and the
        /// inner test stops two threads that both passed the outer test from creating two
        /// instances.
        /// </summary>
        public static iCloudBackupDownloadViewVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new iCloudBackupDownloadViewVM();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region 命令
        /// <summary>
        /// Each read builds a new RelayCommand around the same handler. No state lives in the
        /// command, so everything the handlers need is kept in the fields below.
        /// </summary>
        public RelayCommand ExecuteLoaded
        {
            get
            {
                return new RelayCommand(OnLoaded);
            }
        }

        public RelayCommand ExecuteBackHome
        {
            get
            {
                return new RelayCommand(OnBackHome);
            }
        }

        public RelayCommand ExecuteCancel
        {
            get
            {
                return new RelayCommand(OnCancel);
            }
        }

        public RelayCommand ExecuteRetry
        {
            get
            {
                return new RelayCommand(OnRetry);
            }
        }

        public RelayCommand ExecuteScanPreview
        {
            get
            {
                return new RelayCommand(OnScanPreview);
            }
        }
        #endregion
        #region 字段
        private ICloudBackupDownloadPageState _pageState;
        private int _progress;
        private string _deviceName;
        /// <summary>
        /// Generation number of the current download. Poll loops and their UI callbacks compare
        /// their captured value with it and stop as soon as it has been raised.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// Set when OnLoaded has started a download. Cancel, back, scan preview and login expiry
        /// clear it so that the next visit starts a fresh download.
        /// </summary>
        private bool _hasAutoLoaded;
        /// <summary>
        /// Kept after a failure so that OnCancel can still send an expired login to the login page
        /// instead of the backup list.
        /// </summary>
        private int _lastResultCode;
        /// <summary>
        /// Blocks a second scan dispatch from repeated clicks. A new download or a rejected backup
        /// clears it.
        /// </summary>
        private bool _scanPreviewStarted;
        /// <summary>
        /// Start of the current attempt. Every analytics result event reports the whole seconds
        /// since then, clamped at zero.
        /// </summary>
        private DateTime _downloadStartTime;
        
        // 用于中止删除的后备路径缓存
        private string _backupPath;
        /// <summary>
        /// Shown only until BeginDownload replaces both titles with the localized text.
        /// </summary>
        private string _mainTitle = "正在安全下载并解析备份";
        private string _subTitle = "请保持网络畅通，下载和解析时间取决于您的备份文件大小。";
        private ILanguageService _languageSer;
        #endregion

        private iCloudBackupDownloadViewVM()
        {
        }

        #region 语言
        public string PageHeader => "iCloud备份数据恢复";
        public string CancelDownloadText => "取消下载";
        public string CancelText => "取消";
        public string RetryText => "重新下载";
        public string ScanPreviewText => "扫描预览";
        #endregion

        #region 属性
        public ICloudBackupDownloadPageState PageState
        {
            get => _pageState;
            // Changes are raised only for a new value. RaiseStateChanged then refreshes the flags
            // computed from this state, because those getters send no change notice of their own.
            set
            {
                if (_pageState != value)
                {
                    _pageState = value;
                    RaisePropertyChanged(nameof(PageState));
                    RaiseStateChanged();
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    // ProgressText is also raised because it is built from Progress; for example,
                    // 42 shows as "42%".
                    RaisePropertyChanged(nameof(Progress));
                    RaisePropertyChanged(nameof(ProgressText));
                }
            }
        }

        public string ProgressText => $"{Progress}%";

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                if (_deviceName != value)
                {
                    _deviceName = value;
                    RaisePropertyChanged(nameof(DeviceName));
                }
            }
        }

        public string MainTitle
        {
            get => _mainTitle;
            set
            {
                if (_mainTitle != value)
                {
                    _mainTitle = value;
                    RaisePropertyChanged(nameof(MainTitle));
                }
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                if (_subTitle != value)
                {
                    _subTitle = value;
                    RaisePropertyChanged(nameof(SubTitle));
                }
            }
        }

        /// <summary>
        /// For NetworkFailed, this is true and so is ShowRetryButtons, while ShowDownloadingCancel
        /// and ShowScanPreview are false. For Completed, only ShowScanPreview is true.
        /// </summary>
        public bool IsErrorState => PageState == ICloudBackupDownloadPageState.Failed ||
                                    PageState == ICloudBackupDownloadPageState.NetworkFailed;

        public bool ShowRetryButtons => IsErrorState;

        public bool ShowDownloadingCancel => PageState == ICloudBackupDownloadPageState.Downloading;

        public bool ShowScanPreview => PageState == ICloudBackupDownloadPageState.Completed;

        #endregion
        private void OnLoaded()
        {
            // Without a chosen backup there is nothing to download, so the page returns to the
            // backup list.
            if (ICloudBackupSelectionState.SelectedBackup == null)
            {
                MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudBackupListView);
                return;
            }
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                // Removing the handler before adding it keeps exactly one subscription, however
                // often the page loads.
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }

            // The device name is refreshed on every load, even when the running or finished
            // download is kept.
            DeviceName = ICloudBackupSelectionState.SelectedBackup.DeviceName;

            // A repeat visit keeps the current download or result instead of starting a new one.
            if (_hasAutoLoaded)
            {
                return;
            }

            _hasAutoLoaded = true;
            BeginDownload();
        }

        /// <summary>
        /// Rebuilds both titles from the current PageState with the same keys that the state
        /// changes use. The default branch covers Failed and any other state.
        /// </summary>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs e)
        {
            string titleKey;
            string subtitleKey;

            switch (PageState)
            {
                case ICloudBackupDownloadPageState.Completed:
                    titleKey = "ICR_download_and_processing_completed";
                    subtitleKey = "ICR_your_data_is_ready_you_can_now_preview";
                    break;
                case ICloudBackupDownloadPageState.Downloading:
                    titleKey = "ICR_downloading_processing_backup_securely";
                    subtitleKey = "ICR_please_keep_your_network_connection_active";
                    break;
                case ICloudBackupDownloadPageState.NetworkFailed:
                    titleKey = "ICR_network_connection_interrupted_download_failed";
                    subtitleKey = "ICR_please_check_your_network_settings_and_try_again";
                    break;
                default:
                    titleKey = "ICR_download_failed";
                    subtitleKey = "please_download_again_or_log_in_again_to";
                    break;
            }

            MainTitle = Components.LanSer.GetString(titleKey);
            SubTitle = Components.LanSer.GetString(subtitleKey);
        }

        private void BeginDownload()
        {
            try
            {
                // Starts a new generation. Any poll loop from an earlier attempt sees a different
                // value on its next check and ends.
                int currentVersion = System.Threading.Interlocked.Increment(ref _loadVersion);
                _scanPreviewStarted = false;
                PageState = ICloudBackupDownloadPageState.Downloading;
                MainTitle = Components.LanSer.GetString("ICR_downloading_processing_backup_securely");
                SubTitle = Components.LanSer.GetString("ICR_please_keep_your_network_connection_active");
                Progress = 0;
                _lastResultCode = 0;
                // Cleared so that scan preview cannot pick up the folder from an earlier attempt
                // before this one completes.
                ICloudBackupSelectionState.DownloadedBackupPath = null;
                _downloadStartTime = DateTime.Now;
                iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_DL", null, new Dictionary<string, string>
                {
                    ["Label1"] = ICloudBackupSelectionState.SelectedBackup?.DisplayBackupSize,
                    ["Label2"] = iCloudMethodAction.NormalizeOptionalLabel(ICloudBackupSelectionState.SelectedBackup?.ModelName)
                });

                // Only start codes 0 and -2 go on to polling. Any other code is handled at once;
                // for example, 10 gives NetworkFailed, and 2 opens the login-expired dialog.
                int startCode = NamedPipeiCloudBackup.Instance.StartDownloadAccountBackup(ICloudBackupSelectionState.SelectedBackup.Udid );
                var initialState = new ICloudBackupDownloadStateData
                {
                    ResultCode = startCode
                };
                if (startCode != 0 && startCode != -2)
                {

                    HandleDownloadFailure(initialState);
                    return;
                }

                // LongRunning, because the loop blocks its thread with Thread.Sleep between
                // queries.
                Task.Factory.StartNew(() => PollDownloadState(currentVersion), TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The page keeps whatever state was set before the
                // throw.
                ICR_LogHelper.WriteLog("BeginDownload is error:", ex);
            }
        }

        /// <summary>
        /// Runs on a background thread and queries the pipe until the download completes, the query
        /// fails, or the generation changes.
        /// </summary>
        private void PollDownloadState(int version)
        {
            while (version == _loadVersion)
            {
                ICloudBackupDownloadStateData state = NamedPipeiCloudBackup.Instance.QueryDownloadState();
                // A null query result becomes result code -1. That code is neither a login code
                // nor 10, so the page goes to Failed.
                if (state == null)
                {
                    var failState = new ICloudBackupDownloadStateData { ResultCode = -1 };
                    RunOnUI(() =>
                    {
                        // Checked again on the UI thread, because a cancel or retry can raise the
                        // version between queueing and running this callback.
                        if (version != _loadVersion)
                        {
                            return;
                        }

                        HandleDownloadFailure(failState);
                    });
                    return;
                }

                // The folder is remembered only when it exists, so later cleanups aim at a real
                // directory.
                if (!string.IsNullOrEmpty(state.BackupRootPath) && Directory.Exists(state.BackupRootPath))
                {
                    _backupPath = state.BackupRootPath;
                }

                RunOnUI(() =>
                {
                    if (version != _loadVersion)
                    {
                        return;
                    }

                    // Clamps the reported value to 0..100; for example, 130 becomes 100 and -5
                    // becomes 0.
                    int currentProgress = Math.Max(0, Math.Min(100, state.Progress));
                    // The bar shows 100 only for a successful completion. An unfinished report of
                    // 100 fails the "< 100" test and leaves the previous value in place.
                    if (state.IsCompleted && state.ResultCode == 0)
                    {
                        Progress = 100;
                    }
                    else if (currentProgress < 100)
                    {
                        Progress = currentProgress;
                    }

                    if (!state.IsCompleted)
                    {
                        return;
                    }

                    if (state.ResultCode == 0)
                    {
                        try
                        {
                            // The path is stored before the state becomes Completed, so the scan
                            // button only appears once its path is set.
                            ICloudBackupSelectionState.DownloadedBackupPath = state.BackupRootPath;
                            NamedPipeiCloudBackup.Instance.Dispose();
                            PageState = ICloudBackupDownloadPageState.Completed;
                            MainTitle = Components.LanSer.GetString("ICR_download_and_processing_completed");
                            SubTitle = Components.LanSer.GetString("ICR_your_data_is_ready_you_can_now_preview");
                            Progress = 100;
                            // Removes chunk-prefixed folders in the background. It checks
                            // _backupPath, the last existing folder seen by the poll loop.
                            Task.Run(() =>
                            {
                                if (_backupPath != null)
                                {
                                    FolderCleanHelper.DeleteChunkPrefixFolders(_backupPath, true);
                                }
                            });
                            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Result_DL", null, new Dictionary<string, string>
                            {
                                ["Label1"] = "DL_Succ",
                                ["Label2"] = "null",
                                ["Label3"] = Math.Max(0, (int)(DateTime.Now - _downloadStartTime).TotalSeconds).ToString(),
                                ["Label4"] = "DL_Succ"
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any exception while finishing turns the page to Failed through
                            // HandleDownloadedBackupInvalid instead of leaving it half finished.
                            ICR_LogHelper.WriteLog("FinalizeICloudBackupDownload", ex);
                            HandleDownloadedBackupInvalid();
                        }
                    }
                    else
                    {
                        HandleDownloadFailure(state);
                    }
                });

                // Uses the local snapshot, so the loop ends after any completion, successful or
                // not. RunOnUI has already waited for the UI update to run.
                if (state.IsCompleted)
                {
                    return;
                }
                // Polls about every 300 ms. The wait starts only after the synchronous UI update
                // has returned.
                Thread.Sleep(300);
            }
        }
        /// <summary>
        /// Called for a rejected start code and for failures found while polling. It sets the error
        /// state, reports the failure and deletes the partial folder.
        /// </summary>
        private void HandleDownloadFailure(ICloudBackupDownloadStateData cloudBackupDownloadStateData)
        {
            // States built locally for a start code or a null query carry no folder, so
            // _backupPath becomes null and the later cleanup is skipped.
            _backupPath = cloudBackupDownloadStateData.BackupRootPath;
            _lastResultCode = cloudBackupDownloadStateData.ResultCode;
            // An expired login returns early, so no analytics event is sent and no folder is
            // deleted on this path.
            if (IsLoginInvalid(cloudBackupDownloadStateData.ResultCode))
            {
                ShowLoginExpiredDialog();
                return;
            }

            if (cloudBackupDownloadStateData.ResultCode == 10)
            {
                PageState = ICloudBackupDownloadPageState.NetworkFailed;
                MainTitle = Components.LanSer.GetString("ICR_network_connection_interrupted_download_failed");
                SubTitle = Components.LanSer.GetString("ICR_please_check_your_network_settings_and_try_again");
            }
            else
            {
                PageState = ICloudBackupDownloadPageState.Failed;
                MainTitle = Components.LanSer.GetString("ICR_download_failed");
                SubTitle = Components.LanSer.GetString("please_download_again_or_log_in_again_to");
            }

            // Label2 comes from MapDownloadErrorCode; for example, code 10 gives "Net_Disc" and
            // code 7 gives "7".
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Result_DL", null, new Dictionary<string, string>
            {
                ["Label1"] = "DL_Fail",
                ["Label2"] = MapDownloadErrorCode(cloudBackupDownloadStateData.ResultCode),
                ["Label3"] = "DL_Fail",
                ["Label4"] = Math.Max(0, (int)(DateTime.Now - _downloadStartTime).TotalSeconds).ToString()
            });

            // The lambda reads _backupPath when the task runs, not when it is queued.
            Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(_backupPath))
                {
                    FolderCleanHelper.DeleteAllContent(_backupPath);
                }
            });
        }

        /// <summary>
        /// Checks the source folder, then the root folder derived from it, and deletes whichever
        /// folder fails its check. Only when both pass are batch artifacts removed from the source.
        /// finalPath stays empty when the first check fails.
        /// </summary>
        private bool TryFinalizeDownloadedBackup(string sourcePath, out string finalPath)
        {
            finalPath = string.Empty;
            if (!ICloudBackupHistoryHelper.IsValidBackup(sourcePath))
            {
                ICloudBackupHistoryHelper.DeleteBackupDirectory(sourcePath);
                return false;
            }

            finalPath = ICloudBackupHistoryHelper.GetBackupRootPath(sourcePath);
            if (!ICloudBackupHistoryHelper.IsValidBackup(finalPath))
            {
                ICloudBackupHistoryHelper.DeleteBackupDirectory(finalPath);
                return false;
            }

            ICloudBackupHistoryHelper.CleanupBatchArtifacts(sourcePath);
            return true;
        }

        /// <summary>
        /// Marks a completed but unusable download as Failed with code 9 and reports it. The stored
        /// path is cleared so that scan preview cannot reuse it; no files are deleted here.
        /// </summary>
        private void HandleDownloadedBackupInvalid()
        {
            _scanPreviewStarted = false;
            ICloudBackupSelectionState.DownloadedBackupPath = null;
            _lastResultCode = 9;
            PageState = ICloudBackupDownloadPageState.Failed;
            MainTitle = Components.LanSer.GetString("ICR_download_failed");
            SubTitle = Components.LanSer.GetString("ICR_the_download_failed_please_try_again");
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Result_DL", null, new Dictionary<string, string>
            {
                ["Label1"] = "DL_Fail",
                ["Label2"] = 9.ToString(),
                ["Label3"] = "DL_Fail",
                ["Label4"] = Math.Max(0, (int)(DateTime.Now - _downloadStartTime).TotalSeconds).ToString()
            });
        }

        private void OnBackHome()
        {
            var result = YesNoMessageDialogCustom.ShowMessage(
                 Components.LanSer.GetString("please_exit_appid"),
                "",
                 Components.LanSer.GetString("ICR_btn_yes"),
                 Components.LanSer.GetString("ICR_btn_no"),
                MessageBoxImage.Question,
                Application.Current.MainWindow);
            // Any answer other than Yes, including closing the dialog, keeps the page as it is.
            if (result != TS.UI.Controls.MessageBoxResult.Yes)
            {
                return;
            }
            // Deletion is queued before the version is raised, and it works from the path known at
            // that moment.
            Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(_backupPath))
                {
                    FolderCleanHelper.DeleteAllContent(_backupPath);
                }
            });
            // Raising the version ends the poll loop before the pipe task is stopped and the pipe
            // is disposed, so no late update redraws this page.
            Interlocked.Increment(ref _loadVersion);
            NamedPipeiCloudBackup.Instance.StopCurrentTask();
            _hasAutoLoaded = false;
            // Clears the selection, marks the account as signed out and disposes the pipe before
            // moving to the function selection page.
            ICloudBackupSelectionState.Clear(false);
            SignIniCloudVM.Instance.HasLogin = false;
            SignIniCloudVM.Instance.LogOut();
            NamedPipeiCloudBackup.Instance.Dispose();
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
        }

        private void OnCancel()
        {
            // 如果是下载中，点击取消需要二次确认
            if (PageState == ICloudBackupDownloadPageState.Downloading)
            {
                // Only an active download asks for confirmation. Completed and failed pages leave
                // without a prompt.
                var result = YesNoMessageDialogCustom.ShowMessage(
                   Components.LanSer.GetString("ICR_cancel_download"),
                    "",
                   Components.LanSer.GetString("ICR_btn_yes"),
                   Components.LanSer.GetString("ICR_btn_no"),
                    MessageBoxImage.Question,
                    Application.Current.MainWindow);

                if (result != TS.UI.Controls.MessageBoxResult.Yes)
                {
                    return;
                }

                // Stops the poll loop first, then the pipe task, before reporting the cancel and
                // deleting the partial folder.
                Interlocked.Increment(ref _loadVersion);
                NamedPipeiCloudBackup.Instance.StopCurrentTask();
                iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Result_DL", null, new Dictionary<string, string>
                {
                    ["Label1"] = "DL_Cancel",
                    ["Label2"] = "Cancel",
                    ["Label3"] = "DL_Fail",
                    ["Label4"] = Math.Max(0, (int)(DateTime.Now - _downloadStartTime).TotalSeconds).ToString()
                });
                Task.Run(() =>
                {
                    if (!string.IsNullOrEmpty(_backupPath))
                    {
                        FolderCleanHelper.DeleteAllContent(_backupPath);
                    }
                });
            }
            else if (IsErrorState && IsLoginInvalid(_lastResultCode))
            {
                // From an error caused by an expired login, leaving goes to the login dialog
                // instead of the backup list.
                ShowLoginExpiredDialog();
                return;
            }

            // Confirmed cancels, completed downloads and other failures return to the list, and
            // the next visit starts a new download.
            _hasAutoLoaded = false;
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudBackupListView);
        }

        private void OnRetry()
        {
            // The version is raised at once, so the old loop stops. Downloading is set right away
            // so the buttons switch without waiting for the pipe.
            Interlocked.Increment(ref _loadVersion);
            PageState = ICloudBackupDownloadPageState.Downloading;
            Task.Run(() =>
            {
                // StopCurrentTask runs off the UI thread. BeginDownload is then sent back to the
                // UI thread, where it raises the version again for the new attempt.
                NamedPipeiCloudBackup.Instance.StopCurrentTask();
                RunOnUI(BeginDownload);
            });
        }

        private void OnScanPreview()
        {
            // Repeated clicks after the scan has been dispatched are logged and ignored.
            if (_scanPreviewStarted)
            {
                ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview ignored: scan preview already started.");
                return;
            }

            string downloadPath = ICloudBackupSelectionState.DownloadedBackupPath;
            // A missing folder shows an import-failure message and leaves the page state
            // unchanged.
            if (string.IsNullOrWhiteSpace(downloadPath) || !Directory.Exists(downloadPath))
            {
                ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview skipped: invalid download path '" + (downloadPath ?? "null") + "'.");
                OkMessageDialogCustom.ShowMessage(
                Components.LanSer.GetString("ICR_ImportBackupFileFailTip"),
                "",
                 Components.LanSer.GetString("ICR_btn_ok"),
                MessageBoxImage.Exclamation,
                Application.Current.MainWindow);
                return;
            }

            // A folder that fails validation turns the page to Failed and clears the stored path.
            if (!ICloudBackupHistoryHelper.IsValidBackup(downloadPath))
            {
                ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview skipped: backup validation failed for '" + downloadPath + "'.");
                HandleDownloadedBackupInvalid();
                return;
            }

            var backupWrapper = ICloudBackupSelectionState.BuildBackupWrapper(downloadPath);
            if (backupWrapper == null)
            {
                ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview skipped: BuildBackupWrapper returned null for '" + downloadPath + "'.");
                HandleDownloadedBackupInvalid();
                return;
            }

            // Cleared so that the next visit to this page starts a new download.
            _hasAutoLoaded = false;
            string udid = ICloudBackupSelectionState.SelectedBackup?.Udid;
            ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview start: path='" + downloadPath +
                                   "', udid='" + (udid ?? "null") + "'.");
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_Scan_BackupDL", null, new Dictionary<string, string>
            {
                ["Label1"] = ICloudBackupSelectionState.SelectedBackup?.DisplayBackupSize,
                ["Label2"] = iCloudMethodAction.NormalizeOptionalLabel(ICloudBackupSelectionState.SelectedBackup?.ModelName)
            });
            iCloudMethodAction.SetICloudScanContext("Current", "Bakup_StartScan");
            // Set before navigation so that a second click during the switch is ignored.
            _scanPreviewStarted = true;
            // Saves SaveTime.txt and BackupInfo.json into the folder before the scan starts; a
            // failure there does not stop the scan.
            PersistDownloadRecord(downloadPath);

            // The view's DataContext is DataManageVM.Instance whenever DataSelectVM.Instance is
            // not null, and null otherwise.
            MainViewModel.Instance.MainView = new DataManageView
            {
                DataContext = DataSelectVM.Instance == null ? null : DataManageVM.Instance
            };

            var dataSelectVm = DataSelectVM.Instance;
            // The scan is prepared, keeping the types chosen before the download, before it is
            // started; both calls go to the same DataSelectVM instance.
            dataSelectVm.PrepareDownloadedICloudBackupForScan(backupWrapper, downloadPath, udid);
            dataSelectVm.StartDownloadedICloudBackupDirectScan();
            ICR_LogHelper.WriteLog("iCloudBackupDownloadViewVM.OnScanPreview dispatched iTunes scan chain.");
        }

        private bool IsLoginInvalid(int code)
        {
            // Codes 1, 2, 3 and -10002 are handled as an expired login. HandleDownloadFailure and
            // OnCancel both use this check, so both send the user to login.
            return code == 1 || code == 2 || code == 3 || code == -10002;
        }

        /// <summary>
        /// Disposes the pipe and clears the auto-load flag. The modal dialog blocks until it is
        /// closed, and only then does the login page open.
        /// </summary>
        private void ShowLoginExpiredDialog()
        {
            _hasAutoLoaded = false;
            NamedPipeiCloudBackup.Instance.Dispose();

            OkMessageDialogCustom.ShowMessage(
                "出于安全保护，您的 iCloud 登录状态已过期或在其他设备上被修改。请重新登录以继续获取数据。",
                "Apple ID 登录已失效",
                Components.LanSer.GetString("ICR_iCloud_LoginAgain"),
                 MessageBoxImage.Exclamation,
                Application.Current.MainWindow);

            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudLoginView);
        }

        private string MapDownloadErrorCode(int code)
        {
            // Maps codes to analytics labels; for example, 10 gives "Net_Disc", 0 gives "null",
            // and -1 gives "-1".
            switch (code)
            {
                case 10:
                    return "Net_Disc";
                case 0:
                    return "null";
                default:
                    return code.ToString();
            }
        }

        private void PersistDownloadRecord(string downloadPath)
        {
            // Errors are only logged, so a read-only or vanished folder does not block the scan.
            try
            {
                if (string.IsNullOrWhiteSpace(downloadPath) || !Directory.Exists(downloadPath))
                {
                    return;
                }

                // The timestamp uses a fixed year-month-day, 24-hour format, so it does not depend
                // on the culture settings.
                File.WriteAllText(Path.Combine(downloadPath, "SaveTime.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                File.WriteAllText(Path.Combine(downloadPath, "BackupInfo.json"),
                    SerializableHelper.JsonSerialize(ICloudBackupSelectionState.SelectedBackup));
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(nameof(PersistDownloadRecord), ex);
            }
        }

        private void RaiseStateChanged()
        {
            // All four of these getters are computed from PageState, so they must be raised
            // whenever it changes.
            RaisePropertyChanged(nameof(IsErrorState));
            RaisePropertyChanged(nameof(ShowRetryButtons));
            RaisePropertyChanged(nameof(ShowDownloadingCancel));
            RaisePropertyChanged(nameof(ShowScanPreview));
        }

        private static void RunOnUI(Action action)
        {
            // A null action is ignored.
            if (action == null)
            {
                return;
            }

            // Runs inline when there is no dispatcher or the caller is already on the UI thread.
            if (Application.Current?.Dispatcher == null || Application.Current.Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Invoke is synchronous, so the background poll loop waits until this update has run.
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
