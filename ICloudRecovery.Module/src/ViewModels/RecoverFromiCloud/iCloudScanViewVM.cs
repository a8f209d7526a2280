/*
 * Drives the scan-results page. It starts a live scan through NamedPipeiCloudScan and
 * ICloudDataHelper, or replays a saved history, and shows the files of one selected folder in a
 * grid with sorting, searching, filtering, tri-state checking, preview and recovery. Every full
 * grid rebuild takes one path: callers drain _folderQueue, enqueue a folder and signal
 * _folderResetEvent, and a long-running worker takes the newest folder and runs DiskDataSort under
 * _updateDataLock. During a live scan, a 3-second timer and the helper's scan callback raise
 * NeedUpdateFile, and RefreshData then either rebuilds the grid or appends only new ids. Static
 * flags on ICloudDataHelper coordinate these threads, and NavigateTo tears everything down before
 * leaving.
 */
using AppService.Component;
using ICloudRecovery.Module.Behaviours;
using ICloudRecovery.Module.Converters;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.Views.Manager.Photo;
using ICloudRecovery.Themes.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TS.Foundation.Core.Common.Primitives;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using CYSAREX.Preview.Interfaces;
using TS.UI.Controls;
using DeviceType = DeviceProcessor.Enums.Interlayers.DeviceType;
using Timer = System.Timers.Timer;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    public class iCloudScanViewVM : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Current sort column. It starts as FileName, the same default ResetSort applies, and
        /// GetSortMemberPath replaces it each time a folder is selected.
        /// </summary>
        private string _sortMemberPath = "FileName";
        /// <summary>
        /// Nullable because ClearSort sets it to null. The rebuild code reads a null direction as
        /// Ascending.
        /// </summary>
        private ListSortDirection? _sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Taken by every path that builds the row list: the folder worker, header sorting, search,
        /// filter and RefreshData. Two of them therefore never build DataSource at the same time.
        /// </summary>
        protected readonly object _updateDataLock = new object();
        protected readonly object _updateFolderLock = new object();
        /// <summary>
        /// Ids of the folder rows in the grid. DiskDataSort clears and refills this set during a
        /// full build, and DiskDataUpdateSort checks it so that only unseen folders are appended.
        /// </summary>
        private SafeDictionary<int, string> _existFolderDic = new SafeDictionary<int, string>();
        /// <summary>
        /// Ids of the file rows in the grid, kept the same way as _existFolderDic, so an
        /// incremental refresh skips files that are already shown.
        /// </summary>
        private SafeDictionary<int, string> _existFileDic = new SafeDictionary<int, string>();
        /// <summary>
        /// Pending rebuild requests. Producers drain it before enqueuing, and the worker keeps only
        /// the last folder it dequeues, so a burst of clicks collapses into one rebuild.
        /// </summary>
        private ConcurrentQueue<DiskFolder> _folderQueue = new ConcurrentQueue<DiskFolder>();
        /// <summary>
        /// Cancelled by ClearFolderQueue to end the OnSelectedFolderTask loop. The loop then
        /// disposes the token and the event itself.
        /// </summary>
        private CancellationTokenSource _folderToken = new CancellationTokenSource();
        /// <summary>
        /// Wakes the worker while the queue is empty. It is auto-reset, so each Set releases a
        /// single wait and the event returns to unsignalled.
        /// </summary>
        private AutoResetEvent _folderResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Start time for the elapsed-seconds label in the scan-end reports. OnLoaded sets it again
        /// just before the scan or the history load begins.
        /// </summary>
        private DateTime _scanStart = DateTime.Now;

        #endregion

        #region Constructor

        /// <summary>
        /// All setup runs from the constructor. Constructing the view model therefore starts the
        /// worker thread and, unless a history is shown, the scan itself.
        /// </summary>
        public iCloudScanViewVM()
        {
            OnLoaded();
        }
        /// <summary>
        /// Wires the helper's callbacks to this instance, starts the folder worker and prepares the
        /// refresh timer. It then either replays a saved history or begins a live scan. Exceptions
        /// are logged, but the finally block still registers for the expiry message, so the page
        /// can always leave.
        /// </summary>
        private void OnLoaded()
        {
            try
            {
                UserName = NamedPipeiCloudScan.Instance.UserName;
                // RemoveAllEvent runs first so that handlers from an earlier page instance are
                // dropped before this instance's delegates are assigned to the static helper.
                ICloudDataHelper.RemoveAllEvent();
                ICloudDataHelper.GCAction = ICR_Win32Helper.GCClearMemory;
                ICloudDataHelper.ErrorAction = ICR_LogHelper.WriteLog;
                // ScanFileAction is how the helper reports parsed files. OnScanFileChanged either
                // only raises a flag or, on the final call, refreshes at once.
                ICloudDataHelper.ScanFileAction = OnScanFileChanged;

                // Removing the handler before adding it keeps a single subscription on the shared
                // pipe instance, even if this method runs again for the same object.
                NamedPipeiCloudScan.Instance.ScanProgressChanged -= OnScanProgressChanged;
                NamedPipeiCloudScan.Instance.ScanProgressChanged += OnScanProgressChanged;

                // The worker loop blocks on _folderResetEvent for long stretches, so it gets a
                // long-running task rather than a short pool work item. Any exception that escapes
                // the loop is swallowed here.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        OnSelectedFolderTask();
                    }
                    catch (Exception)
                    {
                    }
                }, TaskCreationOptions.LongRunning);

                // The timer ticks every 3000 ms and repeats because AutoReset is true. It is
                // created in both modes but started only for a live scan, and rebuild paths stop
                // and restart it around long work.
                _refreshTimer = new Timer();
                _refreshTimer.Interval = 3000;
                _refreshTimer.Elapsed += OnRefreshDataElapsed;
                _refreshTimer.AutoReset = true;

                // The static flags may still hold values from an earlier page. They are reset
                // before any refresh, sort or check can read them.
                ICloudDataHelper.IsCancelUpdated = false;
                ICloudDataHelper.IsUpdateDataing = false;
                ICloudDataHelper.IsRefreshDataing = false;
                ICloudDataHelper.IsCheckeding = false;
                ResetSort();
                _scanStart = DateTime.Now;

                // A history replay fills the tree from the saved file. A live scan first builds
                // empty category folders so that results can stream into them while the timer
                // refreshes the grid.
                if (NamedPipeiCloudScan.IsScanHistory)
                {
                    OnLoadHistoryResult();
                }
                else
                {
                    // Builds the category tree for the selected scan types, passing
                    // ICloudHistoryHepler.Instance.Add as a callback. DiskTypeFolders is a
                    // separate list copied from the root's children and backs the category list.
                    RootTypeFolder = ICloudDataHelper.InitiCloudFolder(NamedPipeiCloudScan.Instance.GetCategoryTypes(), ICloudHistoryHepler.Instance.Add);
                    DiskTypeFolders = new List<DiskFolder>(RootTypeFolder.Children);
                    StartiCloudScan();
                    _refreshTimer.Start();
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(nameof(OnLoaded), ex);
            }
            finally
            {
                // Unregistering first avoids stacking a second handler. On the expiry message the
                // page leaves through the same teardown as the Back command.
                Messenger.Default.Unregister(this);
                Messenger.Default.Register<bool>(this, MsgType.iCloudExpired, result =>
                {
                    NavigateTo();
                }, true);
            }
        }
        #endregion

        #region ICommands
        /// <summary>
        /// A new command object is created on every read of this property. It simply forwards to
        /// NavigateTo.
        /// </summary>
        public DelegateCommand ExecuteBackHome { get { return new DelegateCommand(OnBackHome); } }

        private void OnBackHome()
        {
            NavigateTo();
        }

        /// <summary>
        /// Tears the page down in order. It stops a running scan and drops queued JSON, flags
        /// cancellation so an in-flight DiskDataSort returns at its next check, unhooks the
        /// callbacks, disposes the timer, ends the worker and clears the data. The finally block
        /// navigates home even when one of these steps throws.
        /// </summary>
        private void NavigateTo()
        {
            try
            {
                if (ScanStatus == ScanStatus.Start)
                {
                    NamedPipeiCloudScan.Instance.Stop();
                    // PauseParseJson(false) is followed by ClearJsonQueue, the same order
                    // OnScanStop uses when the user stops the scan.
                    ICloudDataHelper.PauseParseJson(false);
                    ICloudDataHelper.ClearJsonQueue();
                }
                // Set before the data is cleared, so a rebuild still running returns at its next
                // IsCancelUpdated check instead of reaching the dispatcher step.
                ICloudDataHelper.IsCancelUpdated = true;
                ICloudDataHelper.RemoveAllEvent();
                NamedPipeiCloudScan.Instance.ScanProgressChanged -= OnScanProgressChanged;
                // The null check and the reset to null let a later call skip this block. Both the
                // expiry message and the Back command lead here.
                if (_refreshTimer != null)
                {
                    _refreshTimer.Stop();
                    _refreshTimer.Elapsed -= OnRefreshDataElapsed;
                    _refreshTimer.Dispose();
                    _refreshTimer = null;
                }
                // Cancels the worker's token and signals it, so the loop wakes, leaves and
                // disposes its own token and event.
                ClearFolderQueue();
                ClearData();
                ICR_LogHelper.WriteLog("icloud Scan Page Back Home ....");
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("icloud OnBackHome error", ex);
            }
            finally
            {
                Messenger.Default.Unregister(this);
                iCloudMethodAction.NavigateHome();
            }
        }

        /// <summary>
        /// Empties the grid, the helper's dictionaries, the category list and both id sets, resets
        /// the progress figures and then requests a memory collection. It is used on leaving and
        /// before loading a history.
        /// </summary>
        private void ClearData()
        {
            GroupItemBehvior.Clear();
            ThumbParseConverter.Reset();
            ICloudDataHelper.ClearAllDic();
            DiskTypeFolders?.Clear();
            _existFileDic?.Clear();
            _existFolderDic?.Clear();
            ScanProgress = 0;
            ScanItemSize = 0;
            ClearDiskDatas();
            ICR_Win32Helper.GCClearMemory(false, true);
        }

        #region Scan
        /// <summary>
        /// Runs the pipe scan on a long-running task that returns a result code. On completion it
        /// sets ScanStatus and runs the scan-end handling. The history save file is opened before
        /// scanning and closed from the helper's queue-completion callback, which receives the
        /// final code and totals.
        /// </summary>
        private void StartiCloudScan()
        {
            ICloudDataHelper.InitThread();
            Task<int> task = Task.Factory.StartNew(() =>
            {
                // res starts at 7 and changes only through the ScanCompleted callback or the
                // mapping below. If the status is already Stop when the task starts, 7 is returned
                // as it is.
                int res = 7;
                NamedPipeiCloudScan.Instance.IsScaning = true;
                try
                {
                    ICloudHistoryHepler.Instance.InitSaveFile();
                    if (ScanStatus == ScanStatus.Stop)
                    {
                        return res;
                    }

                    ICR_LogHelper.WriteLog("start icloud scan");
                    // The completion callback writes the pipe's code into res. The log line after
                    // Start reads it, so the value seen there is whatever the callback set by the
                    // time Start returned.
                    NamedPipeiCloudScan.Instance.ScanCompleted = code =>
                    {
                        res = code;
                    };
                    NamedPipeiCloudScan.Instance.Start(ICR_DiskSpaceHelper.GetiCloudSave());
                    ICR_LogHelper.WriteLog($"icloud scan scan result:{res}");
                    // Maps the code. With no network the result is 32 whatever was reported;
                    // otherwise 7 stays 7 and any other code becomes 0. For example, a reported 3
                    // becomes 0 and the page shows Complete, while a scan that never reported
                    // keeps 7 and shows Stop.
                    res = !NetworkStatus.IsAvailable ? 32 : res != 7 ? 0 : res;
                    ICR_LogHelper.WriteLog($"scan completed,scan result:{res},total file:{ICloudDataHelper.ScanTotalFileCount},total file size:{ICloudDataHelper.ScanTotalFileSize.ByteToString()}");
                    return res;
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog(ex);
                    return res;
                }
                finally
                {
                    // Cleared in finally, so the scanning flag drops after a normal return, the
                    // early return and an exception alike.
                    NamedPipeiCloudScan.Instance.IsScaning = false;
                    // The lambda captures res itself rather than a copy, so the history record
                    // gets the mapped code together with the final file count, size and scan
                    // types. Errors while closing the history are swallowed.
                    ICloudDataHelper.WaitQueueCompleted(() =>
                    {
                        try
                        {
                            var nowTime = DateTime.Now;
                            ICloudHistoryInfo info = new ICloudHistoryInfo()
                            {
                                ScanResultCode = res,
                                ScanTime = nowTime,
                                FileCount = ICloudDataHelper.ScanTotalFileCount,
                                FileSize = ICloudDataHelper.ScanTotalFileSize,
                                ScanTypes = NamedPipeiCloudScan.Instance.ScanTypes.ToDictionary(p => p.Key, p => p.Value)
                            };
                            ICloudHistoryHepler.Instance.Close(info);
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }, TaskCreationOptions.LongRunning);
            // ConfigureAwait(true) resumes on the context captured when OnCompleted is called.
            // When the scan starts from the UI thread, the status and the selection are therefore
            // updated there. task.Result does not block here because the task has already
            // finished.
            task.ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    _refreshTimer?.Stop();
                    // Only result 0 counts as Complete. Every other code, including 7 and 32,
                    // leaves the page in Stop, and that status also chooses the labels and the
                    // upgrade source later.
                    ScanStatus = task.Result == 0 ? ScanStatus.Complete : ScanStatus.Stop;
                    OnUpdateSelectedItem(task.Result);
                }
                catch (Exception)
                {
                }
            });
        }

        public DelegateCommand ExecuteScanStop { get { return new DelegateCommand(OnScanStop); } }

        /// <summary>
        /// Asks for confirmation with localized texts. On Yes it stops the pipe and discards queued
        /// JSON. ScanStatus itself changes later, in the StartiCloudScan continuation, once the
        /// scan task returns.
        /// </summary>
        private void OnScanStop()
        {
            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("StopScanTip2"),
                    Components.LanSer.GetString("StopScanTip1"),
                    Components.LanSer.GetString("Stop"),
                    Components.LanSer.GetString("btn_cancel"),
                    MessageBoxImage.Question, App.Current.MainWindow) == MessageBoxResult.Yes)
            {
                NamedPipeiCloudScan.Instance.Stop();
                ICloudDataHelper.PauseParseJson(false);
                ICloudDataHelper.ClearJsonQueue();
            }
        }
        #endregion

        #region History
        /// <summary>
        /// Rebuilds the category tree and then, on a background task, removes temporary files,
        /// reads the last saved history and replays its contents through OnFileChanged as if
        /// results were arriving. When done it marks the scan Complete and runs the scan-end
        /// handling with result code 0.
        /// </summary>
        private void OnLoadHistoryResult()
        {
            ICR_LogHelper.WriteLog("start load history ...");
            ClearData();
            RootTypeFolder = ICloudDataHelper.InitiCloudFolder(NamedPipeiCloudScan.Instance.GetCategoryTypes(), ICloudHistoryHepler.Instance.Add);
            DiskTypeFolders = new List<DiskFolder>(RootTypeFolder.Children);
            int resultCode = 0;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ICR_DiskSpaceHelper.DeleteiCloudTemp();
                    ICloudHistoryInfo info = ICloudHistoryHepler.Instance.ReadHistory();
                    // With no saved history nothing is read. The continuation still marks the page
                    // Complete, showing the empty category folders.
                    if (info != null)
                    {
                        // Each progress callback from Read is forwarded to OnFileChanged, which
                        // rebuilds or extends the grid when new data was flagged. The second
                        // callback waits on the helper's queue with no follow-up action.
                        ICloudHistoryHepler.Read(info.SaveFilePath, (isCompleted) =>
                        {
                            OnFileChanged(isCompleted);
                        }, () =>
                        {
                            ICloudDataHelper.WaitQueueCompleted(null);
                        });
                    }
                }
                catch (Exception)
                {
                }
            }, TaskCreationOptions.LongRunning).ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                try
                {
                    ScanStatus = ScanStatus.Complete;
                    OnUpdateSelectedItem(resultCode);
                    ICR_LogHelper.WriteLog("end load history ...");
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Runs after a scan or a history load. It stores per-category counts, selects the first
        /// category if none is selected, sends the scan-end reports and, for unpaid users, shows
        /// the upgrade dialog. Report failures are swallowed so that the dialog step still runs.
        /// </summary>
        private void OnUpdateSelectedItem(int scanResult)
        {
            try
            {
                //restore type selected item
                foreach (var typeFolder in DiskTypeFolders)
                {
                    _ = typeFolder.Count;
                    // Create_time and Modify_time are reused here to hold counts: Create_time is
                    // the number of child files whose IsExist is false, Modify_time the rest of
                    // Count. For example, Count 10 with 3 such files gives 3 and 7. Every id in
                    // ChildFileIds must be in FileDic, because the indexer is used.
                    typeFolder.Create_time = typeFolder.ChildFileIds.Where(p => !ICloudDataHelper.FileDic[p].IsExist).Count();
                    typeFolder.Modify_time = typeFolder.Count - (uint)(typeFolder.Create_time ?? 0);

                    // Only the first category reached while TypeSelectedItem is still null is
                    // selected. The setter already calls OnSelectedFolderChanged, so the explicit
                    // call below returns at its equality check.
                    if (TypeSelectedItem == null)
                    {
                        TypeSelectedItem = typeFolder;
                        if (TypeSelectedItem != null)
                        {
                            TypeSelectedItem.IsSelected = true;
                            OnSelectedFolderChanged(TypeSelectedItem);
                        }
                    }
                }
                var dataTypes = NamedPipeiCloudScan.Instance.ScanTypes.Keys.Select(p => ICloudType.GetDataManageType(p));
                // Whole seconds since _scanStart, truncated by the int cast; for example, a scan
                // begun 95.7 s ago reports 95.
                var deltaTimeSpan = (int)(DateTime.Now - _scanStart).TotalSeconds;
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0,
                    GACategory.DataRecover, GAction.TriggerScanEnd, new Dictionary<string, string>
                    {
                        ["Label1"] = SizeStringHelper.ToString(deltaTimeSpan),
                        ["Label2"] = ScanStatus == ScanStatus.Stop ? "Stopped" : "Finish",
                        ["Label3"] = SizeStringHelper.ToString(ICloudDataHelper.ScanTotalFileCount),
                        ["Label4"] = scanResult == 0 ? "Success" : "Fail",
                        ["Label5"] = SizeStringHelper.ToString(scanResult),
                        ["Label6"] = string.Join(";", dataTypes),
                        ["Label7"] = NamedPipeiCloudScan.IsScanHistory ? "History" : "Current",
                        ["Label8"] = UserName
                    });
                // Label precedence: code 0 is Success even after a stop; otherwise the label is
                // Stopped when ScanStatus is Stop, and Fail in every other case.
                var scanResultLabel = scanResult == 0 ? "Success" : ScanStatus == ScanStatus.Stop ? "Stopped" : "Fail";
                var funcName = iCloudMethodAction.ToGaNull(scanResult, new int[1]);
                var scanTotalFileCount = ICloudDataHelper.ScanTotalFileCount.ToString();
                iCloudMethodAction.SetICloudScanSummary(scanResultLabel, funcName, scanTotalFileCount);
                var ga_Label1 = iCloudMethodAction.GetICloudScanCategoryLabel();
                var ga_Label2 = iCloudMethodAction.GetICloudScanSource();
                var ga_Label3 = scanResultLabel;
                var ga_Label4 = funcName;
                iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", GAction.Trigger_iCloudScanEnd.ToString(), iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
                {
                    ["Label1"] = ga_Label1,
                    ["Label2"] = ga_Label2,
                    ["Label3"] = ga_Label3,
                    ["Label4"] = ga_Label4,
                    ["Label5"] = scanTotalFileCount
                });
                // The extra load report is sent only when a saved history was shown rather than a
                // live scan.
                if (NamedPipeiCloudScan.IsScanHistory)
                {
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0,
                                        GACategory.iCloud, GAction.Result_Load, new Dictionary<string, string>
                                        {
                                            ["Label1"] = UserName,
                                            ["Label2"] = string.Join(";", dataTypes),
                                            ["Label3"] = SizeStringHelper.ToString(deltaTimeSpan),
                                            ["Label4"] = SizeStringHelper.ToString(ICloudDataHelper.ScanTotalFileCount),
                                            ["Label5"] =ICloudDataHelper.ScanTotalFileSize.ByteToString(),
                                            ["Label6"] =SizeStringHelper.ToString(scanResult),
                                        });
                }
                
            }
            catch (Exception)
            {
            }

            // Outside the try block, so the upgrade prompt appears even if a report above threw.
            // ScanStatus chooses whether the dialog is told the scan stopped or completed.
            if (!iCloudMethodAction.IsPayUser)
            {
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_ScanEnd";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Device_iCloud, null, 0,
                            GACategory.AllPurchase, GAction.Show_Buy, new Dictionary<string, string>()
                            {
                            {"Label1", "Upgrade" },
                            {"Label2", "Upgrade_ScanEnd" }
                });
                iCloudMethodAction.NotifyGa(GACategory.AllPurchase.ToString(), GAction.Show_Buy.ToString(), CoreFunc.Device_iCloud.ToString(), new Dictionary<string, string>()
                {
                    { "Label1", "Upgrade" },
                    { "Label2", "Upgrade_ScanEnd" }
                });
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest()
                {
                    Owner = App.Current.MainWindow,
                    LimitValue = "ScanDataFromiCloud",
                    IsClickRecover = true,
                    GetShowUpgradeSource = ScanStatus == ScanStatus.Stop ? ShowUpgradeSource.Auto_ScanStopped : ShowUpgradeSource.Auto_ScanCompleted
                });
            }
        }
        #endregion
        #region DataTypeChanged
        public DelegateCommand<object> ExecuteSelectedFolderChanged { get { return new DelegateCommand<object>(OnSelectedFolderChanged); } }

        /// <summary>
        /// Switches the grid to another folder. It returns for non-folders and for the folder
        /// already shown. Otherwise it clears the search, the filter and any drilled-in folder,
        /// selects the new folder with its default sort and queues it for the worker. The command,
        /// the TypeSelectedItem setter and OnBackUp all arrive here.
        /// </summary>
        private void OnSelectedFolderChanged(object obj)
        {
            if (!(obj is DiskFolder typeFolder) || typeFolder == _currSelectTypeFolder)
            {
                return;
            }
            try
            {
                IsSearchNull = false;
                SearchText = string.Empty;
                SearchKeyword = string.Empty;
                // Both the applied filter and the bound FilterIndex go back to 0, so the two match
                // and the next filter choice is treated as a real change.
                _filterSelectIndex = 0;
                FilterIndex = 0;
                AttachSelectedItem = null;
                SelectRefreshFolder(typeFolder);

                // Older requests are discarded so that the worker rebuilds only for this folder,
                // even if several selections arrive in quick succession.
                while (!_folderQueue.IsEmpty)
                {
                    _folderQueue.TryDequeue(out DiskFolder _);
                }

                // Enqueues _currSelectTypeFolder, which SelectRefreshFolder has just set to
                // typeFolder. Set then wakes the worker if it is waiting.
                _folderQueue.Enqueue(_currSelectTypeFolder);
                _folderResetEvent.Set();
                // Recomputes OnlyCheckedContact for the newly selected category, since it depends
                // on which category is shown.
                CheckRecoverToDevice();
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region Preview
        public DelegateCommand<object> ExecuteDataDoubleClickChanged { get { return new DelegateCommand<object>(OnDataDoubleClickChanged); } }

        /// <summary>
        /// Double-clicking a folder drills into it: the folder becomes AttachSelectedItem and the
        /// shown folder, TypeSelectedItem stays on the category, and the folder is queued with its
        /// own default sort. Double-clicking a file opens the preview over all file rows in the
        /// grid, starting at that file.
        /// </summary>
        private void OnDataDoubleClickChanged(object obj)
        {
            try
            {
                if (obj is DiskFolder typeFolder)
                {
                    IsSearchNull = false;
                    SearchText = string.Empty;
                    SearchKeyword = string.Empty;
                    AttachSelectedItem = typeFolder;
                    _currSelectTypeFolder = typeFolder;
                    // The default sort comes from the folder's CategoryType, so a child folder
                    // follows the same rule as its category.
                    SortMemberPath = GetSortMemberPath(typeFolder, out ListSortDirection listSort);
                    SortDirection = listSort;
                    while (!_folderQueue.IsEmpty)
                    {
                        _folderQueue.TryDequeue(out DiskFolder _);
                    }
                    _folderQueue.Enqueue(_currSelectTypeFolder);
                    _folderResetEvent.Set();
                }
                else if (obj is DiskFile file)
                {
                    List<IPreview> list = new List<IPreview>();
                    IEnumerable<DiskFile> allFiles = null;
                    // For photos and videos, rows are grouped by TagName. GroupBy keeps groups in
                    // order of first appearance and rows in grid order within each group, so rows
                    // tagged A, B, A preview as A, A, B.
                    if (file.ScanType == FileScanType.ICLOUD_PHOTO_SCAN || file.ScanType == FileScanType.ICLOUD_VIDEO_SCAN)
                    {
                        allFiles = DataSource?.Source?.Where(p => p.DiskData is DiskFile).GroupBy(p => ((DiskFile)p.DiskData).TagName).SelectMany(p => p.Select(n => (DiskFile)n.DiskData));
                    }
                    else
                    {
                        // Folder rows are skipped in both branches; only DiskFile rows go to the
                        // preview list.
                        allFiles = DataSource?.Source?.Where(p => p.DiskData is DiskFile).Select(p => (DiskFile)p.DiskData);
                    }

                    // UpdatePreview runs on every file row before the window opens, so the work
                    // grows with the number of rows shown.
                    foreach (var subFile in allFiles)
                    {
                        subFile.UpdatePreview();
                        list.Add(subFile);
                    }

                    PreviewWindow.Show(list, file, true);
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }
        #endregion
        #region Backup
        public DelegateCommand ExecuteBackUp { get { return new DelegateCommand(OnBackUp); } }

        /// <summary>
        /// Leaves a drilled-in folder by looking up its ParentId in TypeFolderDic and selecting
        /// that folder, which also clears AttachSelectedItem. Nothing happens when no folder is
        /// drilled into or the parent is not in the dictionary.
        /// </summary>
        private void OnBackUp()
        {
            try
            {
                if (AttachSelectedItem == null)
                {
                    return;
                }

                if (ICloudDataHelper.TypeFolderDic.TryGetValue(AttachSelectedItem.ParentId, out DiskFolder folder))
                {
                    OnSelectedFolderChanged(folder);
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }
        #endregion
        #region DataSort
        public DelegateCommand<object> ExecuteColumnHeaderSort { get { return new DelegateCommand<object>(OnColumnHeaderSort); } }

        /// <summary>
        /// Replaces DataSource with a new collection rather than filling the old one, so the setter
        /// raises a change notification. A null list gives an empty collection. Every caller in
        /// this class reaches it through the dispatcher.
        /// </summary>
        public void CreateDiskDatas(List<DiskBaseWrapper> items)
        {
            DataSource = items == null ? new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>()) : new ConcurrentCollection<DiskBaseWrapper>(new ObservableCollection<DiskBaseWrapper>(items));
        }

        /// <summary>
        /// Clears the rows and drops the selection. The backing field is reset directly because the
        /// SelectedItem setter ignores null.
        /// </summary>
        public void ClearDiskDatas()
        {
            DataSource?.Clear();
            _selectedItem = null;
            SelectedData = null;
        }

        /// <summary>
        /// IsResetSort carries no meaning in its value. Flipping it guarantees a change
        /// notification on every call, because the setter raises only on a real change.
        /// </summary>
        public void ResetSort()
        {
            SortMemberPath = "FileName";
            SortDirection = ListSortDirection.Ascending;
            IsResetSort = !IsResetSort;
        }

        /// <summary>
        /// Clears both sort settings. Where a rebuild later reads SortDirection, a null value is
        /// treated as Ascending.
        /// </summary>
        public void ClearSort()
        {
            SortMemberPath = null;
            SortDirection = null;
            IsResetSort = !IsResetSort;
        }

        /// <summary>
        /// Only flips IsResetSort, so listeners are notified after each new collection has been
        /// set.
        /// </summary>
        public void UpdateSort()
        {
            IsResetSort = !IsResetSort;
        }

        /// <summary>
        /// Computes the next direction from the column's current one: null goes to Ascending,
        /// Ascending to Descending, Descending to Ascending. It stores the direction in the bound
        /// properties and on the column, then re-sorts the existing rows on a background task under
        /// _updateDataLock. During a live scan the timer is paused while the sort runs.
        /// </summary>
        private async void OnColumnHeaderSort(object obj)
        {
            if (!(obj is DataGridColumn column))
            {
                return;
            }
            var sortDirection = column.SortDirection != null ? column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending : ListSortDirection.Ascending;
            string sortMemberPath = column.SortMemberPath;
            // Columns without a SortMemberPath are ignored before any state changes.
            if (string.IsNullOrWhiteSpace(sortMemberPath))
            {
                return;
            }
            SortDirection = sortDirection;
            SortMemberPath = sortMemberPath;
            IsResetSort = !IsResetSort;
            column.SortDirection = sortDirection;

            // An empty grid only records the new sort; the next rebuild picks it up through
            // SortMemberPath and SortDirection.
            if (DataSource == null || DataSource.Count == 0)
            {
                return;
            }
            // While IsUpdateDataing is set, OnFileChanged and RefreshData skip non-final
            // refreshes, so the timer cannot rebuild the rows in the middle of the sort.
            ICloudDataHelper.IsUpdateDataing = true;
            if (ScanStatus == ScanStatus.Start)
            {
                _refreshTimer?.Stop();
            }
            await Task.Factory.StartNew(() =>
            {
                lock (_updateDataLock)
                {
                    DiskDataSort(sortDirection, sortMemberPath);
                }
            }, TaskCreationOptions.PreferFairness);
            ICloudDataHelper.IsUpdateDataing = false;

            if (ScanStatus == ScanStatus.Start)
            {
                _refreshTimer?.Start();
            }
        }

        /// <summary>
        /// Re-sorts the rows already in DataSource on the member named by the column and swaps in a
        /// new collection on the dispatcher. Unlike the folder overload, it mixes folder and file
        /// rows in one ordering and leaves the id sets untouched.
        /// </summary>
        private void DiskDataSort(ListSortDirection sortDirection, string sortMemberPath)
        {
            try
            {
                int cpuOriginal = CmdHelper.GetProcessorCount();
                // Parallelism is capped at the processor count reported by CmdHelper. OrderBy on a
                // parallel query still yields a fully ordered sequence when it is copied into the
                // list.
                var query = DataSource.Source.AsParallel().WithDegreeOfParallelism(cpuOriginal);
                var items = query;
                OrderedParallelQuery<DiskBaseWrapper> datas = null;
                switch (sortMemberPath)
                {
                    case nameof(DiskBase.FileName):
                    case nameof(DiskFile.FullPath):
                        // FileName and FullPath share one key, the name returned by
                        // SortHelper.GetFileName.
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => SortHelper.GetFileName(p.DiskData))
                            : items.OrderBy(p => SortHelper.GetFileName(p.DiskData));
                        break;
                    case nameof(DiskBase.Size):
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => p.DiskData.Size)
                            : items.OrderBy(p => p.DiskData.Size);

                        break;
                    case nameof(DiskFile.Extension):
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => SortHelper.GetFileExtension(p.DiskData))
                            : items.OrderBy(p => SortHelper.GetFileExtension(p.DiskData));
                        break;
                    case nameof(DiskBase.Create_time):
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => p.DiskData.Create_time)
                            : items.OrderBy(p => p.DiskData.Create_time);
                        break;
                    case nameof(DiskBase.Modify_time):
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => p.DiskData.Modify_time)
                            : items.OrderBy(p => p.DiskData.Modify_time);
                        break;
                    case nameof(DiskBase.DownloadStatus):
                        datas = sortDirection == ListSortDirection.Descending
                            ? items.OrderByDescending(p => p.DiskData.DownloadStatus)
                            : items.OrderBy(p => p.DiskData.DownloadStatus);
                        break;
                }
                var temp = new List<DiskBaseWrapper>();
                if (datas != null)
                {
                    temp.AddRange(datas);
                }
                // Invoke blocks this task until the UI thread has swapped the collection. Because
                // the caller holds _updateDataLock the whole time, the next rebuild starts only
                // after the swap.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        CreateDiskDatas(temp);
                        UpdateSort();
                    }
                    catch (Exception)
                    {
                    }
                }, DispatcherPriority.Background);
                // A memory collection is requested after each full re-sort, once the old
                // collection has been replaced.
                ICR_Win32Helper.GCClearMemory(false, true);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }

        /// <summary>
        /// Builds the full row list for one folder. Its direct files, looked up in FileDic, are
        /// sorted by the chosen member; its direct subfolders are always sorted by name in the same
        /// direction. Ascending lists folders then files, and Descending lists files then folders.
        /// IsCancelUpdated is checked between stages, and the method returns without touching the
        /// grid once a newer request has set it.
        /// </summary>
        private void DiskDataSort(DiskFolder folder, string sortName, ListSortDirection sortDirection)
        {
            int cpuOriginal = CmdHelper.GetProcessorCount();

            // Ids without a FileDic entry are left out instead of throwing at the indexer.
            var query = folder.ChildFileIds.AsParallel().WithDegreeOfParallelism(cpuOriginal).Where(p => ICloudDataHelper.FileDic.ContainsKey(p)).Select(p => (DiskBase)ICloudDataHelper.FileDic[p]);
            var items = query;
            OrderedParallelQuery<DiskBase> datas = null;
            // A sort name that is not listed, including a null SortMemberPath after ClearSort,
            // leaves datas null, and the folder then shows only its subfolders.
            switch (sortName)
            {
                case nameof(DiskBase.FileName):
                case nameof(DiskFile.FullPath):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => SortHelper.GetFileName(p))
                        : items.OrderBy(p => SortHelper.GetFileName(p));
                    break;
                case nameof(DiskBase.Size):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Size)
                        : items.OrderBy(p => p.Size);

                    break;
                case nameof(DiskFile.Extension):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => SortHelper.GetFileExtension(p))
                        : items.OrderBy(p => SortHelper.GetFileExtension(p));
                    break;
                case nameof(DiskBase.Create_time):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Create_time)
                        : items.OrderBy(p => p.Create_time);
                    break;
                case nameof(DiskBase.Modify_time):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Modify_time)
                        : items.OrderBy(p => p.Modify_time);
                    break;
                case nameof(DiskBase.DownloadStatus):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.DownloadStatus)
                        : items.OrderBy(p => p.DownloadStatus);
                    break;
            }
            if (ICloudDataHelper.IsCancelUpdated)
            {
                return;
            }
            // Subfolders are ordered by name whatever column is chosen; only the direction follows
            // the column.
            var folders = sortDirection == ListSortDirection.Descending
                        ? folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(cpuOriginal).OrderByDescending(p => SortHelper.GetFileName(p))
                        : folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(cpuOriginal).OrderBy(p => SortHelper.GetFileName(p));
            if (ICloudDataHelper.IsCancelUpdated)
            {
                return;
            }
            // The id sets are reset here and refilled as rows are added, so after a completed
            // build they match the rows shown. DiskDataUpdateSort relies on that to append only
            // new ids.
            _existFileDic.Clear();
            _existFolderDic.Clear();
            List<DiskBaseWrapper> datasTemp = new List<DiskBaseWrapper>();
            // Example: subfolders A and B, and files x of 10 bytes and y of 5, sorted by Size.
            // Descending gives x, y, B, A; Ascending gives A, B, y, x.
            if (sortDirection == ListSortDirection.Descending)
            {
                if (datas != null)
                {
                    foreach (var item in datas)
                    {
                        // A row is added only when TryAdd reports the id as new, so an id listed
                        // twice in ChildFileIds yields a single row.
                        if (_existFileDic.TryAdd(item.Id, string.Empty))
                        {
                            datasTemp.Add(new DiskBaseWrapper { DiskData = item });
                        }
                    }
                }
                if (ICloudDataHelper.IsCancelUpdated)
                {
                    return;
                }
                foreach (var item in folders)
                {
                    if (_existFolderDic.TryAdd(item.Id, string.Empty))
                    {
                        datasTemp.Add(new DiskBaseWrapper { DiskData = item });
                    }
                }
            }
            else
            {
                foreach (var item in folders)
                {
                    if (_existFolderDic.TryAdd(item.Id, string.Empty))
                    {
                        datasTemp.Add(new DiskBaseWrapper { DiskData = item });
                    }
                }
                if (ICloudDataHelper.IsCancelUpdated)
                {
                    return;
                }

                if (datas != null)
                {
                    foreach (var item in datas)
                    {
                        if (_existFileDic.TryAdd(item.Id, string.Empty))
                        {
                            datasTemp.Add(new DiskBaseWrapper { DiskData = item });
                        }
                    }
                }
            }
            if (ICloudDataHelper.IsCancelUpdated)
            {
                return;
            }

            // The new collection is published on the UI thread with Invoke, which waits for
            // completion while the caller still holds _updateDataLock.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                try
                {
                    CreateDiskDatas(datasTemp);
                    UpdateSort();
                }
                catch (Exception)
                {
                }
            }, DispatcherPriority.Background);
            ICR_Win32Helper.GCClearMemory(false, true);
        }

        /// <summary>
        /// Incremental variant that RefreshData uses when the grid already has rows. It orders
        /// files and folders the same way as DiskDataSort but adds to DataSource only ids missing
        /// from the id sets. New rows go to the end of the existing collection, so earlier rows
        /// keep their positions and the new rows are ordered only among themselves.
        /// </summary>
        public void DiskDataUpdateSort(DiskFolder folder, string sortName, ListSortDirection sortDirection)
        {
            int cpuOriginal = CmdHelper.GetProcessorCount();

            var query = folder.ChildFileIds.AsParallel().WithDegreeOfParallelism(cpuOriginal).Where(p => ICloudDataHelper.FileDic.ContainsKey(p)).Select(p => (DiskBase)ICloudDataHelper.FileDic[p]);
            var items = query;
            OrderedParallelQuery<DiskBase> datas = null;
            switch (sortName)
            {
                case nameof(DiskBase.FileName):
                case nameof(DiskFile.FullPath):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => SortHelper.GetFileName(p))
                        : items.OrderBy(p => SortHelper.GetFileName(p));
                    break;
                case nameof(DiskBase.Size):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Size)
                        : items.OrderBy(p => p.Size);

                    break;
                case nameof(DiskFile.Extension):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => SortHelper.GetFileExtension(p))
                        : items.OrderBy(p => SortHelper.GetFileExtension(p));
                    break;
                case nameof(DiskBase.Create_time):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Create_time)
                        : items.OrderBy(p => p.Create_time);
                    break;
                case nameof(DiskBase.Modify_time):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.Modify_time)
                        : items.OrderBy(p => p.Modify_time);
                    break;
                case nameof(DiskBase.DownloadStatus):
                    datas = sortDirection == ListSortDirection.Descending
                        ? items.OrderByDescending(p => p.DownloadStatus)
                        : items.OrderBy(p => p.DownloadStatus);
                    break;
            }

            var folders = sortDirection == ListSortDirection.Descending
                        ? folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(cpuOriginal).OrderByDescending(p => SortHelper.GetFileName(p))
                        : folder.ChildFolderDic.Values.AsParallel().WithDegreeOfParallelism(cpuOriginal).OrderBy(p => SortHelper.GetFileName(p));

            // A single cancellation check; once adding starts, it runs to the end.
            if (ICloudDataHelper.IsCancelUpdated)
            {
                return;
            }
            if (sortDirection == ListSortDirection.Descending)
            {
                if (datas != null)
                {
                    foreach (var item in datas)
                    {
                        // Example: with x and y already shown and z newly parsed, only z passes
                        // TryAdd and is appended after the existing rows.
                        if (_existFileDic.TryAdd(item.Id, string.Empty))
                        {
                            DataSource.Add(new DiskBaseWrapper { DiskData = item });
                        }
                    }
                }

                foreach (var item in folders)
                {
                    if (_existFolderDic.TryAdd(item.Id, string.Empty))
                    {
                        DataSource.Add(new DiskBaseWrapper { DiskData = item });
                    }
                }
            }
            else
            {
                foreach (var item in folders)
                {
                    if (_existFolderDic.TryAdd(item.Id, string.Empty))
                    {
                        DataSource.Add(new DiskBaseWrapper { DiskData = item });
                    }
                }

                if (datas != null)
                {
                    foreach (var item in datas)
                    {
                        if (_existFileDic.TryAdd(item.Id, string.Empty))
                        {
                            DataSource.Add(new DiskBaseWrapper { DiskData = item });
                        }
                    }
                }
            }
        }
        #endregion
        #region DataUpdate
        /// <summary>
        /// Timer tick that does nothing unless new scan data was flagged. Otherwise it stops the
        /// timer so that ticks cannot pile up behind a slow refresh, refreshes, and restarts the
        /// timer only while the scan is still running.
        /// </summary>
        private void OnRefreshDataElapsed(object sender, ElapsedEventArgs e)
        {
            if (!NeedUpdateFile)
            {
                return;
            }
            _refreshTimer?.Stop();
            OnFileChanged(false);

            if (ScanStatus == ScanStatus.Start)
            {
                _refreshTimer?.Start();
            }
        }

        /// <summary>
        /// Worker loop for grid rebuilds. It waits on _folderResetEvent while the queue is empty,
        /// then drains the queue keeping only the last folder. It tells any running rebuild to stop
        /// through IsCancelUpdated and polls every 200 ms until that task ends. It then starts a
        /// task that clears the flag and runs DiskDataSort for the folder under _updateDataLock. It
        /// exits when _folderToken is cancelled.
        /// </summary>
        private void OnSelectedFolderTask()
        {
            Task task = null;
            while (!_folderToken.IsCancellationRequested)
            {
                try
                {
                    if (_folderQueue.IsEmpty)
                    {
                        _folderResetEvent.WaitOne();
                        continue;
                    }
                    DiskFolder folder = null;
                    // Only the last dequeued folder survives; for example, quick requests for A, B
                    // and C rebuild C only.
                    while (!_folderQueue.IsEmpty)
                    {
                        _folderQueue.TryDequeue(out folder);
                    }

                    // A null folder can come from a request made while nothing was shown; it is
                    // skipped.
                    if (folder == null)
                    {
                        continue;
                    }
                    // Setting both flags before waiting makes the running DiskDataSort return at
                    // its next check, and makes non-final refreshes skip in the meantime.
                    ICloudDataHelper.IsUpdateDataing = true;
                    ICloudDataHelper.IsCancelUpdated = true;
                    while (task != null && !task.IsCompleted)
                    {
                        Thread.Sleep(200);
                    }
                    // Set again after the wait because the finished task clears both flags at its
                    // end, which could otherwise let a refresh slip in before the new build.
                    ICloudDataHelper.IsUpdateDataing = true;
                    ICloudDataHelper.IsCancelUpdated = true;
                    if (ScanStatus == ScanStatus.Start)
                    {
                        _refreshTimer?.Stop();
                    }
                    // The sort settings are read here, after SelectRefreshFolder set them for this
                    // request, and passed into the task as values.
                    var sortName = SortMemberPath;
                    var sortDirection = SortDirection ?? ListSortDirection.Ascending;
                    task = Task.Factory.StartNew(() =>
                    {
                        lock (_updateDataLock)
                        {
                            try
                            {
                                ThumbParseConverter.Reset();
                                // Cleared inside the lock just before the build, so only a later
                                // request can cancel this one.
                                ICloudDataHelper.IsCancelUpdated = false;
                                DiskDataSort(folder, sortName, sortDirection);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // After the build both flags are cleared, outside the lock, and during a
                        // live scan the timer resumes its polling.
                        try
                        {
                            ICloudDataHelper.IsCancelUpdated = false;
                            ICloudDataHelper.IsUpdateDataing = false;
                            if (ScanStatus == ScanStatus.Start)
                            {
                                _refreshTimer?.Start();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }, TaskCreationOptions.PreferFairness);
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog(ex);
                }
            }
            // Reached only after cancellation. The fields are set to null after disposal.
            try
            {
                _folderToken.Dispose();
                _folderResetEvent.Dispose();
                _folderResetEvent = null;
                _folderToken = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Empties the pending requests, cancels the token and signals the event, so a waiting
        /// worker wakes, sees the cancellation and leaves its loop.
        /// </summary>
        private void ClearFolderQueue()
        {
            try
            {
                while (!_folderQueue.IsEmpty)
                {
                    _folderQueue.TryDequeue(out DiskFolder folder);
                }
                _folderToken.Cancel();
                _folderResetEvent.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Zero and negative values are ignored, so this handler never moves the bar back to zero.
        /// </summary>
        private void OnScanProgressChanged(double progressValue)
        {
            ScanProgress = progressValue > 0 ? progressValue : ScanProgress;
        }

        /// <summary>
        /// Moves the IsSelected mark from the previously shown folder to the new one, makes it the
        /// shown folder and applies its default sort.
        /// </summary>
        private void SelectRefreshFolder(DiskFolder folder)
        {
            if (_currSelectTypeFolder != null)
            {
                _currSelectTypeFolder.IsSelected = false;
            }
            _currSelectTypeFolder = folder;
            SortMemberPath = GetSortMemberPath(folder, out ListSortDirection listSort);
            SortDirection = listSort;
            _currSelectTypeFolder.IsSelected = true;
        }

        /// <summary>
        /// Photo, video, calendar, note and reminder folders default to Create_time descending;
        /// every other folder defaults to FileName ascending.
        /// </summary>
        private string GetSortMemberPath(DiskFolder folder, out ListSortDirection sort)
        {
            sort = ListSortDirection.Ascending;
            if (folder.CategoryType == ICloudCategoryType.ICloudPhoto
                || folder.CategoryType == ICloudCategoryType.ICloudVideo
                || folder.CategoryType == ICloudCategoryType.ICloudCalendar
                || folder.CategoryType == ICloudCategoryType.ICloudNote
                || folder.CategoryType == ICloudCategoryType.ICloudReminder)
            {
                sort = ListSortDirection.Descending;
                return nameof(DiskBase.Create_time);
            }
            return nameof(DiskBase.FileName);
        }

        /// <summary>
        /// Callback from the helper as files are parsed. Partial updates only set NeedUpdateFile
        /// and leave the work to the timer. The final call stops the timer, clears the busy flags
        /// so that nothing blocks it, and refreshes at once with isCompleted true.
        /// </summary>
        private void OnScanFileChanged(bool isCompleted)
        {
            try
            {
                if (!isCompleted)
                {
                    NeedUpdateFile = true;
                    return;
                }
                _refreshTimer?.Stop();
                NeedUpdateFile = true;
                ICloudDataHelper.IsUpdateDataing = false;
                ICloudDataHelper.IsRefreshDataing = false;
                OnFileChanged(isCompleted);
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Refreshes only when something was flagged and no update is in progress; a completed call
        /// proceeds even during an update. The flag is cleared before refreshing, so data arriving
        /// during the refresh raises it again for the next tick.
        /// </summary>
        private void OnFileChanged(bool isCompleted)
        {
            try
            {
                // The non-short-circuit | evaluates both sides and gives the same result as ||.
                // Example: IsUpdateDataing true with isCompleted false skips the refresh; with
                // isCompleted true it runs.
                if (NeedUpdateFile && (!ICloudDataHelper.IsUpdateDataing | isCompleted))
                {
                    NeedUpdateFile = false;
                    ScanItemSize = ICloudDataHelper.ScanTotalFileSize;
                    RefreshData(isCompleted);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Brings the grid up to date with the shown folder. A non-final call gives way to any
        /// update or refresh in progress, while a final call waits for _updateDataLock instead. An
        /// empty grid gets a full build; otherwise only new ids are appended.
        /// </summary>
        private void RefreshData(bool isCompleted)
        {
            if (!isCompleted)
            {
                if (ICloudDataHelper.IsUpdateDataing || ICloudDataHelper.IsRefreshDataing)
                {
                    return;
                }
            }

            lock (_updateDataLock)
            {
                ICloudDataHelper.IsRefreshDataing = true;
                try
                {
                    DiskFolder curFolder = _currSelectTypeFolder;
                    if (curFolder == null)
                    {
                        return;
                    }
                    // A search or filter result is left as it is; it is rebuilt when cleared.
                    if (!string.IsNullOrWhiteSpace(SearchKeyword) || _filterSelectIndex != 0)
                    {
                        return;
                    }
                    var list = DataSource?.Source;
                    // A row count equal to the folder's files plus subfolders means nothing is
                    // new. For example, 40 files and 2 subfolders with 42 rows shown returns
                    // early, while 45 files would append the 5 new files.
                    if (list != null && list.Count == curFolder.ChildFileCount + curFolder.ChildFolderDic.Count)
                    {
                        return;
                    }

                    if (list == null || DataSource.Count == 0)
                    {
                        DiskDataSort(curFolder, SortMemberPath, SortDirection ?? ListSortDirection.Ascending);
                    }
                    else
                    {
                        DiskDataUpdateSort(curFolder, SortMemberPath, SortDirection ?? ListSortDirection.Ascending);
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog(ex);
                }
                finally
                {
                    // Cleared in finally, so an exception or an early return does not leave later
                    // non-final refreshes skipping.
                    ICloudDataHelper.IsRefreshDataing = false;
                }
            }
        }
        #endregion
        #region Checked
        public DelegateCommand<object> ExecuteDataCheckChanged { get { return new DelegateCommand<object>(OnDataCheckChanged); } }
        /// <summary>
        /// Applies a checkbox change on a background task while IsUpdateDataing and IsCheckeding
        /// are set, so timer refreshes skip in the meantime. Afterwards CheckRecoverToDevice runs
        /// on the context captured by the awaiter.
        /// </summary>
        private void OnDataCheckChanged(object obj)
        {
            if (obj == null)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                ICloudDataHelper.IsUpdateDataing = true;
                ICloudDataHelper.IsCheckeding = true;
                try
                {
                    OnDataChecked(obj);
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog(ex);
                }
                finally
                {
                    ICloudDataHelper.IsUpdateDataing = false;
                    ICloudDataHelper.IsCheckeding = false;
                }
            }).ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
            {
                CheckRecoverToDevice();
            });
        }

        /// <summary>
        /// OnlyCheckedContact is true only when the selected category is contacts and every other
        /// category folder is fully unchecked; a null IsChecked counts as checked. Example:
        /// contacts selected with photos partly checked gives false. Any other selected category
        /// sets it to false.
        /// </summary>
        private void CheckRecoverToDevice()
        {
            try
            {
                if (TypeSelectedItem == null)
                {
                    return;
                }
                if (TypeSelectedItem.CategoryType != ICloudCategoryType.ICloudContact)
                {
                    OnlyCheckedContact = false;
                    return;
                }
                OnlyCheckedContact = DiskTypeFolders.Where(p => p.CategoryType != ICloudCategoryType.ICloudContact).FirstOrDefault(p => p.IsChecked != false) == null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispatches on the clicked object. The root folder checks or unchecks everything, another
        /// folder cascades to its subtree and ancestors, and a file updates its ancestors. For
        /// disk, photo and video files, the group header selection is synced on the UI thread.
        /// </summary>
        private void OnDataChecked(object obj)
        {
            try
            {
                if (obj is DiskFolder folder)
                {
                    if (folder == ICloudDataHelper.TypeFolderRoot)
                    {
                        OnFolderAllDataChecked(folder);
                        return;
                    }
                    OnFolderDataChecked(folder);
                }
                else if (obj is DiskFile file)
                {
                    OnFileDataChecked(file);

                    if (file.ScanType == FileScanType.ICLOUD_DISK_SCAN || file.ScanType == FileScanType.ICLOUD_PHOTO_SCAN || file.ScanType == FileScanType.ICLOUD_VIDEO_SCAN)
                    {
                        DispatcherHelper.SyncRunOnUI(() =>
                        {
                            GroupItemBehvior.SetItemSelected(file.TagName, file.ScanType);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }

        /// <summary>
        /// A null root state counts as checked. Every type folder with a non-zero Count and every
        /// file in FileDic receive the same value in two parallel loops run side by side; type
        /// folders with Count 0 keep their state.
        /// </summary>
        private void OnFolderAllDataChecked(DiskFolder folder)
        {
            var options = CmdHelper.GetParallelOptions();
            bool isChecked = folder.IsChecked != false;

            Parallel.Invoke(
                () => Parallel.ForEach(ICloudDataHelper.TypeFolderDic.Values, options, (item) =>
                {
                    if (item.Count > 0)
                    {
                        item.IsChecked = isChecked;
                    }
                }),
                () => Parallel.ForEach(ICloudDataHelper.FileDic.Values, options, (item) => item.IsChecked = isChecked));
            try
            {
                // The scan type comes from the first child file of the shown folder, so group
                // headers are synced only when that folder's ChildFileIds is a non-empty List<int>
                // whose first id is in FileDic.
                if (_currSelectTypeFolder != null && _currSelectTypeFolder.ChildFileIds is List<int> ids && ids.Count > 0 && ICloudDataHelper.FileDic.TryGetValue(ids[0], out DiskFile file))
                {
                    if (file.ScanType == FileScanType.ICLOUD_PHOTO_SCAN || file.ScanType == FileScanType.ICLOUD_VIDEO_SCAN || file.ScanType == FileScanType.ICLOUD_DISK_SCAN)
                    {
                        DispatcherHelper.SyncRunOnUI(() =>
                        {
                            GroupItemBehvior.SetAllSelected(isChecked, file.ScanType);
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs two actions in parallel. The first walks the subtree breadth-first, gives every
        /// descendant folder and file the clicked state, collects the files and recomputes the
        /// folders that contain them along with their ancestors. The second recomputes the
        /// ancestors of the clicked folder. A null folder state counts as checked.
        /// </summary>
        private void OnFolderDataChecked(DiskFolder folder)
        {
            bool isChecked = folder.IsChecked != false;
            var sourceList = new List<Action>
            {
                () =>
                {
                    List<DiskFile> allFiles = new List<DiskFile>();
                    Queue<DiskFolder> ids = new Queue<DiskFolder>();
                    ids.Enqueue(folder);
                    while (ids.Count > 0)
                    {
                        DiskFolder pNode = ids.Dequeue();
                        if (pNode.ChildFolderDic.Count > 0)
                        {
                            foreach (DiskFolder cNode in pNode.ChildFolderDic.Values)
                            {
                                cNode.IsChecked = isChecked;
                                ids.Enqueue(cNode);
                            }
                        }
                        if (pNode.ChildFileCount > 0)
                        {
                            // Uses the FileDic indexer, so every id in ChildFileIds must have an
                            // entry there.
                            pNode.ChildFileIds.ForEach(id => {
                                var temp = ICloudDataHelper.FileDic[id];
                                temp.IsChecked = isChecked;
                                allFiles.Add(temp);
                            });
                        }
                    }
                    // Recomputes the parents of the collected files and each of their ancestors,
                    // in descending Level order.
                    OnFolderChecked(allFiles);
                    if (allFiles.Count > 0)
                    {
                        // The first collected file decides which group headers are synced to the
                        // new state.
                        if (allFiles[0].ScanType == FileScanType.ICLOUD_PHOTO_SCAN || allFiles[0].ScanType == FileScanType.ICLOUD_VIDEO_SCAN || allFiles[0].ScanType == FileScanType.ICLOUD_DISK_SCAN)
                        {
                            DispatcherHelper.SyncRunOnUI(() =>
                            {
                                GroupItemBehvior.SetAllSelected(isChecked, allFiles[0].ScanType);
                            });
                        }
                    }
                },
                () =>
                {
                    var idsDic = ICloudDataHelper.TypeFolderDic;
                    OnFolderChecked(idsDic, folder);
                }
            };
            Parallel.Invoke(sourceList.ToArray());
        }

        /// <summary>
        /// After a file's check changes, recomputes its type folder from its children and then each
        /// ancestor of that folder. A ParentTypeId missing from TypeFolderDic leaves every folder
        /// unchanged.
        /// </summary>
        private void OnFileDataChecked(DiskFile file)
        {
            var idsDic = ICloudDataHelper.TypeFolderDic;
            if (!idsDic.TryGetValue(file.ParentTypeId, out DiskFolder folder))
            {
                return;
            }
            OnFolderChecked(folder);
            OnFolderChecked(idsDic, folder);
        }

        /// <summary>
        /// Follows ParentId through folderDic to collect every ancestor of folder, not folder
        /// itself, then recomputes them in descending Level order. Each recomputation reads the
        /// state already written for the folders recomputed before it.
        /// </summary>
        private void OnFolderChecked(SafeDictionary<int, DiskFolder> folderDic, DiskFolder folder)
        {
            Dictionary<int, DiskFolder> temps = new Dictionary<int, DiskFolder> { };
            Queue<DiskFolder> ids = new Queue<DiskFolder>();
            ids.Enqueue(folder);
            while (ids.Count > 0)
            {
                DiskFolder pNode = ids.Dequeue();
                if (folderDic.TryGetValue(pNode.ParentId, out DiskFolder folderTemp))
                {
                    temps.Add(folderTemp.Id, folderTemp);
                    ids.Enqueue(folderTemp);
                }
            }

            foreach (var item in temps.Values.OrderByDescending(p => p.Level))
            {
                OnFolderChecked(item);
            }
        }

        /// <summary>
        /// Derives a folder's tri-state IsChecked from its children, subfolders first: all true
        /// gives true, any non-false gives null, otherwise false. Files then refine the result. If
        /// all files are checked, the folder becomes true when it has no subfolders, and otherwise
        /// false turns into null. Some checked files give null. No checked files give false without
        /// subfolders, and otherwise turn true or null into null. Example: two checked subfolders
        /// with no checked files end as null.
        /// </summary>
        private void OnFolderChecked(DiskFolder folder)
        {
            int len = folder.ChildFolderDic.Count;
            if (len > 0)
            {
                var children = folder.ChildFolderDic.Values;
                if (children.All(p => p.IsChecked == true))
                {
                    folder.IsChecked = true;
                }
                else if (children.Any(p => p.IsChecked != false))
                {
                    folder.IsChecked = null;
                }
                else
                {
                    folder.IsChecked = false;
                }
            }
            if (folder.ChildFileCount > 0)
            {
                if (folder.ChildFileIds.All(p => ICloudDataHelper.FileDic[p].IsChecked == true))
                {
                    folder.IsChecked = len <= 0 ? true : folder.IsChecked == false ? null : folder.IsChecked;
                }
                else if (folder.ChildFileIds.Any(p => ICloudDataHelper.FileDic[p].IsChecked != false))
                {
                    folder.IsChecked = null;
                }
                else
                {
                    folder.IsChecked = len <= 0 ? false : folder.IsChecked == false ? folder.IsChecked : null;
                }
            }
        }

        /// <summary>
        /// Groups files by ParentTypeId and keeps groups whose folder exists. From each folder it
        /// walks up in parallel, recording each folder once in tempDic. A walk stops at a folder
        /// already recorded, because the branch that recorded it continues upward. All recorded
        /// folders are then recomputed in descending Level order.
        /// </summary>
        private void OnFolderChecked(IEnumerable<DiskFile> files)
        {
            try
            {
                var folderDic = ICloudDataHelper.TypeFolderDic;
                var folders = files.GroupBy(p => p.ParentTypeId).Where(p => folderDic.ContainsKey(p.Key)).Select(p => folderDic[p.Key]).ToList();
                var tempDic = new SafeDictionary<int, DiskFolder>();
                Parallel.ForEach(folders, CmdHelper.GetParallelOptions(), (folder) =>
                {
                    Queue<DiskFolder> ids = new Queue<DiskFolder>();
                    ids.Enqueue(folder);
                    while (ids.Count > 0)
                    {
                        DiskFolder pNode = ids.Dequeue();
                        if (tempDic.TryAdd(pNode.Id, pNode) && folderDic.TryGetValue(pNode.ParentId, out DiskFolder folderTemp))
                        {
                            ids.Enqueue(folderTemp);
                        }
                    }
                });
                foreach (var item in tempDic.Values.OrderByDescending(p => p.Level))
                {
                    OnFolderChecked(item);
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }
        #endregion
        #region GroupChanged
        public DelegateCommand<object> ExecuteGroupDataChecked { get { return new DelegateCommand<object>(OnGroupDataChecked); } }
        /// <summary>
        /// Handles a group header checkbox. The tag name finds the header, its check state is
        /// applied to every row in the group, and the first row's file goes to OnFileDataChecked so
        /// that its ancestors are recomputed. A missing header, a non-group tag or an empty group
        /// does nothing.
        /// </summary>
        private void OnGroupDataChecked(object obj)
        {
            try
            {
                if (!(obj is string tagName))
                {
                    return;
                }
                var groupItem = GroupItemBehvior.GetGroupItem(tagName);
                if (groupItem == null)
                {
                    return;
                }

                if (!(groupItem.Tag is CollectionViewGroup group) || group.ItemCount <= 0)
                {
                    return;
                }

                var isChecked = GroupItemBehvior.GetIsGroupChecked(groupItem);
                foreach (DiskBaseWrapper item in group.Items)
                {
                    item.DiskData.IsChecked = isChecked;
                }
                // Only the first row's parent chain is recomputed; the other rows are assumed to
                // share it.
                OnFileDataChecked((group.Items[0] as DiskBaseWrapper).DiskData as DiskFile);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Search
        public DelegateCommand ExecuteTextSearch { get { return new DelegateCommand(OnTextSearch); } }
        /// <summary>
        /// Empty or whitespace text clears the keyword and either queues the shown folder for a
        /// full rebuild or, with a filter active, reapplies the filter. Otherwise the result is
        /// built on a background task under _updateDataLock and published with SearchKeyword set,
        /// which keeps RefreshData from replacing it.
        /// </summary>
        private void OnTextSearch()
        {
            try
            {
                var tempSearchText = SearchText;
                if (string.IsNullOrWhiteSpace(tempSearchText))
                {
                    IsSearchNull = false;
                    SearchKeyword = string.Empty;
                    if (_filterSelectIndex == 0)
                    {
                        while (!_folderQueue.IsEmpty)
                        {
                            _folderQueue.TryDequeue(out DiskFolder _);
                        }
                        _folderQueue.Enqueue(_currSelectTypeFolder);
                        _folderResetEvent.Set();
                    }
                    else
                    {
                        FilterIndexChanged();
                    }
                    return;
                }

                Task.Factory.StartNew(() =>
                {
                    lock (_updateDataLock)
                    {
                        try
                        {
                            List<DiskBaseWrapper> datas = new List<DiskBaseWrapper>();
                            //search folder
                            if (_currSelectTypeFolder.ChildFolderDic.Count > 0)
                            {
                                var dic = new Dictionary<string, FolderType>
                                {
                                    [Components.LanSer.GetString("ListView_Document_Photos")] = FolderType.PhotoFolder,
                                    [Components.LanSer.GetString("ListView_Document_Videos")] = FolderType.VideoFolder,
                                    [Components.LanSer.GetString("ListView_Document_Audios")] = FolderType.AudioFolder,
                                    [Components.LanSer.GetString("ListView_Document_Phone")] = FolderType.CallFolder,
                                    [Components.LanSer.GetString("Archives")] = FolderType.ArchiveFolder,
                                    [Components.LanSer.GetString("ListView_Document_Others")] = FolderType.FileFolder
                                }.Where(p => p.Key.IndexOf(tempSearchText, StringComparison.OrdinalIgnoreCase) >= 0).Select(p => p.Value);
                                foreach (var item in dic)
                                {
                                    datas.AddRange(_currSelectTypeFolder.ChildFolderDic.Values.Where(p => p.FolderType == item).Select(p => new DiskBaseWrapper { DiskData = p }));
                                }
                            }
                            else
                            {
                                // Without subfolders, the folder's direct files are searched with
                                // the category-specific predicate from GetSearchParallelQuery.
                                datas.AddRange(GetSearchParallelQuery(tempSearchText).Select(p => new DiskBaseWrapper { DiskData = p }));
                            }
                            Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                try
                                {
                                    CreateDiskDatas(datas);
                                    UpdateSort();
                                    // SearchKeyword is set only after the new list is in place,
                                    // and IsSearchNull reports an empty result.
                                    SearchKeyword = tempSearchText;
                                    IsSearchNull = DataSource.Count == 0;
                                }
                                catch (Exception)
                                {
                                }
                            }, DispatcherPriority.Background);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }, TaskCreationOptions.PreferFairness);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds a lazy parallel query over the shown folder's direct files and chooses a
        /// predicate by category. Each predicate first applies the filter, where index 1 keeps
        /// files with IsExist false and index 2 keeps files with IsExist true, then matches
        /// searchText case-insensitively. An exception inside a predicate counts as no match.
        /// </summary>
        private ParallelQuery<DiskFile> GetSearchParallelQuery(string searchText)
        {
            int cpuOriginal = CmdHelper.GetProcessorCount();
            var itemsp = _currSelectTypeFolder.ChildFileIds.AsParallel().WithDegreeOfParallelism(cpuOriginal).Where(p => ICloudDataHelper.FileDic.ContainsKey(p)).Select(p => ICloudDataHelper.FileDic[p]);
            var items = itemsp;
            switch (_currSelectTypeFolder.CategoryType)
            {
                case ICloudCategoryType.ICloudPhoto:
                case ICloudCategoryType.ICloudVideo:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1)
                            {
                                if (p.IsExist)
                                {
                                    return false;
                                }
                            }
                            else if (_filterSelectIndex == 2)
                            {
                                if (!p.IsExist)
                                {
                                    return false;
                                }
                            }
                            // Photos and videos match on file name or TagName.
                            return (p.FileName != null && p.FileName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) || (p.TagName != null && p.TagName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
                case ICloudCategoryType.ICloudContact:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1 && p.IsExist)
                            {
                                return false;
                            }
                            else if (_filterSelectIndex == 2 && !p.IsExist)
                            {
                                return false;
                            }
                            if (p.FileName != null && p.FileName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                            // Contacts that do not match by name are read from the JSON in Key as
                            // ContactBase. A null string property makes ?. yield null, and null >=
                            // 0 is false, so missing fields simply do not match.
                            var contacts = SerializableHelper.JsonDerialize<ContactBase>(p.Key);
                            if (contacts != null)
                            {
                                // List fields match when any entry matches. Street address parts
                                // are concatenated before matching, with null parts adding
                                // nothing, so a text spanning the end of one part and the start of
                                // the next can match.
                                return contacts.FirstName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.MiddleName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.LastName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.NickName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.Prefix?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.Suffix?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.Notes?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.PhoneticFirstName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.Birthday?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.CompanyName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.Department?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    contacts.JobTitle?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    (contacts.EmailAddresses != null && contacts.EmailAddresses.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.Phones != null && contacts.Phones.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.RelatedNames != null && contacts.RelatedNames.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.Urls != null && contacts.Urls.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.Dates != null && contacts.Dates.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.Profiles != null && contacts.Profiles.Exists(x => x.User != null && x.User.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)) ||
                                    (contacts.IMs != null && contacts.IMs.Exists(x => x.Field != null && x.Field.Exists(m => m.UserName != null && m.UserName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))) ||
                                    (contacts.StreetAddresses != null && contacts.StreetAddresses.Exists(x => x.Field != null && x.Field.Exists(m => (m.Country + m.City + m.CountryCode + m.PostalCode + m.State + m.Street + m.SubLocality).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)));
                            }
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
                case ICloudCategoryType.ICloudNote:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1 && p.IsExist)
                            {
                                return false;
                            }
                            else if (_filterSelectIndex == 2 && !p.IsExist)
                            {
                                return false;
                            }
                            if (p.FileName != null && p.FileName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                            // Notes also match their creation time formatted as yyyy-MM-dd
                            // HH:mm:ss, so a text such as 14:30 finds notes created at that
                            // minute. After that, the label fields read from the JSON in Key are
                            // checked.
                            if (p.Create_time.HasValue)
                            {
                                var createTime = ICloudDataHelper.TimestampToDataTime(p.Create_time);
                                if (createTime != null && createTime.Value.ToString("yyyy-MM-dd HH:mm:ss").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                            var labels = SerializableHelper.JsonDerialize<List<LabelField>>(p.Key);
                            if (labels != null && labels.Count > 0)
                            {
                                return labels.Exists(x => x.Field != null && x.Field.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0);
                            }
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
                // Calendar items match on name, then on creation and modification times in the
                // same format, then on location, organizer, description and attachments from the
                // CalendarContent JSON in Key.
                case ICloudCategoryType.ICloudCalendar:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1 && p.IsExist)
                            {
                                return false;
                            }
                            else if (_filterSelectIndex == 2 && !p.IsExist)
                            {
                                return false;
                            }
                            if (p.FileName != null && p.FileName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                            if (p.Create_time != null)
                            {
                                var createTime = ICloudDataHelper.TimestampToDataTime(p.Create_time);
                                if (createTime != null && createTime.Value.ToString("yyyy-MM-dd HH:mm:ss").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                            if (p.Modify_time != null)
                            {
                                var modifyTime = ICloudDataHelper.TimestampToDataTime(p.Modify_time);
                                if (modifyTime != null && modifyTime.Value.ToString("yyyy-MM-dd HH:mm:ss").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                            var content = SerializableHelper.JsonDerialize<CalendarContent>(p.Key);
                            if (content != null)
                            {
                                return content.Location?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                                    || content.Organizer?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                                    || content.Description?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                                    || content.Attachs?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                            }
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
                // Reminders match on name, both times, TagName, and the raw Key text without
                // parsing it.
                case ICloudCategoryType.ICloudReminder:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1 && p.IsExist)
                            {
                                return false;
                            }
                            else if (_filterSelectIndex == 2 && !p.IsExist)
                            {
                                return false;
                            }
                            if (p.FileName != null && p.FileName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                            if (p.Create_time != null)
                            {
                                var createTime = ICloudDataHelper.TimestampToDataTime(p.Create_time);
                                if (createTime != null && createTime.Value.ToString("yyyy-MM-dd HH:mm:ss").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                            if (p.Modify_time != null)
                            {
                                var modifyTime = ICloudDataHelper.TimestampToDataTime(p.Modify_time);
                                if (modifyTime != null && modifyTime.Value.ToString("yyyy-MM-dd HH:mm:ss").IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                            if (p.TagName != null && p.TagName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                            if (p.Key != null && p.Key.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
                // All other categories match on file name only, after the filter check.
                default:
                    items = items.Where(p =>
                    {
                        try
                        {
                            if (_filterSelectIndex == 1)
                            {
                                if (p.IsExist)
                                {
                                    return false;
                                }
                            }
                            else if (_filterSelectIndex == 2)
                            {
                                if (!p.IsExist)
                                {
                                    return false;
                                }
                            }
                            return p.FileName != null && p.FileName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                        catch
                        {
                        }
                        return false;
                    });
                    break;
            }
            return items;
        }

        public DelegateCommand ExecuteClearSearch { get { return new DelegateCommand(OnClearSearch); } }

        /// <summary>
        /// Clears both search texts. With a filter active it rebuilds the filtered list; otherwise
        /// it queues the shown folder for a full rebuild.
        /// </summary>
        private void OnClearSearch()
        {
            try
            {
                IsSearchNull = false;
                SearchText = string.Empty;
                SearchKeyword = string.Empty;

                if (_filterSelectIndex > 0)
                {
                    FilterIndexChanged();
                    return;
                }


                while (!_folderQueue.IsEmpty)
                {
                    _folderQueue.TryDequeue(out DiskFolder _);
                }
                _folderQueue.Enqueue(_currSelectTypeFolder);
                _folderResetEvent.Set();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Filter
        public DelegateCommand ExecuteFilterIndexChanged { get { return new DelegateCommand(OnFilterIndexChanged); } }
        /// <summary>
        /// FilterIndex is the bound choice and _filterSelectIndex the one applied. A choice equal
        /// to the applied value is ignored.
        /// </summary>
        private void OnFilterIndexChanged()
        {
            if (_filterSelectIndex == FilterIndex)
            {
                return;
            }
            _filterSelectIndex = FilterIndex;
            FilterIndexChanged();
        }
        /// <summary>
        /// Without a search keyword, rebuilds the grid from the shown folder's direct files: all of
        /// them for index 0, IsExist false for 1, and IsExist true for any other index. Subfolders
        /// are not listed, and the list is not sorted here. With a keyword set, it reruns the
        /// search, whose predicates apply the same filter.
        /// </summary>
        private void FilterIndexChanged()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SearchKeyword))
                {
                    Task.Factory.StartNew(() =>
                    {
                        lock (_updateDataLock)
                        {
                            int cpuOriginal = CmdHelper.GetProcessorCount();
                            var itemsp = _currSelectTypeFolder.ChildFileIds.AsParallel().WithDegreeOfParallelism(cpuOriginal).Where(p => ICloudDataHelper.FileDic.ContainsKey(p)).Select(p => ICloudDataHelper.FileDic[p]);
                            var items = itemsp;
                            var datas = new List<DiskBaseWrapper>();
                            if (_filterSelectIndex == 0)
                            {
                                datas.AddRange(items.Select(p => new DiskBaseWrapper { DiskData = p }));
                            }
                            else if (_filterSelectIndex == 1)
                            {
                                datas.AddRange(items.Where(p => !p.IsExist).Select(p => new DiskBaseWrapper { DiskData = p }));
                            }
                            else
                            {
                                datas.AddRange(items.Where(p => p.IsExist).Select(p => new DiskBaseWrapper { DiskData = p }));
                            }
                            Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                try
                                {
                                    CreateDiskDatas(datas);
                                    UpdateSort();
                                    IsSearchNull = DataSource.Count == 0;
                                }
                                catch (Exception)
                                {
                                }
                            }, DispatcherPriority.Background);
                        }
                    }, TaskCreationOptions.PreferFairness);
                    return;
                }
                OnTextSearch();
            }
            catch
            {
            }
        }
        #endregion
        #region RightMenu
        public DelegateCommand<object> ExecuteRightMenuPreview { get { return new DelegateCommand<object>(OnRightMenuPreview); } }

        /// <summary>
        /// Sends a right-click report naming the category and the upper-case extension without its
        /// dot, then opens the same preview as a double-click. TypeSelectedItem is read for the
        /// report, so a category must be selected.
        /// </summary>
        private void OnRightMenuPreview(object obj)
        {
            if (!(obj is DiskFile file))
            {
                return;
            }
            try
            {
                iCloudMethodAction.NotifyGa(GACategory.RightClick.ToString(), GAction.Click_RightClick.ToString(), ICR_GAHelper.GetAllCoreFuncSource().ToString(), new Dictionary<string, string>()
                {
                    {"Label1",ICloudType.GetDataManageType(TypeSelectedItem.CategoryType).ToString()},
                    {"Label2", file.Extension?.TrimStart('.')?.ToUpper()},
                    {"Label3", "Preview"}
                });
                var previews = new List<IPreview>();
                IEnumerable<DiskFile> allFiles = null;
                if (file.ScanType == FileScanType.ICLOUD_PHOTO_SCAN || file.ScanType == FileScanType.ICLOUD_VIDEO_SCAN)
                {
                    allFiles = DataSource?.Source?.Where(p => p.DiskData is DiskFile).GroupBy(p => ((DiskFile)p.DiskData).TagName).SelectMany(p => p.Select(n => (DiskFile)n.DiskData));
                }
                else
                {
                    allFiles = DataSource?.Source?.Where(p => p.DiskData is DiskFile).Select(p => (DiskFile)p.DiskData);
                }

                foreach (var subFile in allFiles)
                {
                    subFile.UpdatePreview();
                    previews.Add(subFile);
                }

                PreviewWindow.Show(previews, file, true);
            }
            catch (Exception)
            {
            }
        }

        public DelegateCommand<object> ExecuteRightMenuRecovery { get { return new DelegateCommand<object>(OnRightMenuRecovery); } }
        /// <summary>
        /// Recovers a single file with RecoveryType.RightClick. A null Size counts as 0 bytes, and
        /// the third argument is false, whereas OnFileRecovery takes that flag from its command
        /// parameter.
        /// </summary>
        private void OnRightMenuRecovery(object obj)
        {
            if (!(obj is DiskFile file))
            {
                return;
            }
            try
            {
                iCloudMethodAction.SetICloudRecoverSource("RightClick");
                iCloudMethodAction.NotifyGa(GACategory.RightClick.ToString(), GAction.Click_RightClick.ToString(), ICR_GAHelper.GetAllCoreFuncSource().ToString(), new Dictionary<string, string>()
                {
                    {"Label1",ICloudType.GetDataManageType(TypeSelectedItem.CategoryType).ToString()},
                    {"Label2", file.Extension?.TrimStart('.')?.ToUpper()},
                    {"Label3", "Recover"}
                });
                long size = file.Size == null ? 0 : (long)file.Size.Value;
                ICloudDataHelper.RecoveryFiles(new List<DiskFile> { file }, size, false, RecoveryType.RightClick);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }

        public DelegateCommand<object> ExecuteNotePreview { get { return new DelegateCommand<object>(OnNotePreview); } }
        /// <summary>
        /// Previews a note attachment looked up by AttachmentId in NoteFileDic. A null id or a
        /// missing entry returns without opening anything.
        /// </summary>
        private void OnNotePreview(object obj)
        {
            if (!(obj is NoteLabelField note))
            {
                return;
            }
            try
            {
                var file = note == null || note.AttachmentId == null || !ICloudDataHelper.NoteFileDic.ContainsKey(note.AttachmentId) ? null : ICloudDataHelper.NoteFileDic[note.AttachmentId];
                if (file == null)
                {
                    return;
                }
                file.UpdatePreview();
                PreviewWindow.Show(new List<IPreview>() { file }, file, true);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region RecoveryFile

        public DelegateCommand<object> ExecuteFileRecovery { get { return new DelegateCommand<object>(OnFileRecovery); } }

        /// <summary>
        /// Gathers every file in FileDic whose IsChecked is true, across all categories and not
        /// only the shown folder, and sums their sizes with a null Size counted as 0. For example,
        /// checked sizes 100, null and 50 total 150. The flag passed to RecoveryFiles is true only
        /// when the command parameter's text is 2.
        /// </summary>
        private void OnFileRecovery(object obj)
        {
            try
            {
                iCloudMethodAction.CommonAccountCenterPoll();
                iCloudMethodAction.SetICloudRecoverSource("Recover");
                iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", GAction.Click_iCloudRecover.ToString(), iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>
                {
                    ["Label1"] = iCloudMethodAction.GetICloudScanCategoryLabel(),
                    ["Label2"] = iCloudMethodAction.GetICloudRecoverSource()
                });
                long size = 0;
                var files = new List<DiskFile>();
                foreach (var file in ICloudDataHelper.FileDic.Values)
                {
                    if (file.IsChecked == true)
                    {
                        files.Add(file);
                        size += file.Size == null ? 0 : (long)file.Size.Value;
                    }
                }
                ICloudDataHelper.RecoveryFiles(files, size, obj != null && obj.ToString() == "2", RecoveryType.Recover);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }
        #endregion

        #endregion

        #region Settings
        public DelegateCommand<object> ShowSettingsCommand { get { return new DelegateCommand<object>(OnShowSettings); } }

        /// <summary>
        /// Passes the current categories to the settings view model, then shows the dialog modally
        /// over the main window. IsOcclusion is set while ShowDialog blocks and is reset once the
        /// dialog closes.
        /// </summary>
        private void OnShowSettings(object obj)
        {
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0,
                GACategory.DataRecover, GAction.Setting, new Dictionary<string, string>()
                {
                    {"Label1",_currSelectTypeFolder?.CategoryType.ToString()}
                });
            RecoverSettingVM.Instance.SetShowedDataTypes(DiskTypeFolders);
            MainViewModel.Instance.IsOcclusion = true;
            Window dialog = new RecoverSettingDialog();
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = App.Current.MainWindow;
            dialog.ShowDialog();
            MainViewModel.Instance.IsOcclusion = false;
        }
        #endregion
        #region Bindings
        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }

        public DiskFolder RootTypeFolder
        {
            get => _rootTypeFolder;
            set
            {
                if (_rootTypeFolder != value)
                {
                    _rootTypeFolder = value;
                    RaisePropertyChanged(nameof(RootTypeFolder));
                }
            }
        }

        public List<DiskFolder> DiskTypeFolders
        {
            get => _diskTypeFolders;
            set
            {
                if (_diskTypeFolders != value)
                {
                    _diskTypeFolders = value;
                    RaisePropertyChanged(nameof(DiskTypeFolders));
                }
            }
        }


        /// <summary>
        /// Setting a different value also switches the grid through OnSelectedFolderChanged, so a
        /// selection in the bound category list starts a rebuild.
        /// </summary>
        public DiskFolder TypeSelectedItem
        {
            get => _typeSelectedItem;
            set
            {
                if (_typeSelectedItem != value)
                {
                    _typeSelectedItem = value;
                    RaisePropertyChanged(nameof(TypeSelectedItem));
                    OnSelectedFolderChanged(value);
                }
            }
        }

        /// <summary>
        /// The drilled-in subfolder, or null while a category itself is shown; OnBackUp uses its
        /// ParentId to go back up.
        /// </summary>
        public DiskFolder AttachSelectedItem
        {
            get => _attachSelectedItem;
            set
            {
                if (_attachSelectedItem != value)
                {
                    _attachSelectedItem = value;
                    RaisePropertyChanged(nameof(AttachSelectedItem));
                }
            }
        }

        /// <summary>
        /// Full rebuilds replace the whole collection through CreateDiskDatas, while incremental
        /// refreshes add to the current instance.
        /// </summary>
        public ConcurrentCollection<DiskBaseWrapper> DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource != value)
                {
                    _dataSource = value;
                    RaisePropertyChanged(nameof(DataSource));
                }
            }
        }

        /// <summary>
        /// The getter re-reads the registration state from ICR_RegisterLimitHelper on every access
        /// and flips the field to match, without raising a notification. The setter stores the
        /// value and notifies.
        /// </summary>
        public bool IsRegsitered
        {
            get
            {
                if (_isRegsitered != ICR_RegisterLimitHelper.isRegDeviceLimit(""))
                {
                    _isRegsitered = !_isRegsitered;
                }
                return _isRegsitered;
            }
            set
            {
                if (_isRegsitered == value)
                {
                    return;
                }
                _isRegsitered = value;
                RaisePropertyChanged(nameof(IsRegsitered));
            }
        }

        public ScanStatus ScanStatus
        {
            get => _scanStatus;
            set
            {
                if (_scanStatus != value)
                {
                    _scanStatus = value;
                    RaisePropertyChanged(nameof(ScanStatus));
                }
            }
        }

        public double ScanProgress
        {
            get => _scanProgress;
            set
            {
                if (_scanProgress != value)
                {
                    _scanProgress = value;
                    RaisePropertyChanged(nameof(ScanProgress));
                }
            }
        }

        public double ScanItemSize
        {
            get => _scanItemSize;
            set
            {
                if (_scanItemSize != value)
                {
                    _scanItemSize = value;
                    RaisePropertyChanged(nameof(ScanItemSize));
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    RaisePropertyChanged(nameof(SearchText));
                }
            }
        }

        /// <summary>
        /// The search text in effect, set only once a search result is published. While it is not
        /// blank, RefreshData leaves the grid alone and FilterIndexChanged reruns the search.
        /// </summary>
        public string SearchKeyword
        {
            get => _searchKeyword;
            set
            {
                if (_searchKeyword != value)
                {
                    _searchKeyword = value;
                    RaisePropertyChanged(nameof(SearchKeyword));
                }
            }
        }

        public bool IsSearchNull
        {
            get => _isSearchNull;
            set
            {
                if (_isSearchNull != value)
                {
                    _isSearchNull = value;
                    RaisePropertyChanged(nameof(IsSearchNull));
                }
            }
        }

        /// <summary>
        /// Stored in a long and accessed with Interlocked, because the timer thread, the helper's
        /// callback and the history reader all set or clear it.
        /// </summary>
        public bool NeedUpdateFile { get => Interlocked.Read(ref _needUpdateFile) == 1; set => Interlocked.Exchange(ref _needUpdateFile, value ? 1 : 0); }

        public bool IsResetSort
        {
            get => _isResetSort;
            set
            {
                if (_isResetSort != value)
                {
                    _isResetSort = value;
                    RaisePropertyChanged(nameof(IsResetSort));
                }
            }
        }

        public string SortMemberPath
        {
            get => _sortMemberPath;
            set
            {
                if (_sortMemberPath != value)
                {
                    _sortMemberPath = value;
                    RaisePropertyChanged(nameof(SortMemberPath));
                }
            }
        }

        public ListSortDirection? SortDirection
        {
            get => _sortDirection;
            set
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    RaisePropertyChanged(nameof(SortDirection));
                }
            }
        }

        public DiskBase SelectedData
        {
            get => _selectedData;
            set
            {
                if (_selectedData != value)
                {
                    _selectedData = value;
                    RaisePropertyChanged(nameof(SelectedData));
                }
            }
        }

        /// <summary>
        /// Backing field for SelectedItem. ClearDiskDatas resets it directly, since the setter
        /// ignores null.
        /// </summary>
        protected DiskBaseWrapper _selectedItem = null;

        /// <summary>
        /// Sets and gets the SelectedItem property.
        /// </summary>
        public DiskBaseWrapper SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            // Null values and the current item are ignored, so the selection can only be cleared
            // through the field. The previous row's search and scan highlight flags are cleared
            // before SelectedData follows the new row.
            set
            {
                if (_selectedItem == value || value == null)
                {
                    return;
                }
                try
                {
                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSearchSelected = false;
                        _selectedItem.IsScanSelected = false;
                    }
                    _selectedItem = value;
                    RaisePropertyChanged(nameof(SelectedItem));
                    SelectedData = value.DiskData;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Computed by CheckRecoverToDevice after category changes and checkbox changes.
        /// </summary>
        public bool OnlyCheckedContact
        {
            get => _onlyCheckedContact;
            set
            {
                if (_onlyCheckedContact != value)
                {
                    _onlyCheckedContact = value;
                    RaisePropertyChanged(nameof(OnlyCheckedContact));
                }
            }
        }

        /// <summary>
        /// The filter chosen in the view. OnFilterIndexChanged copies it to _filterSelectIndex when
        /// it differs.
        /// </summary>
        public int FilterIndex
        {
            get => _filterIndex;
            set
            {
                if (_filterIndex != value)
                {
                    _filterIndex = value;
                    RaisePropertyChanged(nameof(FilterIndex));
                }
            }
        }
        #endregion

        string _userName;
        DiskFolder _rootTypeFolder;
        List<DiskFolder> _diskTypeFolders;

        DiskFolder _typeSelectedItem;
        DiskFolder _attachSelectedItem;

        ConcurrentCollection<DiskBaseWrapper> _dataSource;
        bool _isRegsitered;
        ScanStatus _scanStatus;
        double _scanProgress;
        double _scanItemSize;
        string _searchText;
        string _searchKeyword;
        bool _isSearchNull;
        /// <summary>
        /// Holds 0 or 1 and is read and written only through NeedUpdateFile.
        /// </summary>
        long _needUpdateFile;
        bool _isResetSort;
        DiskBase _selectedData;
        bool _onlyCheckedContact = false;
        /// <summary>
        /// The folder the grid shows, either a category or a drilled-in subfolder.
        /// TypeSelectedItem, by contrast, stays on the category.
        /// </summary>
        DiskFolder _currSelectTypeFolder = null;
        int _filterIndex;
        /// <summary>
        /// The applied filter: 0 shows all files, 1 files with IsExist false, 2 files with IsExist
        /// true. Search predicates and FilterIndexChanged both read it.
        /// </summary>
        int _filterSelectIndex = 0;
        /// <summary>
        /// Set to null by NavigateTo, so every use after creation goes through the null-conditional
        /// operator.
        /// </summary>
        Timer _refreshTimer;
    }

}
