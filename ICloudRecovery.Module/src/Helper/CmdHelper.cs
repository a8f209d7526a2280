/*
 * Static helpers used across the module for deleting files and folders, running shell commands,
 * resolving special folders, hashing strings to MD5 hex and sizing parallel loops. The delete
 * helpers and GetSpecialFolder swallow every exception, so callers get no signal of failure beyond
 * the returned value or the file still being there. GetProcessorCount caches its result in a
 * static field, and GetParallelOptions reads it on every call.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.Helper
{
	internal static class CmdHelper
	{
		public static void DelFile(string filePath)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(filePath))
				{
					return;
				}
				if (File.Exists(filePath))
				{
					// Clearing attributes first removes read-only flags that would otherwise make
					// File.Delete throw; any error is silently ignored.
					File.SetAttributes(filePath, FileAttributes.Normal);
					File.Delete(filePath);
				}
			}
			catch (Exception)
			{
			}
		}

        public static void DelFileEx(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;
                }
                if (File.Exists(filePath))
                {
                    // Unlike DelFile, attributes are left as they are, so a read-only file is not
                    // removed and the resulting exception is swallowed.
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void DelDir(string fullPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fullPath))
                {
                    return;
                }
                if (Directory.Exists(fullPath))
                {
                    // Every nested file and folder is reset to Normal first so the recursive
                    // delete is not stopped by a read-only entry. A failure partway leaves the
                    // tree partly deleted, with no error reported.
                    foreach (string entry in Directory.GetFileSystemEntries(fullPath, "*", SearchOption.AllDirectories))
                    {
                        File.SetAttributes(entry, FileAttributes.Normal);
                    }
                    Directory.Delete(fullPath, true);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void RunWithoutOut(string cmd, out string strError)
        {
            strError = string.Empty;
            using (Process cmp = new Process())
            {
                cmp.StartInfo.FileName = "cmd.exe";
                // The command runs through cmd.exe /C, so shell syntax such as redirection and &&
                // is interpreted, and the shell exits when the command finishes.
                cmp.StartInfo.Arguments = "/C " + cmd;
                cmp.StartInfo.CreateNoWindow = true;
                cmp.StartInfo.UseShellExecute = false;
                // Standard output is not captured; only standard error is read back into strError.
                cmp.StartInfo.RedirectStandardOutput = false;
                cmp.StartInfo.RedirectStandardError = true;
                cmp.Start();
                using (cmp.StandardError)
                {
                    // Standard error is read to the end before WaitForExit, so the child cannot
                    // block on a full error pipe while this method waits for it to exit.
                    // Exceptions from Start are not caught here.
                    strError = cmp.StandardError.ReadToEnd();
                }
                cmp.WaitForExit();
            }
        }

        public static string GetSpecialFolder(Environment.SpecialFolder specialFolder)
        {
            try
            {
                string path = Environment.GetFolderPath(specialFolder);
                // GetFolderPath returns an empty string when the folder cannot be resolved; only
                // then is the per-user Shell Folders registry key consulted.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    return path;
                }
                using (Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", false))
                {
                    // Only these five folders have a registry fallback. For any other folder the
                    // empty string from GetFolderPath is returned, and for these five a missing
                    // key or value yields null.
                    switch (specialFolder)
                    {
                        case Environment.SpecialFolder.LocalApplicationData:
                            {
                                path = reg?.GetValue("Local AppData")?.ToString();
                                break;
                            }
                        case Environment.SpecialFolder.Desktop:
                            {
                                path = reg?.GetValue("Desktop")?.ToString();
                                break;
                            }
                        case Environment.SpecialFolder.Personal:
                            {
                                path = reg?.GetValue("Personal")?.ToString();
                                break;
                            }
                        case Environment.SpecialFolder.Fonts:
                            {
                                path = reg?.GetValue("Fonts")?.ToString();
                                break;
                            }
                        case Environment.SpecialFolder.ApplicationData:
                            {
                                path = reg?.GetValue("AppData")?.ToString();
                                break;
                            }
                    }
                }
                return path;
            }
            catch (Exception)
            {
            }
            // Reached only when an exception was thrown.
            return string.Empty;
        }

        public static string GenerateMD5ForString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                using (MD5 md5 = MD5.Create())
                {
                    // Hashes the UTF-8 bytes, so the same text always gives the same key. Each of
                    // the 16 hash bytes becomes two hex digits, giving a 32-character string.
                    byte[] buffer = Encoding.UTF8.GetBytes(str);
                    byte[] resultBuffer = md5.ComputeHash(buffer, 0, buffer.Length);
                    for (int index = 0; index < resultBuffer.Length; index++)
                    {
                        sb.Append(resultBuffer[index].ToString("X2", NumberFormatInfo.InvariantInfo));
                    }
                }
                // Hex digits are written uppercase and then lowercased, so the returned hash is
                // all lowercase.
                return sb.ToString().ToLowerInvariant();
            }
            catch (Exception)
            {
            }
            // On a hashing failure the input itself is returned unchanged instead of a hash.
            return str;
        }


        /// <summary>
        /// Cached result of GetProcessorCount; 0 means it has not been computed yet.
        /// </summary>
        static int _processorCount = 0;
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static int GetProcessorCount()
        {
            if (_processorCount > 0)
            {
                return _processorCount;
            }
            try
            {
                // Uses half the logical processors, rounded down: 8 gives 4, and 3 gives 1.
                _processorCount = Environment.ProcessorCount / 2;
            }
            catch (Exception) { }
            // Clamps to at least 1, so a single-processor machine, where the division gives 0,
            // still gets one worker.
            _processorCount = _processorCount > 1 ? _processorCount : 1;
            return _processorCount;
        }
        /// <summary>
        /// Returns a new options object on each call, limiting parallel loops to the cached
        /// processor count with no cancellation.
        /// </summary>
        public static ParallelOptions GetParallelOptions()
        {
            return new ParallelOptions
            {
                CancellationToken = CancellationToken.None,
                MaxDegreeOfParallelism = GetProcessorCount(),
                TaskScheduler = TaskScheduler.Default,

            };
        }
    }
}
