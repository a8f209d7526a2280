/*
 * Wraps a Windows job object so that a started child process is ended when the job goes away.
 * CreateJob makes the job and sets the kill-on-close limit. AddProcess assigns a process handle to
 * that job. Dispose terminates every process in the job and closes the handle. CreateJob must run
 * first, because AddProcess returns false while the stored handle is zero.
 */
using ICloudRecovery.Module.Model;
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Runtime.InteropServices;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_JobHelper:IDisposable
    {
        /// <summary>
        /// Holds the job object handle, not a process handle; zero means no job exists.
        /// </summary>
        private IntPtr _hProcess = IntPtr.Zero;

        /// <summary>
        /// Creates an unnamed job and sets JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE through the extended
        /// limit structure, so closing the last job handle ends all assigned processes. Returns the
        /// result of SetInformationJobObject. Any exception gives false, including a
        /// corrupted-state one, which the HandleProcessCorruptedStateExceptions attribute lets the
        /// catch block see.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public bool CreateJob()
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                IntPtr jobHandle = ICR_Win32Helper.CreateJobObject(null, null);
                if (jobHandle == IntPtr.Zero)
                {
                    return false;
                }

                JobObjectExtendedLimitInfomation info = new JobObjectExtendedLimitInfomation
                {
                    BasicLimitInformation = new JobObjectBasicLimitInfomation
                    {
                        LimitFlags = JobLimitFlags.JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE
                    }
                };
                // SetInformationJobObject takes a pointer and a byte length, so the structure is
                // marshalled into unmanaged memory; the finally block frees it on every path.
                int length = Marshal.SizeOf(typeof(JobObjectExtendedLimitInfomation));
                ptr = Marshal.AllocHGlobal(length);
                Marshal.StructureToPtr(info, ptr, true);
                var ret = ICR_Win32Helper.SetInformationJobObject(jobHandle, JobObjectInfoClass.JobObjectExtendedLimitInformation, ptr, (uint)length);

                // The handle is stored even when setting the limit failed, so AddProcess and
                // Dispose still work with it.
                _hProcess = jobHandle;
                return ret;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                    ptr = IntPtr.Zero;
                }
            }
            return false;
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public bool AddProcess(IntPtr processHandle)
        {
            try
            {
                if (_hProcess == IntPtr.Zero || processHandle == IntPtr.Zero)
                {
                    return false;
                }
                return ICR_Win32Helper.AssignProcessToJobObject(_hProcess, processHandle);
            }
            catch (Exception)
            {
            }
            return false;
        }

        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            try
            {
                if (_hProcess != IntPtr.Zero)
                {
                    // Terminating before closing ends the assigned processes with exit code 0 even
                    // if another handle keeps the job open.
                    ICR_Win32Helper.TerminateJobObject(_hProcess, 0);
                    ICR_Win32Helper.CloseHandle(_hProcess);
                    _hProcess = IntPtr.Zero;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
