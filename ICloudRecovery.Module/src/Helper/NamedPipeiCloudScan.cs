/*
 * Runs a helper process for iCloud scanning and talks to it over named pipes and a shared memory
 * section. Init resets state, connects one request/reply pipe pair for commands, and opens a 90
 * MiB shared view plus a read event and a write event through which the helper pushes scan frames.
 * Commands such as login, verification, type refresh and start/stop go through SendScanMsg, which
 * writes JSON and blocks for one reply while holding _synLock. Downloads use a second pipe pair
 * under _recoveryLock. A long-running reader task decodes each frame and dispatches it, while
 * Start blocks its caller on a static AutoResetEvent until the scan ends.
 */
using AppService.Component;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Themes.Controls;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using Components = AppService.Component.Components;

namespace ICloudRecovery.Module.Helper
{
    public class NamedPipeiCloudScan : NamedPipeBase
    {
        #region 字段与属性

        /// <summary>
        /// Guards only the creation of the singleton in Instance.
        /// </summary>
        private static readonly object _objLock = new object();
        /// <summary>
        /// Static and shared: Start replaces it, and a ScanResult frame, Stop, a helper exit during
        /// a scan, and Dispose each set it to release the thread waiting in Start.
        /// </summary>
        private static AutoResetEvent _waitEvent = null;

        #region 进程相关

        public override string ProcessName => "iCloudUltdataService";

        /// <summary>
        /// The pid suffix is the same value passed as Arguments, so each host process gets its own
        /// pipe names.
        /// </summary>
        public override string WritePipeName => $"icloud_ultdata_service_receive_{ICR_Win32Helper.CurrentProcessPid}";

        public override string ReadPipeName => $"icloud_ultdata_service_return_{ICR_Win32Helper.CurrentProcessPid}";

        /// <summary>
        /// This second pair is used only by StartRecovery and is serialized by _recoveryLock
        /// instead of _synLock, so a download request does not queue behind command traffic on the
        /// main pair.
        /// </summary>
        public string WriteRecoveryPipeName => $"icloud_ultdata_service_recovery_receive_{ICR_Win32Helper.CurrentProcessPid}";

        public string ReadRecoveryPipeName => $"icloud_ultdata_service_recovery_return_{ICR_Win32Helper.CurrentProcessPid}";

        public override string Arguments => $"{ICR_Win32Helper.CurrentProcessPid}";

        /// <summary>
        /// Every reply is taken with a single Read into a buffer of this size (1,048,576 bytes), so
        /// one reply must fit in it and arrive in one read.
        /// </summary>
        public override uint ReveiveBufferSize => 1024 * 1024;

        protected NamedPipeClientStream _writeRecoveryPipe;
        protected NamedPipeClientStream _readRecoveryPipe;

        #endregion 进程相关

        #region 连接事件

        public event Action<double> ScanProgressChanged;
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also invoke or
        /// overwrite it; it receives PipCommandResult codes or the helper's scan result.
        /// </summary>
        public Action<int> ScanCompleted;

        #endregion 连接事件

        #region 属性

        public byte[] PhoneBuffer { get; private set; }

        public string UserName { get; private set; }

        //登陆状态
        private long _isLogined;

        /// <summary>
        /// Backed by a long so that Interlocked gives atomic reads and writes between the UI
        /// thread, the reader task and the exit watcher; 1 means true and 0 means false.
        /// </summary>
        public bool IsLogined
        {
            get { return Interlocked.Read(ref _isLogined) == 1; }
            set { Interlocked.Exchange(ref _isLogined, value ? 1 : 0); }
        }

        //扫描状态
        private long _isScaning;

        public bool IsScaning
        {
            get { return Interlocked.Read(ref _isScaning) == 1; }
            set { Interlocked.Exchange(ref _isScaning, value ? 1 : 0); }
        }

        //扫描停止状态
        private long _isStoped;

        /// <summary>
        /// Stop sets this flag and Start clears it; the local iCloudDrive walk polls it before each
        /// file.
        /// </summary>
        public bool IsStoped
        {
            get { return Interlocked.Read(ref _isStoped) == 1; }
            set { Interlocked.Exchange(ref _isStoped, value ? 1 : 0); }
        }

        #endregion 属性

        #region 单例

        private static NamedPipeiCloudScan _instance;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from creating two
        /// instances.
        /// </summary>
        public static NamedPipeiCloudScan Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_objLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new NamedPipeiCloudScan();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion 单例

        /// <summary>
        /// Keys are the data types to scan and values are sent unchanged with StartScan;
        /// GetCategoryTypes reads only the keys. Callers fill it directly, without any lock.
        /// </summary>
        public readonly Dictionary<ICloudTypeNumber, int> ScanTypes = new Dictionary<ICloudTypeNumber, int>();

        #region 自定义内存

        private MemoryMappedFile _scanMappedFile;
        private MemoryMappedViewStream _scanMappedStream;

        /// <summary>
        /// Volatile because Dispose zeroes these on one thread while the reader task tests them on
        /// another.
        /// </summary>
        private volatile IntPtr _scanReadEvent = IntPtr.Zero;
        private volatile IntPtr _scanWriteEvent = IntPtr.Zero;

        #endregion 自定义内存

        #region 线程同步

        /// <summary>
        /// Created in Init, cancelled by Dispose under _tokenLock, and disposed and nulled by the
        /// reader task when it exits.
        /// </summary>
        private CancellationTokenSource _cancelToken;
        private readonly object _tokenLock = new object();
        private readonly object _recoveryLock = new object();

        #endregion 线程同步

        public static bool IsScanHistory { get; set; } = false; // 历史记录标志

        #endregion 字段与属性

        private NamedPipeiCloudScan()
        {
        }

        /// <summary>
        /// Returns the first directory that exists: Modules\ICloudRecovery\TSiCloudPack, then
        /// Modules\ICloudRecovery\cloud-service, and otherwise the host executable's own directory.
        /// </summary>
        protected override string ProcessDirectory
        {
            get
            {
                var hostDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                var cloudRoot = Path.Combine(hostDirectory, "Modules", "ICloudRecovery");
                var plannedProcessDirectory = Path.Combine(cloudRoot, "TSiCloudPack");
                if (Directory.Exists(plannedProcessDirectory))
                {
                    return plannedProcessDirectory;
                }

                var legacyProcessDirectory = Path.Combine(cloudRoot, "cloud-service");
                return Directory.Exists(legacyProcessDirectory) ? legacyProcessDirectory : hostDirectory;
            }
        }

        /// <summary>
        /// Gives the helper its log locations and a PATH that puts the helper's folders ahead of
        /// the inherited one. Example: with processDirectory
        /// C:\App\Modules\ICloudRecovery\TSiCloudPack and an x64 subfolder present, PATH becomes
        /// that folder, then its x64 folder, then C:\App, then the old PATH.
        /// </summary>
        protected override void ConfigureProcessStartInfo(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
            {
                return;
            }

            var logRootDirectory = ICloudRecoveryLogManager.LogRootDirectory;
            var scanLogDirectory = ICloudRecoveryLogManager.GetScanLogDirectory();
            // The scan log folder is created before the helper starts; CreateDirectory does
            // nothing if it already exists.
            Directory.CreateDirectory(scanLogDirectory);

            var processDirectory = ProcessDirectory;
            var x64ProcessDirectory = Path.Combine(processDirectory, "x64");
            var hostDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The inherited PATH is kept as one segment, so the Distinct below compares it as a
            // whole string and does not remove duplicate entries inside it.
            var currentPath = startInfo.EnvironmentVariables["PATH"] ?? string.Empty;

            var pathSegments = new List<string>();
            if (!string.IsNullOrWhiteSpace(processDirectory)) pathSegments.Add(processDirectory);
            if (Directory.Exists(x64ProcessDirectory)) pathSegments.Add(x64ProcessDirectory);
            if (!string.IsNullOrWhiteSpace(hostDirectory)) pathSegments.Add(hostDirectory);
            if (!string.IsNullOrWhiteSpace(currentPath)) pathSegments.Add(currentPath);

            startInfo.EnvironmentVariables["ICLOUD_RECOVERY_LOG_ROOT"] = logRootDirectory;
            startInfo.EnvironmentVariables["ICLOUD_RECOVERY_SCAN_LOG_DIR"] = scanLogDirectory;
            if (!string.IsNullOrWhiteSpace(hostDirectory))
            {
                startInfo.EnvironmentVariables["ICLOUD_RECOVERY_HOST_DIR"] = hostDirectory;
            }
            // Distinct with OrdinalIgnoreCase drops the host directory when ProcessDirectory fell
            // back to it, so it appears only once.
            startInfo.EnvironmentVariables["PATH"] = string.Join(";", pathSegments.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase));
        }

        #region 获取扫描数据分类

        /// <summary>
        /// Maps the selected scan types to UI categories in a fixed order, and some types add two
        /// categories. Example: ScanTypes keys {NUMBER_NOTE, NUMBER_CONTACT} give [Safari, Notes,
        /// Contacts]; an empty ScanTypes gives an empty list.
        /// </summary>
        public List<ICloudCategoryType> GetCategoryTypes()
        {
            var categories = new List<ICloudCategoryType>();
            if (ScanTypes.ContainsKey(ICloudTypeNumber.NUMBER_PHOTO))
            {
                categories.Add(ICloudCategoryType.App);
            }

            if (ScanTypes.ContainsKey(ICloudTypeNumber.NUMBER_CALENDAR))
            {
                categories.Add(ICloudCategoryType.Calendar);
                categories.Add(ICloudCategoryType.Reminder);
            }

            if (ScanTypes.ContainsKey(ICloudTypeNumber.NUMBER_DISK))
            {
                categories.Add(ICloudCategoryType.Document);
            }

            if (ScanTypes.ContainsKey(ICloudTypeNumber.NUMBER_NOTE))
            {
                categories.Add(ICloudCategoryType.Safari);
                categories.Add(ICloudCategoryType.Notes);
            }
            if (ScanTypes.ContainsKey(ICloudTypeNumber.NUMBER_CONTACT))
            {
                categories.Add(ICloudCategoryType.Contacts);
            }
            if (ScanTypes.ContainsKey(ICloudTypeNumber.BackupPack))
            {
                categories.Add(ICloudCategoryType.BackupPack);
                categories.Add(ICloudCategoryType.BackupPackHis);
            }

            return categories;
        }

        #endregion 获取扫描数据分类

        #region 移除订阅

        /// <summary>
        /// 退出登陆时,自动移除委托订阅
        /// </summary>
        public void RemoveAllEvent()
        {
            try
            {
                if (ScanProgressChanged != null)
                {
                    // Each subscriber in the invocation list is removed one by one; ScanCompleted
                    // below gets the same treatment, and any exception is swallowed.
                    var ps = ScanProgressChanged.GetInvocationList();
                    foreach (var p in ps)
                    {
                        if (p is Action<double> f)
                        {
                            ScanProgressChanged -= f;
                        }
                    }
                }
                if (ScanCompleted != null)
                {
                    var ut = ScanCompleted.GetInvocationList();
                    foreach (var u in ut)
                    {
                        if (u is Action<int> f)
                        {
                            ScanCompleted -= f;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion 移除订阅

        #region 初始化

        /// <summary>
        /// Returns true only when the process check passes, both pipes connect, the shared view
        /// opens and both events open; any exception is logged and gives false.
        /// </summary>
        public bool Init()
        {
            try
            {
                //先清理资源
                Dispose();
                //再进行初始化
                if (!CheckProcess())
                {
                    return false;
                }

                _writePipe = new NamedPipeClientStream(".", WritePipeName, PipeDirection.InOut);
                _readPipe = new NamedPipeClientStream(".", ReadPipeName, PipeDirection.InOut);
                // Because of the short-circuit, the read pipe is not attempted when the write pipe
                // fails to connect.
                if (!ConnectPipe(_writePipe, TimeOut) || !ConnectPipe(_readPipe, TimeOut))
                {
                    return false;
                }

                _scanMappedFile =
                    MemoryMappedFile.OpenExisting($"icloud_ultdata_service_shared_mem_{ICR_Win32Helper.CurrentProcessPid}",
                    MemoryMappedFileRights.ReadWrite);
                // The view covers the first 90 MiB (94,371,840 bytes). A smaller mapping makes
                // this throw, which the catch turns into false, and every frame must fit inside
                // this view.
                _scanMappedStream = _scanMappedFile.CreateViewStream(0, 90 * 1024 * 1024, MemoryMappedFileAccess.ReadWrite);

                // The _r event is waited on by the reader as "frame ready", and the _w event is
                // set by the reader once a frame has been consumed.
                _scanReadEvent = ICR_Win32Helper.OpenEvent(0x1F0003u, 0,
                    $"icloud_ultdata_service_shared_mem_{ICR_Win32Helper.CurrentProcessPid}_event_r");
                _scanWriteEvent = ICR_Win32Helper.OpenEvent(0x1F0003u, 0,
                    $"icloud_ultdata_service_shared_mem_{ICR_Win32Helper.CurrentProcessPid}_event_w");
                if (_scanReadEvent == IntPtr.Zero || _scanWriteEvent == IntPtr.Zero)
                {
                    return false;
                }

                // The exit watcher uses CancellationToken.None, so cancelling the reader in
                // Dispose does not stop it; it ends only when the helper process exits.
                Task.Factory.StartNew(OnLoginExpired, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                //启动读取共享内存线程
                _cancelToken = new CancellationTokenSource();
                // The reader runs as a long-running task because it blocks without a timeout on
                // the read event.
                Task.Factory.StartNew(OnReadScanData, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                return true;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("icloud init", ex);
            }
            return false;
        }

        #endregion 初始化

        #region 错误通知

        /// <summary>
        /// 检测到云服务进程异常时
        /// </summary>
        private void OnLoginExpired()
        {
            try
            {
                _process.WaitForExit();
                //当前已登陆, 并且进程异常退出
                if (IsLogined)
                {
                    IsLogined = false;

                    // If a scan was running, it reports Fail and releases the thread blocked in
                    // Start, so that thread does not wait forever on a frame that will never come.
                    if (IsScaning)
                    {
                        try
                        {
                            ScanCompleted?.Invoke((int)PipCommandResult.Fail);

                            _waitEvent?.Set();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    //用户登陆过期或者扫描异常
                    DispatcherHelper.AsyncRunOnUI(() =>
                            {
                                OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_iCloudLogin_ShowMessage_Timeout"), "", Components.LanSer.GetString("ICR_btn_ok"), System.Windows.MessageBoxImage.Exclamation, System.Windows.Application.Current.MainWindow);
                                Messenger.Default.Send<bool>(false, MsgType.iCloudExpired);
                            });
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion 错误通知

        #region 登陆

        /// <summary>
        /// 登陆
        /// </summary>
        public int Login(string userName, string pwd)
        {
            // UserName is stored before the request, even if the login then fails. The method
            // returns the helper's Code, or -1 when SendScanMsg produced no message, for example
            // when the pipes are not connected or an error was logged.
            UserName = userName;
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.Login,
                Data = SerializableHelper.JsonSerialize(new Tuple<string, string>(userName, pwd))
            }), out outdata);
            if (outdata == null)
            {
                return -1;
            }
            return outdata.Code;
        }

        #endregion 登陆

        #region 验证

        /// <summary>
        /// Follows the same request/reply pattern as Login, sending the code, the isMsg flag and
        /// phoneId as a three-item Tuple; it returns -1 when there is no reply.
        /// </summary>
        public int LoginCode(string code, bool isMsg, int phoneId)
        {
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.LoginCode,
                Data = SerializableHelper.JsonSerialize(new Tuple<string, bool, int>(code, isMsg, phoneId))
            }), out outdata);
            if (outdata == null)
            {
                return -1;
            }
            return outdata.Code;
        }

        /// <summary>
        /// 苹果登录时，发送到用户手机端信息
        /// </summary>
        /// <returns></returns>
        public int SendPhoneMsg(int phoneId)
        {
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.PhoneMessage,
                Data = SerializableHelper.JsonSerialize(new Tuple<int>(phoneId))
            }), out outdata);
            if (outdata == null)
            {
                return -1;
            }
            return outdata.Code;
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="isMsg">是苹果登陆获取到验证码, 还是登陆失败重新获取验证码</param>
        /// <returns></returns>
        public int SendVerify(bool isMsg, int phoneId)
        {
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.SendVerify,
                Data = SerializableHelper.JsonSerialize(new Tuple<bool, int>(isMsg, phoneId))
            }), out outdata);
            if (outdata == null)
            {
                return -1;
            }
            return outdata.Code;
        }

        #endregion 验证

        #region 刷新类型

        /// <summary>
        /// 是否备份文件需要扫描的类型
        /// </summary>
        public void RefreshType(List<ICloudTypeNumber> types)
        {
            // Does nothing when not logged in; otherwise it sends the type list and discards the
            // reply.
            if (!IsLogined)
            {
                return;
            }
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.RefreshType,
                Data = SerializableHelper.JsonSerialize(new Tuple<List<ICloudTypeNumber>>(types))
            }), out outdata);
        }

        #endregion 刷新类型

        #region 开始扫描

        /// <summary>
        /// 开始扫描
        /// </summary>
        public void Start(string downloadDir)
        {
            // Does nothing when not logged in. Otherwise the calling thread blocks until the scan
            // ends, so it should not be a thread that must keep running.
            if (!IsLogined)
            {
                return;
            }
            IsStoped = false;
            // Any thread still waiting on the previous event is released before that event is
            // disposed and replaced.
            if (_waitEvent != null)
            {
                _waitEvent.Set();
                _waitEvent.Dispose();
            }
            _waitEvent = new AutoResetEvent(false);
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.StartScan,
                Data = SerializableHelper.JsonSerialize(new Tuple<Dictionary<ICloudTypeNumber, int>, string>(ScanTypes, downloadDir))
            }), out outdata);
            // The local iCloudDrive folder is walked in parallel with the helper's scan and feeds
            // the same ICloudDataHelper queue.
            Task.Factory.StartNew(OnQuryLocaliCloudDrive, TaskCreationOptions.LongRunning);
            // Returns only after a ScanResult frame, Stop, a helper exit while IsScaning is true,
            // or Dispose sets the event.
            _waitEvent.WaitOne();
        }

        /// <summary>
        /// 查询本地iCloudDrive，避免扫描不到，打包备份不了
        /// </summary>
        private void OnQuryLocaliCloudDrive()
        {
            try
            {

                var rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "iCloudDrive");
                if (!Directory.Exists(rootPath))
                {
                    return;
                }
                Queue<string> queue = new Queue<string>();
                queue.Enqueue(rootPath);
                // One wrapper is reused for every directory; this works because each one is
                // serialized before its list is cleared for the next directory.
                DiskDataWrapper row = new DiskDataWrapper();
                row.Uuid = "31";
                row.File_list = new List<DiskFile>();
                while (queue.Count > 0)
                {
                    string item = queue.Dequeue();
                    row.File_list.Clear();
                    //文件
                    var fileArry = Directory.GetFiles(item);
                    foreach (var p in fileArry)
                    {
                        // IsStoped is checked before each file, so Stop ends the walk partway
                        // through a directory without queuing that directory's files.
                        if (IsStoped)
                        {
                            return;
                        }
                        try
                        {
                            FileInfo f = new FileInfo(p);
                            row.File_list.Add(new DiskFile
                            {
                                ScanType = FileScanType.ICLOUD_DISK_SCAN,
                                TempFullPath = f.Name,
                                Size = (ulong)f.Length,
                                IsExist = true,
                                SourcePath = p,
                                TagName = "1"
                            });
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (row.File_list.Count > 0)
                    {
                        ICloudDataHelper.AddBufferToQueue(SerializableHelper.ProtoBufSerialize(row));
                    }
                    //文件夹
                    var dirArry = Directory.GetDirectories(item);
                    foreach (var u in dirArry)
                    {
                        queue.Enqueue(u);
                    }
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog(ex);
            }
        }

        #endregion 开始扫描

        #region 停止扫描

        /// <summary>
        /// 停止扫描
        /// </summary>
        public void Stop()
        {
            // Does nothing when not logged in. IsStoped is set before the command is sent so the
            // local walk ends. The method then raises AbortScan itself without waiting for a
            // helper result and releases Start.
            if (!IsLogined)
            {
                return;
            }
            IsStoped = true;
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.StopScan
            }), out outdata);
            ScanCompleted?.Invoke((int)PipCommandResult.AbortScan);
            _waitEvent?.Set();
        }

        /// <summary>
        /// Goes over the main command pipes, not the recovery pair, so it is not held up by
        /// _recoveryLock while StartRecovery waits for a reply.
        /// </summary>
        public void StopRecovery()
        {
            if (!IsLogined)
            {
                return;
            }
            PipeMsg<string> outdata = null;
            SendScanMsg(SerializableHelper.JsonSerialize(new PipeMsg<string>
            {
                Cmd = (int)ICloudCmd.StopRecovery
            }), out outdata);
        }

        #endregion 停止扫描

        #region 下载文件

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="docFileId">文档注定</param>
        /// <param name="recoveryPath">下载路径</param>
        public int StartRecovery(string docFileId, string recoveryPath)
        {
            if (!IsLogined)
            {
                return -1;
            }
            lock (_recoveryLock)
            {
                try
                {
                    if (!InitRecoveryPipe())
                    {
                        return -1;
                    }
                    string json = SerializableHelper.JsonSerialize(new PipeMsg<string>
                    {
                        Cmd = (int)ICloudCmd.StartRecovery,
                        Data = SerializableHelper.JsonSerialize(new Tuple<string, string>(docFileId, recoveryPath))
                    });
                    byte[] outbuffer = Encoding.UTF8.GetBytes(json);
                    _writeRecoveryPipe.Write(outbuffer, 0, outbuffer.Length);
                    _writeRecoveryPipe.Flush();
                    _writeRecoveryPipe.WaitForPipeDrain();                 

                    outbuffer = new byte[ReveiveBufferSize];
                    int readdata0 = _readRecoveryPipe.Read(outbuffer, 0, outbuffer.Length);
                    var buffer = Encoding.UTF8.GetString(outbuffer, 0, readdata0);
                    PipeMsg<string> outdata = buffer == null ? null : SerializableHelper.JsonDerialize<PipeMsg<string>>(buffer);

                    return outdata?.Code ?? -1;
                }
                catch (Exception)
                {
                }
            }
            return -1;
        }

        /// <summary>
        /// An existing pair is reused only when both pipes are connected; otherwise a fresh pair is
        /// created for both names and connected with the base TimeOut.
        /// </summary>
        private bool InitRecoveryPipe()
        {
            if (_writeRecoveryPipe != null && _writeRecoveryPipe.IsConnected && _readRecoveryPipe != null && _readRecoveryPipe.IsConnected)
            {
                return true;
            }
            _writeRecoveryPipe = new NamedPipeClientStream(".", WriteRecoveryPipeName, PipeDirection.InOut);
            _readRecoveryPipe = new NamedPipeClientStream(".", ReadRecoveryPipeName, PipeDirection.InOut);
            return ConnectPipe(_writeRecoveryPipe, TimeOut) && ConnectPipe(_readRecoveryPipe, TimeOut);
        }

        #endregion 下载文件

        #region 读取子进程共享内存

        /// <summary>
        /// 读取数据
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private void OnReadScanData()
        {
            try
            {
                while (!_cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        #region 读取数据

                        // Waits with no timeout. Any result other than 0 (signaled) ends the task.
                        // Dispose sets this event before closing it, which wakes the wait, and the
                        // field checks then stop the loop once Dispose has cleared them.
                        var result = ICR_Win32Helper.WaitForSingleObject(_scanReadEvent, uint.MaxValue);
                        if (result != 0 || _scanMappedFile == null
                                    || _scanMappedStream == null || _scanReadEvent == IntPtr.Zero)
                        {
                            return;
                        }
                        // Every frame starts at offset 0, so the view holds one frame at a time,
                        // and the event handshake below keeps the helper from overwriting it while
                        // it is read.
                        _scanMappedStream.Seek(0, SeekOrigin.Begin);
                        var buffer = new byte[4];
                        _scanMappedStream.Read(buffer, 0, buffer.Length);
                        var dataType = BitConverter.ToInt32(buffer, 0);
                        _scanMappedStream.Read(buffer, 0, buffer.Length);
                        var length = BitConverter.ToInt32(buffer, 0);
                        // The length comes straight from shared memory; a negative value makes
                        // this allocation throw, which is logged, and the handshake still runs.
                        buffer = new byte[length];
                        int readLength = 0;
                        // Stream reads may return fewer bytes than asked for, so the loop
                        // continues until the whole payload has been read.
                        while (readLength < length)
                        {
                            var readdata = _scanMappedStream.Read(buffer, readLength, length - readLength);
                            readLength += readdata;
                        }

                        #endregion 读取数据

                        #region 处理数据

                        // Frames whose type is not a defined ICloudDataType are dropped without
                        // notice.
                        if (System.Enum.IsDefined(typeof(ICloudDataType), dataType))
                        {
                            OnParseDataType((ICloudDataType)dataType, buffer);
                        }
                        #endregion 处理数据
                    }
                    catch (Exception ex)
                    {
                        ICR_LogHelper.WriteLog("icloud read data", ex);
                    }
                    finally
                    {
                        // Runs for every frame, including failed ones: it resets the read event
                        // and then sets the write event, which hands the slot back to the helper.
                        try
                        {
                            if (_scanReadEvent != IntPtr.Zero)
                            {
                                ICR_Win32Helper.ResetEvent(_scanReadEvent);
                            }
                            if (_scanWriteEvent != IntPtr.Zero)
                            {
                                ICR_Win32Helper.SetEvent(_scanWriteEvent);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    // The reader owns disposal of the token source. Doing it under _tokenLock
                    // keeps Dispose from calling Cancel on a source that is being disposed.
                    lock (_tokenLock)
                    {
                        if (_cancelToken != null)
                        {
                            _cancelToken.Dispose();
                            _cancelToken = null;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the reader thread, so every handler and Messenger recipient reached from here
        /// runs there as well. The count, progress and result types read only the payload's first 4
        /// bytes as an Int32, so a payload shorter than 4 bytes throws and is logged by the caller.
        /// </summary>
        private void OnParseDataType(ICloudDataType type, byte[] buffer)
        {
            switch (type)
            {
                case ICloudDataType.PhoneInfo:
                    PhoneBuffer = buffer;
                    return;
                case ICloudDataType.DiskNumber:
                case ICloudDataType.PhotoNumber:
                case ICloudDataType.ContactNumber:
                case ICloudDataType.NoteNumber:
                case ICloudDataType.ReminderNumber:
                case ICloudDataType.CalendarNumber:
                    // The frame type doubles as the Messenger token, so each recipient registers
                    // for one specific count type.
                    Messenger.Default.Send(BitConverter.ToInt32(buffer, 0), type);
                    return;
                case ICloudDataType.ScanData:
                    ICloudDataHelper.AddBufferToQueue(buffer);
                    return;
                case ICloudDataType.ScanProgress:
                    int progress = BitConverter.ToInt32(buffer, 0);
                    // The integer progress is widened to double for ScanProgressChanged.
                    RaiseProgressChanged(progress);
                    return;
                case ICloudDataType.ScanResult:
                    int result = BitConverter.ToInt32(buffer, 0);
                    ScanCompleted?.Invoke(result);
                    // Releases the thread blocked in Start after ScanCompleted handlers have run.
                    _waitEvent?.Set();
                    return;
            }
        }

        #endregion 读取子进程共享内存

        #region 发送命令

        /// <summary>
        /// Holding _synLock makes each write and its following read one unit, so replies stay
        /// paired with their requests across threads. If either pipe is not connected, nothing is
        /// sent and result stays null; exceptions are logged and also leave it null.
        /// </summary>
        private void SendScanMsg<T>(string json, out PipeMsg<T> result)
        {
            result = null;
            #region lock
            lock (_synLock)
            {
                try
                {
                    if (_writePipe != null && _writePipe.IsConnected && _readPipe != null && _readPipe.IsConnected)
                    {
                        byte[] outbuffer = Encoding.UTF8.GetBytes(json);
                        _writePipe.Write(outbuffer, 0, outbuffer.Length);
                        _writePipe.Flush();
                        _writePipe.WaitForPipeDrain();
                        outbuffer = new byte[ReveiveBufferSize];
                        // A single Read is taken as the whole reply; a reply longer than
                        // ReveiveBufferSize or split across writes would be cut short before it is
                        // deserialized.
                        int readdata0 = _readPipe.Read(outbuffer, 0, outbuffer.Length);
                        var buffer = Encoding.UTF8.GetString(outbuffer, 0, readdata0);
                        result = buffer == null ? null : (SerializableHelper.JsonDerialize<PipeMsg<T>>(buffer));
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog(ProcessName + " pipe error", ex);
                }
            }
            #endregion
        }

        #endregion 发送命令

        #region 释放资源

        /// <summary>
        /// Usually called from the reader thread, so ScanProgressChanged subscribers run there
        /// unless they marshal to the UI themselves.
        /// </summary>
        public void RaiseProgressChanged(double progress)
        {
            ScanProgressChanged?.Invoke(progress);
        }

        /// <summary>
        /// The order matters: it clears login, cancels the reader, lets the base release its
        /// resources, disposes the recovery pipes and the view, and closes the write event. It then
        /// sets and closes the read event to wake the reader. Each step checks for null or zero, so
        /// calling it again after the fields are cleared leaves them untouched.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public override void Dispose()
        {
            IsLogined = false;
            lock (_tokenLock)
            {
                try
                {
                    // Cancelling alone does not wake the reader, which is blocked in
                    // WaitForSingleObject; the SetEvent on the read event below does that.
                    if (_cancelToken != null && !_cancelToken.IsCancellationRequested)
                    {
                        _cancelToken.Cancel();
                    }
                }
                catch (Exception)
                {
                }
            }
            //先释放
            try
            {
                base.Dispose();
                lock (_disposeLock)
                {
                    try
                    {
                        _writeRecoveryPipe?.Dispose();
                        _readRecoveryPipe?.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    _scanMappedStream?.Dispose();
                    _scanMappedFile?.Dispose();
                    if (_scanWriteEvent != IntPtr.Zero)
                    {
                        ICR_Win32Helper.CloseHandle(_scanWriteEvent);
                    }
                    if (_scanReadEvent != IntPtr.Zero)
                    {
                        // Setting the event before closing it wakes the reader's infinite wait so
                        // the reader task can exit.
                        ICR_Win32Helper.SetEvent(_scanReadEvent);
                        ICR_Win32Helper.CloseHandle(_scanReadEvent);
                    }
                }
            }
            catch (Exception)
            {
            }

            //再赋值空，防止出错
            try
            {
                // Fields are cleared only after the handles are closed, and this happens even if
                // the release step above threw.
                _scanWriteEvent = IntPtr.Zero;
                _scanReadEvent = IntPtr.Zero;
                _scanMappedFile = null;
                _scanMappedStream = null;
                _writeRecoveryPipe = null;
                _readRecoveryPipe = null;
                PhoneBuffer = null;
                // Set comes before Dispose so a Start still blocked on WaitOne is released before
                // the handle goes away.
                _waitEvent?.Set();
                _waitEvent?.Dispose();
                _waitEvent = null;
            }
            catch (Exception)
            {
            }
        }

        #endregion 释放资源
    }
}
