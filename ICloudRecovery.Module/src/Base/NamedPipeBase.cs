/*
 * Runs a helper executable and talks to it over two local named pipes, one carrying requests and
 * one carrying replies. Either SendMsg overload with an out parameter takes _synLock and makes
 * sure the process is running through CheckProcess and StartProcess. It then connects both pipes
 * in InitPipe, writes the request and reads one JSON reply. Any failure along that path calls
 * Dispose, which kills the process, disposes the pipes and nulls them, so the next call starts
 * from scratch. _disposeLock guards process start and teardown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Properties;
using log4net;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;

namespace ICloudRecovery.Module.Base
{
    public abstract class NamedPipeBase : IDisposable
    {
        /// <summary>
        /// The setters are private, so a subclass supplies these values by overriding the getters.
        /// ProcessName also names the executable and the processes found or killed by name.
        /// </summary>
        public virtual string ProcessName { get; private set; }
        public virtual string WritePipeName { get; private set; }
        public virtual string ReadPipeName { get; private set; }

        public virtual string Arguments { get; private set; }

        /// <summary>
        /// Size of the single Read in SendMsg. A reply is parsed from whatever that one call
        /// returns, at most this many bytes.
        /// </summary>
        public virtual uint ReveiveBufferSize { get { return 1024; } }

        /// <summary>
        /// Builds the path of the executable beside the entry assembly: ProcessName Helper gives
        /// Helper.exe in that assembly's directory.
        /// </summary>
        public string ExePath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), this.ProcessName + ".exe");
            }
        }

        /// <summary>
        /// Milliseconds that ConnectPipe may spend on each pipe, used in 5000 ms slices. The
        /// default 20000 allows up to four Connect attempts.
        /// </summary>
        private int _timeOut = 20000;

        public int TimeOut
        {
            get { return _timeOut; }
            set
            {
                _timeOut = value;
            }
        }



        /// <summary>
        /// Set by Dispose from the killed process, or to -1 if that throws. StartProcess resets it
        /// to null.
        /// </summary>
        public long? ExitCode { get; protected set; }


        /// <summary>
        /// Serializes whole request and reply exchanges, so one caller's reply is not read by
        /// another caller.
        /// </summary>
        protected readonly object _synLock = new object();

        protected ICR_ProcessEx _process;
        protected NamedPipeClientStream _writePipe;
        protected NamedPipeClientStream _readPipe;
        /// <summary>
        /// Held by both StartProcess and Dispose, so starting and tearing down the process never
        /// overlap.
        /// </summary>
        protected readonly object _disposeLock = new object();

        protected virtual bool InitPipe()
        {
            // The existing pair is reused only when both pipes are connected. Otherwise both are
            // replaced, even if one was still connected.
            if (this._writePipe != null && this._writePipe.IsConnected && this._readPipe != null && this._readPipe.IsConnected)
                return true;


            this._writePipe = new NamedPipeClientStream(".", this.WritePipeName, PipeDirection.InOut);
            this._readPipe = new NamedPipeClientStream(".", this.ReadPipeName, PipeDirection.InOut);
            // The write pipe connects first. Because && short-circuits, the read pipe is not tried
            // when the write pipe fails, and each pipe may take up to TimeOut.
            return this.ConnectPipe(this._writePipe, this.TimeOut) && this.ConnectPipe(this._readPipe, this.TimeOut);
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        protected void SendMsg(string json, out PipeReturnResult result)
        {
            // result stays null when the process cannot be started, the pipes do not connect or
            // the exchange throws.
            result = null;
            lock (this._synLock)
            {
                if (!this.CheckProcess())
                    return;
                try
                {
                    if (!this.InitPipe())
                    {
                        // Everything is torn down so that the next call restarts the process and
                        // reconnects.
                        this.Dispose();
                        return;
                    }

                    result = this.SendMsg(json);
                }
                catch (Exception ex)
                {
                    // After teardown the exception is swallowed, and the caller sees only a null
                    // result.
                    this.Dispose();
                }
            }
        }

        protected PipeReturnResult SendMsg(string json)
        {
            // Request framing: the JSON is encoded as UTF-8, Base64-encoded, then sent as UTF-8
            // text. For example, "{}" is bytes 7B 7D, which becomes "e30=", so 4 bytes go on the
            // pipe.
            var buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            this._writePipe.Write(buffer, 0, buffer.Length);
            this._writePipe.Flush();
            // Blocks until the helper has read every byte, so the reply read below comes after the
            // whole request.
            this._writePipe.WaitForPipeDrain();

            buffer = new byte[this.ReveiveBufferSize];
            var count = this._readPipe.Read(buffer, 0, buffer.Length);
            // The reply is read as plain UTF-8 JSON, not Base64.
            return JsonConvert.DeserializeObject<PipeReturnResult>(Encoding.UTF8.GetString(buffer, 0, count));
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        protected void SendMsg<T>(string json, out PipeReturnResult<T> result)
        {
            result = null;
            lock (this._synLock)
            {
                if (!this.CheckProcess())
                    return;
                try
                {
                    if (!this.InitPipe())
                    {
                        this.Dispose();
                        return;
                    }
                    result = this.SendMsg<T>(json);
                }
                catch (Exception ex)
                {
                    this.Dispose();
                }
            }
        }

        protected PipeReturnResult<T> SendMsg<T>(string json)
        {
            // Returns null rather than throwing if the pipes have been torn down.
            if (this._writePipe == null || this._readPipe == null)
                return null;
            var buffer = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            this._writePipe.Write(buffer, 0, buffer.Length);
            this._writePipe.Flush();
            this._writePipe.WaitForPipeDrain();

            buffer = new byte[this.ReveiveBufferSize];
            var count = this._readPipe.Read(buffer, 0, buffer.Length);
            return JsonConvert.DeserializeObject<PipeReturnResult<T>>(Encoding.UTF8.GetString(buffer, 0, count));
        }

        protected bool CheckExistProcess()
        {
            try
            {
                // Returns true only while this instance's own process is alive. Once that holds,
                // any running process with the same name counts.
                if (this._process == null || this._process.HasExited) return false;
                var ps = Process.GetProcessesByName(this.ProcessName);
                if (ps != null && ps.Length > 0)
                    return ps.Any(p => p.HasExited == false);
            }
            catch { }
            return false;
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        protected virtual bool StartProcess()
        {
            lock (this._disposeLock)
            {
                try
                {
                    // A missing executable fails without touching the current process.
                    if (!File.Exists(this.ExePath))
                        return false;
                    this.ExitCode = null;
                    try
                    {
                        if (this._process != null)
                        {
                            // Any earlier process is killed and disposed before a new one is
                            // created, and errors from that are ignored.
                            this._process.Kill();
                            this._process.Dispose();
                        }
                    }
                    catch { }
                    this._process = new ICR_ProcessEx();
                    // Starts with no window and normal priority, in the executable's own
                    // directory, passing Arguments. The bool returned by Start is the result.
                    return this._process.Start(new ProcessStartInfo()
                    {
                        FileName = this.ExePath,
                        WorkingDirectory = Path.GetDirectoryName(this.ExePath),
                        CreateNoWindow = true,
                        Arguments = this.Arguments,
                    }, ProcessCreationFlags.NORMAL_PRIORITY_CLASS);
                }
                catch (Exception ex)
                {
                }
            }
            return false;
        }

        protected bool CheckProcess()
        {
            try
            {
                // Fast path when the process is already running.
                if (this.CheckExistProcess())
                    return true;
                else
                {
                    if (!this.StartProcess())
                    {
                        this.Dispose();
                        return false;
                    }
                    // Checked again because Start can succeed while the process exits at once.
                    if (!this.CheckExistProcess())
                    {
                        this.Dispose();
                        return false;
                    }
                    return true;
                }
            }
            catch { }
            return false;
        }

        protected bool ConnectPipe(NamedPipeClientStream client, int timeOut)
        {
            Exception error = null;
            bool ret = false;

            try
            {
                // Each pass spends 5000 ms of the budget, and the loop also stops as soon as the
                // process is gone. With 20000 it makes at most four Connect calls.
                while (timeOut > 0 && this.CheckExistProcess() && client != null)
                {
                    try
                    {
                        if (client.IsConnected)
                        {
                            ret = true;
                            break;
                        }
                        else
                            client.Connect(5000);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    timeOut -= 5000;
                }
                // Catches a connection that succeeded on the last pass, where the budget reached 0
                // before the IsConnected check at the top of the loop could break out.
                ret = ret || (client != null && client.IsConnected);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            return ret;
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public virtual void Dispose()
        {
            lock (this._disposeLock)
            {
                try
                {
                    if (this._process != null)
                    {
                        // If Kill or any step after it throws, the catch below sets ExitCode to -1
                        // instead.
                        this._process.Kill();
                        this._process.Dispose();
                        this.ExitCode = this._process.ExitCode;
                        this._process = null;
                    }
                }
                catch
                {
                    this.ExitCode = -1;
                }
                try
                {
                    if (this.ExitCode != null)
                        this.IsProcessCrash(this.ExitCode.Value);
                }
                catch { }

                try
                {
                    this._writePipe?.Dispose();
                    this._readPipe?.Dispose();
                }
                catch { }
                // Every process named ProcessName is then killed, not only the one this instance
                // started.
                KillProcess(this.ProcessName);
                // Nulling the fields makes InitPipe and CheckExistProcess rebuild everything on
                // the next SendMsg.
                this._writePipe = null;
                this._readPipe = null;
                this._process = null;
            }
        }

        public bool IsProcessCrash(long exitCode)
        {
            // Exit codes 0, 1, 0x103, -1 and -1073741510 count as normal. Any other code, such as
            // 2 or 5, returns true.
            return exitCode != 0L &&
                exitCode != 1L &&
                exitCode != 0x00000103L &&
                exitCode != -1L &&
                exitCode != -1073741510L;
        }

        /// <summary>
        /// 根据进程名称结束进程
        /// </summary>
        /// <param name="processName">进程名称</param>
        public static void KillProcess(string processName)
        {
            try
            {
                var ps = Process.GetProcessesByName(processName);
                if (ps != null && ps.Length > 0)
                {
                    // Each process is killed in its own try, so one failure does not stop the
                    // rest.
                    foreach (var item in ps)
                    {
                        try
                        {
                            if (!item.HasExited)
                                item.Kill();
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
