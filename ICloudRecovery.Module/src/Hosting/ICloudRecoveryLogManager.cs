/*
 * Keeps one process-wide log root, the ICloudRecoveryLog folder under a resolved base path, and
 * hands out its seven fixed subfolders. Initialize creates the folders and publishes the root in
 * the ICLOUD_RECOVERY_LOG_ROOT environment variable. It also points ICR_LogHelper at the module
 * folder. The getters call Initialize with no path on first use, so a custom root must be passed
 * to Initialize before any getter runs. CollectRecentLogFiles gathers files from all seven
 * folders.
 */
namespace ICloudRecovery.Module.Hosting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ICloudRecovery.Module.Helper;

    internal static class ICloudRecoveryLogManager
    {
        private const string LogRootFolderName = "ICloudRecoveryLog";
        /// <summary>
        /// Guards Initialize, which several threads can reach through the lazy getters.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static bool _initialized;
        private static string _logRootDirectory;

        /// <summary>
        /// Uses the default root chain of ResolveHostLogOutputRootPath.
        /// </summary>
        public static void Initialize()
        {
            Initialize(null);
        }

        /// <summary>
        /// Can be called again: the folders and the environment variable are refreshed on every
        /// call. The logger is reconfigured only on the first call or when the root differs,
        /// compared without case. Example: calling with C:\Logs after D:\Data moves module logging
        /// to C:\Logs\ICloudRecoveryLog\module.
        /// </summary>
        public static void Initialize(string logOutputRootPath = null)
        {
            lock (SyncRoot)
            {
                string resolvedLogRootDirectory = Path.Combine(ResolveHostLogOutputRootPath(logOutputRootPath), LogRootFolderName);
                bool rootPathChanged = !string.Equals(_logRootDirectory, resolvedLogRootDirectory, StringComparison.OrdinalIgnoreCase);

                _logRootDirectory = resolvedLogRootDirectory;

                EnsureDirectory(_logRootDirectory);
                EnsureDirectory(Path.Combine(_logRootDirectory, "module"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "analysis"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "decrypt"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "search"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "worker"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "worker-native"));
                EnsureDirectory(Path.Combine(_logRootDirectory, "scan"));
                // Set for this process; child processes started afterwards inherit it.
                Environment.SetEnvironmentVariable("ICLOUD_RECOVERY_LOG_ROOT", _logRootDirectory);

                if (!_initialized || rootPathChanged)
                {
                    string logConfigPath = ICloudRecoveryRuntimeResolver.ResolveConfigFile("log.config");
                    // A log.config that cannot be found is passed as null.
                    ICR_LogHelper.SetConfig(
                        string.IsNullOrWhiteSpace(logConfigPath) ? null : new FileInfo(logConfigPath),
                        Path.Combine(_logRootDirectory, "module"));
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Reading this initializes with the default root if no initialization has run yet.
        /// </summary>
        public static string LogRootDirectory
        {
            get
            {
                EnsureInitialized();
                return _logRootDirectory;
            }
        }

        public static string GetModuleLogDirectory()
        {
            return GetLogDirectory("module");
        }

        public static string GetAnalysisLogDirectory()
        {
            return GetLogDirectory("analysis");
        }

        public static string GetDecryptLogDirectory()
        {
            return GetLogDirectory("decrypt");
        }

        public static string GetSearchLogDirectory()
        {
            return GetLogDirectory("search");
        }

        public static string GetWorkerLogDirectory()
        {
            return GetLogDirectory("worker");
        }

        public static string GetWorkerNativeLogDirectory()
        {
            return GetLogDirectory("worker-native");
        }

        public static string GetScanLogDirectory()
        {
            return GetLogDirectory("scan");
        }

        /// <summary>
        /// Only the folder is created here; the file itself is not.
        /// </summary>
        public static string GetLogFilePath(string subDirectoryName, string fileName)
        {
            return Path.Combine(GetLogDirectory(subDirectoryName), fileName);
        }

        /// <summary>
        /// Searches all seven folders recursively. With minLastWriteTime, files whose local
        /// last-write time is earlier are dropped, and a file written exactly at that time is kept.
        /// A null argument returns every file.
        /// </summary>
        public static List<string> CollectRecentLogFiles(DateTime? minLastWriteTime = null)
        {
            EnsureInitialized();

            IEnumerable<string> candidateFiles = GetKnownLogDirectories()
                .Where(Directory.Exists)
                .SelectMany(directory => Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            if (minLastWriteTime.HasValue)
            {
                candidateFiles = candidateFiles.Where(path => new FileInfo(path).LastWriteTime >= minLastWriteTime.Value);
            }

            return candidateFiles.ToList();
        }

        /// <summary>
        /// Unlike the other getters, this never initializes or creates folders, and it returns null
        /// before the first Initialize.
        /// </summary>
        internal static string TryGetModuleLogDirectory()
        {
            if (!string.IsNullOrWhiteSpace(_logRootDirectory))
            {
                return Path.Combine(_logRootDirectory, "module");
            }

            return null;
        }

        private static IEnumerable<string> GetKnownLogDirectories()
        {
            yield return GetModuleLogDirectory();
            yield return GetAnalysisLogDirectory();
            yield return GetDecryptLogDirectory();
            yield return GetSearchLogDirectory();
            yield return GetWorkerLogDirectory();
            yield return GetWorkerNativeLogDirectory();
            yield return GetScanLogDirectory();
        }

        /// <summary>
        /// Creates the folder on each call so callers can write into it at once; a null name yields
        /// the root itself.
        /// </summary>
        private static string GetLogDirectory(string subDirectoryName)
        {
            EnsureInitialized();

            string targetDirectory = Path.Combine(_logRootDirectory, subDirectoryName ?? string.Empty);
            EnsureDirectory(targetDirectory);
            return targetDirectory;
        }

        /// <summary>
        /// The flag is read without the lock. Two threads arriving together may both call
        /// Initialize; the calls are serialized, and the second finds the root unchanged and skips
        /// logger setup.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            Initialize(null);
        }

        /// <summary>
        /// Takes the first non-blank value among the argument,
        /// iCloudPurchaseInitHelper.GetLogOutputRootPath and the application base directory, then
        /// makes it absolute. A relative argument is resolved against the current directory.
        /// </summary>
        private static string ResolveHostLogOutputRootPath(string logOutputRootPath)
        {
            string resolvedPath = logOutputRootPath;

            if (string.IsNullOrWhiteSpace(resolvedPath))
            {
                resolvedPath = iCloudPurchaseInitHelper.GetLogOutputRootPath();
            }

            if (string.IsNullOrWhiteSpace(resolvedPath))
            {
                resolvedPath = AppDomain.CurrentDomain.BaseDirectory;
            }

            return Path.GetFullPath(resolvedPath);
        }

        private static void EnsureDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return;
            }

            Directory.CreateDirectory(directoryPath);
        }
    }
}
