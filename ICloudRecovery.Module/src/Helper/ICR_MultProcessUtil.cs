using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace ICloudRecovery.Module.Helper
{
    internal static class ICR_MultProcessUtil
    {
        // used to show window
        private const int WS_SHOWNORMAL = 1;

        // windows api used
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);


        // find out if there's one running instance now
        public static Process RunningInstance()
        {
            // Returns the first other process with this executable's process name, or null when
            // this is the only one.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != current.Id)
                    return process;
            }
            return null;
        }
        // force kill with name
        public static void KillProcess(string name)
        {

            try
            {
                // Kills every match. An exception from one Kill ends the loop, so later matches
                // stay running.
                Process[] processes = Process.GetProcessesByName(name);

                foreach (Process process in processes)
                {
                    process.Kill();
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 根据进程名查找进程是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool FindProcessByName(string name)
        {
            // Stays null if the lookup throws, which reports false.
            Process[] processes = null;
            try
            {
                processes = Process.GetProcessesByName(name);
            }
            catch (Exception)
            {

            }
            return processes != null && processes.Length>0?true:false;

        }

        // handle the running instance
        public static bool HandleRunningInstance(Process instance)
        {
            // show the window and bring it to front
            ShowWindowAsync(instance.MainWindowHandle, WS_SHOWNORMAL);
            // brint it to front
            return SetForegroundWindow(instance.MainWindowHandle);
        }

        //flush memory
        public static void FlushMemory()
        {
            // Collecting and running finalizers first frees what can be freed before trimming.
            // Passing -1, -1 asks Windows to remove as many pages as possible from the working
            // set.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }

}
