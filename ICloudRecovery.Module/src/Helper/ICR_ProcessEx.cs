/*
 * Wraps the Win32 process API to launch one child process at a time and track it until it ends.
 * Start builds a quoted command line, creation flags and an optional Unicode environment block,
 * then stores the returned process information. IsExited, Kill and WaitForExit read the exit code
 * from that stored handle. All of them share a single lock and a pair of interlocked fields, so
 * callers on other threads can read ExitCode and HasExited without taking the lock. Kill and
 * Dispose release the stored information and set it to null; after that, Handle returns null and
 * IsExited reports true.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_ProcessEx : IDisposable
    {
        /// <summary>
        /// Guards every read and replacement of _inforrmation, so Start, IsExited, Kill and Dispose
        /// never see a half-replaced record.
        /// </summary>
        private readonly object _processLock = new object();
        private PROCESS_INFORMATION _inforrmation;
        /// <summary>
        /// Kept as long values so that Interlocked.Read and Interlocked.Exchange can be used; the
        /// properties stay readable without the lock.
        /// </summary>
        private long _exitCode = 0;
        /// <summary>
        /// Holds 1 once an exit is observed and 0 otherwise; HasExited converts it to and from
        /// bool.
        /// </summary>
        private long _hasExited = 0;

        public long ExitCode
        {
            get
            {
                return Interlocked.Read(ref this._exitCode);
            }
            private set
            {
                Interlocked.Exchange(ref this._exitCode, value);
            }
        }

        public bool HasExited
        {
            get
            {
                return Interlocked.Read(ref this._hasExited) == 1L;
            }
            private set
            {
                Interlocked.Exchange(ref this._hasExited, value ? 1L : 0L);
            }
        }

        public IntPtr? Handle
        {
            get
            {
                // The field is copied once, so the null check and the handle read both refer to
                // the same object even if Kill or Dispose runs at the same moment. The result is
                // null before Start and after Kill or Dispose.
                PROCESS_INFORMATION inforrmation = this._inforrmation;
                return inforrmation == null ? new IntPtr?() : new IntPtr?(inforrmation.hProcess);
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public bool Start(ProcessStartInfo startInfo, ProcessCreationFlags createFlags = ProcessCreationFlags.NORMAL_PRIORITY_CLASS)
        {
            lock (this._processLock)
            {
                STARTUPINFO lpStartupInfo = null;
                IntPtr environmentBlock = IntPtr.Zero;
                // Reset first so that a reused instance no longer reports the exit of its previous
                // process.
                this.HasExited = false;
                try
                {
                    PROCESS_INFORMATION inforrmation = this._inforrmation;
                    if (inforrmation != null)
                        inforrmation.Dispose();
                    this._inforrmation = new PROCESS_INFORMATION();
                    lpStartupInfo = new STARTUPINFO();
                    StringBuilder lpCommandLine = new StringBuilder();
                    // The executable path is quoted so a path that contains spaces stays one
                    // token. For example, FileName "C:\a b\x.exe" with Arguments "-v" gives
                    // "\"C:\a b\x.exe\" -v".
                    lpCommandLine.Append("\"" + startInfo.FileName.Trim() + "\"");
                    if (!string.IsNullOrWhiteSpace(startInfo.Arguments))
                    {
                        lpCommandLine.Append(" ");
                        lpCommandLine.Append(startInfo.Arguments);
                    }
                    // CREATE_DEFAULT_ERROR_MODE is always added to the caller's flags, and
                    // CREATE_NO_WINDOW is added only when CreateNoWindow is set.
                    ProcessCreationFlags processCreationFlags = createFlags | ProcessCreationFlags.CREATE_DEFAULT_ERROR_MODE;
                    if (startInfo.CreateNoWindow)
                        processCreationFlags |= ProcessCreationFlags.CREATE_NO_WINDOW;
                    if (string.IsNullOrWhiteSpace(startInfo.WorkingDirectory))
                        startInfo.WorkingDirectory = Environment.CurrentDirectory;
                    environmentBlock = ICR_ProcessEx.BuildEnvironmentBlock(startInfo);
                    if (environmentBlock != IntPtr.Zero)
                        processCreationFlags |= ProcessCreationFlags.CREATE_UNICODE_ENVIRONMENT;
                    int errorCode;
                    bool started = ICR_Win32Helper.CreateProcessW(null, lpCommandLine, null, null, false, processCreationFlags, environmentBlock, startInfo.WorkingDirectory, lpStartupInfo, this._inforrmation);
                    if (!started)
                    {
                        errorCode = Marshal.GetLastWin32Error();
                        // Start does not throw on failure; it logs the Win32 error code and
                        // returns false.
                        ICR_LogHelper.WriteLog(string.Format("Start Process failed, file={0}, workdir={1}, error={2}", startInfo.FileName, startInfo.WorkingDirectory, errorCode));
                    }
                    return started;
                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("Start Process", ex);
                }
                finally
                {
                    // The environment block is needed only during the CreateProcessW call, so it
                    // is freed here whether the launch succeeded, failed or threw.
                    if (environmentBlock != IntPtr.Zero)
                        Marshal.FreeHGlobal(environmentBlock);
                    STARTUPINFO startupinfo = lpStartupInfo;
                    if (startupinfo != null)
                        startupinfo.Dispose();
                }
                return false;
            }
        }

        private static IntPtr BuildEnvironmentBlock(ProcessStartInfo startInfo)
        {
            // Returns Zero when there are no variables, so the child inherits the parent's
            // environment.
            if (startInfo?.EnvironmentVariables == null || startInfo.EnvironmentVariables.Count == 0)
                return IntPtr.Zero;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string enviroVar in startInfo.EnvironmentVariables.Keys)
            {
                string environmentVariable = startInfo.EnvironmentVariables[enviroVar] ?? string.Empty;
                stringBuilder.Append(enviroVar);
                stringBuilder.Append('=');
                stringBuilder.Append(environmentVariable);
                // Each entry ends in a NUL, and one more NUL ends the whole block. For example,
                // {A=1, B=2} becomes "A=1\0B=2\0\0".
                stringBuilder.Append(char.MinValue);
            }
            if (stringBuilder.Length == 0)
                return IntPtr.Zero;
            stringBuilder.Append(char.MinValue);
            return Marshal.StringToHGlobalUni(stringBuilder.ToString());
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public bool IsExited()
        {
            lock (this._processLock)
            {
                try
                {
                    // A process that was never started, was released, or was already seen to exit
                    // counts as exited.
                    if (this._inforrmation == null || this.HasExited || this._inforrmation.hProcess == IntPtr.Zero)
                        return true;
                    int lpExitCode;
                    // GetExitCodeProcess reports 259 (STILL_ACTIVE) while the process runs, so
                    // only another code records an exit. A failed query or an exception falls
                    // through to false.
                    if (ICR_Win32Helper.GetExitCodeProcess(this._inforrmation.hProcess, out lpExitCode) && lpExitCode != 259)
                    {
                        this.ExitCode = lpExitCode;
                        this.HasExited = true;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                }
                return false;
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public void Kill()
        {
            lock (this._processLock)
            {
                try
                {
                    // Every return below still passes through the finally block, which releases
                    // the stored process information.
                    if (this._inforrmation == null || this.HasExited || this._inforrmation.hProcess == IntPtr.Zero)
                        return;
                    int lpExitCode;
                    if (ICR_Win32Helper.GetExitCodeProcess(this._inforrmation.hProcess, out lpExitCode) && lpExitCode != 259)
                    {
                        this.ExitCode = lpExitCode;
                        this.HasExited = true;
                        return;
                    }
                    ICR_Win32Helper.TerminateProcess(this._inforrmation.hProcess, -1);
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (this._inforrmation != null)
                    {
                        this._inforrmation.Dispose();
                        this._inforrmation = null;
                    }
                }
                // This is reached after TerminateProcess or after a swallowed exception, and
                // records -1 as the exit code.
                this.ExitCode = -1L;
                this.HasExited = true;
            }
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public bool WaitForExit(uint milliseconds)
        {
            try
            {
                lock (this._processLock)
                {
                    // Returns false, not true, when the process is unknown or already seen to
                    // exit.
                    if (this._inforrmation == null || this.HasExited)
                        return false;
                }
                // The wait runs outside the lock so that Kill or IsExited can run on another
                // thread while this one is blocked.
                uint singleObject = ICR_Win32Helper.WaitForSingleObject(this._inforrmation.hProcess, milliseconds);
                lock (this._processLock)
                {
                    // A result of 0 (WAIT_OBJECT_0) means the process ended. A timeout or failure
                    // returns false and leaves HasExited unchanged.
                    if (singleObject == 0U && this._inforrmation != null)
                    {
                        int lpExitCode;
                        ICR_Win32Helper.GetExitCodeProcess(this._inforrmation.hProcess, out lpExitCode);
                        this.ExitCode = lpExitCode;
                        this.HasExited = true;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public void WaitForExit()
        {
            // uint.MaxValue is INFINITE, so this call blocks until the process ends.
            this.WaitForExit(uint.MaxValue);
        }

        public void Dispose()
        {
            lock (this._processLock)
            {
                // Calling Dispose more than once is harmless; later calls find null and return.
                if (this._inforrmation == null)
                    return;
                this._inforrmation.Dispose();
                this._inforrmation = null;
            }
        }
    }
}
