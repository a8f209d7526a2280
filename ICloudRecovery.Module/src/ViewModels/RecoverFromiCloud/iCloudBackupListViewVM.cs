/*
 * Runs the iCloud backup list page as one shared view model. On load it checks the login through
 * NamedPipeiCloudBackup, starts a backup-info query and polls its state on a background task,
 * sending each update to the UI thread. A version counter ties each poll loop to the load that
 * started it, so a refresh, retry or logout makes an older loop stop and drop its results. Results
 * land in BackupItems, PageState and the error fields, and RaiseStateChanged re-announces the
 * derived Show and Can flags after each change. From the list the user can continue with the
 * selected backup, reopen the latest locally scanned backup, or log out; each of these writes
 * ICloudBackupSelectionState before switching pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromiTunes;
using ICloudRecovery.Themes.Controls;
using AppService.Component;
using NReco.VideoInfo;
using TS.Common.Helper;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.UI.Controls;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Page state is written by both the UI thread and the polling task. Every write from the poll
    /// loop goes through RunOnUI, so bindings only ever see changes on the dispatcher thread.
    /// </summary>
    public class iCloudBackupListViewVM : ViewModelBase
    {
        private static iCloudBackupListViewVM _instance;
        /// <summary>
        /// Guards only the first creation in Instance. Once _instance is set, reads return it
        /// without taking the lock.
        /// </summary>
        private static readonly object LockObj = new object();

        private string _userName;
        private ObservableCollection<ICloudBackupAccountInfoData> _backupItems = new ObservableCollection<ICloudBackupAccountInfoData>();
        private ICloudBackupAccountInfoData _selectedBackup;
        /// <summary>
        /// Starts in Loading so the page shows the loading view before OnLoaded has started any
        /// query.
        /// </summary>
        private ICloudBackupListPageState _pageState = ICloudBackupListPageState.Loading;
        private int _progress;
        /// <summary>
        /// These three defaults match the values BeginLoadBackupList applies again at the start of
        /// every load.
        /// </summary>
        private string _statusMessage = "获取iCloud最新备份...";
        private string _errorTitle = "获取列表失败，请重试";
        private string _errorDescription = "网络请求超时或不稳定，无法连接到 Apple 服务器。";
        private ICloudBackupListErrorDisplayType _errorDisplayType = ICloudBackupListErrorDisplayType.Retryable;
        /// <summary>
        /// The icons are taken from iCloudResourceResetHelper here and read again from it on each
        /// fresh load in OnLoaded.
        /// </summary>
        private ImageSource _deviceicon = iCloudResourceResetHelper.DeviceIcon;
        private ImageSource _hoverdeviceicon = iCloudResourceResetHelper.HoverDeviceIcon;
        private iCloudBackModel _latestHistoryRecord;
        /// <summary>
        /// BeginLoadBackupList and LogoutAndNavigate both increment this counter. A poll loop keeps
        /// querying and applying results only while the version it captured still equals this
        /// value.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// Starts at -1 so that the first OnLoaded counts as a new session, unless SessionVersion
        /// is itself -1.
        /// </summary>
        private int _lastSessionVersion = -1;
        /// <summary>
        /// Set once OnLoaded has started a load. While it is set and the session is unchanged,
        /// showing the page again keeps the current list instead of querying again.
        /// LogoutAndNavigate and ShowLoginExpiredDialog clear it.
        /// </summary>
        private bool _hasAutoLoaded;
        /// <summary>
        /// Set by the close command on the history banner. It hides the banner without clearing
        /// LatestHistoryRecord, and it is reset whenever a non-null record is assigned.
        /// </summary>
        private bool _latestHistoryDismissed;
        private ILanguageService _languageSer = null;

        /// <summary>
        /// Private, so Instance is the only way to obtain the view model and every page visit
        /// shares one state.
        /// </summary>
        private iCloudBackupListViewVM()
        {
        }

        public static iCloudBackupListViewVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new iCloudBackupListViewVM();
                        }
                    }
                }
                return _instance;
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        public ObservableCollection<ICloudBackupAccountInfoData> BackupItems
        {
            get { return _backupItems; }
            set
            {
                // The flags that depend on the list are re-raised as well, because ShowBackupCount
                // and BackupCountText read BackupItems.Count.
                if (!ReferenceEquals(_backupItems, value))
                {
                    _backupItems = value;
                    RaisePropertyChanged("BackupItems");
                    RaiseStateChanged();
                }
            }
        }

        public ICloudBackupAccountInfoData SelectedBackup
        {
            get { return _selectedBackup; }
            set
            {
                if (!ReferenceEquals(_selectedBackup, value))
                {
                    // The old item is unmarked before the new one is marked, so IsSelected is true
                    // only on the item that SelectedBackup currently holds, and the list highlight
                    // follows it.
                    if (_selectedBackup != null)
                    {
                        _selectedBackup.IsSelected = false;
                    }

                    _selectedBackup = value;

                    if (_selectedBackup != null)
                    {
                        _selectedBackup.IsSelected = true;
                    }

                    RaisePropertyChanged("SelectedBackup");
                    // CanNext depends on SelectedBackup, so the state flags are raised again here.
                    RaiseStateChanged();
                }
            }
        }

        public ICloudBackupListPageState PageState
        {
            get { return _pageState; }
            set
            {
                if (_pageState != value)
                {
                    _pageState = value;
                    RaisePropertyChanged("PageState");
                    // Every Show and Can flag is derived from PageState, so all of them are raised
                    // again.
                    RaiseStateChanged();
                }
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    RaisePropertyChanged("Progress");
                    // ProgressText is computed from Progress and has no setter, so its change is
                    // announced here.
                    RaisePropertyChanged("ProgressText");
                }
            }
        }

        public string ProgressText
        {
            // For example, Progress 42 gives "42%". The poll loop clamps the value to 0..100
            // before it is set.
            get { return string.Format("{0}%", Progress); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    RaisePropertyChanged("StatusMessage");
                }
            }
        }

        public string ErrorTitle
        {
            get { return _errorTitle; }
            set
            {
                if (_errorTitle != value)
                {
                    _errorTitle = value;
                    RaisePropertyChanged("ErrorTitle");
                }
            }
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
            set
            {
                if (_errorDescription != value)
                {
                    _errorDescription = value;
                    RaisePropertyChanged("ErrorDescription");
                }
            }
        }


        public ImageSource Deviceicon
        {
            get { return _deviceicon; }
            set
            {
                if (_deviceicon != value)
                {
                    _deviceicon = value;
                    RaisePropertyChanged("Deviceicon");
                }
            }
        }
        public ImageSource HoverDeviceicon
        {
            get { return _hoverdeviceicon; }
            set
            {
                if (_hoverdeviceicon != value)
                {
                    _hoverdeviceicon = value;
                    RaisePropertyChanged("HoverDeviceicon");
                }
            }
        }

        public ICloudBackupListErrorDisplayType ErrorDisplayType
        {
            get { return _errorDisplayType; }
            set
            {
                if (_errorDisplayType != value)
                {
                    _errorDisplayType = value;
                    RaisePropertyChanged("ErrorDisplayType");
                    // These three flags all read ErrorDisplayType, so each of them is announced
                    // with it.
                    RaisePropertyChanged("ShowRetryButton");
                    RaisePropertyChanged("ShowUnsupportedAccountBadge");
                    RaisePropertyChanged("ShowGenericErrorImage");
                }
            }
        }

        public iCloudBackModel LatestHistoryRecord
        {
            get { return _latestHistoryRecord; }
            set
            {
                if (!ReferenceEquals(_latestHistoryRecord, value))
                {
                    _latestHistoryRecord = value;
                    // Assigning a record shows the banner again even if the previous one was
                    // dismissed. Assigning null leaves the dismissed flag as it is, which has no
                    // effect because ShowLatestHistoryRecord is false without a record.
                    if (value != null)
                    {
                        _latestHistoryDismissed = false;
                    }
                    RaisePropertyChanged("LatestHistoryRecord");
                    RaisePropertyChanged("HasLatestHistoryRecord");
                    RaisePropertyChanged("ShowLatestHistoryRecord");
                    RaisePropertyChanged("ShowLatestHistoryBanner");
                    RaisePropertyChanged("LatestHistoryDescription");
                }
            }
        }

        public bool HasLatestHistoryRecord
        {
            get { return LatestHistoryRecord != null; }
        }

        public bool ShowLatestHistoryRecord
        {
            get { return LatestHistoryRecord != null && !_latestHistoryDismissed; }
        }

        public bool ShowLatestHistoryBanner
        {
            // The banner needs both the Success page and an undismissed record. It therefore stays
            // hidden on the Empty and Failed pages even when a history record exists.
            get { return ShowSuccessState && ShowLatestHistoryRecord; }
        }

        public bool ShowTipsSection
        {
            get { return ShowSuccessState; }
        }

        public bool ShowBackupCount
        {
            // The count is hidden outside Success and also on Success with zero items.
            get { return ShowSuccessState && BackupItems.Count > 0; }
        }

        public string LatestHistoryDescription
        {
            get
            {
                if (LatestHistoryRecord == null)
                {
                    return string.Empty;
                }

                // Each read goes to disk through ReadLatestHistoryDeviceName, so the name reflects
                // whatever BackupInfo.json holds when the binding refreshes. The scan time uses a
                // fixed yyyy-MM-dd HH:mm:ss pattern with the invariant culture, so it reads the
                // same in every UI language.
                var deviceName = ReadLatestHistoryDeviceName();
                return string.Format(CultureInfo.InvariantCulture,
                    "设备：{0}    扫描时间：{1}",
                    deviceName,
                    LatestHistoryRecord.BackupDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }

        public bool ShowLoadingState
        {
            get { return PageState == ICloudBackupListPageState.Loading; }
        }

        public bool ShowSuccessState
        {
            get { return PageState == ICloudBackupListPageState.Success; }
        }

        public bool ShowEmptyState
        {
            get { return PageState == ICloudBackupListPageState.Empty; }
        }

        public bool ShowFailedState
        {
            get { return PageState == ICloudBackupListPageState.Failed; }
        }

        public bool ShowRetryButton
        {
            get { return ErrorDisplayType == ICloudBackupListErrorDisplayType.Retryable; }
        }

        public bool ShowUnsupportedAccountBadge
        {
            get { return ErrorDisplayType == ICloudBackupListErrorDisplayType.UnsupportedAccount; }
        }

        public bool ShowGenericErrorImage
        {
            // True for every display type except UnsupportedAccount, so the generic image and the
            // unsupported-account badge are never shown together.
            get { return ErrorDisplayType != ICloudBackupListErrorDisplayType.UnsupportedAccount; }
        }

        public string UnsupportedAccountBadgeText
        {
            get { return "账号不可用"; }
        }

        public bool CanRefresh
        {
            // Blocks a new refresh while a load is running. OnRefresh checks this flag itself
            // before it starts a load.
            get { return PageState != ICloudBackupListPageState.Loading; }
        }

        public bool CanNext
        {
            // Continuing needs a successful load and a selection. The Empty and Failed pages
            // always leave SelectedBackup null.
            get { return PageState == ICloudBackupListPageState.Success && SelectedBackup != null; }
        }

        public string BackupCountText
        {
            get
            {
                // Outside the Success state the text is empty. For example, three items on Success
                // give the count text with 3.
                if (PageState != ICloudBackupListPageState.Success)
                {
                    return string.Empty;
                }

                return string.Format("云端共{0}个备份", BackupItems.Count);
            }
        }

        public string PageHeader
        {
            get { return "iCloud备份数据恢复"; }
        }

        public string PageTitle
        {
            get { return "选择要下载和扫描的 iCloud 备份"; }
        }

        public string NameHeader
        {
            get { return "Backup Name"; }
        }

        public string ModelHeader
        {
            get { return "Device Model"; }
        }

        public string DateHeader
        {
            get { return "Backup Date"; }
        }

        public string SizeHeader
        {
            get { return "Size"; }
        }

        public string SizeToolTip
        {
            get { return "实际下载后备份大小可能有所缩减，系统自动执行数据去重所致，您的有效数据不会丢失"; }
        }

        public string EmptyTitle
        {
            get { return "未发现iCloud备份"; }
        }

        public string EmptyDescription
        {
            get { return "您的账号下目前没有任何可用的备份文件。请确认您的 iOS 设备是否已经开启了“iCloud 云备份”功能。"; }
        }

        public string RetryButtonText
        {
            get { return "重新获取"; }
        }

        public string RefreshButtonText
        {
            get { return "刷新备份列表"; }
        }

        public string NextButtonText
        {
            get { return "下一步"; }
        }

        public string LatestHistoryActionText
        {
            get { return "加载最新一次的下载备份记录"; }
        }

        public string TipsTitle
        {
            get { return "Tips :"; }
        }

        public string TipsLine1
        {
            get { return "1.If your iOS device is not listed here, please check whether you have backed up you iOS device successfully."; }
        }

        public string TipsLine2
        {
            get { return "2.You can also Select an iTunes backup file from other folders to recover data."; }
        }

        public RelayCommand ExecuteLoaded
        {
            // Each read builds a new RelayCommand with no CanExecute, so guards such as CanRefresh
            // and CanNext are checked inside the handlers.
            get { return new RelayCommand(OnLoaded); }
        }

        public RelayCommand ExecuteBack
        {
            get { return new RelayCommand(OnBack); }
        }

        public RelayCommand ExecuteLogout
        {
            get { return new RelayCommand(OnLogout); }
        }

        public RelayCommand ExecuteRefresh
        {
            get { return new RelayCommand(OnRefresh); }
        }

        public RelayCommand ExecuteRetry
        {
            get { return new RelayCommand(OnRetry); }
        }

        public RelayCommand ExecuteNext
        {
            get { return new RelayCommand(OnNext); }
        }

        public RelayCommand ExecuteLoadLatestHistory
        {
            get { return new RelayCommand(OnLoadLatestHistory); }
        }
        public RelayCommand ExecuteCloseLatestHistory { get { return new RelayCommand(this.OnCloseLatestHistory); } }
        private void OnCloseLatestHistory()
        {
            // Does nothing when the banner is already hidden. Otherwise only the dismissal flag
            // changes, so the record is kept and the banner comes back when the next record is
            // assigned.
            if (!this.ShowLatestHistoryRecord)
            {
                return;
            }

            _latestHistoryDismissed = true;
            RaisePropertyChanged("ShowLatestHistoryRecord");
            RaisePropertyChanged("ShowLatestHistoryBanner");
            RaiseStateChanged();
        }

        /// <summary>
        /// 切换语言时更新失败提示的文案。
        /// </summary>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs e)
        {
            // Only the Failed page shows the translated error text. On other pages the fields are
            // replaced by the next load or failure anyway.
            if (PageState != ICloudBackupListPageState.Failed)
            {
                return;
            }

            // Uses the same language keys that HandleQueryFailure chose for each display type, so
            // the translated text matches the error already on screen.
            if (ErrorDisplayType == ICloudBackupListErrorDisplayType.Retryable)
            {
                ErrorTitle = Components.LanSer.GetString("please_try_refreshing_or_log_in_again_to");
                ErrorDescription = Components.LanSer.GetString("unable_to_connect_to_apple_servers_the");
            }
            else
            {
                ErrorTitle = Components.LanSer.GetString("backups_are_currently_unavailable_for");
                ErrorDescription = Components.LanSer.GetString("this_backup_cant_be_accessed_due_to");
            }
        }

        private void OnLoaded()
        {
            // Prefers the account name stored in the config and falls back to the pipe's user name
            // when the stored value is null.
            UserName = SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudUser) ?? NamedPipeiCloudBackup.Instance.UserName;

            // Without a login the page redirects to the login view before it subscribes to
            // anything or loads anything.
            if (!NamedPipeiCloudBackup.Instance.IsLogined)
            {
                MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudLoginView);
                return;
            }

            _languageSer = AppService.Core.IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler; // 避免重复订阅
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }

            var currentSessionVersion = NamedPipeiCloudBackup.Instance.SessionVersion;
            // A SessionVersion different from the one recorded at the last auto-load forces a
            // fresh query, even when _hasAutoLoaded is already set.
            var isNewSession = currentSessionVersion != _lastSessionVersion;

            // Same session and already loaded: the list and page state are kept. Only the history
            // record is read again, because it may have changed on disk, and the flags are raised
            // again for the rebound view.
            if (_hasAutoLoaded && !isNewSession)
            {
                LoadLatestHistoryRecord();
                RaiseStateChanged();
                ICR_LogHelper.WriteLog(string.Format(
                    "iCloudBackupList[UI] Loaded ignored, user={0}, state={1}",
                    UserName,
                    PageState));
                return;
            }

            // Read again on each fresh load so the icons follow the helper's current images.
            Deviceicon = iCloudResourceResetHelper.DeviceIcon;
            HoverDeviceicon = iCloudResourceResetHelper.HoverDeviceIcon;
            
            // Both values are recorded before the query starts. A second Loaded event during this
            // load is then treated as a revisit and does not start another query.
            _hasAutoLoaded = true;
            _lastSessionVersion = currentSessionVersion;
            ICR_LogHelper.WriteLog(string.Format(
                "iCloudBackupList[UI] Loaded start, user={0}, sessionVersion={1}, newSession={2}",
                UserName,
                currentSessionVersion,
                isNewSession));

            var dicTotal = new Dictionary<string, string>
            {
                { "Label1", "First" }
            };
            // Label1 "First" marks an automatic load on page entry. Refresh and retry send
            // "Refresh" with the same event instead.
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_Start_GetBak", dataDict: dicTotal);

            BeginLoadBackupList();
        }

        private void BeginLoadBackupList()
        {
            // Interlocked.Increment returns the new value, and the poll task captures it. For
            // example, a load gets version 3 and a refresh then gets 4; the first loop ends at its
            // next check because 3 no longer equals 4.
            var currentVersion = Interlocked.Increment(ref _loadVersion);

            // Everything is reset to the loading view first, so rows or an error from an earlier
            // load never show while the new load runs.
            PageState = ICloudBackupListPageState.Loading;
            Progress = 0;
            StatusMessage = "获取iCloud最新备份...";
            BackupItems.Clear();
            SelectedBackup = null;
            LatestHistoryRecord = null;
            ApplyErrorDisplay(
                ICloudBackupListErrorDisplayType.Retryable,
                "获取列表失败，请重试",
                "网络请求超时或不稳定，无法连接到 Apple 服务器。");

            // Start codes 0 and -2 both go on to polling. Any other code fails at once with the
            // pipe's last message, and no poll task is started.
            var startCode = NamedPipeiCloudBackup.Instance.StartGetAccountBackupInfo();
            if (startCode != 0 && startCode != -2)
            {
                HandleQueryFailure(startCode, NamedPipeiCloudBackup.Instance.LastMessage);
                return;
            }

            // LongRunning asks the scheduler for a dedicated thread, since the loop blocks in
            // Thread.Sleep between queries for as long as the query takes.
            Task.Factory.StartNew(() =>
            {
                PollBackupListState(currentVersion);
            }, TaskCreationOptions.LongRunning);
        }

        private void PollBackupListState(int version)
        {
            // The condition is checked again after each sleep. A stale loop stops at that point,
            // and any update it already queued is dropped by the version check inside the UI
            // action.
            while (version == _loadVersion)
            {
                var state = NamedPipeiCloudBackup.Instance.QueryGetAccountBackupInfoState();
                // A null state is treated as a failure with code -1, and the loop ends without
                // waiting for completion.
                if (state == null)
                {
                    RunOnUI(() =>
                    {
                        // Checked again on the UI thread, because a newer load may have started
                        // between the query and this callback.
                        if (version != _loadVersion)
                        {
                            return;
                        }

                        HandleQueryFailure(-1, NamedPipeiCloudBackup.Instance.LastMessage);
                    });
                    return;
                }

                RunOnUI(() =>
                {
                    if (version != _loadVersion)
                    {
                        return;
                    }
                    var code = state.ResultCode;
                    // Clamped to 0..100. For example, a reported 120 shows 100% and -5 shows 0%.
                    Progress = Math.Max(0, Math.Min(100, state.Progress));
                    // A blank StageInfo keeps the previous status message instead of clearing it.
                    if (!string.IsNullOrWhiteSpace(state.StageInfo))
                    {
                        StatusMessage = state.StageInfo;
                    }

                    // This return only leaves the UI callback. The loop goes on through the
                    // IsCompleted check after the callback.
                    if (!state.IsCompleted)
                    {
                        return;
                    }

                    if (code == 0)
                    {
                        // A null list counts as empty. Items are sorted newest first by
                        // BackupTimestamp, so index 0 is the most recent backup and becomes the
                        // default selection.
                        var items = (state.BackupInfos ?? new List<ICloudBackupAccountInfoData>())
                            .OrderByDescending(p => p.BackupTimestamp)
                            .ToList();

                        BackupItems.Clear();
                        foreach (var backup in items)
                        {
                            BackupItems.Add(backup);
                        }

                        if (BackupItems.Count > 0)
                        {
                            SelectedBackup = BackupItems[0];
                            PageState = ICloudBackupListPageState.Success;
                        }
                        else
                        {
                            // An empty result goes to the Empty page, not Failed. SelectedBackup
                            // stays null from the reset, so CanNext is false.
                            PageState = ICloudBackupListPageState.Empty;
                        }

                        // The history record is loaded only after a successful query, so the
                        // banner can appear together with the Success page.
                        LoadLatestHistoryRecord();
                        var secDict = new Dictionary<string, string>
                        {
                            { "Label1", "Succ" },
                            { "Label2", "null" },
                            { "Label3", BackupItems.Count.ToString() }
                        };
                        iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_Done_GetBak", dataDict: secDict);

                        // Needed because Clear and Add change the collection contents without
                        // going through the BackupItems setter, so ShowBackupCount and
                        // BackupCountText would otherwise not refresh.
                        RaiseStateChanged();
                        return;
                    }

                    // Any completed nonzero code goes to the shared failure handler, along with
                    // the state's message and stage text.
                    HandleQueryFailure(code, state.Message, state.StageInfo);
                });

                // Dispatcher.Invoke is synchronous, so the UI callback has already run by this
                // point. The loop ends after delivering a completed result, whether it succeeded
                // or failed.
                if (state.IsCompleted)
                {
                    return;
                }

                // Polls roughly every 300 ms until the state reports completion or the version
                // goes stale.
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Called directly from BeginLoadBackupList and through RunOnUI from the poll loop. It
        /// clears the list first so no stale rows survive a failure.
        /// </summary>
        private void HandleQueryFailure(int code, string message, string stageInfo = null)
        {
            Progress = 0;
            BackupItems.Clear();
            SelectedBackup = null;
            LatestHistoryRecord = null;
            // Code 6 is reported as Acc_Not_Supp and every other code as Other, always with a
            // count of 0.
            var thirdDict = new Dictionary<string, string>
            {
                { "Label1", "Fail" },
                { "Label2", code == 6 ? "Acc_Not_Supp" : "Other" },
                { "Label3", "0" },
            };
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_Done_GetBak", dataDict: thirdDict);

            // Login codes are checked before the page switches to Failed. An expired login
            // therefore leads to the login view instead of an error page, and the analytics event
            // above has already been sent.
            if (IsLoginInvalid(code))
            {
                ShowLoginExpiredDialog();
                return;
            }

            PageState = ICloudBackupListPageState.Failed;

            // The text here comes from the language service, unlike the fixed defaults set at the
            // start of each load. LanguageChangedEventHandler uses the same keys to translate it
            // again.
            if (IsUnsupportedAccount(code))
            {
                ApplyErrorDisplay(
                    ICloudBackupListErrorDisplayType.UnsupportedAccount,
                    Components.LanSer.GetString("backups_are_currently_unavailable_for"),
                    Components.LanSer.GetString("this_backup_cant_be_accessed_due_to"));
            }
            else
            {
                ApplyErrorDisplay(
                    ICloudBackupListErrorDisplayType.Retryable,
                    Components.LanSer.GetString("please_try_refreshing_or_log_in_again_to"),
                    Components.LanSer.GetString("unable_to_connect_to_apple_servers_the"));
            }

            ICR_LogHelper.WriteLog(string.Format(
                "iCloudBackupList[UI] query failed, code={0}, message={1}, stageInfo={2}, display={3}",
                code,
                message ?? string.Empty,
                stageInfo ?? string.Empty,
                ErrorDisplayType));

            RaiseStateChanged();
        }

        private void ApplyErrorDisplay(
            ICloudBackupListErrorDisplayType displayType,
            string title,
            string description)
        {
            ErrorDisplayType = displayType;
            ErrorTitle = title;
            ErrorDescription = description;
        }

        private bool IsUnsupportedAccount(int code)
        {
            // Only code 6 selects the unsupported-account display. The analytics label in
            // HandleQueryFailure tests the same value.
            return code == 6;
        }

        private bool IsLoginInvalid(int code)
        {
            // Codes 1, 2, 3 and -10002 send the user back to log in. Any other failure code except
            // 6 shows the retryable error.
            return code == 1 || code == 2 || code == 3 || code == -10002;
        }

        private void ShowLoginExpiredDialog()
        {
            // Cleared so that the next OnLoaded after logging in again starts a fresh query, even
            // if SessionVersion did not change.
            _hasAutoLoaded = false;

            // The shared selection and the pipe are released before the modal dialog opens, so
            // nothing uses the old session while the message is on screen.
            ICloudBackupSelectionState.Clear(false);
            NamedPipeiCloudBackup.Instance.Dispose();

            OkMessageDialogCustom.ShowMessage(
                "出于安全保护，您的 iCloud 登录状态已过期或在其他设备上被修改。请重新登录以继续获取数据。",
                "Apple ID 登录已失效",
                Components.LanSer.GetString("iCloud_LoginAgain"),
                MessageBoxImage.Exclamation,
                Application.Current.MainWindow);

            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudLoginView);
        }

        private void OnBack()
        {
            // Any result other than Yes, including closing the dialog, keeps the user on this
            // page.
            if (YesNoMessageDialogCustom.ShowMessage(
                Components.LanSer.GetString("please_exit_appid"),
                "",
                Components.LanSer.GetString("btn_yes"),
                Components.LanSer.GetString("btn_no"),
                MessageBoxImage.Question,
                Application.Current.MainWindow) != TS.UI.Controls.MessageBoxResult.Yes)
            {
                return;
            }

            LogoutAndNavigate(DevicePageToken.iCloudFunctionSelectView);
        }

        private void OnLogout()
        {
            LogoutAndNavigate(DevicePageToken.iCloudLoginView);
        }

        private void LogoutAndNavigate(DevicePageToken token)
        {
            // Incrementing the version stops any running poll loop and turns its queued UI updates
            // into no-ops, without waiting for the current query to return.
            Interlocked.Increment(ref _loadVersion);
            _hasAutoLoaded = false;

            ICloudBackupSelectionState.Clear(false);
            SignIniCloudVM.Instance.HasLogin = false;
            SignIniCloudVM.Instance.LogOut();
            NamedPipeiCloudBackup.Instance.Dispose();

            BackupItems.Clear();
            SelectedBackup = null;
            LatestHistoryRecord = null;
            // Left in Loading so the next visit starts from the loading view and not from the old
            // list.
            PageState = ICloudBackupListPageState.Loading;
            RaiseStateChanged();

            MainViewModel.Instance.ShowICloudMainView(token);
        }

        private void OnRefresh()
        {
            // Ignored while a load is running, so only one load is started at a time from this
            // command.
            if (!CanRefresh)
            {
                return;
            }

            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_Refresh");
            var dicTotal = new Dictionary<string, string>
            {
                { "Label1", "Refresh" }
            };
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_Start_GetBak", dataDict: dicTotal);

            BeginLoadBackupList();
        }

        private void OnRetry()
        {
            // Sends the same start event and Label1 value as OnRefresh, then starts a new load.
            var dicTotal = new Dictionary<string, string>
            {
                { "Label1", "Refresh" }
            };
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Trigger_Start_GetBak", dataDict: dicTotal);
            BeginLoadBackupList();
        }

        private void OnNext()
        {
            // Requires a successful load with a selected item. Otherwise nothing is sent and the
            // page does not change.
            if (!CanNext)
            {
                return;
            }

            var dictSec = new Dictionary<string, string>
            {
                { "Label1", SelectedBackup?.DisplayBackupSize },
                { "Label2", iCloudMethodAction.NormalizeOptionalLabel(SelectedBackup?.ModelName) }
            };
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_Next", dataDict: dictSec);

            // No local backup folder is used here. Any path left by an earlier history import is
            // cleared, and the wrapper is built without a path.
            ICloudBackupSelectionState.SelectedBackup = SelectedBackup;
            ICloudBackupSelectionState.DownloadedBackupPath = null;

            var wrapper = ICloudBackupSelectionState.BuildBackupWrapper(null);
            // When no wrapper is built, the browser selection and device name keep their previous
            // values, but the page still switches.
            if (wrapper != null)
            {
                BackupBrowserViewModel.Instance.SelectedBackInfo = wrapper.Info;
                BackupBrowserViewModel.Instance.ViewData.SelectedInfo = wrapper;
                // Characters that are not valid in file paths are replaced with underscores in the
                // device name.
                ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataRecoverVM.Instance.strDeviceName = ICR_FilePathHelper.ReplaceInvalidChars(wrapper.Info.Name, "_");
            }

            // The data-select page is reached in FromiTunes mode, with its iCloud backup type
            // selection reset first.
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.FromiTunes;
            ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataSelectVM.Instance.ResetICloudBackupTypeSelection();
            MainViewModel.Instance.Switch(DevicePageToken.NewDataSelectView);
        }

        private void OnLoadLatestHistory()
        {
            if (LatestHistoryRecord == null)
            {
                return;
            }
            iCloudMethodAction.NotifyGa("iCloudV1_Bakup", "Click_History");
            // An invalid folder is removed from the scan history, and the record is reloaded
            // before the error dialog is shown. That reload may show another record or clear the
            // banner.
            if (!ICloudBackupHistoryHelper.IsValidBackup(LatestHistoryRecord.BackupPath))
            {
                ICloudBackupHistoryHelper.RemoveScanRecord(LatestHistoryRecord.BackupPath);
                LoadLatestHistoryRecord();

                OkMessageDialogCustom.ShowMessage(
                    Components.LanSer.GetString("ImportBackupFileFailTip"),
                    "",
                    Components.LanSer.GetString("btn_ok"),
                    MessageBoxImage.Exclamation,
                    Application.Current.MainWindow);
                return;
            }

            ICloudBackupAccountInfoData backupInfo = null;
            // BackupInfo.json in the backup folder supplies the device details when it exists and
            // parses. A read or parse error is only logged and falls through to the fallback
            // below.
            var backupInfoPath = Path.Combine(LatestHistoryRecord.BackupPath, "BackupInfo.json");
            if (File.Exists(backupInfoPath))
            {
                try
                {
                    backupInfo = SerializableHelper.JsonDerialize<ICloudBackupAccountInfoData>(File.ReadAllText(backupInfoPath));
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("Read iCloud backup history info", ex);
                }
            }

            if (backupInfo == null)
            {
                // Built from the record alone: the folder name serves as both device name and
                // Udid, and a negative size is clamped to 0. The scan time is converted to UTC and
                // counted in whole seconds since the Unix epoch; for example, one hour after the
                // epoch gives 3600.
                backupInfo = new ICloudBackupAccountInfoData
                {
                    DeviceName = Path.GetFileName(LatestHistoryRecord.BackupPath),
                    ModelName = string.Empty,
                    IOSVersion = string.Empty,
                    BackupTimestamp = (long)(LatestHistoryRecord.BackupDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds,
                    BackupSize = (ulong)Math.Max(0L, LatestHistoryRecord.BackupSize),
                    Udid = Path.GetFileName(LatestHistoryRecord.BackupPath)
                };
            }

            ICloudBackupSelectionState.SelectedBackup = backupInfo;
            ICloudBackupSelectionState.DownloadedBackupPath = LatestHistoryRecord.BackupPath;

            var wrapper = ICloudBackupSelectionState.BuildBackupWrapper(LatestHistoryRecord.BackupPath);
            // The selection state has already been written at this point, but without a wrapper
            // the scan is not started.
            if (wrapper == null)
            {
                OkMessageDialogCustom.ShowMessage(
                    Components.LanSer.GetString("ImportBackupFileFailTip"),
                    "",
                    Components.LanSer.GetString("btn_ok"),
                    MessageBoxImage.Exclamation,
                    Application.Current.MainWindow);
                return;
            }

            ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataSelectVM.Instance.PrepareDownloadedICloudBackupForScan(
                wrapper,
                LatestHistoryRecord.BackupPath,
                backupInfo.Udid,
                true);
            // 设置GA上下文：来自"导入历史记录"
            iCloudMethodAction.SetICloudScanContext("History", "Bakup_ImpHistory");
            // Unlike OnNext, this path does not switch to the data-select page. It hands the local
            // folder to DataSelectVM and starts the scan directly.
            ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataSelectVM.Instance.StartDownloadedICloudBackupDirectScan();
        }

        private void LoadLatestHistoryRecord()
        {
            // Cleared first, so any early return or exception leaves no record and hides the
            // banner.
            LatestHistoryRecord = null;

            try
            {
                // Falls back to the account stored in the config when UserName is blank.
                var accountName = string.IsNullOrWhiteSpace(UserName)
                    ? SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudUser)
                    : UserName;

                ICloudBackupLatestRecordInfo record;
                // A failed lookup, a null record and a blank path all count as having no history.
                if (!ICloudBackupHistoryHelper.TryLoadLatestRecord(accountName, out record) || record == null || string.IsNullOrWhiteSpace(record.BackupPath))
                {
                    return;
                }

                // BackupDate holds the scan time from the record, not the date of the backup
                // itself, which is why LatestHistoryDescription labels it as the scan time.
                var history = new iCloudBackModel
                {
                    BackupAccount = record.UserName,
                    BackupPath = record.BackupPath,
                    BackupDate = record.ScannedAt
                };

                try
                {
                    // The size is computed only for an existing folder. A failure here is logged
                    // and leaves the size at its default, but the record is still published.
                    if (Directory.Exists(history.BackupPath))
                    {
                        history.BackupSize = DiskHelper.GetFolderSize(history.BackupPath);
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("CalculateLatestICloudBackupSize", ex);
                }

                LatestHistoryRecord = history;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("LoadLatestHistoryRecord", ex);
            }
        }

        private string ReadLatestHistoryDeviceName()
        {
            // Uses the same lookup as OnLoadLatestHistory: the device name from a readable
            // BackupInfo.json with a non-blank name, otherwise the folder name.
            if (LatestHistoryRecord == null || string.IsNullOrWhiteSpace(LatestHistoryRecord.BackupPath))
            {
                return string.Empty;
            }

            var backupInfoPath = Path.Combine(LatestHistoryRecord.BackupPath, "BackupInfo.json");
            if (File.Exists(backupInfoPath))
            {
                try
                {
                    var info = SerializableHelper.JsonDerialize<ICloudBackupAccountInfoData>(File.ReadAllText(backupInfoPath));
                    if (info != null && !string.IsNullOrWhiteSpace(info.DeviceName))
                    {
                        return info.DeviceName;
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("ReadLatestICloudBackupDeviceName", ex);
                }
            }

            return Path.GetFileName(LatestHistoryRecord.BackupPath);
        }

        /// <summary>
        /// Announces again every flag derived from PageState, ErrorDisplayType, BackupItems,
        /// SelectedBackup and the history state. Call it after any change the setters do not cover,
        /// such as editing BackupItems in place.
        /// </summary>
        private void RaiseStateChanged()
        {
            RaisePropertyChanged("ShowLoadingState");
            RaisePropertyChanged("ShowSuccessState");
            RaisePropertyChanged("ShowEmptyState");
            RaisePropertyChanged("ShowFailedState");
            RaisePropertyChanged("ShowRetryButton");
            RaisePropertyChanged("ShowUnsupportedAccountBadge");
            RaisePropertyChanged("ShowGenericErrorImage");
            RaisePropertyChanged("ShowLatestHistoryRecord");
            RaisePropertyChanged("ShowLatestHistoryBanner");
            RaisePropertyChanged("ShowTipsSection");
            RaisePropertyChanged("ShowBackupCount");
            RaisePropertyChanged("CanRefresh");
            RaisePropertyChanged("CanNext");
            RaisePropertyChanged("BackupCountText");
        }

        private static void RunOnUI(Action action)
        {
            if (action == null)
            {
                return;
            }

            // Runs inline when there is no application or dispatcher, or when already on the UI
            // thread. Otherwise Dispatcher.Invoke blocks the poll thread until the action
            // finishes, which keeps updates in order.
            if (Application.Current == null ||
                Application.Current.Dispatcher == null ||
                Application.Current.Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
