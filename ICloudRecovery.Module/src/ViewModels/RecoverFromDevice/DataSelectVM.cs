/*
 * Backs the page where the user picks which kinds of data to recover, such as built-in types and
 * third-party app data, from a device, an iTunes backup, a backup or an iCloud backup. It is a
 * lazily created singleton, and Init runs once on the new instance. The page's commands pick
 * navigation and setup by reading shared state: ICloudBackupSelectionState.IsActive and
 * MainViewModel.Instance's DataRecoveryMode, IsOneSwitch and ScanAppType. LoadAndInit fills the
 * bindable fields (device name, selection groups, button visibility) and then raises change
 * notices for the computed header and button texts. Those texts have no backing field of their
 * own. The class is also declared to handle the iTunes backup decrypt begin, end, progress and
 * error messages, and it keeps many per-type counters and flags.
 */
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Service;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using ICloudRecovery.Themes.Controls;
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using NReco.VideoInfo;
using ServiceStack.Common;
using ServiceStack.Text;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using TS.Base;
using TS.Common;
using UltDataLibs;
using UltDataLibs.DataAnalysis;
using DeviceProcessor.iCloud;
using System.Management;
using TS.UI.Presentations;
using TS.UI;
using System.Reflection.Emit;
using TS.Document;
using TS.UI.Controls;
using System.Windows.Markup;
using static UltDataLibs.DataAnalysis.BackupFileAnalysisHelper;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Printing;
using Svg;
using System.Windows.Controls;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor
                              , IHandle<iTunesBackupDecryptBeginMessage>
                              , IHandle<iTunesBackupDecryptEndMessage>
                              , IHandle<iTunesBackupDecryptProgressMessage>
                              , IHandle<iTunesBackupDecryptErrorMessage>
    {
        #region 动态加载 means smart load predict data

        protected AppService.Component.ILanguageService LanService;
        /// <summary>
        /// These dialog references start as null.
        /// </summary>
        ShowInputPwdDialog inputPwdDialog = null;

        RemoveDeviceBackupPwd removeDeviceBackupPwdDialog = null;

        OkMessageDialogCustom _okMessageDialogCustom = null;

        #region Backup

        /// <summary>
        /// Starts at -1, which is outside the 1 to 3 values the summary lists, so no backup
        /// solution counts as chosen until one is set.
        /// </summary>
        private int _backupSolution = -1;
        /// <summary>
        /// 备份方案，为了区分展示界面,1-主进程备份 2-备份独立进程备份 3-备份独立进程备份工具箱dll
        /// </summary>
        public int BackupSolution
        {
            get { return _backupSolution; }
            set
            {
                // The change notice is raised on every set, even when the value is the same, so
                // bound views refresh each time.
                _backupSolution = value;
                RaisePropertyChanged("BackupSolution");
            }
        }

        #endregion Backup

        /// <summary>
        /// Backing field for the singleton. It is null until Instance is first read.
        /// </summary>
        private static DataSelectVM _instance = null;

        public static DataSelectVM Instance
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists. The inner check
                // stops a second thread that also passed the outer check from building another
                // instance.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new DataSelectVM();
                            // Init runs once, directly after the private constructor, while the
                            // lock is still held.
                            _instance.Init();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Holds no list until one is assigned.
        /// </summary>
        List<NetworkFileInfo> _allNetworkFiles;

        public DateTime startTime;
        private DateTime endTime;
        public DateTime stratInsTime;

        private DateTime _startBackupTime;
        private DateTime _endAnalysisTime;

        private string _errorCode;

        //备份视频，照片，音频数量
        private int _insImageNum = 0;
        private int _insVideoNum = 0;
        private int _insAudioNum = 0;

        private string _deviceName;

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }

        private double _analysisPercent;

        public double AnalysisPercent
        {
            get { return _analysisPercent; }
            set
            {
                _analysisPercent = value;
                RaisePropertyChanged("AnalysisPercent");
            }
        }

        /// <summary>
        /// The two Visibility fields start at the enum's default value until something sets them.
        /// </summary>
        private Visibility _analysisVisibility;

        public Visibility AnalysisVisibility
        {
            get { return _analysisVisibility; }
            set
            {
                _analysisVisibility = value;
                RaisePropertyChanged("AnalysisVisibility");
            }
        }

        private Visibility _buttonVisibility;

        public Visibility ButtonVisibility
        {
            get { return _buttonVisibility; }
            set
            {
                _buttonVisibility = value;
                RaisePropertyChanged("ButtonVisibility");
            }
        }

        private bool _canExportVoiceMemo = true;
        public bool CanExportVoiceMemo
        {
            get
            {
                return _canExportVoiceMemo;
            }

            // Unlike the properties around it, this setter raises no PropertyChanged, so a binding
            // that has already read the value will not see later changes.
            set
            {
                _canExportVoiceMemo = value;
            }
        }
        private bool _enableScanBtn = true;
        public bool EnableScanBtn
        {
            get { return _enableScanBtn; }
            set
            {
                // The value is stored and then announced, so a bound scan button's enabled state
                // follows it.
                _enableScanBtn = value;
                RaisePropertyChanged("EnableScanBtn");
            }
        }
        private Visibility _backBtnVisible;

        public Visibility BackBtnVisible
        {
            get
            {
                return _backBtnVisible;
            }
            set
            {
                _backBtnVisible = value;
                RaisePropertyChanged("BackBtnVisible");
            }
        }

        /// <summary>
        /// Starts true, so before any analysis has been run the page treats analysis as finished.
        /// The same holds for the two flags below.
        /// </summary>
        private bool _analysisFinished = true;
        public bool AnalysisFinished
        {
            get { return _analysisFinished; }
            set
            {
                _analysisFinished = value;
                RaisePropertyChanged("AnalysisFinished");
            }
        }

        private bool _analysisFinished_Dll = true;
        public bool AnalysisFinished_Dll
        {
            get { return _analysisFinished_Dll; }
            set
            {
                _analysisFinished_Dll = value;
                RaisePropertyChanged("AnalysisFinished_Dll");
            }
        }

        private bool _backupFinished = true;

        public bool BackupFinished
        {
            get { return _backupFinished; }
            set
            {
                _backupFinished = value;
                RaisePropertyChanged("BackupFinished");
            }
        }

        /// <summary>
        /// Every group selection state starts as UnSelect. LoadAndInit sets the third-party group
        /// to PartSelect when a single app type is preselected.
        /// </summary>
        private DataSelectedType _videoPhotoSelectType = DataSelectedType.UnSelect;

        public DataSelectedType VideoPhotoSelectType
        {
            get { return _videoPhotoSelectType; }
            set
            {
                _videoPhotoSelectType = value;
                RaisePropertyChanged("VideoPhotoSelectType");
            }
        }

        private DataSelectedType _smsCallHistorySelectType = DataSelectedType.UnSelect;

        public DataSelectedType SmsCallHistorySelectType
        {
            get { return _smsCallHistorySelectType; }
            set
            {
                _smsCallHistorySelectType = value;
                RaisePropertyChanged("SmsCallHistorySelectType");
            }
        }

        private DataSelectedType _memOtherSelectType = DataSelectedType.UnSelect;

        public DataSelectedType MemOtherSelectType
        {
            get { return _memOtherSelectType; }
            set
            {
                _memOtherSelectType = value;
                RaisePropertyChanged("MemOtherSelectType");
            }
        }

        private DataSelectedType _thirdPartAppSelectType = DataSelectedType.UnSelect;

        public DataSelectedType ThirdPartAppSelectType
        {
            get { return _thirdPartAppSelectType; }
            set
            {
                _thirdPartAppSelectType = value;
                RaisePropertyChanged("ThirdPartAppSelectType");
            }
        }

        /// <summary>
        /// Starts null. SendselectGA and LanguageChangedEventHandler check for null, but
        /// LoadAndInit iterates this and ThreePartDataTypeItems directly. It therefore relies on
        /// both being set before the page's loaded command runs.
        /// </summary>
        private BindableCollection<DataModel> _dataTypeItems = null;

        public BindableCollection<DataModel> DataTypeItems
        {
            get { return _dataTypeItems; }
            set
            {
                _dataTypeItems = value;
                RaisePropertyChanged("DataTypeItems");
            }
        }

        /// <summary>
        /// Holds the third-party app entries. LoadAndInit matches these by DataType against
        /// MainViewModel.Instance.ScanAppType.
        /// </summary>
        private BindableCollection<DataModel> _threePartDataTypeItems = null;
        public BindableCollection<DataModel> ThreePartDataTypeItems
        {
            get { return _threePartDataTypeItems; }
            set
            {
                _threePartDataTypeItems = value;
                RaisePropertyChanged("ThreePartDataTypeItems");
            }
        }

        private List<EnumScanType> _scanDataTypeIOS13 = null;

        /// <summary>
        /// IOS13以上支持扫描的类型列表（用于分析Manifest.db，以及Media目录）
        /// </summary>
        public List<EnumScanType> ScanDataTypeIOS13
        {
            get { return _scanDataTypeIOS13; }
            set
            {
                _scanDataTypeIOS13 = value;
                RaisePropertyChanged("ScanDataTypeIOS13");
            }
        }

        private List<EnumScanType> _scanDataTypeOthers = null;

        /// <summary>
        /// IOS13以下支持扫描的类型列表（用于分析底层文件） m_bover12
        /// </summary>
        public List<EnumScanType> ScanDataTypeOthers
        {
            get { return _scanDataTypeOthers; }
            set
            {
                _scanDataTypeOthers = value;
                RaisePropertyChanged("ScanDataTypeOthers");
            }

        }

        private uint m_iSecondDataType { get; set; }

        /// <summary>
        /// These public auto-properties are plain flags and values with no change notification, so
        /// views cannot bind to their updates.
        /// </summary>
        public bool m_bStopped { get; set; }
        private string m_strPwd { get; set; }
        private DateTime m_dtDeviceStartScan { get; set; }
        public bool m_bHaveExportPhoto { get; set; }
        public bool m_bHaveExportVoiceMemo { get; set; }
        public bool m_bHaveExportTvVideos { get; set; }
        public bool m_bHaveExportMusic { get; set; }
        public string TvVideoPath { get; set; }
        public bool m_bOverIOS13 { get; set; }
        public int m_iAnalysisError { get; set; }
        public bool m_bPCSpaceNotEnough { get; set; }
        public bool m_bStopExport { get; set; }
        /// <summary>
        /// 是否正在导出数据
        /// </summary>
        public bool m_bIsExporting { get; set; }

        private string titleString = string.Empty;

        public string TitleString
        {
            get { return titleString; }
            set
            {
                titleString = value;

                RaisePropertyChanged("TitleString");
            }
        }

        /// <summary>
        /// Computed from shared static selection state and not backed by a field, so no notice
        /// fires when it changes. LoadAndInit raises "IsICloudBackupFlow" by hand.
        /// </summary>
        public bool IsICloudBackupFlow
        {
            get { return ICloudBackupSelectionState.IsActive; }
        }

        public string ICloudBackupHeaderText
        {
            get { return ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_icloud_backup_data_recovery"); }
        }

        public string FromiTunesHeaderText
        {
            // In the iCloud backup flow this shows the iCloud backup header. Otherwise it shows
            // the iTunes recovery title.
            get { return IsICloudBackupFlow ? ICloudBackupHeaderText : ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_ITunes_recovery_Titles"); }
        }

        public string CurrentBackupPrefixText
        {
            // Each text is looked up again on every read, so raising its name after a language
            // switch is enough to refresh the bound label.
            get { return ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_text1036_current_backup"); }
        }

        public string PreviousButtonText
        {
            get { return ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_text1036_btn_previous"); }
        }

        public string PrimaryActionButtonText
        {
            // The main button reads as a download action in the iCloud backup flow and as a scan
            // action otherwise.
            get { return IsICloudBackupFlow ? ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_download") : ICloudLanguageKeyHelper.GetString(Components.LanSer, "ICR_Scan_New"); }
        }
        public uint m_uiDeviceTypes { get; set; }
        public uint m_uiiTunesTypes { get; set; }
        public string FinalBackupPath { get; set; }

        private double m_dbStageMaxProgressValue
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with all 32 bits set.
        /// </summary>
        uint _iCloudBackupSelectedTypes = uint.MaxValue;

        /// <summary>
        /// 记录 iCloudBackup 进入页面的数据量
        /// </summary>
        public List<BackupOptionType> _selectTypes = new List<BackupOptionType>();

        public object ObjSender
        {
            get { return objSender; }
            set { objSender = value; }
        }

        #region Commands

        private RelayCommand _backToHomeCommand;

        /// <summary>
        /// The command is built on first read and then reused. The other lazily built commands
        /// below follow the same pattern.
        /// </summary>
        public RelayCommand BackToHomeCommand
        {
            get
            {
                if (_backToHomeCommand == null)
                {
                    _backToHomeCommand = new RelayCommand(BackToHome);
                }
                return _backToHomeCommand;
            }
        }

        /// <summary>
        /// Maps a recovery mode to the page that Back should return to. Only Backup is seeded, so
        /// BackBtnClick finds no entry for any other mode unless something adds one.
        /// </summary>
        private ConcurrentDictionary<DataRecoveryMode, DevicePageToken> _backViews = new ConcurrentDictionary<DataRecoveryMode, DevicePageToken>()
        {
            [DataRecoveryMode.Backup] = DevicePageToken.BackupHomeView
        };

        /// <summary>
        /// Outside the iCloud backup flow this only navigates to the iCloud function select view.
        /// Inside that flow the user must confirm first, and the selection state is cleared and the
        /// pipe disposed before navigating.
        /// </summary>
        private void BackToHome(object para)
        {
            if (IsICloudBackupFlow)
            {
                // Any result other than Yes, including closing the dialog, leaves the page and all
                // state untouched.
                if (Themes.Controls.YesNoMessageDialogCustom.ShowMessage("返回后将退出当前 Apple ID 登录，是否继续？", string.Empty, Components.LanSer.GetString("ICR_btn_yes"), Components.LanSer.GetString("ICR_btn_no"), MessageBoxImage.Question, App.Current.MainWindow) != TS.UI.Controls.MessageBoxResult.Yes)
                {
                    return;
                }

                // The selection state is cleared before the pipe is disposed and the view is
                // switched. By the time the function select view appears, IsICloudBackupFlow
                // already reads false.
                ICloudBackupSelectionState.Clear(false);
                NamedPipeiCloudBackup.Instance.Dispose();
                MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
                return;
            }

            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
        }

        private RelayCommand _backCommand;

        public RelayCommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new RelayCommand(BackBtnClick);
                }
                return _backCommand;
            }
        }

        /// <summary>
        /// Resolves the target in order. The iCloud backup flow goes to the backup list. A mode
        /// found in _backViews goes to its page, for example Backup goes to BackupHomeView. Any
        /// other mode, such as FromiTunes, falls through and sets MainView to CommonVar.MainView.
        /// </summary>
        private void BackBtnClick(object para)
        {
            if (IsICloudBackupFlow)
            {
                MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudBackupListView);
                return;
            }

            if (_backViews.TryGetValue(MainViewModel.Instance.DataRecoveryMode, out DevicePageToken contentView))
            {
                MainViewModel.Instance.Switch(contentView);
                return;
            }

            MainViewModel.Instance.MainView = CommonVar.MainView;
        }

        private RelayCommand _loadedCommand;

        public RelayCommand LoadedCommand
        {
            get
            {
                if (_loadedCommand == null)
                {
                    _loadedCommand = new RelayCommand(LoadAndInit);
                }
                return _loadedCommand;
            }
        }

        /// <summary>
        /// Runs when the page loads. RestoreCtrl always runs first, and the iCloud backup flow
        /// returns early after its own setup. For other flows, selection is set up only when
        /// IsOneSwitch is false, then the device name and Back visibility are set from the recovery
        /// mode. Both paths end by raising the computed text properties, because those have no
        /// setters to notify.
        /// </summary>
        private void LoadAndInit(object para)
        {
            RestoreCtrl();

            if (IsICloudBackupFlow)
            {
                ApplyICloudBackupSelectedTypes();
                // If no backup is selected, DeviceName becomes an empty string rather than null.
                DeviceName = ICloudBackupSelectionState.SelectedBackup?.DeviceName ?? string.Empty;
                BackBtnVisible = Visibility.Visible;
                // The name shared with DataRecoverVM has invalid characters replaced with "_". The
                // DeviceName shown on the page is left unchanged.
                DataRecoverVM.Instance.strDeviceName = ICR_FilePathHelper.ReplaceInvalidChars(DeviceName, "_");
                RaisePropertyChanged("IsICloudBackupFlow");
                RaisePropertyChanged("FromiTunesHeaderText");
                RaisePropertyChanged("CurrentBackupPrefixText");
                RaisePropertyChanged("PreviousButtonText");
                RaisePropertyChanged("PrimaryActionButtonText");
                return;
            }

            if (!MainViewModel.Instance.IsOneSwitch)
            {
                // With ScanAppType All, the current type selection is read back through
                // ReadCurTypes. Any other value clears every item in both collections and then
                // selects only the matching third-party entry.
                if (BackupOptionType.All == MainViewModel.Instance.ScanAppType)
                {
                    ReadCurTypes();
                }
                else
                {
                    foreach (var item in DataTypeItems)
                    {
                        item.IsSelected = false;
                    }
                    foreach (var item in ThreePartDataTypeItems)
                    {
                        item.IsSelected = false;
                    }
                    // Example: if ScanAppType matches a third-party item's DataType, only that
                    // item ends up selected and flagged. If no item matches, model is null and
                    // nothing is selected, yet the group is still marked PartSelect below.
                    DataModel model = ThreePartDataTypeItems.FirstOrDefault(x => x.DataType == MainViewModel.Instance.ScanAppType);
                    if (model != null)
                    {
                        model.IsSelected = true;
                        //3月24号逻辑更改，这个ISNewAppFlag标志的用意是为了判断导出的时候，app中的附件打包放在用户自己选择的目录下
                        model.IsNewAppFlag = true;
                    }

                    DataSelectTypeFilt();
                    // Set after DataSelectTypeFilt, so this value is what the group holds when the
                    // method returns.
                    ThirdPartAppSelectType = DataSelectedType.PartSelect;
                }
            }

            // Reset on every non-iCloud load.
            ReceiveDecryptEnd = false;

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice || MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.Backup)
            {
                // The Back button is hidden for device and backup modes and shown for iTunes and
                // every other mode.
                BackBtnVisible = Visibility.Hidden;
                DeviceName = DeviceManager.GetInstance().GetCurDeviceModel(3);
                string deviceIOS = DeviceManager.GetInstance().GetCurDeviceModel(1);
                // If the device manager returns null, the shared name falls back to "iOS".
                // Otherwise it is passed through the same invalid-character replacement as in the
                // iCloud path.
                DataRecoverVM.Instance.strDeviceName = deviceIOS == null ? "iOS" : ICR_FilePathHelper.ReplaceInvalidChars(deviceIOS, "_");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                // In iTunes mode the name goes the other way: it is read from DataRecoverVM
                // instead of written to it.
                DeviceName = DataRecoverVM.Instance.strDeviceName;
                BackBtnVisible = Visibility.Visible;
            }
            else
            {
                DeviceName = string.Empty;
                BackBtnVisible = Visibility.Visible;
            }
            RaisePropertyChanged("IsICloudBackupFlow");
            RaisePropertyChanged("FromiTunesHeaderText");
            RaisePropertyChanged("CurrentBackupPrefixText");
            RaisePropertyChanged("PreviousButtonText");
            RaisePropertyChanged("PrimaryActionButtonText");
        }

        private RelayCommand titleTextInitCommand;

        public RelayCommand TitleTextInitCommand
        {
            get
            {
                if (titleTextInitCommand == null)
                {
                    titleTextInitCommand = new RelayCommand(InitTitle);
                }
                return titleTextInitCommand;
            }
        }

        /// <summary>
        /// Only FromDevice and FromiTunes set a title, and both use the same key. In any other mode
        /// TitleString keeps its previous value. FromDevice also fills DeviceName, but only if it
        /// is still empty.
        /// </summary>
        private void InitTitle(object para)
        {
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                if (string.IsNullOrEmpty(DeviceName))
                {
                    DeviceName = DeviceManager.GetInstance().GetCurDeviceModel(3);
                }
                TitleString = Components.LanSer.GetString("ICR_RecoveriTunes_Select_DataType");
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                TitleString = Components.LanSer.GetString("ICR_RecoveriTunes_Select_DataType");
            }
        }

        /// <summary>
        /// InitTitle runs on the calling thread. Type names are refreshed on the UI thread because
        /// the items are bound to the view. An item whose SwitchType has no case keeps the name it
        /// already had.
        /// </summary>
        public void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            InitTitle(this);

            Execute.OnUIThread(() =>
            {
                // Each collection is checked for null, so a language change before the type lists
                // exist does nothing beyond the title.
                if (DataTypeItems != null)
                {
                    foreach (var item in DataTypeItems)
                    {
                        switch (item.SwitchType)
                        {
                            case DataManageType.Photos:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Photo");
                                break;
                            case DataManageType.PhotoVideo:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_PhotoVideo");
                                break;

                            case DataManageType.Videos:
                                item.TypeName = Components.LanSer.GetString("ICR_TvVideo");
                                break;
                            case DataManageType.Music:
                                item.TypeName = Components.LanSer.GetString("ICR_MusicAudio");
                                break;
                            case DataManageType.Contacts:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Contacts");
                                break;

                            case DataManageType.Messages:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Messages");
                                break;
                            case DataManageType.CallHistory:
                                // The resource keys are passed exactly as written, so they must
                                // match the language resources character for character.
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_CallHiICR_story");
                                break;
                            case DataManageType.Voicemails:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Voicemail");
                                break;
                            case DataManageType.VoiceMemos:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_VoiceMemos");
                                break;
                            case DataManageType.Notes:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Notes");
                                break;
                            case DataManageType.Reminders:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Reminders");
                                break;
                            case DataManageType.Calendars:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Calendar");
                                break;
                            case DataManageType.SafariHistory:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariHiICR_story");
                                break;
                            case DataManageType.Bookmarks:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_SafariBookmarks");
                                break;
                            case DataManageType.FaceTime:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_FaceTime");
                                break;
                            case DataManageType.Calculator:
                                item.TypeName = Components.LanSer.GetString("ICR_Calculator");
                                break;
                            case DataManageType.CalculatorMathNotes:
                                item.TypeName = Components.LanSer.GetString("ICR_CalculatorMathNotes");
                                break;
                            case DataManageType.CalculatorAttachement:
                                item.TypeName = Components.LanSer.GetString("CalculatorAttachement");
                                break;
                            case DataManageType.CallRecording:
                                item.TypeName = Components.LanSer.GetString("ICR_CallRecording");
                                break;
                            case DataManageType.CallRecordingAttachment:
                                item.TypeName = Components.LanSer.GetString("ICR_CallRecordingAttachment");
                                break;
                        }
                    }
                }

                if (ThreePartDataTypeItems != null)
                {
                    foreach (var item in ThreePartDataTypeItems)
                    {
                        // Only the app entries listed here are renamed. Any other third-party
                        // entry keeps its current text.
                        switch (item.SwitchType)
                        {
                            case DataManageType.AppPhotos:
                                item.TypeName = Components.LanSer.GetString("ICR_other_apps");
                                break;
                            case DataManageType.AppVideos:
                                item.TypeName = Components.LanSer.GetString("ICR_other_app_vidoes");
                                break;
                            case DataManageType.AppAudios:
                                item.TypeName = Components.LanSer.GetString("ICR_other_app_audio");
                                break;
                            case DataManageType.AppDocuments:
                                item.TypeName = Components.LanSer.GetString("ICR_other_app_documents");
                                break;
                            case DataManageType.WhatsApp:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_WhatsApp");
                                break;
                            case DataManageType.Viber:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Viber");
                                break;
                            case DataManageType.Line:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Line");
                                break;
                            case DataManageType.Messenger:
                                item.TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_Messenger");
                                break;
                            case DataManageType.WeChat:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_WeChat");
                                break;
                            case DataManageType.Instagram:
                                item.TypeName = Components.LanSer.GetString("ICR_RecoverDevice_DataSelect_Instagram");
                                break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the cached commands in this class, this getter creates a new command object on
        /// every read.
        /// </summary>
        public TS.ControlLibV2.Commands.RelayCommand BackupHistoryCmd
        {
            get
            {
                return new TS.ControlLibV2.Commands.RelayCommand(BackupHistory);
            }
        }

        void BackupHistory()
        {
            MainViewModel.Instance.Switch(DevicePageToken.BackupHistoryView);
        }

        private RelayCommand _scanDataCommand;

        public RelayCommand ScanDataCommand
        {
            get
            {
                if (_scanDataCommand == null)
                {
                    _scanDataCommand = new RelayCommand(ScanData);
                }
                return _scanDataCommand;
            }
        }

        /// <summary>
        /// Sends one analytics event listing the selected data types. The action is Device for
        /// FromDevice and any mode not listed, such as Backup, iTunesBackup for FromiTunes, and
        /// iCloud for FromiCloud.
        /// </summary>
        private void SendselectGA()
        {
            //数据选中上传GA

            GAction gAction = GAction.Device;
            List<String> list = new List<String>();

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                gAction = GAction.Device;
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
            {
                gAction = GAction.iTunesBackup;
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
            {
                gAction = GAction.iCloud;
            }
            // The null-conditional check lets a null or empty collection be skipped without an
            // exception.
            if (DataTypeItems?.Count > 0)
            {
                foreach (var i in DataTypeItems)
                {
                    if (i.IsSelected)
                    {
                        list.Add(i.DataType.ToString());
                    }
                }
            }
            if (ThreePartDataTypeItems?.Count > 0)
            {
                foreach (var i in ThreePartDataTypeItems)
                {
                    if (i.IsSelected)
                    {
                        list.Add(i.DataType.ToString());
                    }
                }
            }
            // The selected DataType strings from both collections are joined with "、", built-in
            // types first and third-party types after. With two items selected the label holds two
            // strings joined by that separator. With nothing selected the label is an empty
            // string.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectData, gAction, string.Join("、", list));
        }

        #endregion Commands

        #endregion 动态加载 means smart load predict data

        #region construct

        /// <summary>
        /// The constructor is private, so instances come only from Instance, and the data types are
        /// prepared before Init runs.
        /// </summary>
        private DataSelectVM()
        {
            InitDataType();
        }

        #endregion construct

        #region Timer

        private System.Timers.Timer m_timer;

        #endregion Timer

        #region Multi-Thread

        /// <summary>
        /// A public field holding a count.
        /// </summary>
        public int m_UndoneTasks = 0;

        #endregion Multi-Thread

        #region Vars

        ApplicationContext _AppContext;
        iTunesBackupDecrypter _iTunesBackupDecrypter;
        AppService.Component.ILanguageService _languageSer;
        /// <summary>
        /// Starts as an empty list and is visible only inside this assembly.
        /// </summary>
        internal List<StructPhotoData> LocalPhotos = new List<StructPhotoData>();

        DataAnalysisHelper analysisHelperSolution2;
        // Progress share for the analysis that ShowDecryptDialog starts.
        private double dbAnalysisRatio;
        #endregion Vars

        #region Properties
        /// <summary>
        /// Cleared by LoadAndInit on each load outside the iCloud backup flow.
        /// </summary>
        bool ReceiveDecryptEnd;

        string _FolderToAnalysis;

        /// <summary>
        /// Plain get and set with no change notification, as is iTunesBackupUUID below.
        /// </summary>
        public string FolderToAnalysis
        {
            get { return _FolderToAnalysis; }
            set { _FolderToAnalysis = value; }
        }

        private string _iTunesBackupUUID;

        public string iTunesBackupUUID
        {
            get { return _iTunesBackupUUID; }
            set { _iTunesBackupUUID = value; }
        }

        #endregion Properties

        #region Methods

        #region scan mode

        RelayCommand _selectAllThirdDataTypeCommand;

        RelayCommand _selectSysAppCommand;

        RelayCommand _selectThirdAppCommand;

        RelayCommand _videoPhotoSelectAllCommand;

        RelayCommand _smsCallHistorySelectAllCommand;

        RelayCommand _memOtherSelectAllCommand;
        #endregion

        #region Icloud
        /// <summary>
        /// /扫描参数
        /// </summary>
        public string scanCommandParam { get; set; }
        /// <summary>
        /// Starts false.
        /// </summary>
        bool _decryptEventSubscribed = false;
        /// <summary>
        /// Backing field for ObjSender, which reads and writes it without any checks.
        /// </summary>
        object objSender;
        #endregion

        #region ShowDataCount

        //语音备忘录
        internal int countVoiceMemo = 0;

        /// <summary>
        /// Every counter in this region starts at zero and is internal, so code in the same
        /// assembly can read and change it directly.
        /// </summary>
        internal int countCalculator = 0;

        internal int countCalculatorMathNotes = 0;

        internal int countVoiceMail = 0;


        //内置浏览器-历史记录
        internal int countSafariHistory = 0;

        //内置浏览器-书签
        internal int countSafariBookmark = 0;

        //Viber
        internal int countViberCall = 0;
        //通话记录
        internal int countCallHistory = 0;

        //FaceTime
        internal int countFaceTime = 0;

        internal int countCallHisPhoneNumber = 0;

        internal int countFaceTimePhoneNumber = 0;

        //三方App WhatsApp
        internal int countAttWhatsApp = 0;
        //三方App KakaoTalk
        internal int countAttKakaoTalk = 0;
        //三方App Instagram
        internal int countAttInstagram = 0;
        //三方App Line
        internal int countAttLine = 0;
        //三方App Kik
        internal int countAttKik = 0;
        //三方App Viber
        internal int countAttViber = 0;
        //三方App WeChat
        internal int countAttWeChat = 0;
        //其他App的照片
        internal int countAppPhoto = 0;
        //其他App的视频
        internal int countAppVideo = 0;
        //其他App的音频
        internal int countAppAudio = 0;
        //其他App的文档
        internal int countAppDocument = 0;
        internal int countAttSMS = 0;
        //备忘录附件
        internal int countNotesAttachments = 0;
        //提醒事项附件
        internal int countAttReminder = 0;

        internal int countCalculatorAttachments = 0;

        internal int countCallRecordingAttachments = 0;



        //日历附件
        internal int countAttCalendar = 0;

        //WeChat账号数量
        internal int countWeChatAccount = 0;

        //短信数量（应用消息）
        internal int smsCount = 0;
        //电话号数量
        internal int countSMSPhoneNumber = 0;

        //历iOS13之前日历数量
        internal int countCalendar = 0;

        //历iCloudBackup 日历附件数量
        internal int countCalAttach = 0;
        //无效附件数量
        internal int countCalAttachInvalid = 0;
        //无附件路径数量
        internal int countCalAttachNoPath = 0;

        //数量，展示用
        internal int countMessenger = 0;
        //联系人数量
        internal int contactCount = 0;
        //照片数量
        internal int countPhotos = 0;

        /// <summary>
        /// Deleted photo and video counts are kept apart from the totals above them.
        /// </summary>
        internal int countPhotosDelete = 0;

        //视频数量,与count照片数量相加后展示
        internal int countPhotoVideos = 0;


        internal int countPhotoVideosDelete = 0;
        //叠加计数
        private int count = 0;
        //备忘录
        internal int countNotes = 0;
        //录音机
        internal int countCallRecording = 0;
        //提示事项
        internal int countReminders = 0;
        //各App单独
        internal int countViberMsg = 0;
        internal int countWhatsapp = 0;
        internal int countKakaoTalk = 0;
        internal int countKik = 0;
        internal int countLine = 0;
        internal int countInstagram = 0;


        #endregion


        #region ToWindow32
        /// <summary>
        /// ConcurrentQueue lets threads enqueue and dequeue nodes without an outer lock. It starts
        /// empty.
        /// </summary>
        private ConcurrentQueue<UltDataLibs.iCloudWrapper.iCloudNode> _nodes = new ConcurrentQueue<UltDataLibs.iCloudWrapper.iCloudNode>();

        #endregion
    }
    #endregion
}
