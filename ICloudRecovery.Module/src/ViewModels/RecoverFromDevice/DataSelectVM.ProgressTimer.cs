/*
 * Drives the start of a scan from the data type selection screen. It reports analytics for the
 * chosen data types, runs a simulated analysis progress bar, and then switches the main view to
 * the data management scan screen. UpdateCtrl hides the buttons, starts the timer through
 * InitTimer and resets the analytics counters. RestoreCtrl stops the timer and restores the
 * controls. The timer held in m_timer is shared by InitTimer, KillTimer and EnableTimer, and
 * m_bStopExport lets a stop request cancel the screen change.
 */
using AppService;
using AppService.VVM;
using AppService.Core;
using System;
using System.Linq;
using System.Windows;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.MvvmLight;
using System.Timers;
using System.Collections.Generic;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Manager;
using System.Web;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Service.Core;
using TS.Foundation.Message.iTunesDecrypt;
using DeviceProcessor;
using System.Threading;
using TS.Json;
using Microsoft.Win32;
using System.Net.Http;
using CYSAREX.Preview;
using Microsoft.WindowsAPICodePack.Dialogs;
using TS.Common;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 选择恢复数据类型VM
    /// </summary>
    public partial class DataSelectVM : AppService.VVM.ViewModelBase, IProgressor, IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        private void GA_ClickScanBut(CoreFunc coreFunc)
        {
            // Collects switch types from both the standard and the third-party lists, so the
            // summary event carries every selected type as one string with the names separated by
            // ';'.
            List<DataManageType> selctSwitchTypes = new List<DataManageType>();
            selctSwitchTypes.AddRange(DataTypeItems.Where(x => (x.IsSelected)).Select(x => x.SwitchType));
            selctSwitchTypes.AddRange(ThreePartDataTypeItems.Where(x => (x.IsSelected)).Select(x => x.SwitchType));
            string gaSelectedNode = string.Join(";", selctSwitchTypes);

            var selectedShowDataTypes = Instance.DataTypeItems.Where(x => x.IsSelected);
            foreach (var item in selectedShowDataTypes)
            {
                // ToGAShowDataType may return None; the label then falls back to the raw switch type name.
                GAShowDataType showDataType = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);

                // Calculator gets its own analytics label, whatever the mapping helper returned.
                if (Equals(DataManageType.Calculator, item.SwitchType))
                {
                    showDataType = GAShowDataType.Calculator;
                }
                // Sends one event per selected type, so N selected types produce N Info_ClickScan
                // reports before the summary event.
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, 0, GACategory.DataRecover, GAction.Info_ClickScan, new Dictionary<string, string>
                {
                    { "Label1", Equals(GAShowDataType.None, showDataType) ? item.SwitchType.ToString() : showDataType.ToString() }
                });
            }

            var selectedThreeShowDataTypes = Instance.ThreePartDataTypeItems.Where(x => x.IsSelected);
            foreach (var item in selectedThreeShowDataTypes)
            {
                GAShowDataType showDataType = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                // Third-party app photos are reported under the shared other-apps label instead of
                // their own mapping.
                if (Equals(DataManageType.AppPhotos, item.SwitchType))
                {
                    showDataType = GAShowDataType.OthersApps;
                }
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, 0, GACategory.DataRecover, GAction.Info_ClickScan, new Dictionary<string, string>
                {
                    { "Label1", Equals(GAShowDataType.None, showDataType) ? item.SwitchType.ToString() : showDataType.ToString() }
                });
            }
                      
            // The summary event carries the joined type list plus the local-file flag taken from
            // the iCloud list view model.
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(coreFunc, null, 0, GACategory.DataRecover, GAction.ClickScan, new Dictionary<string, string>
            {
                { "Label1",gaSelectedNode},
                { "Label2",iCloudListVM.Instance.IsScanLocalFileGA }
            });

            // An extra iCloud event is sent, in addition to the events above, only when the scan
            // comes from an iCloud backup.
            if (IsICloudBackupScanContext())
            {
                iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Click_iCloudScan", iCloudMethodAction.ResolveFuncName(true),
                    new Dictionary<string, string>
                    {
                        { "Label1", iCloudMethodAction.GetICloudScanCategoryLabel() },
                        { "Label2", iCloudMethodAction.GetICloudScanSource() }
                    });
            }

        }

        private void InitTimer(int iInterval, double dMaxProgressValue)
        {
            // Disposes any earlier timer first, so two timers never advance the same percentage.
            KillTimer();
            AnalysisPercent = 0;
            m_timer = new System.Timers.Timer(iInterval);
            // Elapsed runs on a thread-pool thread, which is why the view changes below are
            // marshalled to the UI thread.
            m_timer.Elapsed += new ElapsedEventHandler((x, y) =>
            {
                // A stop request ends the timer before any further progress or navigation happens.
                if (m_bStopExport)
                {
                    KillTimer(); 
                    return;
                }

                if (AnalysisPercent < dMaxProgressValue)
                {
                    // Rounding to two decimals keeps repeated 0.1 additions from drifting. With
                    // UpdateCtrl's values (300 ms, max 100), it takes 1000 ticks, about 300
                    // seconds, to reach 100.
                    AnalysisPercent = Math.Round(AnalysisPercent + 0.1, 2);
                }
                else
                {
                    KillTimer();
                    // Checked again after the timer is stopped, so a stop requested during this
                    // tick still prevents navigation.
                    if (m_bStopExport)
                    {
                        return;
                    }
                    Execute.OnUIThread(() =>
                    {
                        // Records when the scan screen was entered.
                        _startBackupTime = DateTime.Now;
                        MainViewModel.Instance.MainView = new DataManageView() { DataContext = DataManageVM.Instance };
                        DataManageVM.Instance.SelectedDataTypeView = new ScanEmptyView();

                        DataManageVM.Instance.RecoverTypes.Clear();
                        DataManageVM.Instance.ButtonsEnable = false;
                        DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
                        DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "ICR_LoadingRecord" : "ICR_Scanning");
                        // The recover-to-device button is shown only in the IMBackupRestore
                        // recovery mode.
                        if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
                        {
                            DataManageVM.Instance.ShowRecoverToDeviceBtn = Visibility.Visible;
                        }
                        else
                        {
                            DataManageVM.Instance.ShowRecoverToDeviceBtn = Visibility.Hidden;
                        }

                        DataManageVM.Instance.BeginVirtualProgress();
                    });
                }

            });
            // AutoReset keeps the timer firing every interval until KillTimer stops it.
            m_timer.AutoReset = true;
            m_timer.Enabled = true;
            m_timer.Start();
        }

        private void KillTimer()
        {
            if (this.m_timer != null)
            {
                // Stopping, closing and clearing the field turns any later KillTimer or
                // EnableTimer call into a no-op until InitTimer runs again.
                this.m_timer.Stop();
                this.m_timer.Close();
                this.m_timer = null;
            }
        }
        private void EnableTimer(bool bEnable)
        {
            if (this.m_timer != null)
            {
                // Pauses or resumes ticking without resetting AnalysisPercent, so progress
                // continues from where it paused.
                this.m_timer.Enabled = bEnable;
            }
        }

        private long GetBackupItemsSize(uint uiSelect)
        {
            long llSize = 0;
            // If any one of the six tested bits is set, the estimate is 200 MiB; otherwise it is
            // 100 MiB. For example, a mask of 256 yields 209715200 bytes, and a mask of 0 yields
            // 104857600.
            if ((uiSelect & 256u) != 0 || ((uiSelect & 1048576u) != 0)
                || ((uiSelect & 4096u) != 0) || ((uiSelect & 8192u) != 0)
                || ((uiSelect & 2097152u) != 0)
                || ((uiSelect & 16384u) != 0))
            {
                llSize = 209715200; //200M
            }
            else
            {
                llSize = 104857600; //100M
            }
            return llSize;
        }

        private void RestoreCtrl()
        {
            // Stops the simulated progress and brings back the scan button, reversing what
            // UpdateCtrl changed.
            KillTimer();
            EnableScanBtn = true;
            AnalysisVisibility = Visibility.Collapsed;
            ButtonVisibility = Visibility.Visible;
        }

        private void UpdateCtrl()
        {
            EnableScanBtn = false;
            // Starts simulated progress with 300 ms ticks up to 100 percent; the switch to the
            // scan screen happens inside the timer once 100 is reached.
            InitTimer(300, 100);
            AnalysisVisibility = Visibility.Visible;
            ButtonVisibility = Visibility.Collapsed;
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.AnalyzeDevice, "Null");

            //为了结算ga
            startTime = DateTime.Now;
            // Resets the analytics start time and media counters, so figures from an earlier scan
            // are not carried into this one.
            stratInsTime = new DateTime();
            _insImageNum = 0;
            _insVideoNum = 0;
            _insAudioNum = 0;
        }
    }
}
