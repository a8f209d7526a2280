/*
 * Provides a base for talking to a helper executable over two local named pipes. SendPipeMsg,
 * serialized by _synLock, makes sure the process named ProcessName is running from the entry
 * assembly's folder, starting it and placing it in a job object if needed. It then connects the
 * write and read pipes, sends the JSON request as Base64 text and deserializes the JSON reply.
 * Subclasses supply ProcessName, the pipe names and Arguments by overriding the virtual
 * properties, and may adjust start settings through ConfigureProcessStartInfo. Any failure calls
 * Dispose, which kills the process and drops the pipes and job, so the next SendPipeMsg starts
 * everything afresh.
 */
using ICloudRecovery.Module.Enum;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 管道Base类
    /// </summary>
    public abstract class NamedPipeBase : IDisposable
    {
        /// <summary>
        /// _synLock serializes whole send-and-receive exchanges.
        /// </summary>
        protected readonly object _synLock = new object();
        /// <summary>
        /// Guards only teardown, so Dispose can run from inside a send that already holds _synLock.
        /// </summary>
        protected readonly object _disposeLock = new object();

        /// <summary>
        /// 进程
        /// </summary>
        protected ICR_ProcessEx _process;
        /// <summary>
        /// 同步对象
        /// </summary>
        protected ICR_JobHelper _jobHelper;
        /// <summary>
        /// 写管道
        /// </summary>
        protected NamedPipeClientStream _writePipe;
        /// <summary>
        /// 读管道
        /// </summary>
        protected NamedPipeClientStream _readPipe;

        /// <summary>
        /// 进程名
        /// 子类重写
        /// </summary>
        public virtual string ProcessName { get; private set; }
        /// <summary>
        /// 写管道名
        /// 子类重写
        /// </summary>
        public virtual string WritePipeName { get; private set; }
        /// <summary>
        /// 读管道名
        /// 子类重写
        /// </summary>
        public virtual string ReadPipeName { get; private set; }
        /// <summary>
        /// 进程参数
        /// 子类重写
        /// </summary>
        public virtual string Arguments { get; private set; }
        /// <summary>
        /// 接收管道消息的缓冲区大小
        /// </summary>
        public virtual uint ReveiveBufferSize { get { return 1024; } }

        /// <summary>
        /// 应用所在的目录
        /// </summary>
        protected virtual string ProcessDirectory { get { return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); } }
        /// <summary>
        /// 进程路径
        /// </summary>
        public string ExePath { get { return Path.Combine(ProcessDirectory, ProcessName + ".exe"); } }

        /// <summary>
        /// 设置管道超时时间
        /// </summary>
        private Int32 _timeOut = 20 * 1000;
        /// <summary>
        /// 超时时间
        /// </summary>
        public int TimeOut { get { return this._timeOut; } set { this._timeOut = value; } }
        /// <summary>
        /// 退出代码
        /// </summary>
        public long? ExitCode { get; protected set; }

        /// <summary>
        /// 初始化管道
        /// </summary>
        /// <returns></returns>
        protected virtual bool InitPipe()
        {
            // Existing pipes are reused while both are still connected.
            if (null != _writePipe && _writePipe.IsConnected && null != _readPipe && _readPipe.IsConnected)
            {
                return true;
            }
            // Both pipes are opened InOut on the local machine ("."), with names taken from the
            // subclass overrides.
            _writePipe = new NamedPipeClientStream(".", WritePipeName, PipeDirection.InOut);
            _readPipe = new NamedPipeClientStream(".", ReadPipeName, PipeDirection.InOut);
            // The read pipe is connected only if the write pipe connected; each connect may wait
            // up to TimeOut milliseconds, 20000 by default.
            return ConnectPipe(_writePipe, TimeOut) && ConnectPipe(_readPipe, TimeOut);
        }

        /// <summary>
        /// 向服务发通知
        /// </summary>
        /// <param name="json">json字符串</param>
        /// <returns>返回服务端反馈信息</returns>
        [System.Security.SecurityCritical]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected T SendPipeMsg<T>(string json) where T : class
        {
            // Holds the lock for the whole round trip so that replies cannot be mixed between
            // callers.
            lock (_synLock)
            {
                //通知服务
                if (!CheckProcess())
                {
                    // Returns null without touching the pipes when the process is not running and
                    // could not be started.
                    return null;
                }
                try
                {
                    if (!InitPipe())
                    {
                        // A failed connect tears down the process as well, so the next call
                        // restarts it.
                        Dispose();
                        return null;
                    }
                    if (null == _writePipe || null == _readPipe)
                    {
                        return null;
                    }
                    //base64编码json字符串发送
                    byte[] messageBytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
                    // The request is UTF-8 JSON wrapped in Base64 and sent as UTF-8 again, so "{}"
                    // goes out as the four bytes of "e30=".
                    _writePipe.Write(messageBytes, 0, messageBytes.Length);
                    _writePipe.Flush();
                    // Blocks until the server has read every written byte, before the reply is
                    // read.
                    _writePipe.WaitForPipeDrain();
                    //读反馈信息
                    messageBytes = new byte[ReveiveBufferSize];
                    // Reads in chunks of ReveiveBufferSize bytes (1024 by default) until the whole
                    // message is in when the pipe is message-type; a byte-type pipe gets one Read.
                    var received = new MemoryStream();
                    bool messageMode;
                    try
                    {
                        // If switching to message mode throws IOException, the reply is read with
                        // one Read of at most ReveiveBufferSize bytes.
                        _readPipe.ReadMode = PipeTransmissionMode.Message;
                        messageMode = true;
                    }
                    catch (IOException)
                    {
                        messageMode = false;
                    }
                    int length;
                    do
                    {
                        length = _readPipe.Read(messageBytes, 0, messageBytes.Length);
                        received.Write(messageBytes, 0, length);
                    } while (messageMode && length > 0 && !_readPipe.IsMessageComplete);
                    // The reply is decoded as plain UTF-8 JSON, not as Base64 like the request.
                    var resp = Encoding.UTF8.GetString(received.ToArray());
                    return resp == null ? null : SerializableHelper.JsonDerialize<T>(resp);
                }
                catch (Exception ex)
                {
                    // Any exception is logged, the process and pipes are torn down, and the caller
                    // gets null.
                    ICR_LogHelper.WriteLog("named pipe", ex);
                    Dispose();
                }
                return null;
            }
        }

        /// <summary>
        /// Performs a single exchange without the lock, the process check or a reconnect: it works
        /// only on pipes that are already connected and returns null otherwise. The reply is one
        /// Read of at most ReveiveBufferSize bytes, parsed as a PipeMsg&lt;T&gt; envelope.
        /// </summary>
        protected PipeMsg<T> SendMsg<T>(string json)
        {
                if (null != _writePipe && _writePipe.IsConnected && null != _readPipe && _readPipe.IsConnected)
                {
                    //base64编码json字符串发送
                    byte[] messageBytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
                    _writePipe.Write(messageBytes, 0, messageBytes.Length);
                    _writePipe.Flush();
                    _writePipe.WaitForPipeDrain();
                    //读反馈信息
                    messageBytes = new byte[ReveiveBufferSize];
                    int length = _readPipe.Read(messageBytes, 0, messageBytes.Length);
                    var resp = Encoding.UTF8.GetString(messageBytes, 0, length);
                    return resp == null ? null : SerializableHelper.JsonDerialize<PipeMsg<T>>(resp);
                }
                return null;
        }
        /// <summary>
        /// 检测服务进程是否仍在运行
        /// </summary>
        /// <returns>进程是否在运行</returns>
        protected bool CheckExistProcess()
        {
            // Returns false before the first start and after Dispose, since both leave _process
            // null.
            return _process != null && !_process.IsExited();
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        [System.Security.SecurityCritical]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual bool StartProcess()
        {
            try
            {
                // Fails early, with a log line, when ProcessName.exe is not in ProcessDirectory.
                if (!File.Exists(ExePath))
                {
                    ICR_LogHelper.WriteLog(ProcessName + ".exe not exists");
                    return false;
                }
                // Clears any earlier exit code so that it reflects only this run.
                ExitCode = null;
                _process = new ICR_ProcessEx();
                //进程启动工作目录
                string workingDirectory = ProcessDirectory;
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = ExePath,
                    WorkingDirectory = workingDirectory,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = this.Arguments,
                };
                // Runs after the defaults are set, so an override can change any of them.
                ConfigureProcessStartInfo(startInfo);
                bool res = _process.Start(startInfo, ProcessCreationFlags.NORMAL_PRIORITY_CLASS);
                if (res)
                {
                    // The process is put in a fresh job object after the previous job is disposed;
                    // true is still returned when no handle was available for the job.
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
                ICR_LogHelper.WriteLog("StartProcess", ex);
            }
            return false;
        }
        /// <summary>
        /// 设置ProcessStartInfo配置
        /// </summary>
        /// <param name="startInfo"></param>
        protected virtual void ConfigureProcessStartInfo(ProcessStartInfo startInfo)
        {
        }

        /// <summary>
        /// 检测服务是否启动，未启动则启动
        /// </summary>
        /// <returns>服务是否启动</returns>
        protected bool CheckProcess()
        {
            try
            {
                // A live process is reused as is.
                if (CheckExistProcess())
                {
                    return true;
                }
                //启动
                Dispose();
                // Dispose has already run at this point, so stale pipes and the job of a dead
                // process are dropped before the new start.
                if (!StartProcess())
                {
                    Dispose();
                    ICR_LogHelper.WriteLog(ProcessName + ".exe start failed...");
                    return false;
                }
                // Checks again that the started process has not already exited.
                if (!CheckExistProcess())
                {
                    Dispose();
                    ICR_LogHelper.WriteLog(ProcessName + ".exe check exist failed...");
                    return false;
                }
                ICR_LogHelper.WriteLog(ProcessName + ".exe start successed ...");
                return true;
            }
            catch (Exception)
            {
            }
            // Any exception counts as not started.
            return false;
        }
        /// <summary>
        /// 连接管道
        /// </summary>
        /// <returns>管道是否连接</returns>
        protected bool ConnectPipe(NamedPipeClientStream client, int timeOut)
        {
            var res = false;
            try
            {
                // Tries in 5000 ms steps while time remains and the process lives; TimeOut 20000
                // gives at most four Connect calls, and 12000 gives three, at 12000, 7000 and
                // 2000.
                while (timeOut > 0 && CheckExistProcess() && client != null)
                {
                    try
                    {
                        if (client.IsConnected)
                        {
                            res = true;
                            break;
                        }
                        // A failed Connect is swallowed and counts as one spent step.
                        client.Connect(5000);
                    }
                    catch (Exception)
                    {
                    }
                    timeOut -= 5000;
                }
                // Catches a connect that succeeded on the last step, after the loop condition ran
                // out.
                res = res || (client != null && client.IsConnected);
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// 释放
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public virtual void Dispose()
        {
            lock (_disposeLock)
            {
                // Teardown steps sit in separate try blocks so that a failure in one does not stop
                // the others.
                try
                {
                    if (_process != null)
                    {
                        _process.Kill();
                        _process.Dispose();
                        // The exit code is read after Kill; if any step in this block throws,
                        // ExitCode becomes -1.
                        ExitCode = _process.ExitCode;
                        _process = null;
                    }
                }
                catch
                {
                    ExitCode = -1;
                }
                try
                {
                    _writePipe?.Dispose();
                    _readPipe?.Dispose();
                }
                catch (Exception)
                {
                }
                try
                {
                    // Nulling the fields makes InitPipe create new pipes and CheckExistProcess
                    // report false on the next send.
                    _writePipe = null;
                    _readPipe = null;
                    _process = null;
                    if (_jobHelper != null)
                    {
                        _jobHelper.Dispose();
                        _jobHelper = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
