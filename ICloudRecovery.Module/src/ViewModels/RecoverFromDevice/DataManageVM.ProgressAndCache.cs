/*
 * Drives a simulated scan progress bar with System.Timers timers and reloads a saved scan result
 * from a history record folder. InitTimer and InitTimerEx share the single m_timer field, and each
 * kills the previous timer first, so only one of these timers ticks at a time. ShowCache fills the
 * data type lists from DataCacheHelper and loads attachments and app data in parallel tasks, then
 * shows a purchase or registration prompt or opens the first type that has data. When the folder
 * holds no cached types, it instead parses the folder as a backup and starts a normal analysis.
 * The scan title is kept either as literal text or as a language key, so that RefreshSacnTitle can
 * resolve it again.
 */
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Module.Views.Manager;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using TS.ControlLibV2.Extends;
using TS.UI.Presentations;
using Timer = System.Timers.Timer;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 显示视图
    /// </summary>
    public partial class DataManageVM : AppService.VVM.ViewModelBase
    {

        /// <summary>
        /// 启动进度
        /// </summary>
        public void InitTimer(int iInterval, double dMaxProgressValue, double dbInc, int iFinishEvent = 0)
        {
            // ShowCache sets IsReadCache and advances progress with its own loop, so no timer is
            // started while cached results are loading.
            if (this.IsReadCache == true)
                return;

            try
            {
                // Killing the old timer first stops its Elapsed handler, so two timers cannot both
                // call ProgressIncrease or both run a finish action.
                KillTimer();
                m_timer = new Timer(iInterval);
                m_timer.Elapsed += (x, y) =>
                {
                    // Each tick adds dbInc until PercentInternal reaches dMaxProgressValue, or
                    // until either the device flow or the iCloud flow reports it was stopped.
                    if (PercentInternal < dMaxProgressValue && !DataSelectVM.Instance.m_bStopped && 
                                                !ICloudRecovery.Module.ViewModels.RecoverFromiCloud.iCloudDataSelectVM.Instance.IsStopped)
                    {
                        double dbTemp   = dbInc;
                        // The last step is clamped so progress lands on the cap. For example, with
                        // PercentInternal 4.995, dbInc 0.01 and a cap of 5, only about 0.005 is
                        // added.
                        if (PercentInternal + dbInc > dMaxProgressValue)
                            dbTemp      = dMaxProgressValue - PercentInternal;

                        ProgressIncrease(dbTemp);
                    }
                    else
                    {
                        // This branch runs both when the cap is reached and when a stop flag is
                        // set. iFinishEvent 1 finishes one analysis, 2 begins the iCloud download
                        // stage and 3 shows the data view. Any other value, including the default
                        // 0, only stops the timer.
                        KillTimer();
                        if (iFinishEvent == 1)
                        {
                            DataSelectVM.Instance.ActualFinishOneAnalysis(DataSelectVM.Instance.ObjSender);
                        }
                        else if (iFinishEvent == 2)
                        {
                            iCloudDataSelectVM.Instance.BeginDownloadStage();
                        }
                        else if( iFinishEvent == 3) 
                        {
                            DataSelectVM.Instance.BeginShowDataView();
                        }
                    }
                };

                // With AutoReset set, Elapsed fires every iInterval milliseconds on a thread-pool
                // thread until KillTimer stops it.
                m_timer.AutoReset   = true;
                m_timer.Enabled     = true;
                m_timer.Start();
            }
            catch (Exception e)
            {
                // The Timer constructor throws ArgumentException for an interval of zero or less.
                // Such errors are logged at Info level and swallowed, so no timer runs.
                Logger.Info(e.Message);
            }
        }

        /// <summary>
        /// Unlike InitTimer, this caps the total amount added by this timer rather than the
        /// absolute percent, and it ignores IsReadCache and the stop flags.
        /// </summary>
        private void InitTimerEx(int iInterval, double dMaxIncrease, double dInc)
        {
            KillTimer();
            // m_dbIncreasedValue holds the sum added by the current timer, so it restarts at zero
            // for each new timer.
            m_dbIncreasedValue      = 0;

            m_timer = new Timer(iInterval);
            m_timer.Elapsed += (x, y) =>
            {
                if (m_dbIncreasedValue < dMaxIncrease)
                {
                    ProgressIncrease(dInc);

                    // Rounding to two decimals keeps repeated sums exact. Ten steps of 0.1 add up
                    // to 0.9999999999999999 in a double, which would need an eleventh tick to
                    // reach 1. The final step is not clamped, so a cap of 1 with steps of 0.3 adds
                    // 1.2 in all.
                    m_dbIncreasedValue = Math.Round(m_dbIncreasedValue + dInc, 2);
                    if (m_dbIncreasedValue >= dMaxIncrease)
                    {
                        KillTimer();

                        return;
                    }
                }
                else
                {
                    KillTimer();
                }
            };

            m_timer.AutoReset   = true;
            m_timer.Enabled     = true;
            m_timer.Start();
        }

        /// <summary>
        /// Stop and Close release the timer, and nulling the field makes later calls no-ops. The
        /// Elapsed handlers call this from inside the timer callback as well.
        /// </summary>
        public void KillTimer()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Close();
                m_timer = null;
            }
        }

        public void BeginVirtualProgress()
        {
            // Adds 0.01 each second up to 5, which is 500 ticks when starting from 0. No finish
            // action runs at the end.
            InitTimer(1000, 5, 0.01);
        }

        /// <summary>
        /// Clearing the field before setting DialogResult means a call made while the dialog is
        /// closing finds nothing to close. Setting DialogResult closes a window shown with
        /// ShowDialog, and isUserClickCloseBtn is cleared because this close is not a user click on
        /// the close button.
        /// </summary>
        public void CloseRecoverDialog()
        {
            if (_recoverDlg != null)
            {
                var dlg         = _recoverDlg;
                _recoverDlg     = null;

                dlg.isUserClickCloseBtn = false;

                dlg.DialogResult    = true;
            }
        }
        public void IncreaseTimer(int iInterval, double dbMax, double dbOneTime)
        {
            // Thin public entry to InitTimerEx, so the same rules apply: a relative cap, and no
            // check of stop flags or IsReadCache.
            InitTimerEx(iInterval, dbMax, dbOneTime);
        }

        /// <summary>
        /// 数据项初始化完成事件
        /// 在重新初始化时可以根据此事件显示界面
        /// </summary>
        public event EventHandler DataTypeItemsInitFinishEvent;

        /// <summary>
        /// 从历史缓存中读取数据
        /// </summary>
        /// <param name="record"></param>
        public void ShowCache(HistoryRecord record)
        {

            // The backup UUID and the History mode are set before loading begins, and the
            // registration check near the end reads the same record.Uuid.
            DataSelectVM.Instance.iTunesBackupUUID = record.Uuid;
            MainViewModel.Instance.DataRecoveryMode = DataRecoveryMode.History;



            ScanResult = ScanResultType.Scanning;
            // Invoke is synchronous, so the old data and view are cleared on the UI thread before
            // any cached data is loaded.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ClearAllData(false);
                Instance.SelectedDataTypeView = new ScanEmptyView();
            }));

            List<Task> task = new List<Task>();

            // The message database is opened under the record folder before any cache reads; the
            // folder name is used exactly as written.
            SqliteDBHelper.Instance.InitDb(Path.Combine(record.FolderPath, "DataBases", "messges"));
            Common.InitMessageChecked();

            Common.WritingDBCount = 0;

            var dataCache = new DataCacheHelper(record.FolderPath);

            // Built-in data types and third-party app types are read as two separate lists.
            var formDBList = dataCache.GetDataTypeItems();
            var threeFormDBList = dataCache.GetThreePartDataTypeItems();

            // If either list has entries, the cached result is shown. Otherwise the folder goes
            // through the backup parse and scan path in the else branch.
            if (formDBList.Any() || threeFormDBList.Any())
            {
                IsReadCache = true;

                //显示进度到100
                ButtonsEnable = false;
                SetSacnTitleKey("ICR_Scanning");
                // The fake progress adds 1 per second for up to 100 seconds. ButtonsEnable is set
                // to false just above and back to true after loading, which ends the loop early.
                // The task is not awaited.
                Task.Run(() =>
                {

                    for (int i = 0;i<100; i++)
                    {
                        Thread.Sleep(1000);
                        ProgressIncrease(1);

                        if (ButtonsEnable)
                            break;
                    }
                });


                // Each item's stored total is parked in Count and TypeDataCount is zeroed during
                // loading; the loops after WaitAll copy Count back. For example, a cached
                // TypeDataCount of 120 becomes Count 120 and TypeDataCount 0, then TypeDataCount
                // equals whatever Count holds after the loads, with Count reset to 0.
                formDBList.ForEach((x) =>
                {
                    TypeNameLangChanged(x);
                    x.SelectedType = DataSelectedType.UnSelect;
                    x.Count = x.TypeDataCount;
                    x.TypeDataCount = 0;
                });
                threeFormDBList.ForEach((x) =>
                {
                    TypeNameLangChanged(x);
                    x.SelectedType = DataSelectedType.UnSelect;
                    x.Count = x.TypeDataCount;
                    x.TypeDataCount = 0;
                });
                DataTypeItems.Clear();
                DataTypeItems.AddRange(formDBList, -1);
                ThreePartDataTypeItems.Clear();
                ThreePartDataTypeItems.AddRange(threeFormDBList, -1);
                // The device name is stored with invalid path characters replaced by "_" for later
                // file use, while the title keeps the raw name.
                DataRecoverVM.Instance.strDeviceName = ICR_FilePathHelper.ReplaceInvalidChars(record.DeviceName, "_");
                Title = record.DeviceName;
                // Raised with null sender and args once the type lists are in place, before the
                // attachment and per-type data have loaded.
                DataTypeItemsInitFinishEvent?.Invoke(null, null);

                // Each attachment list is read and assigned from its own thread-pool task, so
                // these reads run in parallel against the same cache helper.
                task.Add(Task.Run(() => AttachmentsVM.Instance.CallRecordingAttachementItems = dataCache.GetAttachs(DataCacheType.CallRecordingAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.NotesAttachItems = dataCache.GetAttachs(DataCacheType.NotesAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.ReminderAttachItems = dataCache.GetAttachs(DataCacheType.ReminderAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.CalendarAttachItems = dataCache.GetAttachs(DataCacheType.CalendarAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.CalculatorAttachementItems = dataCache.GetAttachs(DataCacheType.CalculatorAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.WhatsAppAttachItems = dataCache.GetAttachs(DataCacheType.WhatsAppAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.LineAttachItems = dataCache.GetAttachs(DataCacheType.LINEAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.KakaoTalkAttachItems = dataCache.GetAttachs(DataCacheType.KakaoTalkAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.WeChatAttachItems = dataCache.GetAttachs(DataCacheType.WeChatAttach)));
                task.Add(Task.Run(() => AttachmentsVM.Instance.ViberAttachItems = dataCache.GetAttachs(DataCacheType.ViberAttach)));

                // Each app media entry is filled by the private Run below; the data types are
                // loaded by the Run overload keyed by SwitchType.
                foreach (var item in AttachmentsVM.Instance.AppDataItems)
                {
                    task.Add(this.Run(item, dataCache));
                }

                foreach (var item in formDBList)
                {
                    task.Add(this.Run(item.SwitchType, dataCache));
                }

                foreach (var item in threeFormDBList)
                {
                    task.Add(this.Run(item.SwitchType, dataCache));
                }

                // Blocks the calling thread until every load finishes. If any task faults, WaitAll
                // throws AggregateException and the rest of this method, including closing the
                // cache and re-enabling buttons, does not run.
                Task.WaitAll(task.ToArray());

                foreach (var item in DataTypeItems)
                {
                    item.TypeDataCount = item.Count;
                    item.Count = 0;
                }
                foreach (var item in ThreePartDataTypeItems)
                {
                    item.TypeDataCount = item.Count;
                    item.Count = 0;
                }

                // Replaces the key-based scanning title with the device name and clears the key,
                // so RefreshSacnTitle no longer overwrites it.
                SetSacnTitle(record.DeviceName);
                ButtonsEnable = true;
                Common.IsNeedExecuteSearch = true;

                // The cache is closed only after all parallel reads have completed.
                dataCache.Close();
                ScanResult = ScanResultType.Completed;

                // Reports the number of seconds elapsed since DataSelectVM.startTime as the second
                // label.
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Backup_iPhone, null, 0, GACategory.HistoricalBackup, GAction.ViewSuccessful,
             new Dictionary<string, string> { { "label1", "非初次查看" }, { "label2", (DateTime.Now - DataSelectVM.Instance.startTime).TotalSeconds.ToString() } });

                // The first built-in type with data is preferred; third-party types are checked
                // only if none of the built-in types has data.
                var _currentItem = formDBList.FirstOrDefault(x => x.TypeDataCount > 0);
                if (_currentItem == null)
                {
                    _currentItem = threeFormDBList.FirstOrDefault(x => x.TypeDataCount > 0);
                }


                #region 解决IOS数据比较少，不能扫描出数据之后，内存也不会释放的问题

                GC.Collect();
                #endregion
                // Non-paying users get the upgrade prompt on the UI thread and the method returns,
                // so the registration check and SwitchView below run only for paying users.
                if (!iCloudMethodAction.IsPayUser)
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                        ICR_GAHelper.Click_Buy_Label2 = "Upgrade_ScanEnd";

                        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                           ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
                           GACategory.AllPurchase,
                           GAction.Show_Buy,
                           new Dictionary<string, string>
                           {
                            { "Label1", "Upgrade" },
                            { "Label2", "Upgrade_ScanEnd" }
                           });
                        Helper.iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string> { { "Label1", "Upgrade" }, { "Label2", "Upgrade_ScanEnd" } });

                        RegisterLimitDialogRequest request = new RegisterLimitDialogRequest();
                        request.Owner = App.Current.MainWindow;
                        request.LimitValue = "RecoverToDevice";
                        request.IsClickRecover = true;
                        request.GetShowUpgradeSource = ShowUpgradeSource.Auto_ScanCompleted;
                        if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                        {
                            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                        }
                        iCloudMethodAction.iCloudRegisterLimitDialog(request);
                    }));
                    return;
                }
                // When the device is outside the registration limit, either a network error dialog
                // is shown or an over-limit event is reported, and no view is opened.
                if (!ICR_RegisterLimitHelper.isRegDeviceLimit(record.Uuid))
                {
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloud_NetWorkError"), "", Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Warning, App.Current.MainWindow);
                        }));
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice, "");
                    }
                }
                else
                {
                    // Within the limit, the first type with data is opened on the UI thread. If no
                    // type has data, the view stays as it is.
                    if (_currentItem != null)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            SwitchView(_currentItem);

                            if (!iCloudMethodAction.IsPayUser)
                            {
                                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_ScanEnd";

                                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                                   ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
                                   GACategory.AllPurchase,
                                   GAction.Show_Buy,
                                   new Dictionary<string, string>
                                   {
                                       { "Label1", "Upgrade" },
                                       { "Label2", "Upgrade_ScanEnd" }
                                   });
                                Helper.iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string> { { "Label1", "Upgrade" }, { "Label2", "Upgrade_ScanEnd" } });
                                var view1 = new Helper.RegisterLimitDialogRequest();
                                view1.Owner = App.Current.MainWindow;
                                view1.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                if (Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode))
                                {
                                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                                }
                                iCloudMethodAction.iCloudRegisterLimitDialog(view1);
                            }
                        }));
                    }
                    else
                    {
                        if (!iCloudMethodAction.IsPayUser)
                        {
                            App.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_ScanEnd";

                                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                                 ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
                                 GACategory.AllPurchase,
                                 GAction.Show_Buy,
                                 new Dictionary<string, string>
                                 {
                                        { "Label1", "Upgrade" },
                                        { "Label2", "Upgrade_ScanEnd" }
                                 });
                                Helper.iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string> { { "Label1", "Upgrade" }, { "Label2", "Upgrade_ScanEnd" } });
                                var view1 = new Helper.RegisterLimitDialogRequest();
                                view1.Owner = App.Current.MainWindow;
                                view1.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                if (Equals(DataRecoveryMode.FromDevice, MainViewModel.Instance.DataRecoveryMode))
                                {
                                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFormDevice, GAction.TrialBox, "Null");
                                }
                                iCloudMethodAction.iCloudRegisterLimitDialog(view1);
                            }));
                        }
                    }
                }
            }
            else
            {
                // With no cached types, the cache is closed at once and the folder is handed to
                // DataSelectVM for a fresh analysis.
                dataCache.Close();
                DataSelectVM.Instance.FolderToAnalysis = record.FolderPath;

                BackupFileInfoWrapper bfiw = null;
                try
                {
                    //备份数据解密完成后解析内部数据，取得备份文件信息
                    BackupInfoHelper backupHelper = new BackupInfoHelper();
                    // Only a successful parse builds backup info. The model reads "product model
                    // (version)", and the owner is one of two labels chosen by IsCustomized.
                    if (backupHelper.Parse(record.FolderPath))
                    {
                        //此时才执行正常的备份数据处理流程
                        TS.Foundation.Data.Backup.BackupFileInfo realFileInfo = new TS.Foundation.Data.Backup.BackupFileInfo();

                        string productType = backupHelper.GetProductType();
                        productType = Singleton<DeviceManager>.GetInstance().ProductTypeToModel(productType);
                        realFileInfo.Model = $"{productType} ({backupHelper.GetProductVersion()})";
                        realFileInfo.Name = backupHelper.GetName();
                        realFileInfo.Date = TimeHelper.ToStr(backupHelper.GetDate(), null);
                        realFileInfo.Path = record.FolderPath;
                        realFileInfo.Owner = backupHelper.IsCustomized() ? "UltData" : "iTunes";
                        realFileInfo.Size = 0;
                        realFileInfo.Options = 0xFFFFFFFF;
                        realFileInfo.IsEncrypted = backupHelper.IsEncrypted();
                        realFileInfo.Uuid = backupHelper.GetUuid();


                        bfiw = new BackupFileInfoWrapper(realFileInfo);
                    }
                }
                catch (Exception)
                {
                    // Any parse error leaves bfiw null, which sends the flow to the full
                    // load-and-scan commands instead of the backup browser.
                    bfiw = null;
                }

                // The loading overlay is cleared before control passes to either follow-up flow.
                MainViewModel.Instance.IsOcclusion = false;
                MainViewModel.Instance.IsLoading = false;
                App.Current.Dispatcher.Invoke(new Action(() =>
                {

                    // Without parsed backup info, the load and scan commands run in order; with
                    // it, the backup browser opens the parsed backup directly.
                    if (bfiw == null)
                    {
                        DataSelectVM.Instance.LoadedCommand.Execute(null);
                        DataSelectVM.Instance.ScanDataCommand.Execute(null);
                    }
                    else
                    {
                        RecoverFromiTunes.BackupBrowserViewModel.Instance.ButtonView_Click(bfiw);
                    }
                }));
            }
        }

        /// <summary>
        /// Clearing the key marks the title as literal text, so RefreshSacnTitle leaves it
        /// unchanged.
        /// </summary>
        public void SetSacnTitle(string title)
        {
            this._sacnTitleKey = null;
            SacnTitle = title;
        }

        /// <summary>
        /// The key is stored as well as resolved, so the title can be resolved again later.
        /// </summary>
        public void SetSacnTitleKey(string key)
        {
            _sacnTitleKey = key;
            SacnTitle = ICloudLanguageKeyHelper.GetString(Components.LanSer, key);
        }

        /// <summary>
        /// Resolves the stored key again through the language service; it does nothing when the
        /// title was set as literal text.
        /// </summary>
        private void RefreshSacnTitle()
        {
            if (!string.IsNullOrEmpty(_sacnTitleKey))
            {
                SacnTitle = ICloudLanguageKeyHelper.GetString(Components.LanSer, _sacnTitleKey);
            }
        }

        /// <summary>
        /// Refills one app media entry from the cache in a background task. Only the photo, video,
        /// document and audio app types load data; other media types end with an empty FilterList.
        /// </summary>
        private Task Run(ViewModels.Manager.Attachments.AppMediaFilesVM item, DataCacheHelper dataCache)
        {
            return Task.Run(() =>
            {
                // FilterList is cleared first, so reloading replaces the earlier data instead of
                // appending to it.
                item.FilterList.Clear();
                switch (item.AppmediaType)
                {
                    case FileMediaType.AppPhoto:
                        item.FilterList.AddRange(dataCache.GetAppDatas(DataCacheType.AppPhoto));
                        break;
                    case FileMediaType.AppVideo:
                        item.FilterList.AddRange(dataCache.GetAppDatas(DataCacheType.AppVideo));
                        break;
                    case FileMediaType.AppDocument:
                        item.FilterList.AddRange(dataCache.GetAppDatas(DataCacheType.AppDocument));
                        break;
                    case FileMediaType.AppAudio:
                        item.FilterList.AddRange(dataCache.GetAppDatas(DataCacheType.AppAudio));
                        break;
                    case FileMediaType.iCloud:
                    case FileMediaType.Videos:
                    case FileMediaType.Music:
                    default:
                        break;
                }
                // Each loaded entry's Items is filled from its own ItemsFilter, so both start with
                // the same entries.
                item.FilterList.ForEach(x => x.Items.AddRange(x.ItemsFilter, -1));
            });
        }
    }
}
