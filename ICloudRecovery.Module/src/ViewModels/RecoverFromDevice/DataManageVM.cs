/*
 * Holds the state of a scan-and-recover screen as one shared view model, reached only through the
 * lazily created Instance. Most members are bindable properties that raise a change notification
 * named after themselves whenever they are set, so views bound to them refresh. ScanPercent is the
 * exception: it limits its notifications to about one per half second. Commands are created on
 * first access and reused afterwards. The back commands call ClearAllData and change the main view
 * only when it returns true, choosing the target view from MainViewModel's current recovery mode.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AppService;
using AppService.Component;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Events;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Manager;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : AppService.VVM.ViewModelBase
    {
        /// <summary>
        /// Language service reference; nothing shown here assigns or reads it, and the properties
        /// below fetch strings through Components.LanSer instead.
        /// </summary>
        AppService.Component.ILanguageService LanService;

        static DataManageVM _instance;
        /// <summary>
        /// Single shared instance, created on first read and never replaced, so every caller shares
        /// the same scan state.
        /// </summary>
        public static DataManageVM Instance
        {
            get {
                // Double-checked locking: the outer null test skips the lock once the instance
                // exists, and the inner test stops a second thread that waited on the lock from
                // creating another instance.
                if (_instance == null)
                {
                    lock (_objLock) {
                        if (_instance == null)
                        {
                            _instance = new DataManageVM();
                        }                        
                    }
                }
                return _instance; }           
        }
        AppService.Component.ILanguageService _languageSer;

        /// <summary>
        /// Private, so instances come only from Instance, and Init therefore runs once for the
        /// shared instance.
        /// </summary>
        private DataManageVM()
        {
            Init();
        }
        
        /// <summary>
        /// The screen starts out showing an empty scan view until another view is assigned.
        /// </summary>
        private object _selectedDataTypeView = new ScanEmptyView();
        public object SelectedDataTypeView
        {
            get { return _selectedDataTypeView; }
            set
            {
                _selectedDataTypeView = value;
                this.RaisePropertyChanged("SelectedDataTypeView");
            }
        }


        private object _dataFileterView;
        public object DataFileterView
        {
            get { return _dataFileterView; }
            set
            {
                _dataFileterView = value;
                this.RaisePropertyChanged("DataFileterView");
            }
        }


        /// <summary>
        /// Set while a delayed ScanPercent notification is pending, so further sets in that window
        /// only update the stored value.
        /// </summary>
        bool _isChanged;
        private double _scanPercent;
        /// <summary>
        /// Scan progress whose change notification is throttled rather than raised on every set.
        /// </summary>
        public double ScanPercent
        {
            get
            {
                return _scanPercent;
            }
            set
            {
                // The field is updated at once even when the notification is skipped, so the
                // delayed notification reports the newest value.
                _scanPercent = value;
                if (_isChanged)
                {
                    return;
                }
                _isChanged = true;
                // Only the first set in a window starts the delay; for example, sets at 0 ms, 100
                // ms and 300 ms produce a single notification near 500 ms that carries the 300 ms
                // value. A set after the flag clears starts a new window. The notification is
                // raised from a thread-pool thread.
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    _isChanged = false;
                    this.RaisePropertyChanged("ScanPercent");
                });
            }
        }

        private double _percentInternal;
        public double PercentInternal
        {
            get { return _percentInternal; }
            set
            {
                _percentInternal = value;
                this.RaisePropertyChanged("PercentInternal");
            }
        }

        public long RecoverToPC_Size
        {
            get;
            set;
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        string _sacnTitleKey, _sacnTitle;
        int _findFileCount;
        /// <summary>
        /// Public field with no change notification, so binding to it does not update the view.
        /// </summary>
        public long _findFileSizeTmp;
        string _fileSize;
        string _findFileSize = "0B";
        public string SacnTitle
        {
            get { return _sacnTitle; }
            set { _sacnTitle = value; this.RaisePropertyChanged("SacnTitle"); }
        }

        public int FindFileCount
        {
            get { return _findFileCount; }
            set
            {
                _findFileCount = value;
                this.RaisePropertyChanged("FindFileCount");
            }
        }
        public string FindFileSize
        {
            get { return _findFileSize; }
            set
            {
                _findFileSize = value;
                this.RaisePropertyChanged("FindFileSize");
            }
        }

        /// <summary>
        /// Starts from the localized format string with "0B" filled into its placeholder, so bound
        /// text shows something before any count arrives.
        /// </summary>
        string _findFileCountText = string.Format(Components.LanSer.GetString("ICR_FindItemsCount"), "0B");
        public string FindFileCountText
        {
            get { return _findFileCountText; }
            set
            {
                _findFileCountText = value;
                this.RaisePropertyChanged("FindFileCountText");
            }
        }

        /// <summary>
        /// Initialized the same way from the localized size format, with "0B" filled in.
        /// </summary>
        string _findFileSizeText = string.Format(Components.LanSer.GetString("ICR_FindSize"), "0B");
        public string FindFileSizeText
        {
            get { return _findFileSizeText; }
            set
            {
                _findFileSizeText = value;
                this.RaisePropertyChanged("FindFileSizeText");
            }
        }

        ScanResultType _scanResult;
        public ScanResultType ScanResult
        {
            get { return _scanResult; }
            set
            {
                _scanResult = value;
                this.RaisePropertyChanged("ScanResult");
            }
        }

        RecoverType? _currentRecoverType;
        public RecoverType? CurrentRecoverType
        {
            get { return _currentRecoverType; }
            set
            {
                _currentRecoverType = value;
                this.RaisePropertyChanged("CurrentRecoverType");
            }
        }


        BindableCollection<RecoverType> _recoverTypes = new BindableCollection<RecoverType>();
        public BindableCollection<RecoverType> RecoverTypes
        {
            get
            {
               

                return _recoverTypes;
            }
            set
            {
                _recoverTypes = value;
                this.RaisePropertyChanged("RecoverTypes");
            }
        }

        /// <summary>
        /// Read-only and looked up on every get, and it raises no notification, so a view only
        /// picks up a language change when it reads the property again.
        /// </summary>
        public string RecoverButtonText
        {
            get { return Components.LanSer.GetString("ICR_RecoverDevice_Analysis_RecoverPC"); }
        }

        BindableCollection<DataModel> _dataTypeItems = new BindableCollection<DataModel>();
        public BindableCollection<DataModel> DataTypeItems
        {
            get
            {
                return _dataTypeItems;
            }
            set
            {
                _dataTypeItems = value;
                this.RaisePropertyChanged("DataTypeItems");
            }
        }

        BindableCollection<DataModel> _threePartDataTypeItems = new BindableCollection<DataModel>();
        public BindableCollection<DataModel> ThreePartDataTypeItems
        {
            get
            {
                return _threePartDataTypeItems;
            }
            set { _threePartDataTypeItems = value; this.RaisePropertyChanged("ThreePartDataTypeItems"); }
        }

        private DataModel _selectedModel;
        public DataModel SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                _selectedModel = value;
                this.RaisePropertyChanged("SelectedModel");
            }
        }

        /// <summary>
        /// Starts as UnSelect, so the select-all control begins unchecked.
        /// </summary>
        DataSelectedType _selectAllSelectType = DataSelectedType.UnSelect;
        public DataSelectedType SelectAllSelectType
        {
            get { return _selectAllSelectType; }
            set { _selectAllSelectType = value; this.RaisePropertyChanged("SelectAllSelectType"); }
        }


        /// <summary>
        /// Hidden rather than Collapsed by default, so the recover-to-device button keeps its
        /// layout space while invisible.
        /// </summary>
        Visibility _showRecoverToDeviceBtn = Visibility.Hidden;
        public Visibility ShowRecoverToDeviceBtn
        {
            get { return _showRecoverToDeviceBtn; }
            set
            {
                _showRecoverToDeviceBtn = value;
                this.RaisePropertyChanged("ShowRecoverToDeviceBtn");
            }
        }

        bool _isShowDataRevTip;
        public bool IsShowDataRevTip
        {
            get { return _isShowDataRevTip; }
            set
            {
                _isShowDataRevTip = value;

                this.RaisePropertyChanged("IsShowDataRevTip");
            }
        }

        bool _isShowiCloudList;
        public bool IsShowiCloudList
        {
            get { return _isShowiCloudList; }
            set { _isShowiCloudList = value; this.RaisePropertyChanged("IsShowiCloudList"); }
        }

        string _dataRevTipText;
        public string DataRevTipText
        {
            get { return _dataRevTipText; }
            set
            {
                _dataRevTipText = value;
                this.RaisePropertyChanged("DataRevTipText");
            }
        }

        System.Timers.Timer m_timer;
        RecoverDataToPCDialog _recoverDlg;

        bool _stopAnalysisBtnEnable = true;
        public bool StopAnalysisBtnEnable
        {
            get { return _stopAnalysisBtnEnable; }
            set
            {
                _stopAnalysisBtnEnable = value;
                this.RaisePropertyChanged("StopAnalysisBtnEnable");
            }
        }

        string _scanDownDataTip = string.Empty;
        public string ScanDownDataTip
        {
            get { return _scanDownDataTip; }
           set
            {
                _scanDownDataTip = value;
                this.RaisePropertyChanged("ScanDownDataTip");
            }
        }

        bool _isStopping;
        public bool IsStopping
        {
            get { return _isStopping; }
            set
            {
                _isStopping = value;
                this.RaisePropertyChanged("IsStopping");

            }
        }

        /// <summary>
        /// Shared enable flag for the screen's buttons.
        /// </summary>
        bool _buttonsEnable = true;
        public bool ButtonsEnable
        {
            get { return _buttonsEnable; }
            set
            {
                _buttonsEnable = value;
                // Asks WPF to re-query CanExecute on all commands, so buttons whose enablement
                // depends on this flag update without waiting for the next input event.
                CommandManager.InvalidateRequerySuggested();
                this.RaisePropertyChanged("ButtonsEnable");
            }
        }

        /// <summary>
        /// Plain public field with no notification, read and written directly by other code.
        /// </summary>
        public bool IsReadCache = false;

        bool _isClose;
        public bool IsClose
        {
            get { return _isClose; }
            set { _isClose = value;this.RaisePropertyChanged("IsClose"); }
        }


        #region Command
        
        private double m_dbIncreasedValue;
        public DateTime _startRecover;

        public RelayCommand _closeTipCmd;
        /// <summary>
        /// Each command below is built on its first read and the same instance is returned
        /// afterwards, so bindings and the view model always refer to one object.
        /// </summary>
        public RelayCommand CloseTipCmd
        {
            get
            {
                if (_closeTipCmd == null)
                    _closeTipCmd = new RelayCommand(CloseTip);
                return _closeTipCmd;
            }
        }
        /// <summary>
        /// The parameter is ignored; the command only sets IsClose, and bound views react to that
        /// change.
        /// </summary>
        void CloseTip(object para)
        {
            IsClose = true;
        }

        private RelayCommand _backToHomeCommand;
        public RelayCommand BackToHomeCommand
        {
            get
            {
                if (_backToHomeCommand == null)
                    _backToHomeCommand = new RelayCommand(BackToHome);
                return _backToHomeCommand;
            }
        }
        /// <summary>
        /// Asks the user to confirm first; the dialog uses localized title, message and Back/Cancel
        /// button texts.
        /// </summary>
        private void BackToHome(object para)
        {
            // Any result other than Yes, including closing the dialog, leaves the screen as it is.
            if (TS.ControlLibV2.Controls.MessageBox.Show(App.Current.MainWindow, Components.LanSer.GetString("ICR_BackHomeTip2"), Components.LanSer.GetString("ICR_BackHomeTip1"),
                MessageBoxButton.YesNo, MessageBoxImage.None, null,
                Components.LanSer.GetString("ICR_btn_back"),
                Components.LanSer.GetString("ICR_btn_cancel")) != MessageBoxResult.Yes)
            {
                return;
            }

            // Navigation happens only when ClearAllData reports success; passing false tells it
            // not to clear the user's selections.
            if (ClearAllData(false))
            {
                iCloudMethodAction.NavigateHome();
            }
        }

        private RelayCommand _backToDataSelectCommand;
        public RelayCommand BackToDataSelectCommand
        {
            get
            {
                if (_backToDataSelectCommand == null)
                    _backToDataSelectCommand = new RelayCommand(BackToDataSelect);
                return _backToDataSelectCommand;
            }
        }
        /// <summary>
        /// The parameter decides whether ClearAllData also clears selections. Null or any int other
        /// than 1 keeps them, and 1 clears them. A non-null value that is not a boxed int throws
        /// InvalidCastException at the cast.
        /// </summary>
        private void BackToDataSelect(object para)
        {
            bool isClearSelections = false;
            if (para == null)
            {
                isClearSelections = false;
            }
            else if ((int)para == 1)
            {
                isClearSelections = true;
            }
            // When ClearAllData returns false, nothing navigates. In a recovery mode other than
            // the two handled below, the data is cleared but the view stays the same.
            if (ClearAllData(isClearSelections))
            {
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                {
                    // Reinitializes the data types before the selection view is shown, so the user
                    // starts from freshly loaded choices.
                    DataSelectVM.Instance.InitDataType();
                    MainViewModel.Instance.MainView = new DataSelectView { DataContext = DataSelectVM.Instance };
                }
                else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                {
                    // DataDisplayFrom equal to 1 sends the user back to the backup history, and
                    // any other value sends them back to the ready-to-back-up state. The state is
                    // set before the view is created with SelectedItem as its DataContext.
                    if (ICloudRecovery.Module.ViewModels.Manager.IMBackRestore.IMBackRestoreVM.Instance.DataDisplayFrom == 1)
                    {
                        ICloudRecovery.Module.ViewModels.Manager.IMBackRestore.IMBackRestoreVM.Instance.SelectedItem.State = BackUpOrRestoreState.ViewBackupHistory;
                    }
                    else
                    {
                        ICloudRecovery.Module.ViewModels.Manager.IMBackRestore.IMBackRestoreVM.Instance.SelectedItem.State = BackUpOrRestoreState.ReadyToBackUp;
                    }
                    MainViewModel.Instance.MainView =
                        new ICloudRecovery.Module.Views.Manager.IMBackRestore.IMBackupRestoreView
                        {
                            DataContext = ICloudRecovery.Module.ViewModels.Manager.IMBackRestore.IMBackRestoreVM.Instance.SelectedItem
                        };
                }
            }
        }

        /// <summary>
        /// Created lazily like the other commands, with RecoverToDevice as its handler.
        /// </summary>
        private RelayCommand _recoverToDeviceCommand;
        public RelayCommand RecoverToDeviceCommand
        {
            get
            {
                if (_recoverToDeviceCommand == null)
                    _recoverToDeviceCommand = new RelayCommand(RecoverToDevice);
                return _recoverToDeviceCommand;
            }
        }

        private RelayCommand _recoverToPCCommand;
        private RelayCommand _recoverCommand;
        private RelayCommand _showSettingsCommand;
        private RelayCommand _switchViewCommand;
        private RelayCommand _checkedSelectCommand;
        private RelayCommand _closeDataRevCommand;
        private RelayCommand _showiCloudListCmd;
        private RelayCommand _selectAllTypeCommand;
        private RelayCommand _stopAnalyseDataCommand;
        #endregion
    }
}
