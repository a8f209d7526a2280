/*
 * Writes timestamped worker log lines to a file. Info and Error both go through Write. Write takes
 * the folder from the environment variable, or else the logs folder, formats one line and appends
 * it under a lock. Any failure is swallowed, so logging never throws to its caller.
 */
using System;
using System.IO;

namespace iCloudBackupWorker
{
    /// <summary>
    /// Appends one line per entry to iCloudBackupWorker.log in the worker log folder the module hands
    /// over (ICLOUD_RECOVERY_WORKER_LOG_DIR), or in "logs" beside the executable.
    /// </summary>
    internal static class BackupWorkerLogger
    {
        private static readonly object SyncRoot = new object();

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                string logDir = Environment.GetEnvironmentVariable("ICLOUD_RECOVERY_WORKER_LOG_DIR");
                if (string.IsNullOrWhiteSpace(logDir))
                {
                    logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                }
                // When an exception is given, its full ToString text follows after a space, so a
                // multi-line stack trace stays inside one entry.
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}{4}",
                    DateTime.Now, level, message, ex == null ? string.Empty : " " + ex, Environment.NewLine);
                lock (SyncRoot)
                {
                    // The folder is created again on every write, so the log still works if the
                    // folder was deleted.
                    Directory.CreateDirectory(logDir);
                    File.AppendAllText(Path.Combine(logDir, "iCloudBackupWorker.log"), line);
                }
            }
            catch
            {
            }
        }
    }
}
