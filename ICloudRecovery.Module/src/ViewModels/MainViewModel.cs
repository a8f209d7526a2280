/*
 * Acts as the single shared view model behind the main window, reached through the lazily created
 * Instance. It holds the title, registration, login, device and feature-enable state that the
 * window binds to, and it drives page navigation. Switch sends iCloud pages to ShowICloudMainView,
 * which builds a new view on every call. Other pages come from the view cache filled by GetValue,
 * and for those Switch also works out a slide direction from Levels and stores the last page per
 * top-level page in _records. When iCloudPurchaseInitHelper.UseStandaloneNavigation() is true,
 * Content and MainView mirror each other. CloseApplication looks at the current view, the recovery
 * mode and the backup or restore state, then either shuts down, asks first, cleans up partial
 * data, or refuses.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ICloudRecovery.Service;
using System.Windows.Controls;
using TS.UI.Presentations;
using RelayCommand = TS.UI.Presentations.RelayCommand;
using TS.ControlLibV2.Commands;
using TS.ControlLibV2.Enums;
using TS.ControlLibV2.Extends;
using ICloudRecovery.Themes.Controls;
using AppService;
using AppService.VVM;
using AppService.Core;
using AppService.Component;
using TS.Common.Helper;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.RecoverFromiCloud;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Views.UserControls;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using SqlSugar;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using TS.Foundation.Data.Backup;
using System.Reflection;
using System.Diagnostics;

namespace ICloudRecovery.Module.ViewModels
{
    public class MainViewModel : ViewModelBase, IViewModel
    {
        public string iTunesDllVersion = string.Empty;
        private Dictionary<string, int> dicGA = new Dictionary<string, int>();
        /// <summary>
        /// Guards the first creation of the shared instance inside the Instance getter.
        /// </summary>
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Closed and cleared by CloseMsgDialog when set.
        /// </summary>
        private OkMessageDialogCustom _okMsgDialog;
        private YesNoMessageDialogCustom _yesnoMsgDialog;
        /// <summary>
        /// Taken from ApplicationContext.SignAppContext in the constructor.
        /// </summary>
        private ApplicationContext _appContext;

        #region 属性
        /// <summary>
        /// Backing field for Instance; it stays null until the first successful construction.
        /// </summary>
        private static MainViewModel _instance = null;

        /// <summary>
        /// 是否注册
        /// </summary>
        private NotifyData<bool> isRegister;
        /// <summary>
        /// 是否不注册
        /// </summary>
        private NotifyData<bool> nonRegister;
        /// <summary>
        /// 是否登录
        /// </summary>
        private NotifyData<bool> isLoginIn ;
        /// <summary>
        /// 是否非登录
        /// </summary>
        private NotifyData<bool> isLoginOut;
        /// <summary>
        /// 菜单文本(注册还是未注册)
        /// </summary>
        private string regMenuText;
        /// <summary>
        ///是否显示标题
        /// </summary>
        private Visibility isTitleVisibilty;
        /// <summary>
        ///是否显示拖拉图标
        /// </summary>
        private Visibility isShowDrayImage;

        /// <summary>
        /// Starts collapsed; ShowPCUpgrade raises a change only when the value actually differs.
        /// </summary>
        private Visibility _showPCUpgrade = Visibility.Collapsed;
        private static int _pcClickTimes = 0;

        private Visibility _showPCUpgradeIcon = Visibility.Collapsed;

        public List<GoodsInfo> PCGoodsInfos { get; set; }

        /// <summary>
        /// The equality check means that setting the same Visibility twice raises no
        /// PropertyChanged.
        /// </summary>
        public Visibility ShowPCUpgrade
        {
            get { return _showPCUpgrade; }
            set
            {
                if (_showPCUpgrade != value)
                {
                    _showPCUpgrade = value;
                    RaisePropertyChanged("ShowPCUpgrade");
                }
            }
        }

        public Visibility ShowPCUpgradeIcon
        {
            get { return _showPCUpgradeIcon; }
            set
            {
                if (_showPCUpgradeIcon != value)
                {
                    _showPCUpgradeIcon = value;
                    RaisePropertyChanged("ShowPCUpgradeIcon");
                }
            }
        }

        /// <summary>
        /// 加载图层遮挡
        /// </summary>
        private bool _isOcclusion = false;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsOcclusion
        {
            get { return this._isOcclusion; }
            set
            {
                this._isOcclusion = value;
                this.RaisePropertyChanged("IsOcclusion");
            }
        }

        private bool _isLoading;
        /// <summary>
        /// Returns early on an unchanged value, so bindings are notified only on real transitions.
        /// </summary>
        public bool IsLoading
        {
            get { return this._isLoading; }
            set
            {
                if (_isLoading == value) return;
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 切换页面方向
        /// </summary>
        private Direction _direction = Direction.Up;
        /// <summary>
        /// Switch assigns this before Content, so the direction is already current when the content
        /// change is raised.
        /// </summary>
        public Direction DirectionType
        {
            get { return _direction; }
            set
            {
                _direction = value;
                RaisePropertyChanged("DirectionType");
            }
        }

        /// <summary>
        /// Token of the page now shown. Switch skips a request for this same token, and both Switch
        /// and ShowICloudMainView overwrite it.
        /// </summary>
        public DevicePageToken PageToken;

        /// <summary>
        /// Last token that is a key of Levels. Switch uses it to pick the sibling list for sibling
        /// moves and as the key it writes into _records.
        /// </summary>
        public DevicePageToken OneToken;

        /// <summary>
        /// 右侧主视图容器
        /// </summary>
        private UserControl _userControl;
        /// <summary>
        /// Holds the right-hand view. Assigning the same reference does nothing.
        /// </summary>
        public UserControl Content
        {
            get { return _userControl; }
            set
            {
                if (_userControl == value) return;
                _userControl = value;
                RaisePropertyChanged("Content");
                // When standalone navigation is on, this writes the _mainView field directly
                // instead of calling the MainView setter, which would otherwise mirror the value
                // straight back into Content.
                if (iCloudPurchaseInitHelper.UseStandaloneNavigation()
                    && _mainView != value)
                {
                    _mainView = value;
                    RaisePropertyChanged("MainView");
                }
            }
        }

        /// <summary>
        /// 页面视图字典
        /// </summary>
        private Dictionary<DevicePageToken, UserControl> SwitchContents = new Dictionary<DevicePageToken, UserControl>();

        /// <summary>
        /// 导航层级字典
        /// </summary>
        public ConcurrentDictionary<DevicePageToken, List<DevicePageToken>> Levels = new ConcurrentDictionary<DevicePageToken, List<DevicePageToken>>()
        {
            [DevicePageToken.HomeView] = new List<DevicePageToken>(){ DevicePageToken.NewDataSelectView,DevicePageToken.iCloudFunctionSelectView,DevicePageToken.iCloudLoginView,DevicePageToken.iCloudBackupListView,DevicePageToken.iCloudBackupDownloadView},
            [DevicePageToken.BackupRestoreView] = new List<DevicePageToken>(),
            [DevicePageToken.BackupHomeView] = new List<DevicePageToken>() { DevicePageToken.NewDataSelectView,DevicePageToken.BackupHistoryView }
        };

        /// <summary>
        /// 所有层级的历史记录，用于拖动移动时回到正确的上一个视图
        /// </summary>
        private ConcurrentDictionary<DevicePageToken, DevicePageToken> _records = new ConcurrentDictionary<DevicePageToken, DevicePageToken>()
        {
            [DevicePageToken.HomeView] = DevicePageToken.HomeView,
            [DevicePageToken.BackupRestoreView] = DevicePageToken.BackupRestoreView,
            [DevicePageToken.BackupHomeView] = DevicePageToken.BackupHomeView
        };

        /// <summary>
        /// 顶部标题栏文本
        /// </summary>
        private NotifyData<string> titleString;

        /// <summary>
        /// Set from Components.AppConfig.Name in the constructor.
        /// </summary>
        private string _titleStrings;

        /// <summary>
        /// Unlike most properties here, the setter raises no PropertyChanged.
        /// </summary>
        public string TitleStrings
        {
            get { return _titleStrings; }
            set { _titleStrings = value; }
        }
        /// <summary>
        /// 设备状态
        /// </summary>
        private DeviceConnectedState _deviceState;

        /// <summary>
        /// 是否显示续费标题
        /// </summary>

        private string _renewalTime;
        public string RenewalTime
        {
            get { return _renewalTime; }
            set
            {
                _renewalTime = value;
                RaisePropertyChanged("RenewalTime");
            }
        }

        private bool _isShowRenewal = false;
        /// <summary>
        /// Raises PropertyChanged on every assignment, whether or not the value changed.
        /// </summary>
        public bool IsShowRenewal
        {
            get { return _isShowRenewal; }
            set
            {
                _isShowRenewal = value;
                this.RaisePropertyChanged("IsShowRenewal");
            }
        }


        /// <summary>
        /// 是否不是TSCN站点
        /// </summary>
        private NotifyData<bool> _NonTSCNSite = new NotifyData<bool>(false);

        /// <summary>
        /// 主界面切换时设置数据模板路径
        /// </summary>
        private string _dataTemplateStrKey;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even an identical string.
        /// </summary>
        public string DataTemplateStrKey
        {
            get { return _dataTemplateStrKey; }
            set
            {
                _dataTemplateStrKey = value;
                this.RaisePropertyChanged("DataTemplateStrKey");
            }
        }

        private object _mainView = null;
        /// <summary>
        /// Read by CloseApplication to decide which close rules apply.
        /// </summary>
        public object MainView
        {
            get { return _mainView; }
            set
            {
                if (_mainView == value) return;
                _mainView = value;
                RaisePropertyChanged("MainView");
                // When standalone navigation is on, the value is cast with 'as', so a
                // non-UserControl value leaves Content null.
                if (iCloudPurchaseInitHelper.UseStandaloneNavigation())
                {
                    var uc = value as UserControl;
                    if (_userControl != uc)
                    {
                        _userControl = uc;
                        RaisePropertyChanged("Content");
                    }
                }
            }
        }

        #endregion

        public bool IsFromiCloudHistory = false;
        #region DataRecoveryMOde
        /// <summary>
        /// Starts as FromiCloud. CloseApplication branches on it while a DataManageView is shown.
        /// </summary>
        private DataRecoveryMode _dataRecoveryMode = DataRecoveryMode.FromiCloud;
        public DataRecoveryMode DataRecoveryMode
        {
            get { return _dataRecoveryMode; }
            set
            {
                _dataRecoveryMode = value;
                RaisePropertyChanged("DataRecoveryMode");
            }
        }

        private bool _showDiscountIcon;
        /// <summary>
        /// Set from DiscountsHelper_ShowDiscountChangedEvent with the flag that the event carries.
        /// </summary>
        public bool ShowDiscountIcon
        {
            get => _showDiscountIcon;
            set
            {
                _showDiscountIcon = value;
                RaisePropertyChanged("ShowDiscountIcon");
            }
        }

        /// <summary>
        /// This flag and the four below all start true and are normally set together through
        /// EnableModuleSwitch.
        /// </summary>
        private bool _enableDataRecovery = true;
        public bool EnableDataRecovery
        {
            get { return _enableDataRecovery; }
            set
            {
                _enableDataRecovery = value;
                RaisePropertyChanged("EnableDataRecovery");
            }
        }

        private bool _enableSystemRepair = true;
        public bool EnableSystemRepair
        {
            get { return _enableSystemRepair; }
            set
            {
                _enableSystemRepair = value;
                RaisePropertyChanged("EnableSystemRepair");
            }
        }

        private bool _enableSocialApp = true;
        public bool EnableSocialApp
        {
            get { return _enableSocialApp; }
            set
            {
                _enableSocialApp = value;
                RaisePropertyChanged("EnableSocialApp");
            }
        }

        private bool _enableiPhoneData = true;
        public bool EnableiPhoneData
        {
            get { return _enableiPhoneData; }
            set
            {
                _enableiPhoneData = value;
                RaisePropertyChanged("EnableiPhoneData");
            }
        }

        private bool _enableFormatConvert = true;
        public bool EnableFormatConvert
        {
            get { return _enableFormatConvert; }
            set
            {
                _enableFormatConvert = value;
                RaisePropertyChanged("EnableFormatConvert");
            }
        }

        /// <summary>
        /// Five social-app option types. LanSer_LanguageChangedEvent refreshes the collection so
        /// that bindings re-read the items in the new language.
        /// </summary>
        private BindableCollection<BackupOptionType> _apps = new BindableCollection<BackupOptionType>
        {
            BackupOptionType.App_Wechat,
            BackupOptionType.App_WhatsApp,
            BackupOptionType.App_Line,
            BackupOptionType.App_Viber,

            BackupOptionType.App_Kik
        };
        public BindableCollection<BackupOptionType> Apps
        {
            get => _apps;
            set
            {
                _apps = value;
                RaisePropertyChanged("Apps");
            }
        }

        public BackupOptionType ScanAppType { get; set; }
        #endregion

        /// <summary>
        /// Cleared by Switch and ShowICloudMainView whenever either one actually changes the page.
        /// </summary>
        public bool IsOneSwitch { get; set; }
        /// <summary>
        /// 初始化ViewModel
        /// </summary>
        public MainViewModel()
        {
            // Defaults describe an unregistered, logged-out user, with a localized register menu
            // text.
            isRegister = new NotifyData<bool>(false);
            nonRegister = new NotifyData<bool>(true);
            isLoginIn = new NotifyData<bool>(false);
            isLoginOut = new NotifyData<bool>(true);
            regMenuText = Components.LanSer.GetString("menu_register");
            isShowDrayImage = Visibility.Collapsed;
            // Initial title value; TitleString exposes this NotifyData.
            titleString = new NotifyData<string>("ultdata");
            _titleStrings = Components.AppConfig.Name;
            ///检测是否登录，如果登录，将注册和登录设置可见性
            try
            {
                _appContext = ApplicationContext.SignAppContext;

                // For pay users, this swaps in new NotifyData objects that hold the same
                // unregistered and logged-out values. It then sets the fixed text "Register"
                // through RegMenuText, which raises a change.
                if (iCloudMethodAction.IsPayUser)
                {
                    this.IsRegister = new NotifyData<bool>(false);
                    this.NonRegister = new NotifyData<bool>(true);
                    this.IsLoginIn = new NotifyData<bool>(false);
                    this.IsLoginOut = new NotifyData<bool>(true);
                    this.RegMenuText = "Register";
                }

                // The subscription keeps this view model reachable from Components.LanSer for as
                // long as that event source lives.
                Components.LanSer.LanguageChangedEvent += LanSer_LanguageChangedEvent;
            }
            catch (Exception)
            {
                // The rethrow keeps the original stack trace. Because of it, a failure here
                // reaches Instance before _instance is assigned, and the next call to Instance
                // tries to construct again.
                throw;
            }
        }

        public override void OnActivate()
        {
            // Adds nothing beyond the base activation.
            base.OnActivate();
        }

        private void LanSer_LanguageChangedEvent(object sender, AppService.Component.LanguageChangedEventArgs e)
        {
            // Refreshing makes the bound Apps list re-render after the language changes.
            Apps.Refresh();
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        private RelayCommand _closeApplicationCommand;
        public RelayCommand CloseApplicationCommand
        {
            get
            {
                // Created once on first read and then reused.
                return _closeApplicationCommand ?? (_closeApplicationCommand = new RelayCommand(CloseApplication));
            }
        }

        /// <summary>
        /// 关闭应用程序
        /// </summary>
        private void CloseApplication(object para)
        {
            // Reported before any prompt, so every close attempt is counted even when the user
            // cancels.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Titlebar, GAction.Click_Close, "null");

            // Both flags are computed up front but decide the outcome only when the main view is
            // neither a DataManageView nor a Manager.DataSelectView.
            var isBackup = IMBackRestoreVM.Instance.IMTypes.Any(x => x.State == BackUpOrRestoreState.IsBackUp);
            var isRestore = IMBackRestoreVM.Instance.IMTypes.Any(x => x.State == BackUpOrRestoreState.IsRestore);
            // 关闭时 若当前从设备恢复界面到选择页面
            if (Instance.MainView is DataManageView)
            {
                // iTunes mode: while analysis is running, a yes answer stops the operation and
                // exits. After analysis, a yes answer deletes the "messges" database and exits. A
                // no answer leaves the app open in both cases.
                if (DataRecoveryMode == DataRecoveryMode.FromiTunes)
                {
                    if (!DataSelectVM.Instance.AnalysisFinished)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                            Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            // The running operation is stopped before Shutdown so that it is not
                            // cut off mid-step.
                            DataSelectVM.Instance.StopOperate();
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiTunes, GAction.ScaniTunesProgress, "ScanCloseSteup001");
                            Application.Current.Shutdown();
                        }
                    }
                    else if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("RecoverDevice_Analysis_CloseProgrammTips") + "\n" + Components.LanSer.GetString("RecoverDevice_Analysis_DataLostTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                           Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");
                        // The database is deleted before Shutdown, so a later run starts without
                        // the analysed messages.
                        SqliteDBHelper.Instance.DeleteDatabase("messges");
                        Application.Current.Shutdown();
                    }
                }
                else if (DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    // 包含备份与恢复阶段取消恢复提示“信息正在传输中，是否停止？”
                    if (!DataSelectVM.Instance.BackupFinished || !DataSelectVM.Instance.AnalysisFinished)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                            Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            DataSelectVM.Instance.StopOperate();
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.ScanDeviceProgress, "ScanCloseSteup");
                            Application.Current.Shutdown();
                        }
                    }
                    else if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("RecoverDevice_Analysis_CloseProgrammTips") + "\n" + Components.LanSer.GetString("RecoverDevice_Analysis_DataLostTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                           Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");
                        SqliteDBHelper.Instance.DeleteDatabase("messges");
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    // 包括扫描与下载过程取消下载提示“信息正在传输中，是否停止？"
                    if (!iCloudDataSelectVM.Instance.IsDownloadOrScanComplete && !iCloudListVM.Instance.IsScanLocalFile)
                    {
                        if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                            Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");

                            // DownLoadItem is the backup being fetched; it may be null when
                            // nothing is downloading.
                            iCloudBackModel model = iCloudListVM.Instance.DownLoadItem;

                            if (model != null)
                            {
                                if (Directory.Exists(model.BackupPath))
                                {
                                    // The folder delete is queued on the thread pool and not
                                    // awaited, so Shutdown is requested right after it is queued.
                                    Task.Run(() => DiskHelper.DeleteDirectory(model.BackupPath));
                                }

                                // The partial backup is removed from the list so it no longer
                                // appears as an entry.
                                iCloudListVM.Instance.Items.Remove(model);
                            }

                            Application.Current.Shutdown();
                        }
                    }
                    else if (iCloudListVM.Instance.IsScanLocalFile)
                    {
                        // A local scan creates no download folder, so this path exits without
                        // deleting anything.
                        if (!iCloudDataSelectVM.Instance.IsDownloadOrScanComplete)
                        {
                            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                                Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");
                                Application.Current.Shutdown();
                            }
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        // Same prompt and cleanup as the first iCloud path when the download or
                        // scan is incomplete; otherwise the app shuts down directly.
                        if (!iCloudDataSelectVM.Instance.IsDownloadOrScanComplete)
                        {
                            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                                Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");

                                iCloudBackModel model = iCloudListVM.Instance.DownLoadItem;

                                if (model != null)
                                {
                                    if (Directory.Exists(model.BackupPath))
                                    {
                                        Task.Run(() => DiskHelper.DeleteDirectory(model.BackupPath));
                                    }

                                    iCloudListVM.Instance.Items.Remove(model);
                                }

                                Application.Current.Shutdown();
                            }
                        }
                        else
                        {
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
            // 关闭时 若当前APP备份恢复列表界面到选择页面
            else if (Instance.MainView is Views.Manager.DataSelectView)
            {
                // The backup-and-restore list view closes at once; the isBackup and isRestore
                // checks below are not reached for it.
                Application.Current.Shutdown();
            }
            // 是否在备份
            else if (isBackup)
            {
                // 备份中关闭
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "BackupingCancelTip");
                // Two reports are sent before the prompt: a general backup situation and one
                // labelled with the selected app function.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_BackupingCancelTip");

                if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("btn_yes"),
                    Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) == TS.UI.Controls.MessageBoxResult.Yes)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Popup_Exit, GAction.Click_Exit, "null");

                    // The flag is set before StopBackUp, so code that reacts to the stop can
                    // already read it.
                    Common.IsBackupFailedByCloseApp = true;
                    Singleton<DeviceManager>.GetInstance().StopBackUp();
                    // 删除缓存文件

                    if (IMBackRestoreVM.Instance.SelectedItem != null)
                    {
                        // BackupPath is reset to the folder where this backup began before the
                        // incomplete backup is deleted.
                        IMBackRestoreVM.Instance.SelectedItem.CurrentBackModel.BackupPath = IMBackRestoreVM.Instance.SelectedItem.BeginBackFoleder;
                        IMBackRestoreVM.Instance.SelectedItem.DeleteUnCompleteBackup();
                    }

                    Application.Current.Shutdown();
                }
            }
            // 是否在恢复
            else if (isRestore)
            {
                // During a restore the app only shows a warning and never shuts down, so the
                // restore keeps running.
                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("SocialApp_RestoreStopRiskTip"), string.Empty, Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, App.Current.MainWindow);
            }
            else
            {
                // No running job and no special view, so the app exits without asking.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// iCloud功能界面中点开的导航都只存在一级
        /// </summary>
        public void Switch(DevicePageToken token)
        {
            // Set before every early return, so it changes even when the page itself does not.
            iCloudMethodAction.CurrentPageToken = token;
            // iCloud pages skip the same-page check, the cache, the direction logic and _records.
            if (IsICloudMainViewToken(token))
            {
                ShowICloudMainView(token);
                return;
            }
            if (PageToken == token) return;
            var content = GetValue(token);
            // Tokens with no case in GetValue return null, and then nothing about the page
            // changes.
            if (content == null) return;
            IsOneSwitch = false;
            Logger?.Info($"Switch Page token:{token}");

            // 用主页作为参照物。
            if (Levels.ContainsKey(PageToken) && !Levels.ContainsKey(token))
                DirectionType = Direction.Right;
            else if (!Levels.ContainsKey(PageToken) && Levels.ContainsKey(token))
                DirectionType = Direction.Left;
            // 使用同级进行切换
            else
            {
                // If OneToken is not a Levels key, DirectionType keeps its previous value.
                if (Levels.TryGetValue(OneToken, out List<DevicePageToken> array))
                {
                    // Under BackupHomeView, going from BackupHistoryView (index 1) to
                    // NewDataSelectView (index 0) gives 1 > 0, so the slide is Left. The reverse
                    // move slides Right. A token missing from the list counts as index -1.
                    DirectionType = array.IndexOf(PageToken) > array.IndexOf(token) ? Direction.Left : Direction.Right;
                }
            }


            // OneToken is updated before the _records write, so a top-level page records itself as
            // its own last page.
            if (Levels.ContainsKey(token))
                OneToken = token;
            PageToken = token;
            Content = content;

            _records[OneToken] = token;
        }

        /// <summary>
        /// Builds a new view on every call rather than using SwitchContents. It leaves
        /// DirectionType, OneToken and _records unchanged. An unlisted token returns after updating
        /// only CurrentPageToken.
        /// </summary>
        public void ShowICloudMainView(DevicePageToken token)
        {
            iCloudMethodAction.CurrentPageToken = token;
            UserControl content = null;
            switch (token)
            {
                case DevicePageToken.iCloudFunctionSelectView:
                    content = new iCloudFunctionSelectView(); break;
                case DevicePageToken.iCloudLoginView:
                    content = new iCloudLoginView(); break;
                case DevicePageToken.iCloudBackupListView:
                    content = new iCloudBackupListView(); break;
                case DevicePageToken.iCloudBackupDownloadView:
                    content = new iCloudBackupDownloadView(); break;
                case DevicePageToken.iCloudScanView:
                    content = new iCloudScanView(); break;
            }

            if (content == null) return;

            // Unlike Switch, this does not check for an equal PageToken, so showing the same
            // iCloud page again replaces its view.
            IsOneSwitch = false;
            PageToken = token;
            Content = content;
            // With standalone navigation the Content setter has already mirrored the value, so
            // this setter returns early; without it, this assignment is what updates MainView.
            MainView = content;
            Logger?.Info($"ShowICloudMainView token:{token}");
        }

        private bool IsICloudMainViewToken(DevicePageToken token)
        {
            return token == DevicePageToken.iCloudFunctionSelectView
            || token == DevicePageToken.iCloudLoginView
            || token == DevicePageToken.iCloudBackupListView
            || token == DevicePageToken.iCloudBackupDownloadView
            || token == DevicePageToken.iCloudScanView;
        }

        /// <summary>
        /// 切换页面前事先模板
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public UserControl GetValue(DevicePageToken token)
        {
            UserControl content;
            // The cache hit comes first, so Add below never meets a key that is already present.
            if (SwitchContents.TryGetValue(token, out content))
                return content;

            switch (token)
            {
                #region 备份与恢复

                case DevicePageToken.BackupRestoreView:
                    SwitchContents.Add(token, new BackupRestoreView() { DataContext = IMBackRestoreVM.Instance }); break;

                #endregion 备份与恢复

                #region 恢复数据

                case DevicePageToken.NewDataSelectView:
                    SwitchContents.Add(token, new NewDataSelectView() { DataContext = DataSelectVM.Instance }); break;

                #endregion 恢复数据

                #region 从iCloud恢复

                case DevicePageToken.iCloudFunctionSelectView:
                    SwitchContents.Add(token, new iCloudFunctionSelectView()); break;
                case DevicePageToken.iCloudLoginView:
                    SwitchContents.Add(token, new iCloudLoginView()); break;
                case DevicePageToken.iCloudBackupListView:
                    SwitchContents.Add(token, new iCloudBackupListView()); break;
                case DevicePageToken.iCloudBackupDownloadView:
                    SwitchContents.Add(token, new iCloudBackupDownloadView()); break;

                #endregion 从iCloud恢复

                #region 备份默认

                case DevicePageToken.BackupHomeView:
                    SwitchContents.Add(token, new BackupHomeView()); break;
                case DevicePageToken.BackupHistoryView:
                    SwitchContents.Add(token, new BackupHistoryView()); break;

                    #endregion 备份默认
            }

            // The second lookup returns the view just added, or null when the switch had no case
            // for the token.
            SwitchContents.TryGetValue(token, out content);
            return content;
        }

        /// <summary>
        /// 最小事件
        /// </summary>
        public RelayCommand<Window> MinCmd
        {
            get
            {
                // A new command is built on every read; it minimizes the window passed as the
                // command parameter.
                return new RelayCommand<Window>(p => p.WindowState = WindowState.Minimized);
            }
        }

        /// <summary>
        /// 降级执行
        /// </summary>
        internal void ReStart()
        {
        }

        /// <summary>
        /// 关闭提示窗
        /// </summary>
        private void CloseMsgDialog()
        {
            // Each dialog is closed and its field cleared, so a second call finds nothing and does
            // nothing.
            if (_okMsgDialog != null)
            {
                _okMsgDialog.Close();
                _okMsgDialog = null;
            }
            if (_yesnoMsgDialog != null)
            {
                _yesnoMsgDialog.Close();
                _yesnoMsgDialog = null;
            }
        }

        private void DiscountsHelper_ShowDiscountChangedEvent(object sender, bool e)
        {
            // Forwards the event's flag so that the discount icon binding updates.
            this.ShowDiscountIcon = e;
        }

        /// <summary>
        /// 设置当前页面状态
        /// </summary>
        /// <param name="state"></param>
        public void SetViewState(DeviceConnectedState state)
        {
            // Marshals onto the UI thread because DeviceState raises PropertyChanged for bound
            // controls. The value is written through Instance rather than this object. A state not
            // listed in the switch leaves DeviceState unchanged.
            Execute.OnUIThread(() =>
            {
                switch (state)
                {
                    case DeviceConnectedState.Disconnect:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.Disconnect;
                        break;
                    case DeviceConnectedState.NotTrust:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.NotTrust;
                        break;
                    case DeviceConnectedState.Recovery:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.Recovery;
                        break;
                    case DeviceConnectedState.Locked:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.Locked;
                        break;
                    case DeviceConnectedState.Normal:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.Normal;
                        break;
                    case DeviceConnectedState.DFU:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.DFU;
                        break;
                    case DeviceConnectedState.Connecting:
                        MainViewModel.Instance.DeviceState = DeviceConnectedState.Connecting;
                        break;
                }
            });
        }

        /// <summary>
        /// 设置四个功能模式是否可用
        /// </summary>
        /// <param name="dataRecovery"></param>
        /// <param name="systemRepair"></param>
        /// <param name="socialApp"></param>
        /// <param name="iphoneData"></param>
        /// <param name="formatConvert"></param>
        public void EnableModuleSwitch(bool dataRecovery, bool systemRepair, bool socialApp, bool iphoneData, bool formatConvert)
        {
            // Each setter raises its own PropertyChanged, so five notifications fire even when
            // nothing changes.
            EnableDataRecovery = dataRecovery;
            EnableSystemRepair = systemRepair;
            EnableSocialApp = socialApp;
            EnableiPhoneData = iphoneData;
            EnableFormatConvert = formatConvert;
        }

        private RelayCommand _JumpLink_UnlockAppleID_Command;
        /// <summary>
        /// Created on first read and then cached.
        /// </summary>
        public RelayCommand JumpLink_UnlockAppleID_Command =>
            _JumpLink_UnlockAppleID_Command ??
            (_JumpLink_UnlockAppleID_Command = new RelayCommand(Jump_UnlockerAppleIDWeb));

        private void Jump_UnlockerAppleIDWeb(object para)
        {
            // Opens the product link of type SyncIcloud_UnLockAccount, tagged "UnLockAccount".
            new TSCommon.AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.SyncIcloud_UnLockAccount, "UnLockAccount");
        }

        private RelayCommand _JumpLink_ForgetApplePassword_Command;
        public RelayCommand JumpLink_ForgetApplePassword_Command =>
            _JumpLink_ForgetApplePassword_Command ??
            (_JumpLink_ForgetApplePassword_Command = new RelayCommand(ForgetPasswordOpenWeb));

        private void ForgetPasswordOpenWeb(object para)
        {
            // The click is reported before the support page opens.
            iCloudMethodAction.NotifyGa("iCloudV1_AppleIDLog", "Click_Forgot_ID", iCloudMethodAction.ResolveFuncName(true), null);
            iCloudMethodAction.AppleSupport();
        }

        public static MainViewModel Instance
        {
            get
            {
                // Double-checked locking: the outer check avoids the lock once the object exists,
                // and the inner check stops two threads that both saw null from creating two
                // objects.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                            _instance = new MainViewModel();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// These setters raise no PropertyChanged, so replacing a NotifyData object is not
        /// announced; the constructor relies on this for pay users.
        /// </summary>
        public NotifyData<bool> IsRegister { get => isRegister; set => isRegister = value; }
        public NotifyData<bool> NonRegister { get => nonRegister; set => nonRegister = value; }
        public NotifyData<bool> IsLoginIn { get => isLoginIn; set => isLoginIn = value; }
        public NotifyData<bool> IsLoginOut { get => isLoginOut; set => isLoginOut = value; }
        /// <summary>
        /// Unlike the NotifyData properties above, this setter raises PropertyChanged.
        /// </summary>
        public string RegMenuText
        {
            get
            {
                return regMenuText;
            }
            set
            {
                regMenuText = value;
                RaisePropertyChanged("RegMenuText");
            }
        }

        public Visibility IsTitleVisibilty
        {
            get
            {
                return this.isTitleVisibilty;
            }
            set
            {
                this.isTitleVisibilty = value;
                RaisePropertyChanged("IsTitleVisibilty");
            }
        }
        public Visibility IsShowDrayImage
        {
            get
            {
                return this.isShowDrayImage;
            }
            set
            {
                this.isShowDrayImage = value;
                RaisePropertyChanged("IsShowDrayImage");
            }
        }
        public NotifyData<string> TitleString { get => titleString; set => titleString = value; }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the same state is written again.
        /// </summary>
        public DeviceConnectedState DeviceState
        {
            get => _deviceState;
            set
            {
                _deviceState = value;
                RaisePropertyChanged("DeviceState");
            }
        }

        /// <summary>
        /// Plain accessors for the field that starts false; replacing the object raises no
        /// notification.
        /// </summary>
        public NotifyData<bool> NonTSCNSite { get => _NonTSCNSite; set => _NonTSCNSite = value; }

        private static readonly object _downloadITunesLock = new object();
    }
}
