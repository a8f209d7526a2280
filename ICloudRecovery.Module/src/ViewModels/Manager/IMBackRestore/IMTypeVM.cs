/*
 * Backs up one IMType's app data from the connected iOS device into a folder on the computer,
 * lists earlier backups found on local drives and among IMBackRestoreVM's entries, restores a
 * chosen backup to the device, and hands a backup to DataManageVM for scanning. Commands bound
 * from the view run their checks: trust, unlock, iOS version, app installed, free space, backup
 * password, login and the find-iPhone setting. They then call DeviceBackup or DeviceRestoerApp on
 * a background task. The State property drives which panel is shown and which buttons are enabled,
 * and every command moves it through the backup and restore stages. CurrentBackModel and
 * SelectedItem carry the backup being worked on between commands. An empty BackupInfo.txt marks
 * finished backups, and decrypted copies of encrypted backups are cached in
 * IMBackRestoreVM.Instance.dicEncryptBackups.
 */
using AppService.Component;
using AppService.Core;
using IoC = AppService.Core.IoC;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Manager;
using ICloudRecovery.Themes.Controls;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Data.Device;
using TS.Foundation.Data.iCloud;
using TS.UI.Controls;
using TS.UI.Presentations;
using UltDataLibs.DataAnalysis;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;
using Timer = System.Timers.Timer;

namespace ICloudRecovery.Module.ViewModels.Manager.IMBackRestore
{
    public class IMTypeVM : ViewModelBase
    {
        /// <summary>
        /// Language service resolved from IoC in the constructor; kept so the constructor can hook
        /// LanguageChangedEvent, whose handler rebuilds every localized tip string of this view
        /// model.
        /// </summary>
        private ILanguageService _languageSer;
        /// <summary>
        /// Stamped right before BeginBackup is called and again when a backup succeeds or is
        /// cancelled from BackPreview; the difference goes into the BackupTime and BackupStop
        /// reports.
        /// </summary>
        private DateTime backupStartTime;
        private DateTime backupEndTime;
        /// <summary>
        /// Id of the device a restore was started on, captured by BeginRestore. RestoreRetry
        /// restarts the restore directly only if the connected device still has this id. It starts
        /// as an empty string, so a retry before any restore matches only an empty device id.
        /// </summary>
        private string currentDeviceId = string.Empty;

        /// <summary>
        /// Takes the identifier used as the subfolder name for this app's backups under each drive
        /// root, which both BeginBackup and LoadBackupList build paths from.
        /// </summary>
        public IMTypeVM(string imDentify)
        {
            IMIdentifyStr = imDentify;
            if (_items == null)
            {
                _items = new ObservableCollection<BackupModel>();
            }
            else
            {
                _items.Clear();
            }
            // IMType still has its default value at this point, so this first tip uses IMName for
            // that default; the language handler formats it again later with the current IMType.
            BackupInfoTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_OneKeyToBackup"), IMName);
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                // Removing before adding keeps this instance's handler registered at most once on
                // the shared language service.
                _languageSer.LanguageChangedEvent -= new EventHandler<LanguageChangedEventArgs>(_languageSer_LanguageChangedEvent);
                _languageSer.LanguageChangedEvent += new EventHandler<LanguageChangedEventArgs>(_languageSer_LanguageChangedEvent);
            }
        }

        /// <summary>
        /// Runs when the UI language changes and, on the UI thread, re-formats every localized tip
        /// and title with the current IMName and ConnectDeviceInfo, then refreshes IMDescription. A
        /// new localized text property needs a line here, or it keeps the old language after a
        /// switch.
        /// </summary>
        private void _languageSer_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                IsbackupDeviceInfo = string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceHasConnect"), ConnectDeviceInfo, IMName);
                IsbackupDataTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_DataWaitPatient"), IMName);
                BackupInfoTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_OneKeyToBackup"), IMName);
                ReadyRestoreDeviceInfo = string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreAppDataInfo"), ConnectDeviceInfo, IMName);
                ReadyRestoreDataTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreRiskTip"), IMName);
                ReadyRestoreRiskTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreRiskClear"), IMName);
                IsRestoreDataTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_IsRestoreAppData"), IMName, ConnectDeviceInfo);
                IsRestoreDataInfo = string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreBePatient"), IMName);
                BackRetoreListTitle = string.Format(Components.LanSer.GetString("ICR_SocialApp_SelectToBackResFromList"), IMName);
                // UpdataIMDescription goes through the IMDescription setter, which is what raises
                // the change notification; the getter alone never notifies the view.
                UpdataIMDescription();
            });
        }

        /// <summary>
        /// Start backup folder
        /// </summary>
        public string BeginBackFoleder { get; set; }
        /// <summary>
        /// Subfolder name for this app's backups. It is appended to the same fixed folder under a
        /// drive root both when a backup is written and when the list is loaded, so the two paths
        /// agree only while this value is unchanged.
        /// </summary>
        public string IMIdentifyStr { get; set; }
        /// <summary>
        /// Selects the app for every switch in this class: display name, description, data types
        /// shown after a scan, scan type, backup constant, restore type and report labels.
        /// </summary>
        public IMType IMType { get; set; }

        /// <summary>
        /// 社交软件名称
        /// </summary>
        public string IMName
        {
            // Localized display name, looked up on every read so it follows the current language.
            // IMType.KakaoTalk returns a fixed literal rather than a resource, and values without
            // a case, such as IMType.Kik, fall back to the same key as IMType.WhatsApp.
            get
            {
                switch (IMType)
                {
                    case IMType.WeChat:
                        return Components.LanSer.GetString("ICR_SocialApp_Wechat");
                    case IMType.WhatsApp:
                        return Components.LanSer.GetString("ICR_SocialApp_WhatsApp");
                    case IMType.KakaoTalk:
                        return "KakaoTalk";
                    case IMType.Line:
                        return Components.LanSer.GetString("ICR_SocialApp_Line");
                    case IMType.Viber:
                        return Components.LanSer.GetString("ICR_SocialApp_Viber");
                    case IMType.Instagram:
                        return Components.LanSer.GetString("SocialApp_Instagram");
                    default:
                        return Components.LanSer.GetString("ICR_SocialApp_WhatsApp");
                }
            }
        }
        /// <summary>
        /// Backing field of IMDescription; its getter overwrites it on every read, so a value
        /// stored here by the setter lasts only until the next read.
        /// </summary>
        private string _imDescription;
        /// <summary>
        /// The getter recomputes the text from IMType each time, so the setter exists to raise the
        /// change notification rather than to keep a value.
        /// </summary>
        public string IMDescription
        {
            set
            {
                _imDescription = value;
                RaisePropertyChanged("IMDescription");
            }
            get
            {
                return _imDescription = GetIMType();
            }
        }
        /// <summary>
        /// Maps IMType to its localized description. IMType.Instagram and IMType.Kik have no case
        /// and get the default key, and IMType.KakaoTalk yields a literal instead of a resource.
        /// </summary>
        private string GetIMType()
        {
            switch (IMType)
            {
                case IMType.WhatsApp:
                    return Components.LanSer.GetString("ICR_Back_Restore_WhatsApp_tips");
                case IMType.KakaoTalk:
                    return "KakaoTalk";
                case IMType.Line:
                    return Components.LanSer.GetString("ICR_Back_Restore_Line_tips");
                case IMType.Viber:
                    return Components.LanSer.GetString("ICR_Back_Restore_Viber_tips");
                case IMType.WeChat:
                    return Components.LanSer.GetString("ICR_Back_Restore_WeChat_tips");
                default:
                    return Components.LanSer.GetString("ICR_Back_Restore_WhatsApp_tips");
            }
        }
        /// <summary>
        /// Same mapping as GetIMType, but written through the IMDescription setter so bindings are
        /// notified; the two switches must be changed together when an app is added.
        /// </summary>
        private void UpdataIMDescription()
        {
            switch (IMType)
            {
                case IMType.WhatsApp:
                    IMDescription = Components.LanSer.GetString("ICR_Back_Restore_WhatsApp_tips");
                    break;
                case IMType.KakaoTalk:
                    IMDescription = "KakaoTalk";
                    break;
                case IMType.Line:
                    IMDescription = Components.LanSer.GetString("ICR_Back_Restore_Line_tips");
                    break;
                case IMType.Viber:
                    IMDescription = Components.LanSer.GetString("ICR_Back_Restore_Viber_tips");
                    break;
                case IMType.WeChat:
                    IMDescription = Components.LanSer.GetString("ICR_Back_Restore_WeChat_tips");
                    break;
                default:
                    IMDescription = Components.LanSer.GetString("ICR_Back_Restore_WhatsApp_tips");
                    break;
            }
        }
        /// <summary>
        /// Backup progress shown in the view. BeginBackup resets it to 0, InitBackupTimer raises it
        /// by 0.5 per tick, and its current value is sent in the BackupStop report when a running
        /// backup is cancelled from BackPreview.
        /// </summary>
        private double _backUpPercent;
        public double BackUpPercent
        {
            get
            {
                return _backUpPercent;
            }
            set
            {
                _backUpPercent = value;
                RaisePropertyChanged("BackUpPercent");
            }
        }
        /// <summary>
        /// Restore progress; BeginRestore resets it to 0 at the start of each restore run.
        /// </summary>
        private double _restorePercent;
        public double RestorePercent
        {
            get { return _restorePercent; }
            set
            {
                _restorePercent = value;
                RaisePropertyChanged("RestorePercent");
            }
        }
        /// <summary>
        /// True only while State is ViewBackupHistory; in this class it is assigned only by the
        /// State setter.
        /// </summary>
        private bool _isRestoreBtnVisible;
        public bool IsRestoreBtnVisible
        {
            get { return _isRestoreBtnVisible; }
            set
            {
                _isRestoreBtnVisible = value;
                RaisePropertyChanged("IsRestoreBtnVisible");
            }
        }
        /// <summary>
        /// Enables the home and back buttons. The State setter turns it off only for IsRestore;
        /// BeginBackup turns it off when a backup starts and a 5-second delayed task turns it back
        /// on.
        /// </summary>
        private bool _isHomeBackBtnEnable = true;
        public bool IsHomeBackBtnEnable
        {
            get { return _isHomeBackBtnEnable; }
            set
            {
                _isHomeBackBtnEnable = value;
                RaisePropertyChanged("IsHomeBackBtnEnable");
            }
        }
        /// <summary>
        /// Localized prompt of the ready-to-backup panel; set in the constructor and rebuilt by the
        /// language handler.
        /// </summary>
        private string _backupInfoTip; 

        public string BackupInfoTip
        {
            get
            {
                return _backupInfoTip;
            }
            set
            {
                _backupInfoTip = value;
                RaisePropertyChanged("BackupInfoTip");
            }
        }
        /// <summary>
        /// Device-and-app line shown while backing up; filled by BeginBackup and by the language
        /// handler.
        /// </summary>
        private string _isbackupDeviceInfo;
        public string IsbackupDeviceInfo
        {
            get
            {
                return _isbackupDeviceInfo;
            }
            set
            {
                _isbackupDeviceInfo = value;
                RaisePropertyChanged("IsbackupDeviceInfo");
            }
        }
        /// <summary>
        /// Wait-patiently line of the backup panel; set alongside IsbackupDeviceInfo in BeginBackup
        /// and in the language handler.
        /// </summary>
        private string _isbackupDataTip;
        public string IsbackupDataTip
        {
            get
            {
                return _isbackupDataTip; ;
            }
            set
            {
                _isbackupDataTip = value;
                RaisePropertyChanged("IsbackupDataTip");
            }
        }
        /// <summary>
        /// In this class this restore text and the ReadyRestoreDataTip and ReadyRestoreRiskTip that
        /// follow are assigned only in the language handler.
        /// </summary>
        private string _readyRestoreDeviceInfo;
        public string ReadyRestoreDeviceInfo
        {
            get
            {
                return _readyRestoreDeviceInfo;
            }
            set
            {
                _readyRestoreDeviceInfo = value;
                RaisePropertyChanged("ReadyRestoreDeviceInfo");
            }
        }
        private string _readyRestoreDataTip;
        public string ReadyRestoreDataTip
        {
            get
            {
                return _readyRestoreDataTip;
            }
            set
            {
                _readyRestoreDataTip = value;
                RaisePropertyChanged("ReadyRestoreDataTip");
            }
        }
        /// <summary>
        /// Title of the backup list; the State setter refreshes it each time ViewBackupHistory is
        /// entered, and the language handler rebuilds it.
        /// </summary>
        private string _backRetoreListTitle;
        public string BackRetoreListTitle
        {
            get
            {
                return _backRetoreListTitle;
            }
            set
            {
                _backRetoreListTitle = value;
                RaisePropertyChanged("BackRetoreListTitle");
            }
        }
        private string _readyRestoreRiskTip;
        public string ReadyRestoreRiskTip
        {
            get
            {
                return _readyRestoreRiskTip;
            }
            set
            {
                _readyRestoreRiskTip = value;
                RaisePropertyChanged("ReadyRestoreRiskTip");
            }
        }
        /// <summary>
        /// Filled by BeginRestore from IMName and ConnectDeviceInfo just before State becomes
        /// IsRestore, so it names the device the restore runs on.
        /// </summary>
        private string _isRestoreDataTip;
        public string IsRestoreDataTip
        {
            get
            {
                return _isRestoreDataTip;
            }
            set
            {
                _isRestoreDataTip = value;
                RaisePropertyChanged("IsRestoreDataTip");
            }
        }
        /// <summary>
        /// Be-patient line of the restore panel; set by BeginRestore and the language handler.
        /// </summary>
        private string _isRestoreDataInfo;
        public string IsRestoreDataInfo
        {
            get
            {
                return _isRestoreDataInfo;
            }
            set
            {
                _isRestoreDataInfo = value;
                RaisePropertyChanged("IsRestoreDataInfo");
            }
        }
        /// <summary>
        /// Queried from DeviceManager on every read, so each tip built from it names whichever
        /// device is current at the moment it is formatted.
        /// </summary>
        public string ConnectDeviceInfo
        {
            get
            {

                return DeviceManager.GetInstance().GetCurDeviceModel(3);
            }
        }
        /// <summary>
        /// Backups shown in the history panel. LoadBackupList clears and refills this same
        /// collection, so bindings keep working without a new Items assignment.
        /// </summary>
        private ObservableCollection<BackupModel> _items;

        public ObservableCollection<BackupModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }
        /// <summary>
        /// Current stage of the screen. Setting it also recomputes IsRestoreBtnVisible and
        /// IsHomeBackBtnEnable and refreshes the list title; BeginBackup and BeginRestore set it
        /// from background tasks.
        /// </summary>
        private BackUpOrRestoreState _state;
        public BackUpOrRestoreState State
        {
            get { return _state; }
            set
            {
                _state = value;
                IsRestoreBtnVisible = value == BackUpOrRestoreState.ViewBackupHistory;
                IsHomeBackBtnEnable = (value == BackUpOrRestoreState.IsRestore || value == BackUpOrRestoreState.IsRestore) ? false : true;
                if (value == BackUpOrRestoreState.ViewBackupHistory)
                {
                    BackRetoreListTitle = string.Format(Components.LanSer.GetString("ICR_SocialApp_SelectToBackResFromList"), IMName);
                }
                RaisePropertyChanged("State");
            }
        }
        /// <summary>
        /// Backup being created, viewed or restored. BeginBackup replaces it with a new model,
        /// ViewBackUpData and BeginRestore point it at the chosen item, and DeleteUnCompleteBackup
        /// deletes the folder at its BackupPath.
        /// </summary>
        private BackupModel _currentBackModel;

        public BackupModel CurrentBackModel
        {
            get { return _currentBackModel; }
            set
            {
                _currentBackModel = value;
                RaisePropertyChanged("CurrentBackModel");
            }
        }

        /// <summary>
        /// Shows the empty-list view. LoadBackupList sets it from the final item count, and
        /// DeleteBackup turns it on when the last item is removed.
        /// </summary>
        private bool _isShowEmptyView;
        public bool IsShowEmptyView
        {
            get { return _isShowEmptyView; }
            set
            {
                _isShowEmptyView = value;
                RaisePropertyChanged("IsShowEmptyView");
            }
        }
        /// <summary>
        /// Backup chosen in the list. LoadBackupList selects the newest one; Restore and
        /// RestoreImmedieately require it when the restore comes from the list, and BeginRestore
        /// restores its BackupPath.
        /// </summary>
        private BackupModel _selectedItem;

        public BackupModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Set to 1 by BackUp when the device is missing, untrusted or not unlocked since restart;
        /// nothing in this class reads it.
        /// </summary>
        public int DisConnectState;
        #region Command绑定

        #region ViewLoadedCommand
        private RelayCommand _viewLoadedCommand;
        /// <summary>
        /// Created on first read and reused afterwards; every command property below follows the
        /// same lazy pattern.
        /// </summary>
        public RelayCommand ViewLoadedCommand
        {
            get
            {
                if (_viewLoadedCommand == null)
                    _viewLoadedCommand = new RelayCommand(ViewLoaded);
                return _viewLoadedCommand;
            }
        }
        /// <summary>
        /// Hooks device connect and disconnect events each time the view loads. Unsubscribing first
        /// means a view loaded several times still holds one subscription, and ViewUnLoaded removes
        /// both again.
        /// </summary>
        private void ViewLoaded(object para)
        {
            DeviceManager.GetInstance().eventDeviceConnect -=
                new DeviceManager.DeviceConnectEventHandler(DeviceConnectEvent);
            DeviceManager.GetInstance().eventDeviceConnect +=
                new DeviceManager.DeviceConnectEventHandler(DeviceConnectEvent);
            DeviceManager.GetInstance().eventDeviceDisconnect -=
                new DeviceManager.DeviceDisconnectEventHandler(DeviceDisconnectEvent);
            DeviceManager.GetInstance().eventDeviceDisconnect +=
                new DeviceManager.DeviceDisconnectEventHandler(DeviceDisconnectEvent);
        }
        #endregion
        #region ViewUnLoadedCommand
        private RelayCommand _viewUnLoadedCommand;

        public RelayCommand ViewUnLoadedCommand
        {
            get
            {
                if (_viewUnLoadedCommand == null)
                    _viewUnLoadedCommand = new RelayCommand(ViewUnLoaded);
                return _viewUnLoadedCommand;
            }
        }
        private void ViewUnLoaded(object para)
        {
            DeviceManager.GetInstance().eventDeviceConnect -=
                new DeviceManager.DeviceConnectEventHandler(DeviceConnectEvent);
            DeviceManager.GetInstance().eventDeviceDisconnect -=
                new DeviceManager.DeviceDisconnectEventHandler(DeviceDisconnectEvent);
        }
        #endregion
        #region BackupCommand
        private RelayCommand _backupCommand;
        public RelayCommand BackupCommand
        {
            get
            {
                if (_backupCommand == null)
                    _backupCommand = new RelayCommand(BackUp);
                return _backupCommand;
            }
        }
        /// <summary>
        /// Backup button handler. On the calling thread it checks for a trusted device unlocked
        /// since restart and running iOS 10 or later. A background task then checks that the app is
        /// installed, computer space, device space and the device backup password. Only when all
        /// pass does it stamp backupStartTime and call BeginBackup. Each failed check shows a
        /// message and returns without changing State.
        /// </summary>
        private void BackUp(object para)
        {
            // A non-null parameter only decides whether the two connect-success reports are sent.
            if (para != null)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupConnectSuccess, "");
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupConnectSituation, GALabel.GetInstance().AppFunctionSelect + "_BackupConnectSuccess");
            }
            var defaultDevice = DeviceManager.GetInstance().GetCurDeviceObj();
            var firstUnlock = DeviceManager.GetInstance().IsDeviceRestartUnlock();
            // The same three-part condition is tested twice: here only to pick which connection
            // report to send, and below to decide whether to leave for the trust guide.
            if (defaultDevice == null || !defaultDevice.IsTrust || !firstUnlock)
            {
                // Only a trusted device not yet unlocked since restart sends the NotUnlocked
                // report; a missing or untrusted device sends nothing here.
                if (defaultDevice != null && defaultDevice.IsTrust && !firstUnlock)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.ConnectDevice, GAction.Connecting, "NotUnlocked");
                }
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice ||
                MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                // Reached only when the device passed all three checks and the recovery mode is
                // FromDevice or IMBackupRestore.
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.ConnectDevice, GAction.ConnectionSucc, "Null");
            }
            // A missing device, an untrusted device or one not unlocked since restart sends the
            // user to the BelieveInGuide view with its back button shown, instead of starting a
            // backup.
            if (defaultDevice == null || !defaultDevice.IsTrust || !firstUnlock)
            {
                DisConnectState = 1;
                BelieveInVM.Instance.IsShowBackBtn = true;
                MainViewModel.Instance.MainView = new BelieveInGuide { DataContext = BelieveInVM.Instance };
                return;
            }
            else
            {
                var defaultdevi = DeviceManager.GetInstance().GetCurDeviceObj();
                var deviceProductVersion = defaultdevi == null ? string.Empty : defaultdevi.Property.ProductVersion;
                // An empty product version is treated as 99.0.0, so the check passes when the
                // device reports none; a reported 9.3.5 becomes Version 9.3.5, which is below 10.0
                // and stops the backup with the update-system message.
                System.Version deviceOsVersion = new System.Version(string.IsNullOrWhiteSpace(deviceProductVersion) ? "99.0.0" : deviceProductVersion);
                if (deviceOsVersion < new System.Version(10, 0))
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "BackupUnder10");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_BackupUnder10");
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_UpdateOptSystem"), string.Empty,
                        Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                    return;
                }
                // The remaining checks query the device and the disk, so they run on a thread-pool
                // task; each message box is marshalled back through Execute.OnUIThread.
                Task.Run(() =>
                {
                    // The app must be installed on the current device, looked up by its device id.
                    if (!SocialAppHelper.CheckIsIOSAppInstall(DeviceManager.GetInstance().GetCurDeviceId()))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "DeviceNoInstallApp");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_DeviceNoInstallApp");
                        Execute.OnUIThread(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_NotInstallApp"), IMName), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        });

                        return;
                    }
                    // 100 * 1024 * 1024 is 104,857,600 bytes, the minimum free space required in
                    // the directory returned by ICR_DiskSpaceHelper.GetUltdataSavePath.
                    if (DiskHelper.GetSpecifyDirectoryFreeSpace(ICR_DiskSpaceHelper.GetUltdataSavePath()) < 100 * 1024 * 1024)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "NoEnoughSpace");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_NoEnoughSpace");
                        Execute.OnUIThread(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ComputerSpcaeNotEnougth"), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        });
                        return;
                    }
                    var dvDiskInfo = DeviceManager.GetInstance().GetCurDeviceDiskInfo(false);
                    // A null disk info skips this check; the message is formatted with 100 as its
                    // number.
                    if (dvDiskInfo != null && dvDiskInfo.TotalDataAvailable < ICloudRecovery.Service.ApplicationContext.DEVICE_RESERVED_SPACE)
                    {
                        Execute.OnUIThread(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceSpcaeNotEnougth"), 100), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        });
                        return;
                    }
                    // When the device has a backup password, RemoveDeviceBackupPwd runs modally on
                    // the UI thread, and its IsOperateSuccess, captured into isOperateSuccess by
                    // the lambda, decides whether the backup starts or the task returns.
                    if (DeviceManager.GetInstance().DeviceHaveBackupPassword())
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "DeviceHasEncrypt");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_DeviceHasEncrypt");
                        bool isOperateSuccess = false;
                        Execute.OnUIThread(() =>
                        {
                            RemoveDeviceBackupPwd d = new RemoveDeviceBackupPwd
                            {
                                Owner = Application.Current.MainWindow,
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                            };
                            d.ShowDialog();
                            isOperateSuccess = d.IsOperateSuccess;
                        });
                        if (isOperateSuccess)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "DeviceHasDecryptSuccess");
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_DeviceHasDecryptSuccess");
                            // backupStartTime is stamped right before BeginBackup in both
                            // branches, so the BackupTime and BackupStop reports measure from the
                            // same point.
                            backupStartTime = DateTime.Now;
                            BeginBackup();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        backupStartTime = DateTime.Now;
                        BeginBackup();
                    }
                });
            }
        }
        #endregion
        #region BackUpFailedRetryCommand
        RelayCommand _backUpFailedRetryCommand;

        public RelayCommand BackUpFailedRetryCommand
        {
            get
            {
                if (_backUpFailedRetryCommand == null)
                    _backUpFailedRetryCommand = new RelayCommand(BackUpFailedRetry);
                return _backUpFailedRetryCommand;
            }
        }
        /// <summary>
        /// Only returns the screen to ReadyToBackUp; the user starts again with BackupCommand, so
        /// every check in BackUp runs again.
        /// </summary>
        private void BackUpFailedRetry(object para)
        {
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.ClickRetry, string.Format("{0}", IMType));
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.BackupFailedTryAgain, GALabel.GetInstance().AppFunctionSelect);
            State = BackUpOrRestoreState.ReadyToBackUp;
        }
        #endregion

        #region RestoreCommand
        RelayCommand _restoreCommand;

        public RelayCommand RestoreCommand
        {
            get
            {
                if (_restoreCommand == null)
                    _restoreCommand = new RelayCommand(Restore);
                return _restoreCommand;
            }
        }
        /// <summary>
        /// 载入需要恢复的备份
        /// </summary>
        /// <param name="para"></param>
        private void Restore(object para)
        {
            // Runs when a backup is picked from the history list. An encrypted pick is decrypted
            // first, unless a cached decrypted folder still holds a manifest; after a new
            // decryption the model points at the decrypted folder. It ends by setting
            // ReadyToRestoreFrom to 1, which RestoreImmedieately, BackPreview and RestoreRetry
            // read to know the restore came from the list.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.SelectBackupRestore, string.Format("{0}", IMType));
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.ConnectDevice, GAction.BeforeConnect, "Null");
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackuplistToRestore, GALabel.GetInstance().AppFunctionSelect);
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.FromPrevioustoRestorePage, "BackupList");
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppFromPrevioustoRestorePage, GALabel.GetInstance().AppFunctionSelect + "_BackupList");
            // With nothing selected the user gets a prompt and nothing else changes,
            // ReadyToRestoreFrom included.
            if (SelectedItem == null)
            {
                OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_SelectBackupToRestore"), IMName),
                    string.Empty, Components.LanSer.GetString("ICR_btn_ok"),
                    System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                return;
            }
            else
            {
                if (SelectedItem.IsEncrypted)
                {
                    //加密数据，需要先解密
                    BackupFileInfo bInfo = new BackupFileInfo();
                    var backupPath = SelectedItem.BackupPath;
                    bInfo.Path = SelectedItem.BackupPath;
                    bInfo.Size = (ulong)DiskHelper.GetFolderSize(backupPath);
                    bInfo.Date = TimeHelper.ToStr(SelectedItem.BackupDate, "yyyy-MM-dd");
                    bInfo.IsEncrypted = true;
                    var tempUnEncryptedFolder = string.Empty;
                    // dicEncryptBackups maps an encrypted backup path to its decrypted copy. The
                    // copy is reused only if its folder still exists and contains Manifest.mbdb or
                    // Manifest.db; otherwise the password dialog runs again.
                    if (IMBackRestoreVM.Instance.dicEncryptBackups.ContainsKey(backupPath))
                    {
                        var unEncryptFolder = IMBackRestoreVM.Instance.dicEncryptBackups[backupPath];
                        if (Directory.Exists(unEncryptFolder))
                        {
                            var mbdbPath = Path.Combine(unEncryptFolder, "Manifest.mbdb");
                            var dbPath = Path.Combine(unEncryptFolder, "Manifest.db");
                            if (File.Exists(mbdbPath) || File.Exists(dbPath))
                                tempUnEncryptedFolder = unEncryptFolder;  //已存在解密过的数据

                        }
                    }
                    if (string.IsNullOrEmpty(tempUnEncryptedFolder))
                    {
                        BackupDecryptDialog d = new BackupDecryptDialog(bInfo, false)
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        };
                        d.ShowDialog();
                        // Cancelling or failing the password dialog leaves the method before
                        // ReadyToRestoreFrom is set, so the restore does not proceed.
                        if (!d.IsDecrypted)
                        {
                            return;
                        }
                        // After a successful decryption the model is marked unencrypted and
                        // pointed at the decrypted folder, and the cache entry under the original
                        // path is updated so later lookups by that path find the copy.
                        SelectedItem.IsEncrypted = false;
                        SelectedItem.BackupPath = d.DecryptedFolder;
                        tempUnEncryptedFolder = d.DecryptedFolder;
                        IMBackRestoreVM.Instance.dicEncryptBackups[backupPath] = d.DecryptedFolder;
                    }
                }
            }
            // 1 marks a restore started from the backup history list; this class only ever assigns
            // 1, while BackPreview and RestoreRetry also act on 2.
            IMBackRestoreVM.Instance.ReadyToRestoreFrom = 1;
            DeviceManager.GetInstance().GetCurDeviceMode();
        }
        #endregion
        #region ViewBackupHistoryCommand
        RelayCommand _viewBackupHistoryCommand;

        public RelayCommand ViewBackupHistoryCommand
        {
            get
            {
                if (_viewBackupHistoryCommand == null)
                    _viewBackupHistoryCommand = new RelayCommand(ViewBackupHistory);
                return _viewBackupHistoryCommand;
            }
        }
        /// <summary>
        /// 备份历史记录
        /// </summary>
        /// <param name="para"></param>
        private void ViewBackupHistory(object para)
        {
            // Opens the backup list: sets Common.isImHistoryMode, records which button led here,
            // reloads the list from disk and only then switches State, so Items and SelectedItem
            // are already filled when the panel appears.
            Common.isImHistoryMode = true;
            if (para != null)
            {
                GALabel.GetInstance().UserClickPage = "BackupFilesToRestore";
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppFunctionSelect, GALabel.GetInstance().AppFunctionSelect + "_Restore");
            }
            // para is cast directly to string, so it must be null or a string; null and unknown
            // values only skip the entry-specific reports.
            switch ((string)para)
            {
                case "readyRestore":
                    GALabel.GetInstance().ViewBackupHistoryEntry = "Restore";
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.FunctionSelect, "Restore");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.RestoreSelect, string.Format("{0}", IMType));
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.BackupList, string.Format("{0}", IMType));
                    break;
                case "readyRestoreView":
                    GALabel.GetInstance().ViewBackupHistoryEntry = "ToViewThePreviousBackupFiles";
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.FunctionSelect, "ViewBackupFile");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.BackupList, string.Format("{0}", IMType));
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.ToViewPreviousBackupList, GALabel.GetInstance().AppFunctionSelect);
                    break;
                case "backupSuccess":
                    GALabel.GetInstance().ViewBackupHistoryEntry = "ToBackupSuccessVIewBackupFiles";
                    GALabel.GetInstance().UserClickPage = "VIewBackupFiles";
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.ViewBackupList, string.Format("{0}", IMType));
                    break;
                case "backupFailed":
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.TryAgainToViewBackupList, GALabel.GetInstance().AppFunctionSelect);
                    break;
                default:
                    break;
            }
            LoadBackupList();
            State = BackUpOrRestoreState.ViewBackupHistory;
        }
        #endregion
        #region BackHomeCommand
        RelayCommand _backHomeCommand;

        public RelayCommand BackHomeCommand
        {
            get
            {
                if (_backHomeCommand == null)
                    _backHomeCommand = new RelayCommand(BackHome);
                return _backHomeCommand;
            }
        }
        private void BackHome(object para)
        {
            // Returns home through DataManageVM.Instance.ClearAllData(true). During a running
            // backup the user must confirm first, and answering no returns without leaving; every
            // other state leaves at once.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UsersChurn, GAction.ButtonSelect, GALabel.GetInstance().AppFunctionSelect + "_" + GALabel.GetInstance().UserClickPage + "_Home");
            switch (State)
            {
                case BackUpOrRestoreState.IsBackUp:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "BackupingCancelTip");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_BackupingCancelTip");
                    if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_Public_Running_CloseTips"), string.Empty, Components.LanSer.GetString("ICR_btn_yes"),
                      Components.LanSer.GetString("ICR_btn_no"), System.Windows.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
                    {
                        // Cancelling before StopBackUp means that when DeviceBackup returns inside
                        // BeginBackup the token is already cancelled, so the cancelled branch runs
                        // instead of the failure branches.
                        if (cancelTS != null)
                        {
                            cancelTS.Cancel();
                            if (CurrentBackModel != null)
                            {
                                // BackupPath must name the folder being written before
                                // DeleteUnCompleteBackup runs, because that method deletes
                                // whatever CurrentBackModel.BackupPath points at.
                                CurrentBackModel.BackupPath = BeginBackFoleder;
                            }
                        }
                        DeviceManager.GetInstance().StopBackUp();
                        DeleteUnCompleteBackup();
                    }
                    else
                    {
                        return;
                    }
                    break;
                default:
                    break;
            }
            DataManageVM.Instance.ClearAllData(true);
        }
        #endregion
        #region RestoreImmedieatelyCmd
        RelayCommand _restoreImmedieatelyCmd;

        public RelayCommand RestoreImmedieatelyCmd
        {
            get
            {
                if (_restoreImmedieatelyCmd == null)
                    _restoreImmedieatelyCmd = new RelayCommand(RestoreImmedieately);
                return _restoreImmedieatelyCmd;
            }
        }
        /// <summary>
        /// 500 ms poll started by RestoreImmedieately that watches the device mode while the
        /// restore dialogs are open; KillDeviceTimer stops it right before BeginRestore.
        /// </summary>
        Timer deviceTimer;
        private void RestoreImmedieately(object para)
        {
            // Restore button handler. It resolves the backup: a list pick is decrypted if needed,
            // otherwise CurrentBackModel is used. Non-paying users get the register limit dialog
            // and stop. Then come the iOS version, overwrite confirmation, app installed, login,
            // app version, device space and find-iPhone checks, in that order. Only when every
            // step passes is the poll stopped and BeginRestore called.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.ClickRestoreNow, GALabel.GetInstance().AppFunctionSelect);
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.RestoreNowClick, string.Format("{0}", IMType));
            DeviceManager.GetInstance().GetCurDeviceMode();
            // The timer is created only when none exists, so repeated clicks share one poll; only
            // KillDeviceTimer releases it.
            if (deviceTimer == null)
            {
                deviceTimer = new Timer(500);
                deviceTimer.Enabled = true;
                deviceTimer.Elapsed += DeviceTimer_Elapsed;
                deviceTimer.Start();
                deviceTimer.AutoReset = true;
            }


            string cryptoBackDir = string.Empty;
            // Decryption follows the same cache-then-dialog rule as Restore and leaves the
            // decrypted folder in cryptoBackDir.
            if (IMBackRestoreVM.Instance.ReadyToRestoreFrom == 1) //根据用户的选择对加密数据进行解密
            {
                if (SelectedItem == null)
                {
                    OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_SelectBackupToRestore"), IMName),
                    string.Empty, Components.LanSer.GetString("ICR_btn_ok"),
                    System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                    return;
                }
                if (SelectedItem.IsEncrypted)
                {
                    //加密数据，需要先解密
                    BackupFileInfo bInfo = new BackupFileInfo();
                    var backupPath = SelectedItem.BackupPath;
                    bInfo.Path = SelectedItem.BackupPath;
                    bInfo.Size = (ulong)DiskHelper.GetFolderSize(backupPath);
                    bInfo.Date = TimeHelper.ToStr(SelectedItem.BackupDate, "yyyy-MM-dd");
                    bInfo.IsEncrypted = true;
                    if (IMBackRestoreVM.Instance.dicEncryptBackups.ContainsKey(backupPath))
                    {
                        var unEncryptFolder = IMBackRestoreVM.Instance.dicEncryptBackups[backupPath];
                        if (Directory.Exists(unEncryptFolder))
                        {
                            var mbdbPath = Path.Combine(unEncryptFolder, "Manifest.mbdb");
                            var dbPath = Path.Combine(unEncryptFolder, "Manifest.db");
                            if (File.Exists(mbdbPath) || File.Exists(dbPath))
                                cryptoBackDir = unEncryptFolder;  //已存在解密过的数据

                        }
                    }
                    if (string.IsNullOrEmpty(cryptoBackDir))
                    {
                        //此时弹出解密对话框
                        BackupDecryptDialog d = new BackupDecryptDialog(bInfo, false)
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        };
                        d.ShowDialog();
                        if (!d.IsDecrypted)
                            return;
                        //再次进入后加密的需要将IsEncrypte 置为false
                        SelectedItem.IsEncrypted = false;
                        SelectedItem.BackupPath = d.DecryptedFolder;
                        cryptoBackDir = d.DecryptedFolder; //记录解密后的备份
                        IMBackRestoreVM.Instance.dicEncryptBackups[backupPath] = d.DecryptedFolder;
                    }
                }
            }
            else
            {
                // Outside the list flow the restore source is the backup just made or viewed, held
                // in CurrentBackModel, and it becomes SelectedItem for BeginRestore.
                SelectedItem = CurrentBackModel;
            }
            var hasDv = DeviceManager.GetInstance().HasDevice();
            var backUpDeviceId = DeviceManager.GetInstance().GetCurDeviceId();
            var tUid = DeviceManager.GetInstance().GetCurDeviceUuid();
            // Users who have not paid see the limit dialog and the restore stops here; Label2
            // tells whether Common.IsHistoryBackup reports a historical backup or the current one.
            if (!iCloudMethodAction.IsPayUser)
            {
                bool isHistoricalBackupFile = Common.IsHistoryBackup();
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = isHistoricalBackupFile ? "Upgrade_Restore_Historical" : "Upgrade_Restore_Current";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string> { { "Label1", "Upgrade" }, { "Label2", isHistoricalBackupFile ? "Upgrade_Restore_Historical" : "Upgrade_Restore_Current" } }, null);

                var regLimitDialogRequest = new RegisterLimitDialogRequest
                {
                    LimitValue = "SocialAppResBack",
                    Owner = Application.Current.MainWindow,
                    GetShowPageSource = ShowUpgradePageSource.Restore,
                    StartupLocation = WindowStartupLocation.CenterOwner,
                    GetShowUpgradeSource = ShowUpgradeSource.ClickRestore
                };
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                }
                iCloudMethodAction.iCloudRegisterLimitDialog(regLimitDialogRequest);
                return;
            }
            else
            {
                //检查当前iOS版本必须>=10
                var defaultdevi = DeviceManager.GetInstance().GetCurDeviceObj();
                var deviceProductVersion = defaultdevi == null ? string.Empty : defaultdevi.Property.ProductVersion;
                // Same version rule as BackUp: an unreported version counts as 99.0.0, and
                // anything below 10.0 is refused with its own message.
                System.Version deviceOsVersion = new System.Version(string.IsNullOrWhiteSpace(deviceProductVersion) ? "99.0.0" : deviceProductVersion);
                if (deviceOsVersion < new System.Version(10, 0))
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "RestoreUnder10");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_RestoreUnder10");
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_NotSupportIOS10Below"), string.Empty,
                       Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                    return;
                }

                // Only a Yes to the overwrite warning continues; any other answer leaves the
                // method.
                if (YesNoMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreRiskCover"), IMName),
                        string.Empty, Components.LanSer.GetString("ICR_btn_yes"), Components.LanSer.GetString("ICR_btn_no"),
                        System.Windows.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "ContinueRestore1");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_ContinueRestore1");
                    // The app must be installed on the device whose id was read before the payment
                    // check.
                    if (!SocialAppHelper.CheckIsIOSAppInstall(backUpDeviceId))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "DeviceHasNoInstallApp");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_DeviceHasNoInstallApp");
                        OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_NotInstallApp"), IMName),
                            string.Empty, Components.LanSer.GetString("ICR_btn_ok"),
                            System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        return;
                    }
                    // IMType.Line gets its own login reminder; every other app formats the generic
                    // text with IMName. In both cases only OK continues.
                    if (IMType == IMType.Line)
                    {
                        if (OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_BesureLoginLine"),
                            string.Empty, Components.LanSer.GetString("ICR_SocialApp_HasLogin"),
                            System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow) != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_MakeSureLogin"), IMName),
                            string.Empty, Components.LanSer.GetString("ICR_SocialApp_HasLogin"),
                            System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow) != MessageBoxResult.OK)
                        {
                            return;
                        }
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "ContinueRestore2");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_ContinueRestore2");
                    }
                    var app_info = SocialAppHelper.GetCurrentAppInfo(backUpDeviceId);
                    // The folder analyzed for the backup's app version follows ReadyToRestoreFrom:
                    // SelectedItem for list picks, CurrentBackModel otherwise.
                    var backAppinfo = SocialAppHelper.AnalysisAppBackupInfo(IMBackRestoreVM.Instance.ReadyToRestoreFrom == 1 ? SelectedItem.BackupPath : CurrentBackModel.BackupPath);

                    var curDeviceAppVer = app_info.CFBundleVersion;
                    var restoreApVer = backAppinfo.SocialAppVersion;

                    // The restore is refused only when both versions parse and the device's app is
                    // older; for example device 2.21.1 against backup 2.22.0 stops here. An empty
                    // or unparsable version only logs both values and continues.
                    if (!string.IsNullOrEmpty(curDeviceAppVer) && !string.IsNullOrEmpty(restoreApVer))
                    {
                        Version v1 = new Version("0.0");
                        Version v2 = new Version("0.0");
                        var parseRes = Version.TryParse(curDeviceAppVer, out v1);
                        var parseRes2 = Version.TryParse(restoreApVer, out v2);
                        if (parseRes && parseRes2)
                        {
                            if (v1 < v2)
                            {
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "AppVersionIsLow");
                                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_AppVersionIsLow");
                                OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_AppVersionTooLow"), IMName),
                                string.Empty, Components.LanSer.GetString("ICR_btn_ok"),
                                System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                                return;
                            }
                        }
                        else
                        {
                            Logger.Info("设备App版本号" + curDeviceAppVer + ",备份App版本号" + restoreApVer);
                        }
                    }
                    else //源客户端拷贝的备份数据，可能为空值
                    {
                        Logger.Info("设备App版本号" + curDeviceAppVer + ",备份App版本号" + restoreApVer);
                    }
                    var dvDiskInfo = DeviceManager.GetInstance().GetCurDeviceDiskInfo(false);
                    // 200 * 1024 * 1024 is 209,715,200 bytes; a device with less free data space
                    // is refused, and a null disk info is refused with the same message just
                    // below.
                    if (dvDiskInfo != null && dvDiskInfo.TotalDataAvailable < 200 * 1024 * 1024)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "RestoreNoEnoughDeviceSpace");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_RestoreNoEnoughDeviceSpace");
                        OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceSpcaeNotEnougth"), 200), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        return;
                    }
                    if (dvDiskInfo == null)
                    {
                        OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceSpcaeNotEnougth"), 200), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        return;
                    }
                    //增加判断是否打开查找我的，如果打开需要用户确认后关闭查找我的
                    bool result = DeviceManager.GetInstance().iCloudOpenStatus(iCloudType.iCloudType_findiphone);
                    // With the find-iPhone iCloud setting on, CloseFindiPhone must report success
                    // before the restore starts; closing it without success ends the method here.
                    if (result)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "CloseFindiPhone");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_CloseFindiPhone");
                        CloseFindiPhone windowF = new CloseFindiPhone(Components.LanSer.GetString("ICR_SocialApp_CloseFMIBeforeRestore"), CloseFmiType.Default)
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        };
                        windowF.ShowDialog();
                        if (windowF.IsSuccess)
                        {
                            this.KillDeviceTimer();
                            BeginRestore();
                        }
                    }
                    else
                    {
                        this.KillDeviceTimer();
                        BeginRestore();
                    }
                }
            }
        }
        /// <summary>
        /// Stops, disposes and clears the poll timer; does nothing when no timer exists.
        /// </summary>
        private void KillDeviceTimer()
        {
            if (deviceTimer != null)
            {
                deviceTimer.Stop();
                deviceTimer.Dispose();
                deviceTimer = null;
            }
        }
        private void DeviceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread every 500 ms and marshals to the UI thread. When the device
            // leaves Normal mode it closes every window owned by the main window, which dismisses
            // any restore dialog still open.
            Execute.OnUIThread(() =>
            {
                if (DeviceManager.GetInstance().GetCurDeviceMode() != DeviceMode.Normal)
                {
                    foreach (var item in System.Windows.Application.Current.MainWindow.OwnedWindows)
                    {
                        ((Window)item).Close();
                    }
                    // The poll is killed before the modal message, so later ticks do not queue
                    // more messages while it is open; State goes back to ReadyToBackUp.
                    this.KillDeviceTimer();
                    State = BackUpOrRestoreState.ReadyToBackUp;
                    OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ReConnectDeviceRetry"), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                }
            });
        }
        #endregion
        #region BackPreviewCommand
        RelayCommand _backPreviewCommand;

        public RelayCommand BackPreviewCommand
        {
            get
            {
                if (_backPreviewCommand == null)
                    _backPreviewCommand = new RelayCommand(BackPreview);
                return _backPreviewCommand;
            }
        }
        private void BackPreview(object para)
        {
            // Back button handler whose target depends on State: ready-to-backup leaves through
            // ClearAllData, a running backup asks to cancel, backup results and the list return to
            // ReadyToBackUp, and restore stages return according to ReadyToRestoreFrom.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UsersChurn, GAction.ButtonSelect, GALabel.GetInstance().AppFunctionSelect + "_" + GALabel.GetInstance().UserClickPage + "_Back");
            switch (State)
            {
                case BackUpOrRestoreState.ReadyToBackUp:
                    DataManageVM.Instance.ClearAllData(true);
                    break;
                case BackUpOrRestoreState.IsBackUp:
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "BackupingCancelTip");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_BackupingCancelTip");
                    if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_AppIsRunCancelTip"), string.Empty, Components.LanSer.GetString("ICR_btn_yes"),
                       Components.LanSer.GetString("ICR_btn_no"), System.Windows.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
                    {
                        if (cancelTS != null)
                        {
                            // Same order as in BackHome: cancel the token, put the backup folder
                            // into CurrentBackModel, stop the device backup, then delete the
                            // partial folder.
                            cancelTS.Cancel();
                            if (CurrentBackModel != null) //老的备份路径在备份时已经更改了
                            {
                                CurrentBackModel.BackupPath = BeginBackFoleder;
                            }
                        }
                        DeviceManager.GetInstance().StopBackUp();
                        backupEndTime = DateTime.Now;
                        // The value sent comes from the Seconds component of the span, and a zero
                        // becomes 1; the report text is the current BackUpPercent and that value
                        // joined by '&'.
                        var seconds = Convert.ToInt32((backupEndTime - backupStartTime).Seconds) == 0 ? 1 : Convert.ToInt32((backupEndTime - backupStartTime).Seconds);
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupStop, string.Format("{0}&{1}", BackUpPercent,
                            seconds));
                        DeleteUnCompleteBackup();
                    }
                    break;
                case BackUpOrRestoreState.BackupSuccess:
                case BackUpOrRestoreState.BackUpFailed:
                case BackUpOrRestoreState.ViewBackupHistory:
                    State = BackUpOrRestoreState.ReadyToBackUp;
                    break;
                case BackUpOrRestoreState.ReadyToRestore:
                case BackUpOrRestoreState.ReStoreSuccess:
                case BackUpOrRestoreState.ReStoreFailed:
                case BackUpOrRestoreState.IsRestore:
                    // 1, a list pick, goes back to the list; 2 goes to the data view; any other
                    // value goes to the backup start panel.
                    if (IMBackRestoreVM.Instance.ReadyToRestoreFrom == 1)
                    {
                        State = BackUpOrRestoreState.ViewBackupHistory;
                    }
                    else if (IMBackRestoreVM.Instance.ReadyToRestoreFrom == 2)
                    {
                        MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
                    }
                    else
                    {
                        State = BackUpOrRestoreState.ReadyToBackUp;
                    }
                    break;

            }
        }
        #endregion
        #region ShareCommand
        RelayCommand _shareCommand;

        public RelayCommand ShareCommand
        {
            get
            {
                if (_shareCommand == null)
                    _shareCommand = new RelayCommand(Share);
                return _shareCommand;
            }
        }
        private void Share(object para)
        {
            // Only sends a report; the command has no other effect.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.Share, GALabel.GetInstance().AppFunctionSelect);
        }
        #endregion
        #region 导航操作页面
        RelayCommand _naviguidePageCommand;

        public RelayCommand NaviguidePageCommand
        {
            get
            {
                if (_naviguidePageCommand == null)
                    _naviguidePageCommand = new RelayCommand(NaviguidePage);
                return _naviguidePageCommand;
            }
        }
        private void NaviguidePage(object para)
        {
           
        }
        #endregion

        #region 联系我们

        RelayCommand _contactUsCommand;

        public RelayCommand ContactUsCommand
        {
            get
            {
                if (_contactUsCommand == null)
                    _contactUsCommand = new RelayCommand(ContactUs);
                return _contactUsCommand;
            }
        }
        private void ContactUs(object para)
        {
           
        }
        #endregion
        #region DeleteBackupCommand
        RelayCommand _deleteBackupCommand;

        public RelayCommand DeleteBackupCommand
        {
            get
            {
                if (_deleteBackupCommand == null)
                    _deleteBackupCommand = new RelayCommand(DeleteBackup, o => { return o != null; });
                return _deleteBackupCommand;
            }
        }
        private void DeleteBackup(object para)
        {
            // After confirmation, removes the backup from the list and deletes its folder. The
            // BackupInfo.txt marker is deleted first, synchronously, and the folder on a
            // background task. If that deletion is denied partway, the leftover folder no longer
            // counts as finished, and LoadBackupList deletes it on the next load.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.delete, GALabel.GetInstance().AppFunctionSelect + "_" + GALabel.GetInstance().ViewBackupHistoryEntry);

            var model = para as BackupModel;
            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloud_DeleteTip"), string.Empty, Components.LanSer.GetString("ICR_iCloud_Continue"),
                Components.LanSer.GetString("ICR_btn_cancel"), System.Windows.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
            {
                if (Directory.Exists(model.BackupPath))
                {
                    try
                    {

                        if (Directory.Exists(model.BackupPath))
                        {
                            var tagFile = Path.Combine(model.BackupPath, "BackupInfo.txt");
                            if (File.Exists(tagFile))
                            {
                                File.Delete(tagFile);
                            }
                            Task.Run(() =>
                            {
                                try
                                {
                                    DiskHelper.DeleteDirectory(model.BackupPath);
                                }
                                catch (UnauthorizedAccessException e)
                                {
                                    Logger.Info(e.Message);
                                }
                            });
                        }
                        // The item is removed right away, without waiting for the background
                        // deletion; if deleting the marker throws, the catch skips this line and
                        // the entry stays listed.
                        Items.Remove(model);
                    }
                    catch (Exception)
                    {

                    }

                }
                else
                {
                    // A folder that no longer exists is simply dropped from the list.
                    Items.Remove(model);
                }
                // This handler only turns the empty view on; LoadBackupList turns it off again
                // when backups are found.
                if (Items.Count == 0)
                {
                    IsShowEmptyView = true;
                }
            }
        }
        #endregion
        #region ViewBackUpDataCommand
        RelayCommand _viewBackUpDataCommand;

        public RelayCommand ViewBackUpDataCommand
        {
            get
            {
                if (_viewBackUpDataCommand == null)
                    _viewBackUpDataCommand = new RelayCommand(ViewBackUpData);

                return _viewBackUpDataCommand;
            }
        }
        /// <summary>
        /// viewBackUpdata
        /// </summary>
        /// <param name="para"></param>
        private void ViewBackUpData(object para)
        {
            // Opens a backup in the data scan view. para must be a Dictionary holding 'context1',
            // the BackupModel, and 'context2', where '1' means viewing a backup and anything else
            // viewing files; the choice only sets DataDisplayFrom to 1 or 2. Any exception, such
            // as a missing key or a wrong parameter type, is swallowed and the view stays as it
            // was.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.View, GALabel.GetInstance().AppFunctionSelect + "_" + GALabel.GetInstance().ViewBackupHistoryEntry);
            try
            {
                var dict = para as Dictionary<string, object>;
                var context1 = dict["context1"] as BackupModel;
                var context2 = (string)dict["context2"];
                if (context2.Equals("1"))//view backup
                {
                    IMBackRestoreVM.Instance.DataDisplayFrom = 1;
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.ViewBackup, string.Format("{0}", IMType));
                }
                else
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.ViewFIles, string.Format("{0}", IMType));
                    IMBackRestoreVM.Instance.DataDisplayFrom = 2;
                }

                SelectedItem = context1;
                CurrentBackModel = context1;
                var dm = DataManageVM.Instance;
                // Counters and flags of DataSelectVM and DataManageVM are reset before each scan
                // so values from an earlier scan do not carry into this one.
                Common.WritingDBCount = 0;
                DataSelectVM.Instance.m_UndoneTasks = 0;
                DataSelectVM.Instance.m_iAnalysisError = 0;
                DataSelectVM.Instance.m_bStopped = false;
                DataManageVM.Instance.StopAnalysisBtnEnable = true;
                DataManageVM.Instance.IsStopping = false;
                DataManageVM.Instance.ScanDownDataTip = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_Scaning");

                string cryptoBackDir = string.Empty;
                // Encrypted backups follow the same cache-then-dialog rule as Restore; unlike
                // there, the model's BackupPath is left alone here and replaced further down.
                if (context1.IsEncrypted)
                {  //加密数据，需要先解密
                    BackupFileInfo bInfo = new BackupFileInfo();
                    var backupPath = SelectedItem.BackupPath;
                    bInfo.Path = SelectedItem.BackupPath;
                    bInfo.Size = (ulong)DiskHelper.GetFolderSize(backupPath);
                    bInfo.Date = TimeHelper.ToStr(SelectedItem.BackupDate, "yyyy-MM-dd");
                    bInfo.IsEncrypted = true;

                    if (IMBackRestoreVM.Instance.dicEncryptBackups.ContainsKey(backupPath))
                    {
                        var unEncryptFolder = IMBackRestoreVM.Instance.dicEncryptBackups[backupPath];
                        if (Directory.Exists(unEncryptFolder))
                        {
                            var mbdbPath = Path.Combine(unEncryptFolder, "Manifest.mbdb");
                            var dbPath = Path.Combine(unEncryptFolder, "Manifest.db");
                            if (File.Exists(mbdbPath) || File.Exists(dbPath))
                                cryptoBackDir = unEncryptFolder;  //已存在解密过的数据
                        }
                    }

                    if (string.IsNullOrEmpty(cryptoBackDir))
                    {
                        BackupDecryptDialog d = new BackupDecryptDialog(bInfo, false)
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        };
                        d.ShowDialog();
                        if (!d.IsDecrypted)
                            return;
                        //再次进入后加密的需要将IsEncrypte 置为false
                        context1.IsEncrypted = false;
                        cryptoBackDir = d.DecryptedFolder; //记录解密后的备份
                        IMBackRestoreVM.Instance.dicEncryptBackups[backupPath] = d.DecryptedFolder;
                    }
                }
                else
                {
                    // An unencrypted model may still be an encrypted backup decrypted earlier; if
                    // its path is a key of the cache the decrypted folder is used, otherwise the
                    // path itself.
                    if (IMBackRestoreVM.Instance.dicEncryptBackups.ContainsKey(context1.BackupPath))
                    {
                        cryptoBackDir = IMBackRestoreVM.Instance.dicEncryptBackups[context1.BackupPath];
                    }
                    else
                    {
                        cryptoBackDir = context1.BackupPath;
                    }
                }

                // The 'messages' database is removed before the new scan starts.
                SqliteDBHelper.Instance.DeleteDatabase("messages");

                // CurrentBackModel is context1, so this points the viewed backup at the folder
                // actually scanned; the empty check keeps the original path when cryptoBackDir is
                // empty.
                CurrentBackModel.BackupPath = string.IsNullOrEmpty(cryptoBackDir) ? context1.BackupPath : cryptoBackDir;  //将备份替换为解密后备份
                var backupPath2 = cryptoBackDir;
                // The backup's UUID is handed to DataSelectVM for the scan.
                DataSelectVM.Instance.iTunesBackupUUID = context1.UUID;
                ScanData(backupPath2, context1.BackupDeviceName);
            }
            catch (Exception)
            { }
        }

        private void ScanData(string backUpPath, string deviceName)
        {
            // Prepares DataManageVM for a scan of one backup folder and starts the analysis. On
            // the calling thread it sets the title, clears old data, adds the data-type entries
            // for IMType, shows DataManageView in scanning state and starts its progress timer.
            // The analysis itself runs on a background task, and exceptions on the calling thread
            // are swallowed.
            try
            {
                DataManageVM.Instance.Title = deviceName;
                DataManageVM.Instance.ClearAllData(true);
                Common.InitMessageChecked();
                Common.IsNeedExecuteSearch = true;
                // Most apps get a message entry carrying a BackupOptionType and an attachment
                // entry with only a SwitchType; IMType.Viber gets three entries, IMType.Instagram
                // one, and IMType.Kik entries also set DataCategoryType.
                switch (IMType)
                {
                    case IMType.WeChat:
                        ////message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WeChatMessage"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WeChat.png",
                                    DataType = BackupOptionType.IM_WECHAT,
                                    SwitchType = DataManageType.WeChat
                                });
                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WeChatAttachements"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WeChat.png",
                                    SwitchType = DataManageType.WeChatAttachment
                                });
                        break;
                    case IMType.WhatsApp:
                        ////message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WhatsAppMessage"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WhatsApp.png",
                                    DataType = BackupOptionType.IM_WHATSAPP,
                                    SwitchType = DataManageType.WhatsApp
                                });
                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_WhatsAppAttachements"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/WhatsApp.png",
                                    SwitchType = DataManageType.WhatsAppAttachment
                                });
                        break;
                    case IMType.KakaoTalk:
                        ////message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_kakaotalk"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kakaotalk.png",
                                    DataType = BackupOptionType.IM_KAKAOTALK,
                                    SwitchType = DataManageType.KakaoTalk
                                });
                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_kakaotalk_attachments"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kakaotalk.png",
                                    SwitchType = DataManageType.KakaoTalkAttachment
                                });
                        break;
                    case IMType.Line:
                        ////message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_LINEMessage"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                                    DataType = BackupOptionType.IM_LINE,
                                    SwitchType = DataManageType.Line
                                });
                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_LINEAttachements"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                                    SwitchType = DataManageType.LineAttachment
                                });
                        break;
                    case IMType.Viber:
                        //  message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(new DataModel
                        {
                            TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberCalls"),
                            ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png",
                            DataType = BackupOptionType.IM_VIBER,
                            SwitchType = DataManageType.ViberCall
                        });

                        DataManageVM.Instance.ThreePartDataTypeItems.Add(new DataModel
                        {
                            TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberMessages"),
                            ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png",
                            DataType = BackupOptionType.IM_VIBER,
                            SwitchType = DataManageType.Viber
                        });

                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(new DataModel
                        {
                            TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_ViberAttachements"),
                            ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png",
                            DataType = BackupOptionType.IM_VIBER,
                            SwitchType = DataManageType.ViberAttachment
                        });
                        break;
                    case IMType.Instagram:
                        ////message soure file
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(
                                new DataModel
                                {
                                    TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_InstagramMessage"),
                                    ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Instagram.png",
                                    DataType = BackupOptionType.IM_INSTAGRAM,
                                    SwitchType = DataManageType.Instagram
                                });
                        break;
                    case IMType.Kik:
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(new DataModel
                        {
                            TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_KikMessages"),
                            ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kik.png",
                            DataType = BackupOptionType.IM_KIK,
                            SwitchType = DataManageType.Kik,
                            DataCategoryType = DataCategory.ThirdApp
                        });

                        ////message attachement
                        DataManageVM.Instance.ThreePartDataTypeItems.Add(new DataModel
                        {
                            TypeName = Components.LanSer.GetString("ICR_ListView_Parameter_KikAttachements"),
                            ImgPath = "/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kik.png",
                            DataType = BackupOptionType.IM_KIK,
                            SwitchType = DataManageType.KikAttachment,
                            DataCategoryType = DataCategory.ThirdApp
                        });
                        break;
                }
                //20181219增加扫描统计
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppScan, GAction.ScanStart, "");
                // The view switches to DataManageView before the analysis task starts, so the
                // scanning state shows at once.
                MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
                DataManageVM.Instance.SelectedDataTypeView = new ScanEmptyView();
                DataManageVM.Instance.RecoverTypes.Clear();
                DataManageVM.Instance.ButtonsEnable = false;
                DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
                DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadingRecord" : "ICR_Scanning");
                DataManageVM.Instance.IncreaseTimer(100, 5, 0.1);
                // The analysis runs on its own task; DataSelectVM.Instance is handed to
                // DataAnalysisHelper, and its AnalysisFinished flags are cleared right before
                // StartAnalysis so completion is detected afresh.
                Task.Factory.StartNew(() =>
                {
                    //Init Config DB
                    SqliteDBHelper.Instance.InitDb("messges");
                    DataAnalysisHelper analysis = new DataAnalysisHelper(DataAnalysisHelper.AnalysisMode.BackupFolder, DataSelectVM.Instance, 0.95, true);
                    EnumScanType scanType = EnumScanType.WhatsApp;
                    // Maps IMType to EnumScanType; values without a case use the WhatsApp scan
                    // type, the same as the variable's initial value.
                    switch (IMType)
                    {
                        case IMType.WeChat:
                            scanType = EnumScanType.WeChat;
                            break;
                        case IMType.WhatsApp:
                            scanType = EnumScanType.WhatsApp;
                            break;
                        case IMType.KakaoTalk:
                            scanType = EnumScanType.Kakao;
                            break;
                        case IMType.Line:
                            scanType = EnumScanType.LINE;
                            break;
                        case IMType.Viber:
                            scanType = EnumScanType.Viber;
                            break;
                        case IMType.Instagram:
                            scanType = EnumScanType.Instragram1;
                            break;
                        case IMType.Kik:
                            scanType = EnumScanType.Kik;
                            break;
                        default:
                            scanType = EnumScanType.WhatsApp;
                            break;
                    }

                    // kakao db file decrypt 
                    if (Equals(EnumScanType.Kakao, scanType))
                    {
                        int state = DeviceManager.GetInstance().KakaotalkDBMessageDectypt(backUpPath, 0);
                        Logger.Info(string.Format("IMBack KakaotalkDBMessageDectypt is :{0}", state));
                    }

                    analysis.AddAnalysisType(scanType);
                    DataRecoverVM.Instance.strDeviceName = deviceName;
                    DataSelectVM.Instance.AnalysisFinished = false;
                    DataSelectVM.Instance.AnalysisFinished_Dll = false;
                    //开始分析
                    analysis.StartAnalysis(backUpPath);
                });
            }
            catch (Exception)
            { }
        }
        #endregion
        #region SelectedCurrentCommand
        RelayCommand _selectedCurrentCommand;

        public RelayCommand SelectedCurrentCommand
        {
            get
            {
                if (_selectedCurrentCommand == null)
                    _selectedCurrentCommand = new RelayCommand(SelectedCurrent, o => { return o != null; });
                return _selectedCurrentCommand;
            }
        }
        private void SelectedCurrent(object para)
        {
            // Makes the clicked backup the only one marked IsSelected; the CanExecute test
            // requires a non-null parameter.
            BackupModel context1 = para as BackupModel;
            foreach (var item in Items)
            {
                item.IsSelected = false;
            }
            context1.IsSelected = true;
        }
        #endregion
        #region RestoreRetryCommand
        RelayCommand _restoreRetryCommand;

        public RelayCommand RestoreRetryCommand
        {
            get
            {
                if (_restoreRetryCommand == null)
                    _restoreRetryCommand = new RelayCommand(RestoreRetry);
                return _restoreRetryCommand;
            }
        }
        private void RestoreRetry(object obj)
        {
            // Retry after a failed restore. If the current device id equals the one BeginRestore
            // recorded, the restore restarts directly with the same SelectedItem, skipping
            // RestoreImmedieately's checks. Otherwise the user is asked to reconnect.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.UserOperate, GAction.RestoreFailedTryAgain,
                GALabel.GetInstance().AppFunctionSelect);
            var curdeviceId = DeviceManager.GetInstance().GetCurDeviceId();
            var hasDv = DeviceManager.GetInstance().HasDevice();
            if (curdeviceId.Equals(currentDeviceId))
            {
                BeginRestore();
                return;
            }
            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ReConnectDeviceRetry"), string.Empty,
                Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
            // After a device change, a restore started from the data view (2) returns there, and
            // any other source returns to the backup list.
            if (IMBackRestoreVM.Instance.ReadyToRestoreFrom == 2)
            {
                MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
            }
            else
            {
                State = BackUpOrRestoreState.ViewBackupHistory;
            }
        }
        #endregion
        #endregion
        #region Function
        /// <summary>
        /// 开始备份
        /// </summary>
        private void BeginBackup()
        {
            // Runs one backup. On the calling thread it picks the drive with the most free space,
            // ensures the app's folder exists and creates a fresh token source. A long-running
            // task resets progress, sets State to IsBackUp, builds a new CurrentBackModel and
            // calls the blocking DeviceBackup. It then handles cancellation, success or failure.
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupStart, string.Format("{0}", IMType));
            var deviceId = DeviceManager.GetInstance().GetCurDeviceId();
            string available_volume = DiskHelper.GetHardDiskLargestFreeSpace(true);
            // The folder is a fixed name plus IMIdentifyStr on the chosen drive, the layout
            // LoadBackupList searches on every drive root.
            string backDirectSave = System.IO.Path.Combine(available_volume, "Peldabex UltData", IMIdentifyStr);
            if (!Directory.Exists(backDirectSave))
            {
                // DeviceBackup receives this directory; LoadBackupList later treats each of its
                // subfolders as one backup.
                Directory.CreateDirectory(backDirectSave);
            }
            // A new token source per backup; BackHome and BackPreview cancel it, and the task
            // checks it only after DeviceBackup returns.
            cancelTS = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                string ageAct = string.Empty;
                string succAct = string.Empty;
                string failAct = string.Empty;
                // Report labels per app; IMType values without a case, such as KakaoTalk and Kik,
                // send empty labels.
                switch (this.IMType)
                {
                    case IMType.WeChat:
                        ageAct = "BackupWechat";
                        succAct = "BackupWechatSuccess";
                        failAct = "BackupWechatFailed";
                        break;
                    case IMType.WhatsApp:
                        ageAct = "BackupWhatsApp";
                        succAct = "BackupWhatsAppSuccess";
                        failAct = "BackupWhatsAppFailed";
                        break;
                    case IMType.Line:
                        ageAct = "BackupLINE";
                        succAct = "BackupLINESuccess";
                        failAct = "BackupLINEFailed";
                        break;
                    case IMType.Viber:
                        ageAct = "BackupViber";
                        succAct = "BackupViberSuccess";
                        failAct = "BackupViberFailed";
                        break;
                    case IMType.Instagram:
                        ageAct = "BackupInstagram";
                        succAct = "BackupInstagramSuccess";
                        failAct = "BackupInstagramFailed";
                        break;
                    default:
                        break;
                }
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BeginBackup, ageAct);
                BackUpPercent = 0;
                // Ten one-second ticks of 0.5 each carry BackUpPercent from 0 to 5 during the
                // first ten seconds, after which the timer stops itself.
                InitBackupTimer(10);
                // IsHomeBackBtnEnable is cleared after the State assignment because the setter
                // sets it to true for every state except IsRestore; swapping the two lines would
                // leave the buttons enabled.
                State = BackUpOrRestoreState.IsBackUp;
                GALabel.GetInstance().UserClickPage = "ICR_Backup";
                IsHomeBackBtnEnable = false;
                IsbackupDeviceInfo = string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceHasConnect"), ConnectDeviceInfo, IMName);
                IsbackupDataTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_DataWaitPatient"), IMName);
                // The helper is constructed with this view model and not stored here.
                new SocialAppBackupRetoreHelper(this);
                var backUpModel = new BackupModel();
                // The new model gets device name, date and UUID but no BackupPath; the path is
                // filled from BeginBackFoleder once the backup ends or fails.
                backUpModel.BackupDeviceName = DeviceManager.GetInstance().GetCurDeviceModel(1);
                backUpModel.BackupDate = DateTime.Now;
                CurrentBackModel = backUpModel;
                backUpModel.UUID = DeviceManager.GetInstance().GetCurDeviceUuid();
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                // Home and back are re-enabled after 5 seconds whatever the progress, so a running
                // backup can then be cancelled through BackHome or BackPreview.
                Task.Delay(5000).ContinueWith(t =>
                {
                    IsHomeBackBtnEnable = true;
                    return true;
                });
                // For iOS 16.1 and later, and for 15.7.1 up to but not including 16.0, a passcode
                // dialog runs on the UI thread during the backup: 16.0.3 and 15.7 show nothing,
                // 15.7.2 and 16.2 show it. Closing it without success stops the device backup.
                Task.Factory.StartNew(() =>
                {
                    var defaultdevi = DeviceManager.GetInstance().GetCurDeviceObj();
                    if (defaultdevi != null)
                    {
                        var deviceProductVersion = defaultdevi?.Property?.ProductVersion;
                        if (!string.IsNullOrWhiteSpace(deviceProductVersion))
                        {
                            System.Version deviceOsVersion = new System.Version(deviceProductVersion);
                            if (deviceOsVersion >= new System.Version(16, 1) 
                                || (deviceOsVersion >= new System.Version(15, 7, 1) && deviceOsVersion < new System.Version(16, 0)))
                            {
                                Execute.OnUIThread(() =>
                                {
                                    ShowInputPwdDialog f = ShowInputPwdDialog.GetInstance(ShowInputPwdType.SettingsSocialAppDataCallback, string.Empty);
                                    if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                                    {
                                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.InputPass, "Null");
                                    }
                                    f.ShowDialog();
                                    if (!f.IsOperateSucces)
                                    {
                                        Logger.Info("User closed 16.1 passcode dialog_2");
                                        DeviceManager.GetInstance().StopBackUp();
                                    }
                                });
                            }
                        }
                    }
                }, TaskCreationOptions.None);
                // DeviceBackup blocks until the backup ends and returns 0 on success or an error
                // code; the passcode dialog is force-closed afterwards in case it is still open.
                int devSize = DeviceManager.GetInstance().DeviceBackup(backDirectSave, GetBackOrRestoreNum(), 0);
                ShowInputPwdDialog.ForceCloseWindow();
                watch.Stop();
                // Elapsed minutes rounded half away from zero, so 2.5 minutes is reported as 3min
                // and 0.4 minutes as 0min.
                var ts = Math.Round(watch.Elapsed.TotalMinutes, 0, MidpointRounding.AwayFromZero);
                // Cancellation is checked first, so a backup stopped from BackHome or BackPreview
                // ends in ReadyToBackUp without any failure handling; the caller has already
                // deleted the partial folder.
                if (cancelTS.Token.IsCancellationRequested)
                {
                    Logger.Info("Social App Backup has Canceled!");
                    State = BackUpOrRestoreState.ReadyToBackUp;
                    return;
                }
                if (devSize == 0)
                {
                    Logger.Info("Social App Backup Success!");
                    var defaultdevi = DeviceManager.GetInstance().GetCurDeviceObj();
                    var deviceProductVersion = defaultdevi == null ? string.Empty : defaultdevi.Property.ProductVersion;
                    System.Version deviceOsVersion = new System.Version(string.IsNullOrWhiteSpace(deviceProductVersion) ? "99.0.0" : deviceProductVersion);
                    if (deviceOsVersion.Major < 13)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.UnderiOS13AppBackupTime, string.Format("{0}min", ts));
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.iOS13AppBackupTime, string.Format("{0}min", ts));
                    }
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSuccess, succAct);
                    // On success the backup folder gets an empty BackupInfo.txt; LoadBackupList
                    // deletes any backup subfolder without it, so this marker is what makes the
                    // backup appear in the list.
                    if (Directory.Exists(BeginBackFoleder))
                    {
                        CurrentBackModel.BackupPath = BeginBackFoleder;
                        var hiddenFile = Path.Combine(BeginBackFoleder, "BackupInfo.txt");
                        if (!File.Exists(hiddenFile))
                        {
                            var tempFileSteam = File.Create(hiddenFile);
                            tempFileSteam.Close();
                            tempFileSteam.Dispose();
                        }
                    }
                    // State becomes BackupSuccess even when BeginBackFoleder does not exist, in
                    // which case no marker is written and BackupPath stays unset.
                    State = BackUpOrRestoreState.BackupSuccess;
                    backupEndTime = DateTime.Now;
                    var seconds = Convert.ToInt32((backupEndTime - backupStartTime).Seconds);
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupSucc, string.Format("{0}", IMType));
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupTime, string.Format("{0}&{1}", IMType, seconds));
                }
                else
                {
                    if (!Common.IsBackupFailedByCloseApp)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupFailed, failAct);
                    }
                    Logger.Info(string.Format("Social App Backup Failed,the Backup failed code is {0}!", devSize));
                    // After a failure the task waits one second, then compares the device id with
                    // the one read at the start; a different id is handled as a disconnect, ahead
                    // of any error code.
                    System.Threading.Thread.Sleep(1000);
                    var curdeviceId = DeviceManager.GetInstance().GetCurDeviceId();
                    if (!deviceId.Equals(curdeviceId))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "DeviceHasDisconnect");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_DeviceHasDisconnect");
                        GALabel.GetInstance().UserClickPage = "BackupFailed";
                        // The path is set before DeleteUnCompleteBackup so the partial folder is
                        // the one removed.
                        CurrentBackModel.BackupPath = BeginBackFoleder;
                        State = BackUpOrRestoreState.BackUpFailed;
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupFailedPage, string.Format("{0}", IMType));
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupErrorCode, string.Format("{0}&DeviceIsnull&error{1}", IMType, devSize));
                        Execute.OnUIThread(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ReConnectDeviceRetry"), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                        });
                        DeleteUnCompleteBackup();
                    }
                    else if (devSize == 33)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "NoEnoughDiskSpace");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_NoEnoughDiskSpace");
                        Execute.OnUIThread(() =>
                        {
                            if (OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ComputerSpcaeNotEnougth"), string.Empty,
                            Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow) == MessageBoxResult.OK)
                            {
                                State = BackUpOrRestoreState.ReadyToBackUp;
                                DeleteUnCompleteBackup();
                            }
                        });
                    }
                    else if (devSize == 23)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BackupSituation, "NoEnoughDeviceSpace");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppBackupSituation, GALabel.GetInstance().AppFunctionSelect + "_NoEnoughDeviceSpace");
                        Execute.OnUIThread(() =>
                        {
                            if (OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceSpcaeNotEnougth"), 100), string.Empty,
                           Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow) == MessageBoxResult.OK)
                            {
                                State = BackUpOrRestoreState.ReadyToBackUp;
                                DeleteUnCompleteBackup();
                            }
                        });
                    }
                    else
                    {
                        // Any other code leaves State at BackUpFailed, reports the device type
                        // when a device is still present, and deletes the partial backup.
                        State = BackUpOrRestoreState.BackUpFailed;
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupFailedPage, string.Format("{0}", IMType));
                        if (DeviceManager.GetInstance().GetCurDeviceObj() != null)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupErrorCode, string.Format("{0}&{1}&error{2}", IMType, DeviceManager.GetInstance().GetCurDeviceObj().DeviceType, devSize));
                        }
                        else
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppBackup, GAction.BackupErrorCode, string.Format("{0}&DeviceIsnull&error{1}", IMType, devSize));
                        }
                        DeleteUnCompleteBackup();
                        return;
                    }

                }
            }, cancelTS.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        /// <summary>
        /// 开始恢复
        /// </summary>
        private void BeginRestore()
        {
            // Runs the restore on a thread-pool task: records the device id for RestoreRetry, sets
            // State to IsRestore, points CurrentBackModel at SelectedItem and calls the blocking
            // DeviceRestoerApp with SelectedItem.BackupPath and the RestoreAppType for IMType. The
            // try covers only starting the task; exceptions inside the task do not reach it.
            try
            {
                Task.Run(() =>
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.RestoreStart, string.Format("{0}", IMType));
                    RestorePercent = 0;
                    var curdeviceId = DeviceManager.GetInstance().GetCurDeviceId();
                    // Recorded before the restore so both the disconnect check below and
                    // RestoreRetry compare against this device.
                    currentDeviceId = curdeviceId;
                    IsRestoreDataTip = string.Format(Components.LanSer.GetString("ICR_SocialApp_IsRestoreAppData"), IMName, ConnectDeviceInfo);
                    IsRestoreDataInfo = string.Format(Components.LanSer.GetString("ICR_SocialApp_RestoreBePatient"), IMName);
                    State = BackUpOrRestoreState.IsRestore;
                    new SocialAppBackupRetoreHelper(this);
                    CurrentBackModel = SelectedItem;
                    RestoreAppType appType = RestoreAppType.IM_WHATSAPP;
                    string beginRestoreAct = string.Empty;
                    string successRestoreAct = string.Empty;
                    string failedRestoreAct = string.Empty;
                    // IMType values without a case keep IM_WHATSAPP as the restore type and send
                    // empty report labels.
                    switch (IMType)
                    {
                        case IMType.WeChat:
                            appType = RestoreAppType.IM_WECHAT;
                            beginRestoreAct = "BeginRestoreWechat";
                            successRestoreAct = "RestoreWechatSuccess";
                            break;
                        case IMType.WhatsApp:
                            appType = RestoreAppType.IM_WHATSAPP;
                            beginRestoreAct = "BeginRestoreWhatsApp";
                            successRestoreAct = "RestoreWhatsAppSuccess";
                            break;
                        case IMType.Line:
                            appType = RestoreAppType.IM_LINE;
                            beginRestoreAct = "BeginRestoreLINE";
                            successRestoreAct = "RestoreLINESuccess";
                            break;
                        case IMType.Viber:
                            appType = RestoreAppType.IM_VIBER;
                            beginRestoreAct = "BeginRestoreViber";
                            successRestoreAct = "RestoreViberSuccess";
                            break;
                        default:
                            break;
                    }
                    var backedFodler = SelectedItem.BackupPath;
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RestoreSocialApp, GAction.SocialAppRecoveryStart, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.BeginRestore, beginRestoreAct);
                    int ret = DeviceManager.GetInstance().DeviceRestoerApp(backedFodler, appType);
                    // 0 means success; other results are handled in the same order as backup
                    // failures: a changed device id after one second, then 33 for computer space,
                    // 23 for device space, else a plain failure.
                    if (ret == 0)
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RestoreSocialApp, GAction.SocialAppRecoverySuccess, "");
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSuccess, successRestoreAct);
                        Logger.Info("Social App Restore Success！");
                        State = BackUpOrRestoreState.ReStoreSuccess;
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.RestoreSucc, string.Format("{0}", IMType));
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SocialAppRestore, GAction.RestoreFailed, string.Format("{0}", IMType));
                        Logger.Info(string.Format("Social App Restore Failed，Restore Code is {0}！", ret));
                        System.Threading.Thread.Sleep(1000);
                        if (!DeviceManager.GetInstance().GetCurDeviceId().Equals(curdeviceId))
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.RestoreSituation, "RestoreDeviceHasDisconnect");
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.AppSituation, GAction.AppRestoreSituation, GALabel.GetInstance().AppFunctionSelect + "_RestoreDeviceHasDisconnect");
                            State = BackUpOrRestoreState.ReStoreFailed;
                            Execute.OnUIThread(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ReConnectDeviceRetry"), string.Empty,
                                Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                            });
                        }
                        // not enough pc disk space
                        else if (ret == 33)
                        {
                            Execute.OnUIThread(() =>
                            {
                                State = BackUpOrRestoreState.ReStoreFailed;
                                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_SocialApp_ComputerSpcaeNotEnougth"), string.Empty,
                                Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                            });
                        }
                        //not enough device space
                        else if (ret == 23)
                        {
                            Execute.OnUIThread(() =>
                            {
                                State = BackUpOrRestoreState.ReStoreFailed;
                                OkMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("ICR_SocialApp_DeviceSpcaeNotEnougth"), 100), string.Empty,
                                Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                            });
                        }
                        else
                        {
                            State = BackUpOrRestoreState.ReStoreFailed;

                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        private int GetBackOrRestoreNum()
        {
            // Per-app constant passed as the second argument of DeviceBackup; each listed IMType
            // has its own value, and any other value shares the one for IMType.WhatsApp.
            switch (IMType)
            {
                case IMType.WeChat:
                    return 0x800000;
                case IMType.WhatsApp:
                    return 0x2000;
                case IMType.Line:
                    return 0x1000000;
                case IMType.Viber:
                    return 0x8000;
                case IMType.Instagram:
                    return 0x20000000;
                case IMType.KakaoTalk:
                    return 0x10000000;
                case IMType.Kik:
                    return 0x10000;
                default:
                    return 0x2000;
            }
        }
        /// <summary>
        /// 设备断开连接
        /// </summary>
        /// <param name="obj"></param>
        private void DeviceDisconnectEvent(IDeviceContext obj)
        {

        }
        /// <summary>
        /// 设备连接
        /// </summary>
        /// <param name="obj"></param>
        private void DeviceConnectEvent(IDeviceContext obj)
        {

        }
        /// <summary>
        /// 获取所有除外置硬盘的硬盘目录
        /// </summary>
        /// <param name="ignoreExternal"></param>
        /// <returns></returns>
        private List<string> GetHardDisksRoots(bool ignoreExternal)
        {
            // Lists root directory names, such as C:\, of ready drives, skipping optical, network,
            // RAM and rootless drives. With ignoreExternal true it also drops removable drives and
            // those DiskHelper lists as external; LoadBackupList passes false, so backups on
            // external drives are listed too.
            var externalHards = DiskHelper.GetExternalHardDisks();
            return DriveInfo.GetDrives().Where(p =>
            {
                return p.DriveType != DriveType.CDRom &&
                p.DriveType != DriveType.Network &&
                p.DriveType != DriveType.NoRootDirectory &&
                p.DriveType != DriveType.Ram &&
                p.IsReady &&
                (!ignoreExternal || (p.DriveType != DriveType.Removable && !externalHards.Contains(p.Name)));
            }).Select(p => p.RootDirectory.Name).ToList();
        }
        /// <summary>
        /// 载入需要恢复的备份
        /// </summary>
        private void LoadBackupList()
        {
            // Rebuilds Items from disk and from IMBackRestoreVM.Instance.BackupItemsByiTunes.
            // Every drive root is searched for the app's backup folder, each subfolder there being
            // one backup candidate. Results are sorted newest first, the newest is selected, and
            // folder sizes are measured afterwards on a background task.
            Items.Clear();
            var roots = GetHardDisksRoots(false);
            List<string> backupFolders = new List<string>();
            foreach (string root in roots)
            {
                string backup_save_path = Path.Combine(root, "Peldabex UltData", IMIdentifyStr);
                if (Directory.Exists(backup_save_path))
                {
                    backupFolders.Add(backup_save_path);
                }
            }
            // The empty view is turned on while loading and settled from the final count at the
            // end.
            IsShowEmptyView = true;
            List<BackupModel> backList = new List<BackupModel>();
            foreach (var item in backupFolders)
            {
                var backups = Directory.GetDirectories(item);
                if (backups.Length > 0)
                {
                    foreach (var backupSubFolder in backups)
                    {
                        // Subfolders without the BackupInfo.txt marker are deleted as unfinished
                        // backups, not merely skipped; a deletion error is logged and the loop
                        // goes on.
                        if (!File.Exists(Path.Combine(backupSubFolder, "BackupInfo.txt")))
                        {
                            try
                            {
                                DiskHelper.DeleteDirectory(backupSubFolder);
                                continue;
                            }
                            catch (Exception ex)
                            {
                                Logger.Info(ex.ToString());
                                continue;
                            }
                        }
                        BackupModel backModel = new BackupModel();
                        backModel.IsiTunesBackup = false;
                        var backInfo = SocialAppHelper.AnalysisAppBackupInfo(backupSubFolder);

                        var backSysVersion = SocialAppHelper.GetSysVersionFromBackupData(backupSubFolder);

                        // A marked subfolder is still skipped when its backup info cannot be read
                        // or it reports no system version.
                        if (backInfo == null || string.IsNullOrEmpty(backSysVersion))
                        {
                            continue;
                        }
                        string[] sysVer = backSysVersion.Split('.');
                        // Only major and minor of the backup's system version are compared: 12.4.1
                        // becomes 12.4 and is kept, 9.3.5 becomes 9.3 and is dropped as below
                        // 10.0.
                        if (new Version(int.Parse(sysVer[0]), int.Parse(sysVer[1])) < new Version(10, 0))
                        {
                            continue;
                        }
                        try
                        {
                            backModel.BackupPath = backupSubFolder;
                            backModel.AppVersion = backInfo.SocialAppVersion;
                            // Dates are parsed with the invariant culture; on a failure the error
                            // is logged and the model is still added with the fields set before
                            // the exception.
                            backModel.BackupDate = DateTime.Parse(backInfo.Date,
                                  System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            backModel.BackupDeviceName = backInfo.Name;
                            backModel.SysVersion = backInfo.Model;
                            backModel.UUID = backInfo.Uuid;
                            backModel.IsEncrypted = backInfo.IsEncrypted;
                        }
                        catch (Exception)
                        {
                            Logger.Error("SocialApp : Failed to Convert DateTime: " + backInfo.Date);
                        }
                        backList.Add(backModel);
                    }
                }
            }

            // Entries of BackupItemsByiTunes are added only when they hold this app's data; the
            // out value of that check is stored in AppVersion.
            foreach (var itunes in IMBackRestoreVM.Instance.BackupItemsByiTunes)  //查找itunes备份文件下是否存在app数据
            {
                var dbPath = string.Empty;
                if (SocialAppHelper.IsHasBackupAppDataFromPlist(itunes.BackupPath, out dbPath))
                {
                    itunes.AppVersion = dbPath;
                    backList.Add(itunes);
                }
            }

            backList.ForEach(x => x.IsSelected = false);

            // Sorted by BackupDate descending, so the newest backup comes first and becomes
            // SelectedItem.
            foreach (var item in from p in backList orderby p.BackupDate descending select p)
            {
                Items.Add(item);
            }
            // The newest item is selected both as SelectedItem and through its IsSelected flag,
            // after every flag was cleared above.
            SelectedItem = Items.Count > 0 ? Items.First() : null;
            if (SelectedItem != null)
                SelectedItem.IsSelected = true;

            // Sizes are measured off the UI thread after the list is shown; HasCaculatedSize keeps
            // an item from being measured twice, and a failure is logged and still marks the item
            // done.
            Task.Run(() =>
            {
                foreach (var item in backList)
                {
                    if (!item.HasCaculatedSize)
                    {
                        try
                        {
                            item.BackupSize = DiskHelper.GetFolderSize(item.BackupPath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("SocialApp : Failed to Calculate Backup File Size. {0}", ex);
                        }
                        item.HasCaculatedSize = true;
                    }
                }
            });
            if (Items.Count > 0)
            {
                IsShowEmptyView = false;
            }
            else
            {
                IsShowEmptyView = true;
            }
        }
        /// <summary>
        /// Token source of the current backup, created by BeginBackup and cancelled by BackHome and
        /// BackPreview; null until the first backup, which both handlers check before cancelling.
        /// </summary>
        CancellationTokenSource cancelTS;
        /// <summary>
        /// Stops, closes and disposes the progress timer and clears the field; does nothing when no
        /// timer exists. The timer's own handler calls it once the count runs out.
        /// </summary>
        public void KillBackupTimer()
        {
            if (_backupTimer != null)
            {
                _backupTimer.Stop();
                _backupTimer.Close();
                _backupTimer.Dispose();
                _backupTimer = null;
            }
        }
        Timer _backupTimer;
        /// <summary>
        /// Replaces any running progress timer with a one-second timer. duration is captured by the
        /// handler and counted down, each tick adding 0.5 to BackUpPercent; at 0 the timer kills
        /// itself, so duration 10 adds 5 in total.
        /// </summary>
        private void InitBackupTimer(int duration)
        {
            KillBackupTimer();
            _backupTimer = new Timer(1000);
            _backupTimer.Elapsed += (x, y) =>
            {
                if (duration > 0)
                {
                    duration--;
                    BackUpPercent += 0.5d;
                }
                else
                {
                    duration = 0;
                    KillBackupTimer();
                }

            };
            _backupTimer.AutoReset = true;
            _backupTimer.Enabled = true;
            _backupTimer.Start();
        }

        /// <summary>
        /// Static, so deletions of unfinished backups are serialized across all instances of this
        /// view model, whether called from the backup task or from UI handlers.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// 删除未完成的备份
        /// </summary>
        public void DeleteUnCompleteBackup()
        {
            // Deletes the folder named by CurrentBackModel.BackupPath if it exists, which is why
            // callers set that path to the backup folder first; a null model or missing folder
            // does nothing, and deletion errors are swallowed.
            lock (_lock)
            {
                if (CurrentBackModel != null && Directory.Exists(CurrentBackModel.BackupPath))
                {
                    try
                    {
                        var backup_path = CurrentBackModel.BackupPath;
                        if (Directory.Exists(backup_path))
                        {
                            DiskHelper.DeleteDirectory(backup_path);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

        }
        #endregion
    }
}
