/*
 * Runs the Apple ID login screen in two modes, chosen by ICloudFunctionState.CurrentType. In scan
 * mode, a successful login reveals six data types whose item counts arrive over Messenger, and the
 * user can then start a scan or import the last scan's history. In backup mode, success moves to
 * the backup list view, and the backup list section here shows loading, error, content or empty
 * states. Each login runs on a long-running task against the NamedPipeiCloudScan or
 * NamedPipeiCloudBackup singleton, and its continuation on the UI context turns the integer result
 * into success, a verification-code dialog or an error dialog. A version counter plus a loaded
 * flag make late completions from cancelled or superseded attempts do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.RecoverFromiCloud;
using AppService.Component;
using AppService.Core;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using ICloudRecovery.Themes.Controls;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Keeps the bound list ICloudTypes and the dictionary _icloudTypeDic over the same ICloudType
    /// objects, so counts written through the dictionary from Messenger callbacks show up in the
    /// list the view binds to.
    /// </summary>
    public class iCloudLoginViewVM : ViewModelBase
    {
        /// <summary>
        /// 登录信息
        /// </summary>
        private ICloudRecovery.Module.Model.iCloud.CloudUser _currentUser;

        /// <summary>
        /// 正在登录状态
        /// </summary>
        private bool _isLogining;

        /// <summary>
        /// 数据类型枚举
        /// </summary>
        private List<ICloudRecovery.Module.Model.iCloud.ICloudType> _iCloudTypes;

        /// <summary>
        /// 数据类型选择全部
        /// </summary>
        private bool? _isSelectAllType;

        /// <summary>
        /// 是否允许扫描
        /// </summary>
        private bool _enableiCloudScan;

        /// <summary>
        /// 是否显示历史记录
        /// </summary>
        private bool _displayHistory;

        /// <summary>
        /// 是否显示数据类型页面
        /// </summary>
        private bool _displayiCloudDataType;

        /// <summary>
        /// 是否显示备份列表页面
        /// </summary>
        private bool _displayBackupList;

        /// <summary>
        /// 是否正在加载备份列表
        /// </summary>
        private bool _isBackupListLoading;

        /// <summary>
        /// 备份列表错误信息
        /// </summary>
        private string _backupListErrorMessage = string.Empty;

        /// <summary>
        /// 备份用户列表
        /// </summary>
        private ObservableCollection<ICloudBackupAccountInfoData> _backupItems = new ObservableCollection<ICloudBackupAccountInfoData>();

        /// <summary>
        /// 当前选中的备份用户
        /// </summary>
        private ICloudBackupAccountInfoData _selectedBackup;

        /// <summary>
        /// 自动刷新标志
        /// </summary>
        private bool _isAutoRefresh = true;

        /// <summary>
        /// 读取时间
        /// </summary>
        private DateTime _readStart = DateTime.Now;
        /// <summary>
        /// Maps each type number to its ICloudType and shares those instances with ICloudTypes.
        /// OnInitiCloud fills it only while it is empty, so the six entries are built once per
        /// instance, and later loads reuse them.
        /// </summary>
        private readonly ConcurrentDictionary<ICloudTypeNumber, ICloudType> _icloudTypeDic = new ConcurrentDictionary<ICloudTypeNumber, ICloudType>();

        /// <summary>
        /// 双ID提示
        /// </summary>
        private string _iCloudLogin_Tips_Two;

        /// <summary>
        /// 语言服务，缓存以避免 GC 提前回收 WeakReference 订阅
        /// </summary>
        private ILanguageService _languageSer;
        /// <summary>
        /// Login attempt counter. OniCloudLogin takes the incremented value as its id, and
        /// InvalidateCurrentLoginAttempt bumps it again. For example, a login takes id 3, the user
        /// leaves so it becomes 4, and the completion's check of 3 against 4 fails, so the result
        /// is dropped.
        /// </summary>
        private int _loginAttemptVersion;
        /// <summary>
        /// Set by OnLoaded and cleared by OnUnloaded. It is volatile because IsLoginAttemptValid
        /// reads it from completion callbacks as well as from the dialog callback.
        /// </summary>
        private volatile bool _isViewLoaded;
        /// <summary>
        /// Each command getter returns a new DelegateCommand around its handler, so bindings that
        /// read the property again get a fresh wrapper of the same method.
        /// </summary>
        public DelegateCommand ExecuteLoaded
        {
            get { return new DelegateCommand(OnLoaded); }
        }

        /// <summary>
        /// 视图卸载命令
        /// </summary>
        public DelegateCommand ExecuteUnloaded
        {
            get { return new DelegateCommand(OnUnloaded); }
        }

        /// <summary>
        /// 返回首页
        /// </summary>
        public DelegateCommand ExecuteBackHome
        {
            get { return new DelegateCommand(OnBackHome); }
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        public DelegateCommand ExecuteiCloudForgotPwd
        {
            get { return new DelegateCommand(OniCloudForgotPwd); }
        }

        /// <summary>
        /// 点击登录
        /// </summary>
        public DelegateCommand ExecuteiCloudLogin
        {
            get { return new DelegateCommand(OniCloudLogin); }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public DelegateCommand ExecuteiCloudLoginOut
        {
            get { return new DelegateCommand(OniCloudLoginOut); }
        }

        /// <summary>
        /// 全选所有数据类型
        /// </summary>
        public DelegateCommand ExecuteSelectedAll
        {
            get { return new DelegateCommand(OnSelectedAll); }
        }

        /// <summary>
        /// 数据类型选中改变
        /// </summary>
        public DelegateCommand ExecuteSelectChanged
        {
            get { return new DelegateCommand(OnSelectChanged); }
        }

        /// <summary>
        /// 刷新iCloud数据类型
        /// </summary>
        public DelegateCommand ExecuteRefreshiCloud
        {
            get { return new DelegateCommand(OnRefreshiCloudType); }
        }

        /// <summary>
        /// 刷新备份列表
        /// </summary>
        public DelegateCommand ExecuteRefreshBackupList
        {
            get { return new DelegateCommand(OnRefreshBackupList); }
        }

        /// <summary>
        /// 执行iCloud扫描
        /// </summary>
        public DelegateCommand ExecuteiCloudScan
        {
            get { return new DelegateCommand(OniCloudScan); }
        }

        /// <summary>
        /// 导入历史扫描
        /// </summary>
        public DelegateCommand ExecuteImportHistory
        {
            get { return new DelegateCommand(OnImportHistory); }
        }

        /// <summary>
        /// 登录信息
        /// </summary>
        public ICloudRecovery.Module.Model.iCloud.CloudUser CurrentUser
        {
            get { return _currentUser; }
            set
            {
                if (_currentUser != value)
                {
                    _currentUser = value;
                    RaisePropertyChanged("CurrentUser");
                }
            }
        }

        /// <summary>
        /// 正在登录状态
        /// </summary>
        public bool IsLogining
        {
            get { return _isLogining; }
            set
            {
                if (_isLogining != value)
                {
                    _isLogining = value;
                    RaisePropertyChanged("IsLogining");
                }
            }
        }

        /// <summary>
        /// 数据类型枚举
        /// </summary>
        public List<ICloudRecovery.Module.Model.iCloud.ICloudType> ICloudTypes
        {
            get { return _iCloudTypes; }
            set
            {
                if (_iCloudTypes != value)
                {
                    _iCloudTypes = value;
                    RaisePropertyChanged("ICloudTypes");
                }
            }
        }

        /// <summary>
        /// 数据类型选择全部
        /// </summary>
        public bool? IsSelectAllType
        {
            get { return _isSelectAllType; }
            set
            {
                if (_isSelectAllType != value)
                {
                    _isSelectAllType = value;
                    RaisePropertyChanged("IsSelectAllType");
                }
            }
        }

        /// <summary>
        /// 允许执行iCloud扫描
        /// </summary>
        public bool EnableiCloudScan
        {
            get { return _enableiCloudScan; }
            set
            {
                if (_enableiCloudScan != value)
                {
                    _enableiCloudScan = value;
                    RaisePropertyChanged("EnableiCloudScan");
                }
            }
        }

        /// <summary>
        /// 是否显示历史记录
        /// </summary>
        public bool DisplayHistory
        {
            get { return _displayHistory; }
            set
            {
                if (_displayHistory != value)
                {
                    _displayHistory = value;
                    RaisePropertyChanged("DisplayHistory");
                }
            }
        }

        /// <summary>
        /// 是否显示数据类型页面
        /// </summary>
        public bool DisplayiCloudDataType
        {
            get { return _displayiCloudDataType; }
            set
            {
                if (_displayiCloudDataType != value)
                {
                    _displayiCloudDataType = value;
                    RaisePropertyChanged("DisplayiCloudDataType");
                }
            }
        }

        /// <summary>
        /// Shows the backup list panel. A change also re-raises the four derived Show* flags,
        /// because all of them depend on this value.
        /// </summary>
        public bool DisplayBackupList
        {
            get { return _displayBackupList; }
            set
            {
                if (_displayBackupList != value)
                {
                    _displayBackupList = value;
                    RaisePropertyChanged("DisplayBackupList");
                    // Without this the Loading, Error, Content and Empty sections would keep their
                    // old visibility after the panel is shown or hidden.
                    RaiseBackupListSectionChanged();
                }
            }
        }

        /// <summary>
        /// 是否正在加载备份列表
        /// </summary>
        public bool IsBackupListLoading
        {
            get { return _isBackupListLoading; }
            set
            {
                if (_isBackupListLoading != value)
                {
                    _isBackupListLoading = value;
                    RaisePropertyChanged("IsBackupListLoading");
                    RaiseBackupListSectionChanged();
                }
            }
        }

        /// <summary>
        /// 备份列表错误信息
        /// </summary>
        public string BackupListErrorMessage
        {
            get { return _backupListErrorMessage; }
            set
            {
                if (_backupListErrorMessage != value)
                {
                    _backupListErrorMessage = value;
                    RaisePropertyChanged("BackupListErrorMessage");
                    RaiseBackupListSectionChanged();
                }
            }
        }

        /// <summary>
        /// 备份用户列表
        /// </summary>
        public ObservableCollection<ICloudBackupAccountInfoData> BackupItems
        {
            get { return _backupItems; }
            set
            {
                if (_backupItems != value)
                {
                    _backupItems = value;
                    RaisePropertyChanged("BackupItems");
                    // Only replacing the whole collection passes through here. Clear and Add on
                    // the existing collection do not, which is why LoadBackupList raises the
                    // section flags itself after filling it.
                    RaiseBackupListSectionChanged();
                }
            }
        }

        /// <summary>
        /// 当前选中的备份用户
        /// </summary>
        public ICloudBackupAccountInfoData SelectedBackup
        {
            get { return _selectedBackup; }
            set
            {
                if (_selectedBackup != value)
                {
                    _selectedBackup = value;
                    RaisePropertyChanged("SelectedBackup");
                }
            }
        }

        /// <summary>
        /// Two-account hint text. It is formatted from a language resource and the product name,
        /// set on load and set again on every language change.
        /// </summary>
        public string ICloudLogin_Tips_Two
        {
            get { return _iCloudLogin_Tips_Two; }
            set
            {
                if (_iCloudLogin_Tips_Two != value)
                {
                    _iCloudLogin_Tips_Two = value;
                    RaisePropertyChanged("ICloudLogin_Tips_Two");
                }
            }
        }

        /// <summary>
        /// Read from global state on every get, with no notification of its own. OnLoaded raises it
        /// by name so the view picks up the current mode.
        /// </summary>
        public bool IsBackupMode => ICloudFunctionState.CurrentType == ICloudFunctionType.Backup;
        /// <summary>
        /// True only while the panel is visible and a load is running. For example,
        /// DisplayBackupList true and IsBackupListLoading true gives true here and false in the
        /// other three flags.
        /// </summary>
        public bool ShowBackupListLoading => DisplayBackupList && IsBackupListLoading;
        /// <summary>
        /// Error shows once loading ends, if a non-blank message is present.
        /// </summary>
        public bool ShowBackupListError => DisplayBackupList && !IsBackupListLoading && !string.IsNullOrWhiteSpace(BackupListErrorMessage);
        /// <summary>
        /// Content shows once loading ends, if at least one backup item exists.
        /// </summary>
        public bool ShowBackupListContent => DisplayBackupList && !IsBackupListLoading && BackupItems != null && BackupItems.Count > 0;
        /// <summary>
        /// Empty needs zero items and no message. For example, 0 items with message "" makes only
        /// this flag true, while 0 items with a failure text makes ShowBackupListError true
        /// instead.
        /// </summary>
        public bool ShowBackupListEmpty => DisplayBackupList && !IsBackupListLoading && (BackupItems == null || BackupItems.Count == 0) && string.IsNullOrWhiteSpace(BackupListErrorMessage);

        #region Method
        /// <summary>
        /// Handles view load: marks the view loaded, sends page analytics, builds the hint text,
        /// hooks language changes, raises IsBackupMode and then runs OnInitiCloud.
        /// </summary>
        private void OnLoaded()
        {
            // Set first, so a login started after this point passes IsLoginAttemptValid.
            _isViewLoaded = true;
            //GA页面停留时间
            iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Show_AppleID_Login", iCloudMethodAction.ResolveFuncName(true));

            //双ID提示
            ICloudLogin_Tips_Two = string.Format(ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_iCloudLogin_Tips_Two"), iCloudResourceResetHelper.ProductInfo?.ProductName);
            //设置语言改变事件，保存强引用防止被 GC 提前回收
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                // Removing before adding keeps exactly one handler even when Loaded fires more
                // than once for the same view model.
                _languageSer.LanguageChangedEvent -= _languageSer_LanguageChangedEvent;
                _languageSer.LanguageChangedEvent += _languageSer_LanguageChangedEvent;
            }
            // Raised by hand because the property's source is global state that sends no change
            // notification.
            RaisePropertyChanged("IsBackupMode");

            OnInitiCloud();

        }

        /// <summary>
        /// Order matters. The view is marked unloaded and the attempt id is bumped first, so a
        /// pending login completion finds itself stale. Then a running login has its pipe disposed,
        /// and last the language and Messenger subscriptions are removed.
        /// </summary>
        private void OnUnloaded()
        {
            _isViewLoaded = false;
            InvalidateCurrentLoginAttempt();
            if (IsLogining) StopCurrentLogin();
            CleanupViewSubscriptions();
        }

        /// <summary>
        /// 处理语言改变事件
        /// </summary>
        private void _languageSer_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            //双ID提示
            ICloudLogin_Tips_Two = string.Format(ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_iCloudLogin_Tips_Two"), iCloudResourceResetHelper.ProductInfo?.ProductName);
        }

        /// <summary>
        /// 初始化视图
        /// </summary>
        private void OnInitiCloud()
        {
            // Resets the three panels to hidden, restores saved credentials, decides whether
            // history is offered, registers the six count messages and seeds the type list. Any
            // exception is swallowed, which leaves the view in whatever state it had reached.
            try
            {
                DisplayBackupList = false;
                DisplayiCloudDataType = false;
                DisplayHistory = false;
                var strRember = SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudRememberPassword);
                // Only a stored value that bool.TryParse accepts as true restores the saved
                // password. A missing value or an unparseable one counts as false.
                var flagParse = strRember != null && bool.TryParse(strRember, out var flag) ? flag : false;

                // An existing CurrentUser is kept across reloads, so text the user typed survives
                // navigation. A newly created one starts with IsRemember true.
                if (CurrentUser == null)
                {
                    CurrentUser = new ICloudRecovery.Module.Model.iCloud.CloudUser
                    {
                        UserName = SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudUser),
                        Pwd = flagParse ? SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudPassword) : string.Empty,
                        IsRemember = true
                    };
                }
                //登出重置缓存文件夹
                if (!NamedPipeiCloudScan.Instance.IsLogined)
                {
                    // When the scan pipe is not marked logged in, the temporary iCloud folder is
                    // removed.
                    ICR_DiskSpaceHelper.DeleteiCloudTemp();
                }
                else
                {
                    if (!DisplayHistory)
                    {
                        //读取历史记录
                        var historyInfo = SqliteHelperBase<ICloudHistoryHepler>.Instance.ReadHistory();
                        // History is offered only when a saved record has at least one scan type.
                        DisplayHistory = historyInfo?.ScanTypes != null && historyInfo.ScanTypes.Count > 0;
                    }
                }
                // Unregistering all of this object's handlers first means a second load does not
                // double-register. Each registration then routes one count token to
                // OnUpdateICloudNumber with its matching type.
                Messenger.Default.Unregister(this);
                Messenger.Default.Register<int>(this, ICloudDataType.DiskNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_DISK, result), true);
                Messenger.Default.Register<int>(this, ICloudDataType.PhotoNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_PHOTO, result), true);
                Messenger.Default.Register<int>(this, ICloudDataType.ContactNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_CONTACT, result), true);
                Messenger.Default.Register<int>(this, ICloudDataType.NoteNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_NOTE, result), true);
                Messenger.Default.Register<int>(this, ICloudDataType.ReminderNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_REMINDER, result), true);
                Messenger.Default.Register<int>(this, ICloudDataType.CalendarNumber, result => OnUpdateICloudNumber(ICloudTypeNumber.NUMBER_CALENDAR, result), true);
                // Seeds all six types as selected. ICloudTypes is assigned the same list, so the
                // dictionary and the view share objects.
                if (_icloudTypeDic.Count == 0)
                {
                    var types = new List<ICloudType>()
                    {
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_DISK,
                            IsSelected = true
                        },
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_PHOTO,
                            IsSelected = true
                        },
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_CONTACT,
                            IsSelected = true
                        },
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_NOTE,
                            IsSelected = true
                        },
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_REMINDER,
                            IsSelected = true
                        },
                        new ICloudType
                        {
                            Type = ICloudTypeNumber.NUMBER_CALENDAR,
                            IsSelected = true
                        },
                    };
                    // TryAdd skips a key that is already present, so a repeated type would keep
                    // its first object.
                    foreach (var type in types)
                        _icloudTypeDic.TryAdd(type.Type, type);
                    ICloudTypes = types;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Cancels an in-progress login before navigating, so its completion is ignored and its
        /// pipe is disposed.
        /// </summary>
        private void OnBackHome()
        {
            if (IsLogining) CancelCurrentLoginAttempt();
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
        }

        /// <summary>
        /// Sends the forgot-password analytics event, then hands off to iCloudMethodAction.Forget.
        /// </summary>
        private void OniCloudForgotPwd()
        {
            //GA统计
            iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Click_Forgot_ID", iCloudMethodAction.ResolveFuncName(true));
            //执行系统命令
            iCloudMethodAction.Forget();
        }

        /// <summary>
        /// Starts a login for the current mode on a background task and handles the result back on
        /// the UI context.
        /// </summary>
        private void OniCloudLogin()
        {
            // Ignores clicks while a login runs or before OnInitiCloud has created CurrentUser.
            if (IsLogining || CurrentUser == null) return;
            // The mode is captured once, so the worker, the completion and the save all use the
            // same pipe even if the global mode changes in between.
            var isBackupMode = IsBackupMode;
            // The incremented value becomes this attempt's id. Any later increment makes it stale.
            var loginAttemptId = Interlocked.Increment(ref _loginAttemptVersion);
            //GA统计
            iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Click_Login", iCloudMethodAction.ResolveFuncName(true));
            //nGA统计
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ClickLogin);
            IsLogining = true;
            _isAutoRefresh = true;

            // Null fields become empty strings, and surrounding spaces are removed before use and
            // before saving.
            CurrentUser.UserName = (CurrentUser.UserName ?? string.Empty).Trim();
            CurrentUser.Pwd = (CurrentUser.Pwd ?? string.Empty).Trim();

            // Scan mode clears old counts and reselects every type, so a previous account's
            // numbers are not shown.
            if (!isBackupMode)
            {
                //重置数据
                ResetiCloudNumber();
            }

            // Worker result codes: -3 when the network is unavailable, -1 when Init fails or an
            // exception is logged, and otherwise whatever the pipe's Login returns.
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    if (!NetworkStatus.IsAvailable) return -3;
                    if (isBackupMode)
                    {
                        // The backup pipe's Init takes the user name. The scan pipe's Init at the
                        // next return takes no argument.
                        return NamedPipeiCloudBackup.Instance.Init(CurrentUser.UserName)
                            ? NamedPipeiCloudBackup.Instance.Login(CurrentUser.UserName, CurrentUser.Pwd)
                            : -1;
                    }
                    return NamedPipeiCloudScan.Instance.Init() ? NamedPipeiCloudScan.Instance.Login(CurrentUser.UserName, CurrentUser.Pwd) : -1;
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("OniCloudLogin", ex);
                }
                return -1;//未知错误
            }, TaskCreationOptions.LongRunning);

            // ConfigureAwait(true) keeps the captured UI context, so this callback can set bound
            // properties and open windows.
            task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    // Checked before IsLogining is cleared, so a cancelled attempt cannot reset
                    // the flag of a newer one. It is checked again after Result is read.
                    if (!IsLoginAttemptValid(loginAttemptId)) return;
                    IsLogining = false;
                    var result = task.Result;
                    if (!IsLoginAttemptValid(loginAttemptId)) return;
                    // 0 is success: credentials are stored, then HandleLoginSuccess shows the data
                    // types or navigates to the backup list.
                    if (result == 0)
                    {
                        SaveCloudUser(isBackupMode);
                        HandleLoginSuccess(isBackupMode);
                        return;
                    }
                    // -3 and 10 both lead to the network error dialog after an analytics event
                    // carrying the code.
                    if (result == -3 || result == 10)
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login", iCloudMethodAction.ResolveFuncName(true),
                             new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = $"{result}" });
                        OkMessageDialogCustom.ShowMessage(ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud_NetWorkError"), "", ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                        return;
                    }
                    // Each predicate maps a per-mode code. The user is saved before the dialog
                    // opens, so a later successful verification has credentials stored.
                    if (IsNeedVerifyCode(result, isBackupMode))
                    {
                        SaveCloudUser(isBackupMode);
                        ShowVerifyDialog(isBackupMode, loginAttemptId);
                    }
                    else if (IsAccountOrPasswordError(result, isBackupMode))
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login", iCloudMethodAction.ResolveFuncName(true),
                            new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = result.ToString() });
                        // The dialog uses the forgot-password template, with
                        // MainViewModel.Instance as its data context.
                        ICR_ShowWindowHelper.ShowDialogWin(new BackupTip(ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"), "dt_ForgetApplePassword_Template")
                        {
                            DataContext = MainViewModel.Instance
                        }, "", true, null, new Tuple<string, bool>(ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"), true), App.Current.MainWindow);

                        //SendGA
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud,
                            GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "account or password error" });
                    }
                    else if (IsAccountLocked(result, isBackupMode))
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login", iCloudMethodAction.ResolveFuncName(true),
                            new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = result.ToString() });
                        // Same dialog shape as the branch above, using the unlock template for the
                        // locked-account code.
                        ICR_ShowWindowHelper.ShowDialogWin(new BackupTip(ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"), "dt_UnlockAppleID_Template")
                        {
                            DataContext = MainViewModel.Instance
                        }, "", true, null, new Tuple<string, bool>(ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"), true), App.Current.MainWindow);

                        //SendGA
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud,
                            GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "account lock" });
                    }
                    else
                    {
                        iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login", iCloudMethodAction.ResolveFuncName(true),
                            new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = result.ToString() });
                        // In backup mode the pipe's LastMessage text is shown when present.
                        // Otherwise the generic OtherLogExcept dialog appears.
                        if (isBackupMode && !string.IsNullOrWhiteSpace(NamedPipeiCloudBackup.Instance.LastMessage))
                            OkMessageDialogCustom.ShowMessage(NamedPipeiCloudBackup.Instance.LastMessage, "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
                        else
                            ICR_ShowWindowHelper.ShowDialogWin(new OtherLogExcept(), "", true, null, new Tuple<string, bool>(Components.LanSer.GetString("btn_ok"), true), App.Current.MainWindow);
                        //SendGA
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud,
                           GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Fail", ["Label2"] = "other error" });
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("OniCloudLogin", ex);
                }
            });
        }

        /// <summary>
        /// Marks only the scan pipe logged in and stores the credentials. The overload below
        /// chooses the pipe by mode.
        /// </summary>
        private void SaveCloudUser()
        {
            try
            {
                NamedPipeiCloudScan.Instance.IsLogined = true;
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudUser, CurrentUser.UserName);
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudPassword, CurrentUser.IsRemember ? CurrentUser.Pwd : string.Empty);
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudRememberPassword, CurrentUser.IsRemember.ToString());
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Marks the pipe for the given mode as logged in, then stores the user name, the password
        /// and the remember flag. When IsRemember is false an empty string overwrites any saved
        /// password. The flag is written as "True" or "False", which bool.TryParse in OnInitiCloud
        /// reads back.
        /// </summary>
        private void SaveCloudUser(bool isBackupMode)
        {
            try
            {
                if (isBackupMode)
                    NamedPipeiCloudBackup.Instance.IsLogined = true;
                else
                    NamedPipeiCloudScan.Instance.IsLogined = true;
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudUser, CurrentUser.UserName);
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudPassword, CurrentUser.IsRemember ? CurrentUser.Pwd : string.Empty);
                SqliteHelperBase<ConfigSqliteHelper>.Instance.UpdateConfig(ConfigKey.iCloudRememberPassword, CurrentUser.IsRemember.ToString());
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Resets _readStart, so the read time reported from OnUpdateICloudNumber counts from this
        /// success.
        /// </summary>
        private void HandleLoginSuccess(bool isBackupMode)
        {
            _readStart = DateTime.Now;
            iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Trigger_Login", iCloudMethodAction.ResolveFuncName(true),
                new Dictionary<string, string> { ["Label1"] = "Success", ["Label2"] = "null" });
            //SendGA
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud,
               GAction.ResultLogin, new Dictionary<string, string> { ["Label1"] = "Success", ["Label2"] = "" });
            // Backup mode leaves this view for the backup list page, and none of the scan panels
            // below are touched.
            if (isBackupMode)
            {
                MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudBackupListView);
                return;
            }
            // Scan mode shows the data type panel and offers history only if a saved record has
            // types.
            DisplayBackupList = false;
            DisplayiCloudDataType = true;
            var historyInfo = SqliteHelperBase<ICloudHistoryHepler>.Instance.ReadHistory();
            DisplayHistory = historyInfo?.ScanTypes != null && historyInfo.ScanTypes.Count > 0;
            //读取iCloud数据
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.TriggerRead, new Dictionary<string, string>
            {
                ["Label1"] = "Auto"
            });
        }

        /// <summary>
        /// Opens the verification-code dialog modally while the main view is occluded. It returns
        /// at once if the attempt is already stale.
        /// </summary>
        void ShowVerifyDialog(bool isBackupMode, int loginAttemptId)
        {
            if (!IsLoginAttemptValid(loginAttemptId)) return;
            MainViewModel.Instance.IsOcclusion = true;
            var dialog = new iCloudCodeDialog();
            var vm = dialog.DataContext as iCloudCodeDialogVM;
            dialog.Owner = App.Current.MainWindow;
            if (vm != null)
            {
                // Completed clears the occlusion and closes the dialog in every case. Success
                // continues only if the attempt id is still current and the view is still loaded.
                vm.Completed = isSuccess =>
                {
                    MainViewModel.Instance.IsOcclusion = false;
                    dialog.Close();
                    if (isSuccess && IsLoginAttemptValid(loginAttemptId))
                        HandleLoginSuccess(isBackupMode);
                };
            }
            dialog.ShowDialog();
        }

        /// <summary>
        /// The backup pipe reports 2, 1 and 3 for these three cases, while the scan pipe uses its
        /// own larger codes. Each predicate checks only the code for the given mode.
        /// </summary>
        private bool IsNeedVerifyCode(int result, bool isBackupMode) => isBackupMode ? result == 2 : result == 32509954;
        private bool IsAccountOrPasswordError(int result, bool isBackupMode) => isBackupMode ? result == 1 : result == 33492993;
        private bool IsAccountLocked(int result, bool isBackupMode) => isBackupMode ? result == 3 : result == 33492994;

        /// <summary>
        /// 加载备份列表
        /// </summary>
        private void LoadBackupList()
        {
            // Runs only with the backup panel visible in backup mode. The selected Udid is
            // captured before the list is cleared, so the selection can be restored afterwards.
            if (!DisplayBackupList || !IsBackupMode) return;

            var selectedUdid = SelectedBackup?.Udid;
            // The list and selection are cleared and the loading flag set before the worker
            // starts, so the UI shows only the loading section meanwhile.
            IsBackupListLoading = true;
            BackupListErrorMessage = string.Empty;
            BackupItems.Clear();
            SelectedBackup = null;

            var task = Task.Factory.StartNew(() =>
            {
                // LastMessage is read on the worker right after the call, so the completion shows
                // the message from this request.
                var result = NamedPipeiCloudBackup.Instance.GetAccountBackupInfo(out var backupInfos);
                return Tuple.Create(result, backupInfos, NamedPipeiCloudBackup.Instance.LastMessage);
            }, TaskCreationOptions.LongRunning);

            task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    IsBackupListLoading = false;
                    var result = task.Result;
                    if (result.Item1 == 0)
                    {
                        // A null list counts as empty, and items are added newest first by
                        // BackupTimestamp.
                        foreach (var backup in (result.Item2 ?? new List<ICloudBackupAccountInfoData>()).OrderByDescending(p => p.BackupTimestamp))
                            BackupItems.Add(backup);
                        // Restores the previous choice when its Udid is still listed, otherwise
                        // picks the first, newest item. For example, previous "A" with list [B, A]
                        // selects A, and if A is gone it selects B. A blank earlier Udid always
                        // falls through to the first item.
                        SelectedBackup = BackupItems.FirstOrDefault(p => !string.IsNullOrWhiteSpace(selectedUdid) && p.Udid == selectedUdid) ?? BackupItems.FirstOrDefault();
                        if (SelectedBackup != null)
                            SelectedBackup.IsSelected = true;
                        // Needed because Add on the existing collection does not go through the
                        // BackupItems setter that raises these flags.
                        RaiseBackupListSectionChanged();
                        return;
                    }
                    // On a nonzero code the pipe's message is shown, or fixed fallback text when
                    // that message is blank.
                    BackupListErrorMessage = string.IsNullOrWhiteSpace(result.Item3) ? "获取 iCloud 备份列表失败" : result.Item3;
                    return;
                }
                catch (Exception ex)
                {
                    IsBackupListLoading = false;
                    BackupListErrorMessage = "获取 iCloud 备份列表失败";
                    ICR_LogHelper.WriteLog("LoadBackupList", ex);
                }
            });
        }

        /// <summary>
        /// Re-raises the four derived visibility flags that depend on the panel, loading, message
        /// and items.
        /// </summary>
        private void RaiseBackupListSectionChanged()
        {
            RaisePropertyChanged("ShowBackupListLoading");
            RaisePropertyChanged("ShowBackupListError");
            RaisePropertyChanged("ShowBackupListContent");
            RaisePropertyChanged("ShowBackupListEmpty");
        }

        /// <summary>
        /// 更新iCloud页面数量
        /// </summary>
        private void OnUpdateICloudNumber(ICloudTypeNumber type, int number)
        {
            // Handles one count message from the scan pipe. Types missing from the dictionary are
            // ignored.
            try
            {
                if (_icloudTypeDic.ContainsKey(type))
                {
                    // 使用 SyncRunOnUI（Invoke）而非 InvokeOnUI（BeginInvoke），确保刷新数量在扫描完成事件之前设置
                    DispatcherHelper.SyncRunOnUI(() =>
                    {
                        try
                        {
                            // SyncRunOnUI blocks until the write is done, so the count is set
                            // before later events. Scan becomes enabled only when every type has a
                            // count: five of six counted gives false, and the sixth gives true.
                            _icloudTypeDic[type].Number = number;
                            EnableiCloudScan = _icloudTypeDic.Values.All(P => P.Number != null);
                        }
                        catch (Exception)
                        {
                        }
                    });

                    // Evaluated after each message, so every message arriving while all counts are
                    // set sends one read-result report. Label1 holds the seconds since _readStart,
                    // Label4 lists selected types as Type(count), and Label5 is Auto unless the
                    // last read came from a manual refresh.
                    if (_icloudTypeDic.Values.All(p => p.Number != null))
                    {
                        //SendGA 6.1 读取结果
                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.ResultRead, new Dictionary<string, string>
                        {
                            ["Label1"] = SizeStringHelper.ToString((int)(DateTime.Now - _readStart).TotalSeconds),
                            ["Label2"] = "Success",
                            ["Label3"] = null,
                            ["Label4"] = string.Join(",", _icloudTypeDic.Where(p => p.Value.IsSelected).Select(x => $"{ICloudType.GetDataManageType(x.Value.Type)}({x.Value.Number})")),
                            ["Label5"] = _isAutoRefresh ? "Auto" : "Refresh"
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 重置iCloud 数量
        /// </summary>
        private void ResetiCloudNumber()
        {
            // Clears every count and reselects all types. Scan stays disabled until fresh counts
            // arrive through OnUpdateICloudNumber.
            foreach (var type in _icloudTypeDic.Values)
            {
                type.Number = null;
                type.IsSelected = true;
            }
            IsSelectAllType = true;
        }

        /// <summary>
        /// In backup mode, or with the backup panel open, it clears the list state and disposes the
        /// backup pipe, then returns. Otherwise it hides the type panel and disposes the scan pipe.
        /// </summary>
        private void OniCloudLoginOut()
        {
            try
            {
                if (IsBackupMode || DisplayBackupList)
                {
                    DisplayBackupList = false;
                    BackupListErrorMessage = string.Empty;
                    BackupItems.Clear();
                    SelectedBackup = null;
                    NamedPipeiCloudBackup.Instance.Dispose();
                    return;
                }
                //隐藏扫描数据类型列表
                DisplayiCloudDataType = false;
                EnableiCloudScan = true;
                NamedPipeiCloudScan.Instance.Dispose();
            }
            catch (Exception)
            { }
        }

        private void OnSelectedAll()
        {
            // Applies the tri-state header value to every type. null counts as false, so an
            // indeterminate header clears all selections.
            foreach (var type in ICloudTypes)
            {
                type.IsSelected = IsSelectAllType.HasValue ? IsSelectAllType.Value : false;
            }
        }

        /// <summary>
        /// Sets the header to true when all types are selected, to null (indeterminate) when some
        /// are, and to false when none are. For example, 3 of 6 selected gives null.
        /// </summary>
        private void OnSelectChanged()
        {
            if (ICloudTypes.All(p => p.IsSelected))
            {
                IsSelectAllType = true;
                return;
            }
            else if (ICloudTypes.Any(p => p.IsSelected))
            {
                IsSelectAllType = null;
                return;
            }
            IsSelectAllType = false;
        }

        private void OnRefreshiCloudType()
        {
            // Only selected types lose their counts and are sent for refresh. Unselected types
            // keep their numbers.
            var types = new List<ICloudTypeNumber>();
            foreach (var type in ICloudTypes.Where(p => p.IsSelected))
            {
                type.Number = null;
                types.Add(type.Type);
            }
            //虽然全部都是灰色按钮不允许点击，但是通过快捷键依然可以执行刷新命令
            if (types.Count == 0) return;
            //SendGA
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud, GAction.TriggerRead, new Dictionary<string, string>
            {
                ["Label1"] = "Refresh"
            });

            // Scan is disabled until OnUpdateICloudNumber sees every count again. _isAutoRefresh
            // false makes the report say Refresh, and _readStart restarts the timer.
            EnableiCloudScan = false;
            _isAutoRefresh = false;
            _readStart = DateTime.Now;
            Task.Factory.StartNew(() =>
            {
                // Runs on a pool task. New counts come back as Messenger messages rather than as a
                // return value.
                NamedPipeiCloudScan.Instance.RefreshType(types);
            }, TaskCreationOptions.PreferFairness);
        }


        //刷新备份用户信息
        private void OnRefreshBackupList()
        {
            // Reloads the backup list. LoadBackupList does nothing unless the backup panel is
            // visible in backup mode.
            LoadBackupList();
        }

        /// <summary>
        /// 执行扫描
        /// </summary>
        private void OniCloudScan()
        {
            //持久化选中的数据类型
            NamedPipeiCloudScan.Instance.ScanTypes.Clear();
            // Rebuilds the scan pipe's ScanTypes from the selected types. A type with no count is
            // stored as 0, and a key already present is skipped.
            foreach (var type in ICloudTypes.Where(p => p.IsSelected))
            {
                if (!NamedPipeiCloudScan.Instance.ScanTypes.ContainsKey(type.Type))
                    NamedPipeiCloudScan.Instance.ScanTypes.Add(type.Type, type.Number != null ? type.Number.Value : 0);
            }
            // With nothing selected no scan starts. Otherwise an offered history record is
            // deleted, so this scan replaces it.
            if (NamedPipeiCloudScan.Instance.ScanTypes.Count == 0) return;
            //是否删除历史记录
            if (DisplayHistory)
                SqliteHelperBase<ICloudHistoryHepler>.Instance.Delete();
            // The scan pipe's user name becomes the device name used by DataRecoverVM.
            DataRecoverVM.Instance.strDeviceName = NamedPipeiCloudScan.Instance.UserName;
            // A lazy query over the scan type keys, mapped to display names. It is evaluated each
            // time it is joined for a report.
            var types = NamedPipeiCloudScan.Instance.ScanTypes.Keys.Select(p => ICloudType.GetDataManageType(p));
            //GA统计 扫描开始
            iCloudMethodAction.SetICloudScanContext("Current", "Acc_StartScan");
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Click_iCloudScan", iCloudMethodAction.ResolveFuncName(true),
                new Dictionary<string, string> { ["Label1"] = "Current", ["Label2"] = "Acc_StartScan" });
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_ScanBegin", iCloudMethodAction.ResolveFuncName(true),
                new Dictionary<string, string> { ["Label1"] = "Current", ["Label2"] = "Acc_StartScan" });
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover,
                GAction.ClickScan, new Dictionary<string, string>
                {
                    ["Label1"] = string.Join(";", types),
                    ["Label2"] = "Current",
                });
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover,
                GAction.TriggerScanBegin, new Dictionary<string, string>
                {
                    ["Label1"] = string.Join(";", types),
                    ["Label2"] = "Current",
                    ["Label3"] = NamedPipeiCloudScan.Instance.UserName
                });
            //开启扫描
            NamedPipeiCloudScan.IsScanHistory = false;
            // IsScanHistory false, set just above, marks this as a fresh scan. The temp folder is
            // prepared before the scan view is shown.
            ICR_DiskSpaceHelper.InitiCloudTempDir();
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudScanView);
        }

        /// <summary>
        /// Each removal has its own try, so a failure in the first does not skip the second.
        /// </summary>
        private void CleanupViewSubscriptions()
        {
            try
            {
                if (_languageSer != null)
                    _languageSer.LanguageChangedEvent -= _languageSer_LanguageChangedEvent;
            }
            catch (Exception)
            {
            }
            try
            {
                Messenger.Default.Unregister(this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The attempt is invalidated before its pipe is disposed, so a completion caused by the
        /// disposal is ignored.
        /// </summary>
        private void CancelCurrentLoginAttempt()
        {
            InvalidateCurrentLoginAttempt();
            StopCurrentLogin();
        }

        /// <summary>
        /// Clears the login flag and disposes the pipe for the mode read now, not the mode captured
        /// when the login started.
        /// </summary>
        private void StopCurrentLogin()
        {
            IsLogining = false;
            try
            {
                if (IsBackupMode)
                    NamedPipeiCloudBackup.Instance.Dispose();
                else
                    NamedPipeiCloudScan.Instance.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void InvalidateCurrentLoginAttempt()
        {
            // Any running attempt's captured id no longer matches after this increment.
            Interlocked.Increment(ref _loginAttemptVersion);
        }

        private bool IsLoginAttemptValid(int attemptId)
        {
            // An attempt is valid only while the view is loaded and its id is still the latest
            // value.
            return _isViewLoaded && attemptId == Volatile.Read(ref _loginAttemptVersion);
        }

        /// <summary>
        /// 导入历史扫描
        /// </summary>
        private void OnImportHistory()
        {
            // Reads the saved history and replaces the scan pipe's ScanTypes with it. Without any
            // saved types the history link is hidden and nothing starts.
            var historyInfo = SqliteHelperBase<ICloudHistoryHepler>.Instance.ReadHistory();
            NamedPipeiCloudScan.Instance.ScanTypes.Clear();
            if (historyInfo?.ScanTypes == null || historyInfo.ScanTypes.Count == 0)
            {
                DisplayHistory = false;
                return;
            }

            foreach (var ktype in historyInfo.ScanTypes.Keys)
            {
                NamedPipeiCloudScan.Instance.ScanTypes.Add(ktype, historyInfo.ScanTypes[ktype]);
            }
            // Stops when the copy produced no entries.
            if (NamedPipeiCloudScan.Instance.ScanTypes.Count == 0) return;
            var types = NamedPipeiCloudScan.Instance.ScanTypes.Keys.Select(p => ICloudType.GetDataManageType(p));

            //GA统计 导入历史
            iCloudMethodAction.NotifyGa("iCloudV1_Acc", "Click_Imp_History");
            // Marks the scan context as History, so analytics events separate imported scans from
            // fresh ones.
            iCloudMethodAction.SetICloudScanContext("History", "Acc_ImpHistory");
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Click_iCloudScan", iCloudMethodAction.ResolveFuncName(true),
                new Dictionary<string, string> { ["Label1"] = "History", ["Label2"] = "Acc_ImpHistory" });
            iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Trigger_ScanBegin", iCloudMethodAction.ResolveFuncName(true),
                new Dictionary<string, string> { ["Label1"] = "History", ["Label2"] = "Acc_ImpHistory" });
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover, GAction.ClickScan,
                new Dictionary<string, string>
                {
                    ["Label1"] = string.Join(";", types),
                    ["Label2"] = "History"
                });
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.DataRecover,
                GAction.TriggerScanBegin, new Dictionary<string, string>
                {
                    ["Label1"] = string.Join(";", types),
                    ["Label2"] = "History",
                    ["Label3"] = NamedPipeiCloudScan.Instance.UserName
                });
            //SendGA 点击导入历史记录
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0, GACategory.iCloud,
                GAction.Click_Load, new Dictionary<string, string>());
            //开启扫描
            NamedPipeiCloudScan.IsScanHistory = true;
            // IsScanHistory true, set just above, tells the scan to use the saved types. The temp
            // folder is prepared before the scan view opens.
            ICR_DiskSpaceHelper.InitiCloudTempDir();
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudScanView);

        }
        #endregion
    }
}
