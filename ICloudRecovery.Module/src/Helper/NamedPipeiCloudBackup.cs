/*
 * Drives a separate worker process over two named pipes to sign in to iCloud and to list or
 * download account backups. StartProcess finds the worker executable, launches it hidden with log
 * directories and an extended PATH in its environment, and puts it in a kill-on-close job. Init
 * first disposes any previous session, then calls the base CheckProcess, connects both pipes and
 * sends the Init command with a fresh data directory; success raises SessionVersion. Every public
 * command goes through SendBackupMsg, which writes one JSON request and reads one JSON reply under
 * a shared lock, and keeps the reply text in LastMessage.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Linq;
using TS.Json;

namespace ICloudRecovery.Module.Helper
{
    public class NamedPipeiCloudBackup : NamedPipeBase
    {
        private static readonly object _objLock = new object();
        /// <summary>
        /// Lazily created single instance; the constructor is private, so Instance is the only way
        /// to get one.
        /// </summary>
        private static NamedPipeiCloudBackup _instance;
        /// <summary>
        /// Kept as a long so that Interlocked.Read and Interlocked.Exchange give atomic access; 1
        /// means logged in and 0 means not.
        /// </summary>
        private long _isLogined = 0;
        /// <summary>
        /// Counts successful Init calls, so a caller can tell that the worker session was replaced
        /// since it last looked.
        /// </summary>
        private int _sessionVersion = 0;

        public static NamedPipeiCloudBackup Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // each building an instance.
                if (_instance == null)
                {
                    lock (_objLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new NamedPipeiCloudBackup();
                        }
                    }
                }
                return _instance;
            }
        }

        public override string ProcessName => "iCloudBackupWorker";

        /// <summary>
        /// Both pipe names carry this process's PID, so two hosts running at once get distinct pipe
        /// names; the same PID is the worker's only argument.
        /// </summary>
        public override string WritePipeName => $"icloud_backup_worker_receive_{ICR_Win32Helper.CurrentProcessPid}";

        public override string ReadPipeName => $"icloud_backup_worker_return_{ICR_Win32Helper.CurrentProcessPid}";

        public override string Arguments => $"{ICR_Win32Helper.CurrentProcessPid}";

        /// <summary>
        /// One read takes at most 1 MiB (1048576 bytes); a longer reply is gathered over several
        /// reads.
        /// </summary>
        public override uint ReveiveBufferSize => 1048576;

        public string UserName { get; private set; }

        public string LastMessage { get; private set; }

        /// <summary>
        /// Stays TEST until SetServerRegion is called; Init sends it to the worker as an int.
        /// </summary>
        public ICloudBackupServerRegion ServerRegion { get; private set; } = ICloudBackupServerRegion.TEST;

        public bool IsLogined
        {
            get { return Interlocked.Read(ref _isLogined) == 1; }
            set { Interlocked.Exchange(ref _isLogined, value ? 1 : 0); }
        }

        public int SessionVersion => _sessionVersion;

        private NamedPipeiCloudBackup()
        {
        }

        /// <summary>
        /// Returns false when no worker executable is found or the start fails; exceptions are
        /// logged and also give false.
        /// </summary>
        protected override bool StartProcess()
        {
            try
            {
                string exePath = GetWorkerExePath();
                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                {
                    ICR_LogHelper.WriteLog($"{ProcessName}.exe not exists");
                    return false;
                }
                // Clears the exit code of any earlier worker before the new one starts.
                ExitCode = null;

                _process = new ICR_ProcessEx();
                string logRoot = ICloudRecoveryLogManager.LogRootDirectory;
                string workerLogDirectory = ICloudRecoveryLogManager.GetWorkerLogDirectory();
                string workerNativeLogDirectory = ICloudRecoveryLogManager.GetWorkerNativeLogDirectory();
                // Both directories exist before the worker starts, and their paths reach it
                // through the environment variables set below.
                Directory.CreateDirectory(workerLogDirectory);
                Directory.CreateDirectory(workerNativeLogDirectory);
                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = Path.GetDirectoryName(exePath),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = this.Arguments
                };
                startInfo.EnvironmentVariables["ICLOUD_RECOVERY_LOG_ROOT"] = logRoot;
                startInfo.EnvironmentVariables["ICLOUD_RECOVERY_WORKER_LOG_DIR"] = workerLogDirectory;
                startInfo.EnvironmentVariables["ICLOUD_RECOVERY_WORKER_NATIVE_LOG_DIR"] = workerNativeLogDirectory;
                string workerDirectory = Path.GetDirectoryName(exePath);
                string workerSharedLibDirectory = Path.Combine(workerDirectory, "iCloudBackup");
                string hostDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // PATH is rebuilt as worker directory, its iCloudBackup subfolder if that exists,
                // host directory, then the inherited PATH. Example: worker in C:\app\w and host in
                // C:\app give C:\app\w;C:\app\w\iCloudBackup;C:\app;<old PATH>. Blank entries are
                // dropped and repeats are removed case-insensitively, keeping the first one. The
                // inherited PATH counts as a single entry, so paths inside it are not compared
                // with the new ones.
                string pathValue = startInfo.EnvironmentVariables["PATH"] ?? string.Empty;
                var pathSegments = new List<string>();
                if (!string.IsNullOrWhiteSpace(workerDirectory))
                {
                    pathSegments.Add(workerDirectory);
                }
                if (Directory.Exists(workerSharedLibDirectory))
                {
                    pathSegments.Add(workerSharedLibDirectory);
                }
                if (!string.IsNullOrWhiteSpace(hostDirectory))
                {
                    pathSegments.Add(hostDirectory);
                }
                if (!string.IsNullOrWhiteSpace(pathValue))
                {
                    pathSegments.Add(pathValue);
                }
                startInfo.EnvironmentVariables["PATH"] = string.Join(";", pathSegments.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(hostDirectory))
                {
                    startInfo.EnvironmentVariables["ICLOUD_RECOVERY_HOST_DIR"] = hostDirectory;
                }

                // After a successful start, any earlier job is disposed, which terminates the
                // processes assigned to it. The new worker is then put in a fresh job, so it ends
                // when that job's handle is closed.
                if (_process.Start(startInfo, ProcessCreationFlags.NORMAL_PRIORITY_CLASS))
                {
                    if (_process.Handle != null)
                    {
                        _jobHelper?.Dispose();
                        _jobHelper = new ICR_JobHelper();
                        _jobHelper.CreateJob();
                        _jobHelper.AddProcess(_process.Handle.Value);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("StartProcess iCloudBackupWorker", ex);
            }
            return false;
        }

        /// <summary>
        /// Tears down the current session first, so calling Init again restarts the pipes and
        /// clears IsLogined and LastMessage. Returns true only when both pipes connect and the
        /// worker answers the Init command with code 0.
        /// </summary>
        public bool Init(string userName)
        {
            try
            {
                this.Dispose();
                if (!this.CheckProcess())
                {
                    return false;
                }

                // Requests go out on the write pipe and replies come back on the read pipe; both
                // are client ends opened InOut.
                this._writePipe = new NamedPipeClientStream(".", WritePipeName, PipeDirection.InOut);
                this._readPipe = new NamedPipeClientStream(".", ReadPipeName, PipeDirection.InOut);
                if (!ConnectPipe(_writePipe, TimeOut) || !ConnectPipe(_readPipe, TimeOut))
                {
                    return false;
                }

                var runtimePaths = EnsureRuntimeDirectories(userName);
                ICR_LogHelper.WriteLog($"iCloudBackup[UI] init runtime logPath={runtimePaths.Item1}, dataPath={runtimePaths.Item2}");
                // The Init payload is a Tuple of log directory, data directory and region as int,
                // which is exactly the type DescribePayload expects for this command.
                var msg = this.SendBackupMsg<string>(ICloudBackupPipeCmd.Init, Tuple.Create(runtimePaths.Item1, runtimePaths.Item2, (int)ServerRegion));
                LastMessage = msg?.Msg ?? string.Empty;
                if (msg != null && msg.Code == 0)
                {
                    _sessionVersion++;
                    ICR_LogHelper.WriteLog($"iCloudBackup[UI] worker session version incremented to {_sessionVersion}");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("iCloud backup init", ex);
            }
            return false;
        }

        public void SetServerRegion(ICloudBackupServerRegion region)
        {
            ServerRegion = region;
            ICR_LogHelper.WriteLog($"iCloudBackup[UI] server region set to {region}");
        }

        /// <summary>
        /// UserName is stored before sending, so it holds the attempted name even when login fails.
        /// Returns the worker's code, or -1 when no reply arrives; the command methods below keep
        /// the same -1 convention.
        /// </summary>
        public int Login(string userName, string pwd)
        {
            UserName = userName;
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.Login, Tuple.Create(userName, pwd));
            LastMessage = msg?.Msg ?? string.Empty;
            if(msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        public int SendDeviceCode()
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.SendDeviceCode);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        public int SendSmsCode(int phoneId)
        {
            // The phone id is wrapped in a one-element Tuple, which is the shape DescribePayload
            // expects for SendSmsCode.
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.SendSmsCode, Tuple.Create(phoneId));
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        public int AuthCodeVerify(string code)
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.AuthCodeVerify,Tuple.Create(code));
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        /// <summary>
        /// phoneInfos is never null: it stays empty unless the code is 0 and Data parses to a
        /// non-null list. A parse failure returns -1 even when the worker reported success.
        /// </summary>
        public int GetSmsPhones(out List<ICloudBackupPhoneInfoData> phoneInfos)
        {
            phoneInfos = new List<ICloudBackupPhoneInfoData>();
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.GetSmsPhones);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            if (msg.Code == 0 && !string.IsNullOrWhiteSpace(msg.Data))
            {
                try
                {
                    var phones = msg.Data.JsonDerialize<List<ICloudBackupPhoneInfoData>>();
                    if (phones != null)
                    {
                        phoneInfos = phones;
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("parse iCloud sms phones", ex);
                    return -1;
                }
            }
            return msg.Code;
        }

        /// <summary>
        /// Follows the same rules as GetSmsPhones, applied to the list of account backups.
        /// </summary>
        public int GetAccountBackupInfo(out List<ICloudBackupAccountInfoData> backupInfos)
        {
            backupInfos = new List<ICloudBackupAccountInfoData>();
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.GetAccountBackupInfo);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            if (msg.Code == 0 && !string.IsNullOrWhiteSpace(msg.Data))
            {
                try
                {
                    var backups = msg.Data.JsonDerialize<List<ICloudBackupAccountInfoData>>();
                    if (backups != null)
                    {
                        backupInfos = backups;
                    }
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("parse iCloud backup list", ex);
                    return -1;
                }
            }
            return msg.Code;
        }

        public int StartGetAccountBackupInfo()
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.StartGetAccountBackupInfo);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        /// <summary>
        /// filter defaults to uint.MaxValue, with all bits set, and travels with the udid as a
        /// Tuple&lt;string, uint&gt;.
        /// </summary>
        public int StartDownloadAccountBackup(string udid, uint filter = uint.MaxValue)
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.StartDownloadAccountBackup, Tuple.Create(udid, filter));
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        /// <summary>
        /// Returns null when no reply arrives or Data fails to parse; empty Data yields a default
        /// state object. A non-zero reply code goes into ResultCode only when the parsed state
        /// carries 0. Example: reply Code 5 with ResultCode 0 gives ResultCode 5, while Code 5 with
        /// ResultCode 7 keeps 7.
        /// </summary>
        public ICloudBackupListStateData QueryGetAccountBackupInfoState()
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.QueryGetAccountBackupInfoState);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return null;
            }
            try
            {
                var state = string.IsNullOrWhiteSpace(msg.Data)
                    ? new ICloudBackupListStateData()
                    : msg.Data.JsonDerialize<ICloudBackupListStateData>();
                if (state != null && msg.Code != 0 && state.ResultCode == 0)
                {
                    state.ResultCode = msg.Code;
                }
                return state;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("parse iCloud backup list state", ex);
                return null;
            }
        }

        /// <summary>
        /// Mirrors QueryGetAccountBackupInfoState for download progress, with the same rules for
        /// null replies, empty Data and merging ResultCode.
        /// </summary>
        public ICloudBackupDownloadStateData QueryDownloadState()
        {
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.QueryDownloadState);
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return null;
            }
            try
            {
                var state = string.IsNullOrWhiteSpace(msg.Data)
                    ? new ICloudBackupDownloadStateData()
                    : msg.Data.JsonDerialize<ICloudBackupDownloadStateData>();
                if (state != null && msg.Code != 0 && state.ResultCode == 0)
                {
                    state.ResultCode = msg.Code;
                }
                return state;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("parse iCloud backup download state", ex);
                return null;
            }
        }

        public int StopCurrentTask(bool stop = true)
        {
            // The flag is sent as a one-element Tuple<bool>, the shape DescribePayload expects for
            // Stop.
            var msg = SendBackupMsg<string>(ICloudBackupPipeCmd.Stop, Tuple.Create(stop));
            LastMessage = msg?.Msg ?? string.Empty;
            if (msg == null)
            {
                return -1;
            }
            return msg.Code;
        }

        /// <summary>
        /// Every command passes through here under _synLock, so callers of this method take turns
        /// and each request is followed by its own reply read. Returns null when either pipe is
        /// missing or disconnected, or on any exception; the public methods turn null into -1 or a
        /// null state.
        /// </summary>
        private PipeMsg<T> SendBackupMsg<T>(ICloudBackupPipeCmd cmd, object data = null)
        {
            lock (_synLock)
            {
                try
                {
                    if (_writePipe == null || !_writePipe.IsConnected || _readPipe == null || !_readPipe.IsConnected)
                    {
                        return null;
                    }

                    LogPipeRequest(cmd, data);
                    // The payload is serialised to JSON text first and then wrapped, so on the
                    // wire Data is a string inside the outer JSON object. Cmd is sent as a signed
                    // byte, and a null payload leaves Data null.
                    var msg = new PipeMsg<string>
                    {
                        Cmd = (sbyte)cmd,
                        Data = data?.JsonSerialize()
                    };
                    string json = msg.JsonSerialize();
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(json);
                    _writePipe.Write(buffer, 0, buffer.Length);
                    _writePipe.Flush();
                    // WaitForPipeDrain blocks until the worker has read every written byte, so the
                    // read below starts only after the request has been taken.
                    _writePipe.WaitForPipeDrain();

                    buffer = new byte[this.ReveiveBufferSize];
                    // The worker sends each reply as one pipe message, so reads go on until the
                    // message is complete and a reply split across reads is parsed in full.
                    _readPipe.ReadMode = PipeTransmissionMode.Message;
                    var received = new MemoryStream();
                    int length;
                    do
                    {
                        length = _readPipe.Read(buffer, 0, buffer.Length);// 读取后台return返回的信息
                        received.Write(buffer, 0, length);
                    } while (length > 0 && !_readPipe.IsMessageComplete);
                    string returnjson = System.Text.Encoding.UTF8.GetString(received.ToArray());
                    // Every caller passes string for T, so structured results arrive as JSON text
                    // in Data, and the calling method parses that text a second time.
                    var result = returnjson?.JsonDerialize<PipeMsg<T>>();
                    LogPipeResponse(cmd, result);
                    return result;
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog($"iCloudBackup[UI] pipe exception cmd={cmd}", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the login flag and the last message, then lets the base class run its own
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            IsLogined = false;
            LastMessage = string.Empty;
            base.Dispose();
        }

        /// <summary>
        /// Makes a fresh data directory for each Init under the account's backup root. Its name is
        /// the selected device name, or "iCloudBackup" when nothing is selected, with invalid path
        /// characters replaced by "_", then "_" and a local yyyyMMdd_HHmmss stamp. Two Inits within
        /// the same second therefore share one directory. A blank userName is replaced by the
        /// stored iCloud user from config. Returns (log directory, data directory), both created.
        /// </summary>
        private Tuple<string, string> EnsureRuntimeDirectories(string userName)
        {
            string dataPath = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(userName))
                {
                    userName = SqliteHelperBase<ConfigSqliteHelper>.Instance.ReadConfig(ConfigKey.iCloudUser);  
                }
                var root = ICloudBackupHistoryHelper.GetAccountBackupRootDirectory(userName);
                var deviceName = ICR_FilePathHelper.ReplaceInvalidChars(ICloudBackupSelectionState.SelectedBackup?.DeviceName ?? "iCloudBackup", "_");
                var stamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                dataPath = Path.Combine(root, $"{deviceName}_{stamp}");
            }
            catch (Exception)
            {
                // Any failure while building the account path falls back to one fixed folder under
                // the temp directory.
                dataPath = Path.Combine(Path.GetTempPath(), "UltData", "iCloudBackupRuntime");
            }
            string logPath = ICloudRecoveryLogManager.GetWorkerNativeLogDirectory();
            Directory.CreateDirectory(logPath);
            Directory.CreateDirectory(dataPath);
            return Tuple.Create(logPath, dataPath);
        }

        /// <summary>
        /// Checks the candidates in order and returns the first path that exists, or null when none
        /// does, which StartProcess reports as missing. Module folder layouts come first, then the
        /// host folder itself, then build output folders relative to it.
        /// </summary>
        private string GetWorkerExePath()
        {
            string baseDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string[] candidates =
            {
                Path.Combine(baseDir, "Modules", "ICloudRecovery", "worker", "iCloudBackupWorker.exe"),
                Path.Combine(baseDir, "Modules", "ICloudRecovery", "worker", "iCloudBackupWorker", "iCloudBackupWorker.exe"),
                Path.Combine(baseDir, "iCloudBackupWorker.exe"),
                Path.Combine(baseDir, "iCloudBackupWorker", "iCloudBackupWorker.exe"),
                Path.GetFullPath(Path.Combine(baseDir, "..", "Release", "iCloudBackupWorker.exe")),
                Path.GetFullPath(Path.Combine(baseDir, "..", "Debug", "iCloudBackupWorker.exe")),
                Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "bin", "x64", "Release", "iCloudBackupWorker.exe")),
                Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "bin", "x64", "Debug", "iCloudBackupWorker.exe")),
                Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "src", "iCloudBackupWorker", "obj", "x64", "Release", "iCloudBackupWorker.exe")),
                Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "src", "iCloudBackupWorker", "obj", "x64", "Debug", "iCloudBackupWorker.exe")),
            };
            return candidates.FirstOrDefault(File.Exists);
        }

        private void LogPipeRequest(ICloudBackupPipeCmd cmd, object data)
        {
            ICR_LogHelper.WriteLog($"iCloudBackup[UI] request cmd={cmd}, data={DescribePayload(cmd, data)}");
        }

        private void LogPipeResponse<T>(ICloudBackupPipeCmd cmd, PipeMsg<T> result)
        {
            if (result == null)
            {
                ICR_LogHelper.WriteLog($"iCloudBackup[UI] response cmd={cmd}, result=null");
                return;
            }
            ICR_LogHelper.WriteLog($"iCloudBackup[UI] response cmd={cmd}, code={result.Code}, msg={SafeString(result.Msg)}, data={DescribeResponseData(cmd, result.Data)}");
        }

        /// <summary>
        /// Builds a summary of each request for the log. User names and udids go through
        /// MaskMiddle, codes go through MaskCode, and only the password's length is shown. A
        /// payload whose type differs from the command's expected Tuple gives "invalid", and other
        /// commands fall back to ToString.
        /// </summary>
        private string DescribePayload(ICloudBackupPipeCmd cmd, object data)
        {
            if (data == null)
            {
                return "null";
            }
            try
            {
                switch (cmd)
                {
                    case ICloudBackupPipeCmd.Init:
                        {
                            var tuple = data as Tuple<string, string, int>;
                            return tuple == null
                                ? "invalid"
                                : $"logPath={tuple.Item1}, dataPath={tuple.Item2}, region={(ICloudBackupServerRegion)tuple.Item3}";
                        }
                    case ICloudBackupPipeCmd.Login:
                        {
                            var tuple = data as Tuple<string, string>;
                            return tuple == null
                                ? "invalid"
                                : $"user={MaskMiddle(tuple.Item1)}, pwdLen={(tuple.Item2 ?? string.Empty).Length}";
                        }
                    case ICloudBackupPipeCmd.SendDeviceCode:
                        return "null";
                    case ICloudBackupPipeCmd.SendSmsCode:
                        {
                            var tuple = data as Tuple<int>;
                            return tuple == null ? "invalid" : $"phoneId={tuple.Item1}";
                        }
                    case ICloudBackupPipeCmd.AuthCodeVerify:
                        {
                            var tuple = data as Tuple<string>;
                            return tuple == null ? "invalid" : $"code={MaskCode(tuple.Item1)}";
                        }
                    case ICloudBackupPipeCmd.DownloadAccountBackup:
                    case ICloudBackupPipeCmd.StartDownloadAccountBackup:
                        {
                            var tuple = data as Tuple<string, uint>;
                            return tuple == null ? "invalid" : $"udid={MaskMiddle(tuple.Item1)}, filter={tuple.Item2}";
                        }
                    case ICloudBackupPipeCmd.Stop:
                        {
                            var tuple = data as Tuple<bool>;
                            return tuple == null ? "invalid" : $"stop={tuple.Item1}";
                        }
                    default:
                        return data.ToString();
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog($"iCloudBackup[UI] describe request failed cmd={cmd}", ex);
                return "describe_failed";
            }
        }

        /// <summary>
        /// When Data is a string, as with every reply read by SendBackupMsg here, the typed casts
        /// give null and the raw text is logged through SafeString.
        /// </summary>
        private string DescribeResponseData<T>(ICloudBackupPipeCmd cmd, T data)
        {
            if (data == null)
            {
                return "null";
            }
            try
            {
                if (cmd == ICloudBackupPipeCmd.QueryGetAccountBackupInfoState)
                {
                    var state = data as ICloudBackupListStateData;
                    if (state != null)
                    {
                        return $"running={state.IsRunning}, completed={state.IsCompleted}, progress={state.Progress}, resultCode={state.ResultCode}, backupCount={(state.BackupInfos == null ? 0 : state.BackupInfos.Count)}";
                    }
                }
                else if (cmd == ICloudBackupPipeCmd.GetAccountBackupInfo)
                {
                    var list = data as IEnumerable<ICloudBackupAccountInfoData>;
                    if (list != null)
                    {
                        return $"backupCount={list.Count()}";
                    }
                }
                else if (cmd == ICloudBackupPipeCmd.DownloadAccountBackup || cmd == ICloudBackupPipeCmd.StartDownloadAccountBackup)
                {
                    return SafeString(data.ToString());
                }
                else if (cmd == ICloudBackupPipeCmd.GetSmsPhones)
                {
                    var list = data as IEnumerable<ICloudBackupPhoneInfoData>;
                    if (list != null)
                    {
                        return $"phoneCount={list.Count()}";
                    }
                }

                return SafeString(data.ToString());
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog($"iCloudBackup[UI] describe response failed cmd={cmd}", ex);
                return "describe_failed";
            }
        }

        /// <summary>
        /// Keeps the first two and last two characters: "abcdef" becomes "ab***ef". Values of four
        /// characters or fewer are all stars, so "abcd" gives "****"; a blank value gives an empty
        /// string.
        /// </summary>
        private string MaskMiddle(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            if (value.Length <= 4)
            {
                return new string('*', value.Length);
            }
            return value.Substring(0, 2) + "***" + value.Substring(value.Length - 2);
        }

        /// <summary>
        /// Shows only the last two characters: "123456" becomes "****56". Values of two characters
        /// or fewer are fully starred.
        /// </summary>
        private string MaskCode(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            if (value.Length <= 2)
            {
                return new string('*', value.Length);
            }
            return new string('*', value.Length - 2) + value.Substring(value.Length - 2);
        }

        /// <summary>
        /// Keeps the first two and last two digits of the value with everything but digits removed:
        /// "(12) 3456" gives digits "123456" and then "12***56". With fewer than four digits, every
        /// original character becomes a star.
        /// </summary>
        private string MaskPhone(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            string digits = new string(value.Where(char.IsDigit).ToArray());
            if (digits.Length < 4)
            {
                return new string('*', value.Length);
            }
            return digits.Substring(0, 2) + "***" + digits.Substring(digits.Length - 2);
        }

        /// <summary>
        /// Escapes CR and LF so that a message stays on one log line; a blank value becomes an
        /// empty string.
        /// </summary>
        private string SafeString(string value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? string.Empty
                : value.Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
