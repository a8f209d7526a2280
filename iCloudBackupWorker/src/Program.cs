using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using ICloudBackupServerRegionData = ICloudRecovery.Module.Helper.ICloudBackupServerRegion;
using JsonSerializableHelper = ICloudRecovery.Module.Helper.SerializableHelper;

namespace iCloudBackupWorker
{
    /// <summary>
    /// Entry point of the worker. It reads commands from one named pipe and writes replies to a
    /// second pipe, one reply per command. Both pipe names are derived from the process id passed
    /// as the first argument.
    /// </summary>
    internal static class Program
    {
        private static readonly object PipeWriteLock = new object();
        private static readonly object BackupLock = new object();
        private static readonly object DownloadStateLock = new object();
        private static readonly object ListStateLock = new object();
        /// <summary>
        /// The callback delegates live in static fields, so the same two delegate objects stay
        /// reachable for the whole process. Passing the method group at each Init would create a
        /// new delegate each time, and the library would keep calling it after Init returns.
        /// </summary>
        private static readonly libTSiCloudBackup.iCloudBackupStatusCallBack StatusCallback = OnBackupStatus;
        private static readonly libTSiCloudBackup.iCloudBackupProgressCallBack ProgressCallback = OnBackupProgress;

        internal static libTSiCloudBackup.TSiCloudBackup Backup;
        private static NamedPipeServerStream _writePipeServer;
        private static NamedPipeServerStream _readPipeServer;
        private static string _writePipeName;
        private static string _readPipeName;
        private static string _lastStatusInfo = string.Empty;
        private static int _lastStatusError = 0;
        private static bool _exitRequested = false;
        private static Task _downloadTask;
        private static Task _listTask;
        private static ICloudBackupDownloadStateData _downloadState = new ICloudBackupDownloadStateData();
        /// <summary>
        /// The status and progress callbacks write into this state rather than into _downloadState.
        /// A new StartDownloadAccountBackup can replace _downloadState while an earlier download
        /// still holds BackupLock. The callbacks must keep updating the download that is actually
        /// running inside the library.
        /// </summary>
        private static ICloudBackupDownloadStateData _downloadCallbackState = _downloadState;
        private static ICloudBackupListStateData _listState = new ICloudBackupListStateData();
        /// <summary>
        /// Init replaces this value. Any undefined region number falls back to TEST.
        /// </summary>
        private static ICloudBackupServerRegionData _serverRegion = ICloudBackupServerRegionData.TEST;
        /// <summary>
        /// These fields drive the two-pass progress mapping for the backup list query. Both are
        /// reset under ListStateLock when a query starts and again when it finishes.
        /// </summary>
        private static int _listProgressPhase = 0;
        private static int _listLastRawProgress = 0;

        [STAThread]
        private static int Main(string[] args)
        {
            // The first argument is the caller's process id. Without it the pipe names cannot be
            // built, so the worker exits with -1 before touching the library.
            if (args == null || args.Length == 0)
            {
                BackupWorkerLogger.Error("worker start failed: process id missing", null);
                return -1;
            }

            try
            {
                string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // Runs before TSiCloudBackup.Instance(), because PATH, the assembly resolver and
                // the managed wrapper load must already be in place when the library type is first
                // used.
                ConfigureBackupRuntimeEnvironment(exeDir);
                Backup = libTSiCloudBackup.TSiCloudBackup.Instance();
                // Cleanup can run twice, once from the finally block and once from ProcessExit.
                // Cleanup tolerates this by nulling the pipes after disposing them.
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
                BackupWorkerLogger.Info(string.Format(
                    "worker start processId={0}, baseDir={1}",
                    args[0],
                    exeDir));
                Run(args[0]);
                return 0;
            }
            catch (Exception ex)
            {
                BackupWorkerLogger.Error("worker crashed", ex);
                return -1;
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Run(string processId)
        {
            _writePipeName = string.Format("icloud_backup_worker_receive_{0}", processId);
            _readPipeName = string.Format("icloud_backup_worker_return_{0}", processId);

            // The client must connect to the receive pipe first. This WaitForConnection blocks
            // until it does, and only then is the return pipe created. Both pipes allow one
            // instance and use message mode, so every request and reply is a single pipe message.
            _writePipeServer = new NamedPipeServerStream(_writePipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message);
            _writePipeServer.WaitForConnection();
            _readPipeServer = new NamedPipeServerStream(_readPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message);
            _readPipeServer.WaitForConnection();
            BackupWorkerLogger.Info("pipe connected");

            byte[] buffer = new byte[4096];
            List<byte> messageBytes = new List<byte>();

            while (!_exitRequested && _writePipeServer.IsConnected)
            {
                messageBytes.Clear();
                int readedCount;
                // In message mode a message larger than the 4096-byte buffer arrives over several
                // reads. The loop keeps appending until IsMessageComplete. A read of 0 means the
                // client disconnected, which ends the loop.
                do
                {
                    readedCount = _writePipeServer.Read(buffer, 0, buffer.Length);
                    if (readedCount > 0)
                    {
                        messageBytes.AddRange(buffer.Take(readedCount));
                    }
                } while (readedCount > 0 && !_writePipeServer.IsMessageComplete);

                // An empty read skips handling. The while condition then sees IsConnected as false
                // after a disconnect and leaves Run.
                if (messageBytes.Count == 0)
                {
                    continue;
                }

                SendResponse(HandlePipeMessage(Encoding.UTF8.GetString(messageBytes.ToArray())));
            }
        }

        private static void ConfigureBackupRuntimeEnvironment(string exeDir)
        {
            if (string.IsNullOrWhiteSpace(exeDir))
            {
                return;
            }

            // Trailing separators are trimmed so the substring check against PATH and the
            // Path.Combine results match regardless of how the directory string ended.
            string normalizedExeDir = exeDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string nativeDir = Path.Combine(normalizedExeDir, "iCloudBackup");
            string workerLogDir = Environment.GetEnvironmentVariable("ICLOUD_RECOVERY_WORKER_LOG_DIR");
            if (string.IsNullOrWhiteSpace(workerLogDir))
            {
                workerLogDir = Path.Combine(normalizedExeDir, "logs");
            }
            Directory.CreateDirectory(workerLogDir);
            List<string> directories = new List<string>();
            if (Directory.Exists(nativeDir))
            {
                directories.Add(nativeDir);
            }
            directories.Add(normalizedExeDir);

            string currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            // Each directory is prepended, so the list is walked in reverse to keep its order at
            // the front. Example: with [exeDir\iCloudBackup, exeDir], PATH becomes
            // "exeDir\iCloudBackup;exeDir;<old PATH>". The native subfolder is therefore searched
            // first.
            foreach (string directory in directories.AsEnumerable().Reverse())
            {
                // This is a plain case-insensitive substring test. A directory is skipped whenever
                // its text already appears anywhere in PATH, including as part of a longer entry.
                if (currentPath.IndexOf(directory, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                currentPath = directory + ";" + currentPath;
            }
            Environment.SetEnvironmentVariable("PATH", currentPath);

            // Removing the handler before adding it keeps a single subscription even if this
            // method runs more than once.
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            string backupAssemblyPath = Path.Combine(normalizedExeDir, "lib_TSiCloudBackup.dll");
            if (File.Exists(backupAssemblyPath))
            {
                Assembly backupAssembly = Assembly.LoadFrom(backupAssemblyPath);
                // With throwOnError set to true, a wrapper that cannot load fails here, inside
                // Main's try block. The failure is logged as a crash and the worker returns -1,
                // instead of failing later at the first command.
                backupAssembly.GetType("libTSiCloudBackup.TSiCloudBackup", true);
            }

            // From this point relative paths resolve against the log directory, not the executable
            // directory. This is why every library path above was built as an absolute path first.
            Directory.SetCurrentDirectory(workerLogDir);
            BackupWorkerLogger.Info(string.Format(
                "runtime configured currentDir={0}, runtimeBaseDir={1}, nativeDir={2}, nativeDirExists={3}, workerLogDir={4}",
                Environment.CurrentDirectory,
                normalizedExeDir,
                nativeDir,
                Directory.Exists(nativeDir),
                workerLogDir));
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName requestedName = new AssemblyName(args.Name);
            // Only the wrapper assembly is resolved here. Returning null for every other name
            // leaves normal probing in place.
            if (!string.Equals(requestedName.Name, "lib_TSiCloudBackup", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib_TSiCloudBackup.dll");
            if (!File.Exists(assemblyPath))
            {
                return null;
            }

            return Assembly.LoadFrom(assemblyPath);
        }

        internal static PipeMsg<string> HandlePipeMessage(string json)
        {
            PipeMsg<string> msg = JsonSerializableHelper.JsonDerialize<PipeMsg<string>>(json);
            if (msg == null)
            {
                BackupWorkerLogger.Error("invalid request json", null);
                return null;
            }

            // The cast is not checked. Numbers outside the enum reach the default branch and get
            // an "unsupported command" reply.
            ICloudBackupPipeCmd cmd = (ICloudBackupPipeCmd)msg.Cmd;
            BackupWorkerLogger.Info(string.Format("receive cmd={0}, payload={1}", GetCommandName(cmd), DescribeRequestPayload(cmd, msg.Data)));
            int result = -1;
            string message = string.Empty;
            string responseData = null;

            try
            {
                // Queries, the two Start commands and Stop are handled without taking BackupLock.
                // They must answer while a background download or list query holds that lock for
                // the whole library call.
                if (cmd == ICloudBackupPipeCmd.QueryDownloadState)
                {
                    result = 0;
                    responseData = JsonSerializableHelper.JsonSerialize(GetDownloadStateSnapshot());
                }
                else if (cmd == ICloudBackupPipeCmd.QueryGetAccountBackupInfoState)
                {
                    result = 0;
                    responseData = JsonSerializableHelper.JsonSerialize(GetListStateSnapshot());
                }
                else if (cmd == ICloudBackupPipeCmd.StartDownloadAccountBackup)
                {
                    Tuple<string, uint> args = JsonSerializableHelper.JsonDerialize<Tuple<string, uint>>(msg.Data);
                    if (args == null || string.IsNullOrWhiteSpace(args.Item1))
                    {
                        result = -1;
                        message = "download parameter invalid";
                    }
                    else
                    {
                        result = StartBackgroundDownload(args.Item1, args.Item2, out message);
                        responseData = JsonSerializableHelper.JsonSerialize(GetDownloadStateSnapshot());
                    }
                }
                else if (cmd == ICloudBackupPipeCmd.StartGetAccountBackupInfo)
                {
                    result = StartBackgroundListQuery(out message);
                    responseData = JsonSerializableHelper.JsonSerialize(GetListStateSnapshot());
                }
                else if (cmd == ICloudBackupPipeCmd.Stop)
                {
                    Tuple<bool> args = JsonSerializableHelper.JsonDerialize<Tuple<bool>>(msg.Data);
                    // Stop is sent to the library without BackupLock so it can reach an operation
                    // that is still running. The flag only changes the state text when it is true.
                    Backup.Stop(args != null && args.Item1);
                    MarkStopRequested(args != null && args.Item1);
                    result = 0;
                }
                else
                {
                    // All synchronous library calls are serialized with the background tasks
                    // through BackupLock. The last status is cleared inside the lock, so
                    // BuildResponseMessage only sees status text raised by calls made after this
                    // point.
                    lock (BackupLock)
                    {
                        ResetLastStatus();
                        switch (cmd)
                        {
                            case ICloudBackupPipeCmd.Init:
                                {
                                    Tuple<string, string, int> args = JsonSerializableHelper.JsonDerialize<Tuple<string, string, int>>(msg.Data);
                                    if (args == null)
                                    {
                                        result = -1;
                                        message = "init parameter invalid";
                                    }
                                    else
                                    {
                                        // The parsed region is kept in _serverRegion, and the same
                                        // value is mapped to the library's enum for Init.
                                        _serverRegion = ParseServerRegion(args.Item3);
                                        BackupWorkerLogger.Info(string.Format(
                                            "invoke {0} logPath={1}, dataPath={2}, region={3}",
                                            GetCommandName(cmd),
                                            args.Item1,
                                            args.Item2,
                                            _serverRegion));
                                        result = Backup.Init(args.Item1, args.Item2, ToNativeServerRegion(_serverRegion), StatusCallback, ProgressCallback);
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.Login:
                                {
                                    Tuple<string, string> args = JsonSerializableHelper.JsonDerialize<Tuple<string, string>>(msg.Data);
                                    if (args == null)
                                    {
                                        result = -1;
                                        message = "login parameter invalid";
                                    }
                                    else
                                    {
                                        // Only a masked user name and the password length are
                                        // logged, never the password itself.
                                        BackupWorkerLogger.Info(string.Format(
                                            "invoke {0} user={1}, pwdLen={2}",
                                            GetCommandName(cmd),
                                            MaskMiddle(args.Item1),
                                            (args.Item2 ?? string.Empty).Length));
                                        result = Backup.Login(args.Item1, args.Item2);
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.GetSmsPhones:
                                {
                                    List<libTSiCloudBackup.ICloudBackupPhoneInfo> phoneInfos = null;
                                    BackupWorkerLogger.Info(string.Format("invoke {0}", GetCommandName(cmd)));
                                    result = Backup.GetSmsPhones(ref phoneInfos);
                                    if (result == 0 && phoneInfos != null)
                                    {
                                        responseData = JsonSerializableHelper.JsonSerialize(phoneInfos.Select(info => new ICloudBackupPhoneInfoData
                                        {
                                            Id = info.Id,
                                            NumberWithDialCode = info.NumberWithDialCode
                                        }).ToList());
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.SendDeviceCode:
                                BackupWorkerLogger.Info(string.Format("invoke {0}", GetCommandName(cmd)));
                                result = Backup.SendDeviceCode();
                                break;
                            case ICloudBackupPipeCmd.SendSmsCode:
                                {
                                    Tuple<int> args = JsonSerializableHelper.JsonDerialize<Tuple<int>>(msg.Data);
                                    if (args == null)
                                    {
                                        result = -1;
                                        message = "sms code parameter invalid";
                                    }
                                    else
                                    {
                                        BackupWorkerLogger.Info(string.Format("invoke {0} phoneId={1}", GetCommandName(cmd), args.Item1));
                                        result = Backup.SendSmsCode(args.Item1);
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.AuthCodeVerify:
                                {
                                    Tuple<string> args = JsonSerializableHelper.JsonDerialize<Tuple<string>>(msg.Data);
                                    if (args == null)
                                    {
                                        result = -1;
                                        message = "auth code parameter invalid";
                                    }
                                    else
                                    {
                                        BackupWorkerLogger.Info(string.Format("invoke {0} code={1}", GetCommandName(cmd), MaskCode(args.Item1)));
                                        result = Backup.AuthCodeVerify(args.Item1);
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.UnInit:
                                BackupWorkerLogger.Info(string.Format("invoke {0}", GetCommandName(cmd)));
                                Backup.UnInit();
                                result = 0;
                                break;
                            case ICloudBackupPipeCmd.GetAccountBackupInfo:
                                {
                                    List<libTSiCloudBackup.ICloudBackupAccountInfo> backupInfos = null;
                                    BackupWorkerLogger.Info(string.Format("invoke {0}", GetCommandName(cmd)));
                                    result = Backup.GetAccountBackupInfo(ref backupInfos);
                                    if (result == 0 && backupInfos != null)
                                    {
                                        responseData = JsonSerializableHelper.JsonSerialize(backupInfos.Select(info => new ICloudBackupAccountInfoData
                                        {
                                            DeviceName = info.DeviceName,
                                            ModelName = info.ModelName,
                                            IOSVersion = info.IOSVersion,
                                            BackupTimestamp = info.BackupTimestamp,
                                            BackupSize = info.BackupSize,
                                            Udid = info.Udid
                                        }).ToList());
                                    }
                                    break;
                                }
                            case ICloudBackupPipeCmd.DownloadAccountBackup:
                                {
                                    Tuple<string, uint> args = JsonSerializableHelper.JsonDerialize<Tuple<string, uint>>(msg.Data);
                                    if (args == null || string.IsNullOrWhiteSpace(args.Item1))
                                    {
                                        result = -1;
                                        message = "download parameter invalid";
                                    }
                                    else
                                    {
                                        string backupRootPath = string.Empty;
                                        BackupWorkerLogger.Info(string.Format(
                                            "invoke {0} udid={1}, filter={2}",
                                            GetCommandName(cmd),
                                            MaskMiddle(args.Item1),
                                            args.Item2));
                                        // This is the blocking variant. The pipe loop waits until
                                        // the download ends, and the root path reported by the
                                        // library becomes the reply data.
                                        result = Backup.DownloadAccountBackup(args.Item1, (libTSiCloudBackup.ICloudBackupDomainFilter)args.Item2, ref backupRootPath);
                                        responseData = backupRootPath;
                                    }
                                    break;
                                }
                            default:
                                result = -1;
                                message = string.Format("unsupported command: {0}", msg.Cmd);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = -1;
                message = ex.Message;
                BackupWorkerLogger.Error(string.Format("handle cmd failed: {0}", msg.Cmd), ex);
            }

            // An explicit message from a branch above takes priority. Otherwise the text comes
            // from the library's status callback or from the error code.
            if (string.IsNullOrWhiteSpace(message))
            {
                message = BuildResponseMessage(result);
            }

            BackupWorkerLogger.Info(string.Format(
                "finish cmd={0}, code={1}, msg={2}, data={3}",
                GetCommandName(cmd),
                result,
                SafeString(message),
                DescribeResponseData(cmd, responseData)));

            // The reply echoes the request's raw Cmd number, even for unknown commands, so the
            // client can match the reply to its request.
            return new PipeMsg<string>
            {
                Cmd = msg.Cmd,
                Code = result,
                Msg = message,
                Data = responseData
            };
        }

        private static void SendResponse(PipeMsg<string> response)
        {
            if (response == null || _readPipeServer == null)
            {
                return;
            }

            string json = JsonSerializableHelper.JsonSerialize(response);
            byte[] bytes = Encoding.UTF8.GetBytes(json ?? string.Empty);
            // Writes are serialized so two replies can never interleave inside the return pipe.
            // WaitForPipeDrain blocks until the client has read the bytes.
            lock (PipeWriteLock)
            {
                _readPipeServer.Write(bytes, 0, bytes.Length);
                _readPipeServer.Flush();
                _readPipeServer.WaitForPipeDrain();
            }
        }

        private static ICloudBackupServerRegionData ParseServerRegion(int regionValue)
        {
            // IsDefined is called with an int, matching the enum's underlying type. Any value the
            // enum does not define falls back to TEST.
            return Enum.IsDefined(typeof(ICloudBackupServerRegionData), regionValue)
                ? (ICloudBackupServerRegionData)regionValue
                : ICloudBackupServerRegionData.TEST;
        }

        private static libTSiCloudBackup.ICloudBackupServerRegion ToNativeServerRegion(ICloudBackupServerRegionData region)
        {
            switch (region)
            {
                case ICloudBackupServerRegionData.CN:
                    return libTSiCloudBackup.ICloudBackupServerRegion.REGION_CN;
                case ICloudBackupServerRegionData.GLOBAL:
                    return libTSiCloudBackup.ICloudBackupServerRegion.REGION_GLOBAL;
                case ICloudBackupServerRegionData.TEST:
                default:
                    return libTSiCloudBackup.ICloudBackupServerRegion.REGION_TEST;
            }
        }

        /// <summary>
        /// Status text from the last callback is preferred over the generic message for the code.
        /// If the library's error lookup throws, the reply still carries "result=&lt;code&gt;".
        /// </summary>
        private static string BuildResponseMessage(int result)
        {
            if (!string.IsNullOrWhiteSpace(_lastStatusInfo))
            {
                return _lastStatusInfo;
            }

            try
            {
                return libTSiCloudBackup.TSiCloudBackup.GetErrorMessage(result);
            }
            catch
            {
                return string.Format("result={0}", result);
            }
        }

        private static string GetCommandName(ICloudBackupPipeCmd cmd)
        {
            return cmd.ToString();
        }

        /// <summary>
        /// Builds a log-only summary of the request. Credentials, codes and device ids are masked
        /// here; commands not listed are logged as raw text with line breaks escaped.
        /// </summary>
        private static string DescribeRequestPayload(ICloudBackupPipeCmd cmd, string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return "null";
            }

            try
            {
                switch (cmd)
                {
                    case ICloudBackupPipeCmd.Init:
                        {
                            Tuple<string, string, int> args = JsonSerializableHelper.JsonDerialize<Tuple<string, string, int>>(data);
                            return args == null ? "invalid" : string.Format("logPath={0}, dataPath={1}, region={2}", args.Item1, args.Item2, ParseServerRegion(args.Item3));
                        }
                    case ICloudBackupPipeCmd.Login:
                        {
                            Tuple<string, string> args = JsonSerializableHelper.JsonDerialize<Tuple<string, string>>(data);
                            return args == null ? "invalid" : string.Format("user={0}, pwdLen={1}", MaskMiddle(args.Item1), (args.Item2 ?? string.Empty).Length);
                        }
                    case ICloudBackupPipeCmd.SendDeviceCode:
                        return "null";
                    case ICloudBackupPipeCmd.SendSmsCode:
                        {
                            Tuple<int> args = JsonSerializableHelper.JsonDerialize<Tuple<int>>(data);
                            return args == null ? "invalid" : string.Format("phoneId={0}", args.Item1);
                        }
                    case ICloudBackupPipeCmd.AuthCodeVerify:
                        {
                            Tuple<string> args = JsonSerializableHelper.JsonDerialize<Tuple<string>>(data);
                            return args == null ? "invalid" : string.Format("code={0}", MaskCode(args.Item1));
                        }
                    case ICloudBackupPipeCmd.DownloadAccountBackup:
                    case ICloudBackupPipeCmd.StartDownloadAccountBackup:
                        {
                            Tuple<string, uint> args = JsonSerializableHelper.JsonDerialize<Tuple<string, uint>>(data);
                            return args == null ? "invalid" : string.Format("udid={0}, filter={1}", MaskMiddle(args.Item1), args.Item2);
                        }
                    case ICloudBackupPipeCmd.Stop:
                        {
                            Tuple<bool> args = JsonSerializableHelper.JsonDerialize<Tuple<bool>>(data);
                            return args == null ? "invalid" : string.Format("stop={0}", args.Item1);
                        }
                    default:
                        return SafeString(data);
                }
            }
            catch (Exception ex)
            {
                BackupWorkerLogger.Error(string.Format("describe request failed cmd={0}", cmd), ex);
                return "describe_failed";
            }
        }

        /// <summary>
        /// Log-only summary of the reply. Lists are reduced to counts so device details stay out of
        /// the log, and anything not recognized is logged as escaped raw text.
        /// </summary>
        private static string DescribeResponseData(ICloudBackupPipeCmd cmd, string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return "null";
            }

            try
            {
                if (cmd == ICloudBackupPipeCmd.QueryGetAccountBackupInfoState)
                {
                    ICloudBackupListStateData listState = JsonSerializableHelper.JsonDerialize<ICloudBackupListStateData>(data);
                    if (listState != null)
                    {
                        return string.Format(
                            "running={0}, completed={1}, resultCode={2}, progress={3}, backupCount={4}",
                            listState.IsRunning,
                            listState.IsCompleted,
                            listState.ResultCode,
                            listState.Progress,
                            listState.BackupInfos == null ? 0 : listState.BackupInfos.Count);
                    }
                }
                if (cmd == ICloudBackupPipeCmd.QueryDownloadState)
                {
                    ICloudBackupDownloadStateData downloadState = JsonSerializableHelper.JsonDerialize<ICloudBackupDownloadStateData>(data);
                    if (downloadState != null)
                    {
                        return string.Format(
                            "running={0}, completed={1}, resultCode={2}, progress={3}, udid={4}",
                            downloadState.IsRunning,
                            downloadState.IsCompleted,
                            downloadState.ResultCode,
                            downloadState.Progress,
                            MaskMiddle(downloadState.Udid));
                    }
                }
                if (cmd == ICloudBackupPipeCmd.GetAccountBackupInfo)
                {
                    List<ICloudBackupAccountInfoData> backupInfos = JsonSerializableHelper.JsonDerialize<List<ICloudBackupAccountInfoData>>(data);
                    if (backupInfos != null)
                    {
                        return string.Format("backupCount={0}", backupInfos.Count);
                    }
                }
                if (cmd == ICloudBackupPipeCmd.GetSmsPhones)
                {
                    List<ICloudBackupPhoneInfoData> phoneInfos = JsonSerializableHelper.JsonDerialize<List<ICloudBackupPhoneInfoData>>(data);
                    if (phoneInfos != null)
                    {
                        return string.Format("phoneCount={0}", phoneInfos.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                BackupWorkerLogger.Error(string.Format("describe response failed cmd={0}", cmd), ex);
                return "describe_failed";
            }

            return SafeString(data);
        }

        /// <summary>
        /// Keeps the first two and last two characters of the value. Example: "abcdefgh" becomes
        /// "ab***gh". Values of four characters or fewer are fully starred, and null or whitespace
        /// gives an empty string.
        /// </summary>
        private static string MaskMiddle(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            if (value.Length <= 4)
            {
                return new string('*', value.Length);
            }

            return string.Format("{0}***{1}", value.Substring(0, 2), value.Substring(value.Length - 2));
        }

        /// <summary>
        /// Keeps only the last two characters of the code. Example: "123456" becomes "****56".
        /// Codes of one or two characters are fully starred.
        /// </summary>
        private static string MaskCode(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            if (value.Length <= 2)
            {
                return new string('*', value.Length);
            }

            return string.Format("{0}{1}", new string('*', value.Length - 2), value.Substring(value.Length - 2));
        }

        /// <summary>
        /// Keeps the first two and last two digits, ignoring any other characters. Example: "+1 555
        /// 0100" becomes "15***00". With fewer than four digits, the result is stars matching the
        /// full input length.
        /// </summary>
        private static string MaskPhone(string value)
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

            return string.Format("{0}***{1}", digits.Substring(0, 2), digits.Substring(digits.Length - 2));
        }

        private static string SafeString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Line breaks are escaped so that each log entry stays on one line.
            return value.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Returns -2 without touching the current state when a download is already running.
        /// Otherwise it returns 0 at once, and the caller polls QueryDownloadState for progress.
        /// </summary>
        private static int StartBackgroundDownload(string udid, uint filter, out string message)
        {
            ICloudBackupDownloadStateData operationState;
            lock (DownloadStateLock)
            {
                if (_downloadState.IsRunning)
                {
                    message = "download already running";
                    return -2;
                }

                // A fresh state object is created for each run. Snapshots and callbacks of an
                // earlier finished run therefore never share an object with this one.
                operationState = new ICloudBackupDownloadStateData
                {
                    IsRunning = true,
                    IsCompleted = false,
                    ResultCode = 0,
                    Progress = 0,
                    Message = "download started",
                    StageInfo = string.Empty,
                    BackupRootPath = string.Empty,
                    Udid = udid
                };
                _downloadState = operationState;
            }

            _downloadTask = Task.Run(delegate
            {
                string backupRootPath = string.Empty;
                int result = -1;
                string resultMessage = string.Empty;

                try
                {
                    // The callback target is switched only after BackupLock is held. Callbacks
                    // then point at this run's state only while this run owns the library.
                    lock (BackupLock)
                    {
                        lock (DownloadStateLock)
                        {
                            _downloadCallbackState = operationState;
                        }
                        ResetLastStatus();
                        result = Backup.DownloadAccountBackup(udid, (libTSiCloudBackup.ICloudBackupDomainFilter)filter, ref backupRootPath);
                    }

                    resultMessage = BuildResponseMessage(result);
                }
                catch (Exception ex)
                {
                    result = -1;
                    resultMessage = ex.Message;
                    BackupWorkerLogger.Error("background download failed", ex);
                }

                lock (DownloadStateLock)
                {
                    operationState.IsRunning = false;
                    operationState.IsCompleted = true;
                    operationState.ResultCode = result;
                    // Progress is forced to 100 only on success. A failed run keeps the last
                    // progress reported.
                    operationState.Progress = result == 0 ? 100 : operationState.Progress;
                    operationState.Message = string.IsNullOrWhiteSpace(resultMessage)
                        ? string.Format("result={0}", result)
                        : resultMessage;
                    // The result's root path wins. Otherwise the path last reported through the
                    // progress detail is kept.
                    if (!string.IsNullOrWhiteSpace(backupRootPath))
                    {
                        operationState.BackupRootPath = backupRootPath;
                    }
                    else if (operationState.BackupRootPath == null)
                    {
                        operationState.BackupRootPath = string.Empty;
                    }
                    if (ReferenceEquals(_downloadCallbackState, operationState))
                    {
                        _downloadCallbackState = operationState;
                    }
                }
            });

            message = "started";
            return 0;
        }

        /// <summary>
        /// Same contract as StartBackgroundDownload: -2 if a query is already running, otherwise 0
        /// at once. The result is read through QueryGetAccountBackupInfoState.
        /// </summary>
        private static int StartBackgroundListQuery(out string message)
        {
            lock (ListStateLock)
            {
                if (_listState.IsRunning)
                {
                    message = "backup list query already running";
                    return -2;
                }

                _listState = new ICloudBackupListStateData
                {
                    IsRunning = true,
                    IsCompleted = false,
                    ResultCode = 0,
                    Progress = 0,
                    Message = "backup list query started",
                    StageInfo = string.Empty,
                    BackupInfos = new List<ICloudBackupAccountInfoData>()
                };
                _listProgressPhase = 0;
                _listLastRawProgress = 0;
            }

            _listTask = Task.Run(delegate
            {
                List<libTSiCloudBackup.ICloudBackupAccountInfo> backupInfos = null;
                int result = -1;
                string resultMessage = string.Empty;

                try
                {
                    lock (BackupLock)
                    {
                        ResetLastStatus();
                        result = Backup.GetAccountBackupInfo(ref backupInfos);
                    }

                    resultMessage = BuildResponseMessage(result);
                }
                catch (Exception ex)
                {
                    result = -1;
                    resultMessage = ex.Message;
                    BackupWorkerLogger.Error("background backup list query failed", ex);
                }

                // The native backup list is copied into pipe data objects here, under the lock.
                // Snapshots only ever see a complete list.
                lock (ListStateLock)
                {
                    _listState.IsRunning = false;
                    _listState.IsCompleted = true;
                    _listState.ResultCode = result;
                    _listState.Progress = result == 0 ? 100 : _listState.Progress;
                    _listState.Message = string.IsNullOrWhiteSpace(resultMessage) ? string.Format("result={0}", result) : resultMessage;
                    _listState.BackupInfos = backupInfos == null
                        ? new List<ICloudBackupAccountInfoData>()
                        : backupInfos.Select(info => new ICloudBackupAccountInfoData
                        {
                            DeviceName = info.DeviceName,
                            ModelName = info.ModelName,
                            IOSVersion = info.IOSVersion,
                            BackupTimestamp = info.BackupTimestamp,
                            BackupSize = info.BackupSize,
                            Udid = info.Udid
                        }).ToList();
                    _listProgressPhase = 0;
                    _listLastRawProgress = 0;
                }
            });

            message = "started";
            return 0;
        }

        /// <summary>
        /// Returns a copy, so serialization happens outside the lock, and later updates by
        /// callbacks do not change a reply being built.
        /// </summary>
        private static ICloudBackupDownloadStateData GetDownloadStateSnapshot()
        {
            lock (DownloadStateLock)
            {
                return new ICloudBackupDownloadStateData
                {
                    IsRunning = _downloadState.IsRunning,
                    IsCompleted = _downloadState.IsCompleted,
                    ResultCode = _downloadState.ResultCode,
                    Progress = _downloadState.Progress,
                    Message = _downloadState.Message,
                    StageInfo = _downloadState.StageInfo,
                    BackupRootPath = _downloadState.BackupRootPath,
                    Udid = _downloadState.Udid
                };
            }
        }

        private static ICloudBackupListStateData GetListStateSnapshot()
        {
            lock (ListStateLock)
            {
                return new ICloudBackupListStateData
                {
                    IsRunning = _listState.IsRunning,
                    IsCompleted = _listState.IsCompleted,
                    ResultCode = _listState.ResultCode,
                    Progress = _listState.Progress,
                    Message = _listState.Message,
                    StageInfo = _listState.StageInfo,
                    BackupInfos = _listState.BackupInfos == null
                        ? new List<ICloudBackupAccountInfoData>()
                        : new List<ICloudBackupAccountInfoData>(_listState.BackupInfos)
                };
            }
        }

        /// <summary>
        /// Only the state text changes here. IsRunning and IsCompleted are still set by the
        /// background task when the library call returns.
        /// </summary>
        private static void MarkStopRequested(bool stop)
        {
            if (!stop)
            {
                return;
            }

            lock (DownloadStateLock)
            {
                if (_downloadState.IsRunning)
                {
                    _downloadState.StageInfo = "stop requested";
                    _downloadState.Message = "stop requested";
                }
            }

            lock (ListStateLock)
            {
                if (_listState.IsRunning)
                {
                    _listState.StageInfo = "stop requested";
                    _listState.Message = "stop requested";
                }
            }
        }

        private static void ResetLastStatus()
        {
            _lastStatusInfo = string.Empty;
            _lastStatusError = 0;
        }

        /// <summary>
        /// Can be called from a library thread while a task holds BackupLock. State is changed only
        /// under the per-state locks, which never wait on BackupLock, so the callback never has to
        /// wait for the library call to return.
        /// </summary>
        private static void OnBackupStatus(libTSiCloudBackup.ICloudEventStatus status, libTSiCloudBackup.ICloudBackupOperation operation, string info, int error)
        {
            _lastStatusInfo = info ?? string.Empty;
            _lastStatusError = error;

            if (operation == libTSiCloudBackup.ICloudBackupOperation.DOWNLOAD_ACCOUNT_BACKUP)
            {
                lock (DownloadStateLock)
                {
                    // Falls back to _downloadState when no callback target is set. This covers the
                    // blocking DownloadAccountBackup command, which never assigns one.
                    ICloudBackupDownloadStateData operationState = _downloadCallbackState ?? _downloadState;
                    if (operationState == null)
                    {
                        return;
                    }

                    operationState.StageInfo = info ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(info))
                    {
                        operationState.Message = info;
                    }
                    // Only ERROR events write the code. Other events leave ResultCode as the task
                    // or the last error set it.
                    if (status == libTSiCloudBackup.ICloudEventStatus.ERROR)
                    {
                        operationState.ResultCode = error;
                    }
                }
            }
            else if (operation == libTSiCloudBackup.ICloudBackupOperation.GET_ACCOUNT_BACKUP_INFO)
            {
                lock (ListStateLock)
                {
                    _listState.StageInfo = info ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(info))
                    {
                        _listState.Message = info;
                    }
                    if (status == libTSiCloudBackup.ICloudEventStatus.ERROR)
                    {
                        _listState.ResultCode = error;
                    }
                }
            }

            BackupWorkerLogger.Info(string.Format(
                "status status={0} operation={1} error={2} info={3}",
                status,
                operation,
                error,
                info ?? string.Empty));
        }

        private static void OnBackupProgress(libTSiCloudBackup.ICloudBackupOperation operation, int progress, string detail)
        {
            if (operation == libTSiCloudBackup.ICloudBackupOperation.DOWNLOAD_ACCOUNT_BACKUP)
            {
                lock (DownloadStateLock)
                {
                    ICloudBackupDownloadStateData operationState = _downloadCallbackState ?? _downloadState;
                    if (operationState != null)
                    {
                        if (!string.IsNullOrWhiteSpace(detail))
                        {
                            operationState.BackupRootPath = detail;
                        }
                        // A negative progress value carries only detail text, such as the root
                        // path stored above. It must not move the percentage.
                        if (progress < 0)
                        {
                            BackupWorkerLogger.Info(string.Format(
                                "progress detail operation={0} detail={1}",
                                operation,
                                SafeString(detail)));
                            return;
                        }
                        int normalizedProgress = Math.Max(0, Math.Min(100, progress));
                        // A raw 100 is ignored until the state is already completed with code 0.
                        // Example: a library reporting 100 mid-run would otherwise show a finished
                        // bar while IsRunning is still true. On success, the task sets 100 itself.
                        if (normalizedProgress >= 100)
                        {
                            if (!operationState.IsCompleted || operationState.ResultCode != 0)
                            {
                                BackupWorkerLogger.Info(string.Format(
                                    "ignore premature completion progress operation={0} progress={1} stateCompleted={2} resultCode={3}",
                                    operation,
                                    progress,
                                    operationState.IsCompleted,
                                    operationState.ResultCode));
                                return;
                            }
                        }
                        operationState.Progress = normalizedProgress;
                    }
                }
            }
            else if (operation == libTSiCloudBackup.ICloudBackupOperation.GET_ACCOUNT_BACKUP_INFO)
            {
                lock (ListStateLock)
                {
                    // The library reports the list query as two 0..100 passes. The first pass maps
                    // to 0..50. A drop after reaching at least 90 switches to the second pass,
                    // which maps to 50..99. Example: raw 60 in pass one shows 30. After the drop,
                    // raw 40 shows 70, and raw 100 shows 99, because 100 is set only when the task
                    // succeeds.
                    int rawProgress = Math.Max(0, Math.Min(100, progress));
                    if (_listProgressPhase == 0 &&
                        rawProgress < _listLastRawProgress &&
                        _listLastRawProgress >= 90)
                    {
                        _listProgressPhase = 1;
                    }

                    int normalizedProgress;
                    if (_listProgressPhase == 0)
                    {
                        normalizedProgress = rawProgress >= 100 ? 50 : rawProgress / 2;
                    }
                    else
                    {
                        normalizedProgress = rawProgress >= 100 ? 99 : 50 + (rawProgress / 2);
                    }

                    _listLastRawProgress = rawProgress;
                    // Max keeps the reported progress from ever going backwards, even when raw
                    // values jitter or the phase guess is late.
                    _listState.Progress = Math.Max(_listState.Progress, normalizedProgress);
                }
            }

            BackupWorkerLogger.Info(string.Format(
                "progress operation={0} progress={1} detail={2}",
                operation,
                progress,
                SafeString(detail)));
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            Cleanup();
        }

        /// <summary>
        /// UnInit runs under BackupLock, so it waits for any running library call to finish. Errors
        /// are only logged, so the pipes are still disposed.
        /// </summary>
        private static void Cleanup()
        {
            lock (BackupLock)
            {
                try
                {
                    if (Backup != null)
                    {
                        Backup.UnInit();
                    }
                }
                catch (Exception ex)
                {
                    BackupWorkerLogger.Error("backup uninit failed", ex);
                }
            }

            try
            {
                if (_writePipeServer != null)
                {
                    _writePipeServer.Dispose();
                }
                if (_readPipeServer != null)
                {
                    _readPipeServer.Dispose();
                }
            }
            catch
            {
            }

            // The fields are nulled so that a second Cleanup call does not dispose the pipes
            // again, and so SendResponse returns early.
            _writePipeServer = null;
            _readPipeServer = null;
        }
    }
}
