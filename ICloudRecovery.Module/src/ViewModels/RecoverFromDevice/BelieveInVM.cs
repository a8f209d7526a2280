/*
 * Singleton view model behind a screen's navigation buttons. Most of its commands send analytics
 * reports through SendGAManager, one rebuilds the IM backup restore view, and one opens an
 * external product page. BackToHome and ShowiTunesFix only send reports and change no view here,
 * and BackDeviceNotRecog does nothing. IsShowBackBtn is the only bindable state.
 */
using AppService;
using AppService.Component;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Manager.IMBackRestore;
using TS.UI.Presentations;
using System;
using TS.Foundation;
using TSCommon;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 保持信任关系
    /// </summary>
    public class BelieveInVM : ViewModelBase
    {

        /// <summary>
        /// Serializes the first creation of _instance in the double-checked Instance getter.
        /// </summary>
        private static readonly object _lockObj = new object();

        private static BelieveInVM _instance;
        /// <summary>
        /// 单例
        /// </summary>
        public static BelieveInVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new BelieveInVM();
                        }
                    }
                }
                return _instance;
            }
        }

        private bool _isShowBackBtn;
        /// <summary>
        /// 显示返回按钮
        /// </summary>
        public bool IsShowBackBtn
        {
            get { return _isShowBackBtn; }
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                _isShowBackBtn = value;
                RaisePropertyChanged("IsShowBackBtn");
            }
        }

        private RelayCommand _backToHomeCommand;
        /// <summary>
        /// 返回首页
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

        private void BackToHome(object para)
        {
            // Nothing is reported unless GALabel allows sending; the event sent then depends on
            // whether a device is present.
            if (GALabel.GetInstance().CanSendGA)
            {
                if (GALabel.GetInstance().HasDevice)//点击返回首页成功
                {
                    // The label is ActionBeforeEnterDeviceNoRecognize plus "_ClickBackHome", and
                    // the report goes out only when ManyLabelSendOnceGA returns true for that
                    // label together with the SendGANoSameUser result.
                    if (GALabel.GetInstance().ManyLabelSendOnceGA(GALabel.GetInstance().ActionBeforeEnterDeviceNoRecognize + "_ClickBackHome", GALabel.GetInstance().SendGANoSameUser(9)))
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DeviceConnectSuccess, GAction.BeforeEnterDeviceRecognize, GALabel.GetInstance().ActionBeforeEnterDeviceNoRecognize + "_ClickBackHome");
                    }
                }
                else
                {
                    //点击返回首页--没设备
                    if (GALabel.GetInstance().ManyLabelSendOnceGA("NoDeviceConnect_" + GALabel.GetInstance().ActionBeforeEnterDeviceNoRecognize + "_ClickBackHome", GALabel.GetInstance().SendGANoSameUser(10)))
                    {
                        // Without a device, the label gains a "NoDeviceConnect_" prefix and the
                        // action is BeforeEnterDeviceNoRecognize instead of
                        // BeforeEnterDeviceRecognize; both cases use the DeviceConnectSuccess
                        // category.
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.DeviceConnectSuccess, GAction.BeforeEnterDeviceNoRecognize, "NoDeviceConnect_" + GALabel.GetInstance().ActionBeforeEnterDeviceNoRecognize + "_ClickBackHome");
                    }
                }
            }
        }

        private RelayCommand _backDeviceNotRecogCommand;
        /// <summary>
        /// 返回MainPage界面
        /// </summary>
        public RelayCommand BackDeviceNotRecogCommand
        {
            get
            {
                if (_backDeviceNotRecogCommand == null)
                {
                    _backDeviceNotRecogCommand = new RelayCommand(BackDeviceNotRecog);
                }
                return _backDeviceNotRecogCommand;
            }

        }

        /// <summary>
        /// Empty handler: executing BackDeviceNotRecogCommand has no effect.
        /// </summary>
        private void BackDeviceNotRecog(object para)
        {
        }

        private RelayCommand _backRestoreBackupViewCommand;

        /// <summary>
        /// 返回微信，Line 恢复备份选择界面
        /// </summary>
        public RelayCommand BackRestoreBackupViewCommand
        {
            get
            {
                if (_backRestoreBackupViewCommand == null)
                {
                    _backRestoreBackupViewCommand = new RelayCommand(BackRestoreBackupView);
                }
                return _backRestoreBackupViewCommand;
            }

        }

        private void BackRestoreBackupView(object para)
        {
            // Acts only in IMBackupRestore mode; in any other mode the command does nothing.
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)//备份数据类型
            {
                var cVM = IMBackRestoreVM.Instance.SelectedItem;

                // A fresh IMBackupRestoreView becomes MainView on each execution, bound to
                // whatever item IMBackRestoreVM currently has selected.
                MainViewModel.Instance.MainView =
                    new ICloudRecovery.Module.Views.Manager.IMBackRestore.IMBackupRestoreView()
                    {
                        DataContext = cVM
                    };
            }
        }


        private RelayCommand jumpLink_ScreenUnlockerTool_Command;

        /// <summary>
        /// 跳转4uKey链接
        /// </summary>
        public RelayCommand JumpLink_ScreenUnlockerTool_Command
        {
            get
            {
                if (jumpLink_ScreenUnlockerTool_Command == null)
                {
                    jumpLink_ScreenUnlockerTool_Command = new RelayCommand(JumpLink4uKey);
                }
                return jumpLink_ScreenUnlockerTool_Command;
            }
        }

        /// <summary>
        /// 跳转4uKey链接页面
        /// </summary>
        /// <param name="para"></param>
        private void JumpLink4uKey(object para)
        {

            // A new AgentSupportImpl is created on each execution; JumpLink receives the Industry
            // link category and a fixed product key string.
            AgentSupportImpl jump = new AgentSupportImpl();
            jump.JumpLink(ProductLinkType.Industry, "4uKey");//4uKey 官网
        }

        private RelayCommand _iTunesFixCommand;
        public RelayCommand iTunesFixCommand
        {
            get
            {
                if (_iTunesFixCommand == null)
                {
                    _iTunesFixCommand = new RelayCommand(ShowiTunesFix);
                }
                return _iTunesFixCommand;
            }
        }

        private void ShowiTunesFix(object para)
        {
            try
            {
                // The action sent depends on the recovery mode: Devices for FromDevice and
                // Backup_RestoreSocialApp for IMBackupRestore, while other modes send nothing.
                // Exceptions thrown by the report call are caught and ignored.
                switch (MainViewModel.Instance.DataRecoveryMode)
                {
                    case DataRecoveryMode.FromDevice:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iTunesFix, GAction.Devices);
                        break;
                    case DataRecoveryMode.IMBackupRestore:
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.iTunesFix, GAction.Backup_RestoreSocialApp);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
