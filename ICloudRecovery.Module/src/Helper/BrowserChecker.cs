/*
 * Finds a Chrome executable on the machine and uses it to print an HTML file to PDF.
 * DetectAvailableBrowser checks a fixed list of install paths, then the machine-wide App Paths
 * registry entry, and stores the first match in a static field. GetBrowserExe only returns that
 * field, so detection has to run first or the path stays empty. GeneratePdf runs detection when no
 * tool type is given, builds headless command-line arguments and starts the browser as a hidden
 * child process. It counts exit code 0 within 30 seconds as success.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace ICloudRecovery.Module.Helper
{



    #region  自动检测浏览器
    public class BrowserChecker
    {
        static ILog _logger = LogManager.GetLogger(nameof(BrowserChecker));
        /// <summary>
        /// Path of the last browser executable found, set by both the path scan and the registry
        /// lookup. Because it is static, every caller shares it, and it is empty until a detection
        /// succeeds.
        /// </summary>
        static string _browserExe = string.Empty;
        public static string DetectAvailableBrowser()
        {
            // Root of the drive that holds the system directory, e.g. C:\ when Windows is
            // installed there; it is used only to build the Public-profile candidate below.
            string pathRoot = Path.GetPathRoot(Environment.SystemDirectory);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);              // C:\Users\xxx\AppData\Roaming
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);    // C:\Users\xxx\AppData\Local
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);   // C:\ProgramData
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);             // C:\Program Files
            string programFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);       // C:\Program Files (x86)
            string commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);  // C:\Program Files\Common Files
            string commonProgramFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);  // C:\Program Files (x86)\Common Files
            // ProgramW6432 names the 64-bit Program Files folder even in a 32-bit process, where
            // ProgramFiles resolves to the x86 folder; when the variable is unset the plain
            // ProgramFiles value is reused.
            string programw6432 = Environment.GetEnvironmentVariable("ProgramW6432") ?? programFiles;            // C:\Program Files
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);               // C:\Users\xxx

            // Candidate under the shared Public profile on the system drive, e.g.
            // C:\Users\Public\AppData\Local\Google\Chrome\Application\chrome.exe; it is the last
            // path checked.
            string htmlFile1 = pathRoot + @"Users\Public\AppData\Local\Google\Chrome\Application\chrome.exe";

            // 优先使用的浏览器和常见路径
            // Chrome和Edge都是基于Chromium内核的浏览器，支持headless模式生成PDF
            Dictionary<string, string[]> commonBrowsers = new Dictionary<string, string[]>
            {
                {
                    "Chrome", new string[]
                    {
                        Path.Combine(appData, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(localAppData, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(commonAppData, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(programFiles, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(programFilesx86, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(commonProgramFiles, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(commonProgramFilesx86, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(programw6432, @"Google\Chrome\Application\chrome.exe"),
                        Path.Combine(userProfile, @"Google\Chrome\Application\chrome.exe"),
                        htmlFile1
                    }
                },
            };

            // 检查常见路径
            foreach (var browser in commonBrowsers)
            {
                // Candidates are tried in array order and the first existing file wins, so
                // reordering entries changes which copy is used when several installs exist. The
                // dictionary holds only a Chrome entry, so "Chrome" is the only name this method
                // can return.
                foreach (string path in browser.Value)
                {
                    if (File.Exists(path))
                    {
                        _logger.Info("Find browser1: " + browser.Key + ", " + path);
                        _browserExe = path;
                        // Returns the browser name, not its path; the path is read afterwards
                        // through GetBrowserExe.
                        return browser.Key;
                    }
                }

                // 检查注册表（AppPaths）
                if (IsBrowserInRegistry(browser.Key))
                {
                    // Reached only when none of the fixed paths exist; the registry lookup has
                    // already stored the executable path in the static field.
                    _logger.Info("Find browser2: " + browser.Key);
                    return browser.Key;
                }
            }

            _logger.Info("Not find browser!!!");

            // Null tells GeneratePdf that no tool is available, and GeneratePdf turns that into a
            // false result.
            return null;
        }

        /// <summary>
        /// 通过注册表查找浏览器路径
        /// </summary>
        private static bool IsBrowserInRegistry(string browserName)
        {
            string registryPath = null;

            // Maps the browser name to its App Paths subkey; any name outside the three cases
            // leaves the path null, and the method returns false without touching the registry.
            switch (browserName)
            {
                case "Chrome":
                    registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
                    break;
                case "Edge":
                    registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe";
                    break;
                case "Firefox":
                    registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe";
                    break;
            }

            if (registryPath != null)
            {
                // Only HKEY_LOCAL_MACHINE is read; a null key means the browser has no
                // machine-wide App Paths entry.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key != null)
                    {
                        // The key's default (unnamed) value holds the full executable path, and it
                        // is accepted only if that file exists, so an entry pointing at a removed
                        // file is rejected.
                        string exePath = key.GetValue("")?.ToString();
                        if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                        {
                            _browserExe = exePath;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static string GetBrowserExe()
        {
            return _browserExe;
        }
    }
    #endregion

    /// <summary>
    /// PDF生成器类
    /// </summary>
    public class PdfGenerator
    {
        /// <summary>
        /// 生成PDF文件
        /// </summary>
        /// <param name="htmlFilePath">HTML文件路径</param>
        /// <param name="pdfFilePath">输出PDF文件路径</param>
        /// <param name="toolType">使用的工具类型</param>
        /// <returns>是否成功</returns>
        public static bool GeneratePdf(string htmlFilePath, string pdfFilePath, string toolType = null)
        {
            // An explicit toolType skips detection. In that case the executable comes from
            // whatever an earlier detection stored, possibly the empty string.
            toolType = toolType??BrowserChecker.DetectAvailableBrowser();

            string browserFilePath = BrowserChecker.GetBrowserExe();

            bool success = false;
            // Only Chromium-based names reach the generator; null from a failed detection, or any
            // other tool name, yields false.
            if (toolType == "Chrome" || toolType == "Edge")
            {
                success = GenerateWithChrome(browserFilePath, htmlFilePath, pdfFilePath);
            }
            return success;
        }

        /// <summary>
        /// 使用Chrome/Edge生成PDF
        /// </summary>
        private static bool GenerateWithChrome(string browserExe, string htmlFile, string pdfFile)
        {
            // Chrome/Edge命令行参数
            string arguments = $"--headless --disable-gpu --print-to-pdf=\"{pdfFile}\" " +
                              $"--no-header-footer \"file:///{htmlFile.Replace("\\", "/")}\"";

            return ExecuteCommand(browserExe, arguments);
        }
        /// <summary>
        /// 执行命令
        /// </summary>
        private static bool ExecuteCommand(string command, string arguments)
        {
            try
            {
                var process = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = command,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var proc = System.Diagnostics.Process.Start(process))
                {
                    // If the browser is still running after 30 seconds, reading ExitCode throws
                    // because the process has not exited. The catch turns that into false, and the
                    // child process is left running.
                    proc.WaitForExit(30000); // 等待30秒
                    return proc.ExitCode == 0;
                }
            }
            catch
            {
                // Any failure to start, such as an empty or missing executable path, is reported
                // as false rather than thrown.
                return false;
            }
        }
    }

}
