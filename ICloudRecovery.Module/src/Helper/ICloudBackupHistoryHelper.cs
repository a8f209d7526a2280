/*
 * Tracks which downloaded iCloud backup folders have been scanned and, per account, which one was
 * scanned most recently. MarkScanCompleted writes a JSON scan record into the backup root and an
 * index file under LatestRecords named by the MD5 of the normalized account id.
 * TryLoadLatestRecord trusts that index only after checking it against the backup's own scan
 * record; otherwise it rebuilds the index by scanning the account's folders. The removal helpers
 * keep both stores in step, and all paths go through GetBackupRootPath so a Snapshot subfolder
 * maps to its parent. File errors are logged and turned into false or empty results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TS.Common.Helper;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// The contents of ScanRecordFileName inside a backup root. AccountId may be blank in a file
    /// and is then filled in on load from the normalized UserName.
    /// </summary>
    public class ICloudBackupScanRecordInfo
    {
        public string UserName { get; set; }

        public string AccountId { get; set; }

        public DateTime ScannedAt { get; set; }
    }

    /// <summary>
    /// The contents of one per-account index file; BackupPath always holds a backup root, never its
    /// Snapshot subfolder.
    /// </summary>
    public class ICloudBackupLatestRecordInfo
    {
        public string UserName { get; set; }

        public string AccountId { get; set; }

        public string BackupPath { get; set; }

        public DateTime ScannedAt { get; set; }
    }

    public static class ICloudBackupHistoryHelper
    {
        public const string ScanRecordFileName = "ICloudBackupScanRecord.json";
        public const string LatestRecordDirectoryName = "LatestRecords";

        /// <summary>
        /// Maps a Snapshot folder to its parent and leaves any other path as its full path. For
        /// example, "D:\b\Backup1\Snapshot" becomes "D:\b\Backup1", and "D:\b\Backup1" is returned
        /// unchanged. Null or whitespace input gives an empty string.
        /// </summary>
        public static string GetBackupRootPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            string fullPath = Path.GetFullPath(path);
            if (string.Equals(Path.GetFileName(fullPath), "Snapshot", StringComparison.OrdinalIgnoreCase))
            {
                var parent = Directory.GetParent(fullPath);
                return parent != null ? parent.FullName : fullPath;
            }

            return fullPath;
        }

        public static bool IsDownloadedICloudBackup(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath))
                return false;

            // A backup counts as downloaded when BackupInfo.json sits directly in its root folder.
            return File.Exists(Path.Combine(rootPath, "BackupInfo.json"));
        }

        public static bool IsValidBackup(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
                return false;

            var backupInfo = new BackupInfoHelper();
            // Validity is whatever BackupInfoHelper.Parse reports for the root folder.
            return backupInfo.Parse(rootPath);
        }

        /// <summary>
        /// Runs only for backups that are both downloaded and valid. One timestamp is shared by the
        /// in-folder scan record and the index entry, so the two agree when
        /// TryLoadLatestRecordFromIndex compares them. When no user name is known, the account id
        /// is empty: the scan record is still written, but SaveLatestRecord writes no index entry.
        /// </summary>
        public static void MarkScanCompleted(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (!IsDownloadedICloudBackup(rootPath) || !IsValidBackup(rootPath))
                return;

            try
            {
                string userName = GetCurrentUserName();
                string accountId = NormalizeAccountId(userName);
                DateTime scannedAt = DateTime.Now;
                var record = new ICloudBackupScanRecordInfo
                {
                    UserName = userName,
                    AccountId = accountId,
                    ScannedAt = scannedAt
                };

                // The scan record is written before the index entry. If this write throws, the
                // index is left untouched.
                File.WriteAllText(Path.Combine(rootPath, ScanRecordFileName), SerializableHelper.JsonSerialize(record));
                SaveLatestRecord(new ICloudBackupLatestRecordInfo
                {
                    UserName = userName,
                    AccountId = accountId,
                    BackupPath = rootPath,
                    ScannedAt = scannedAt
                });
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("MarkICloudBackupScanCompleted", ex);
            }
        }

        public static bool TryLoadScanRecord(string path, out ICloudBackupScanRecordInfo record)
        {
            record = null;
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath))
                return false;

            string recordFile = Path.Combine(rootPath, ScanRecordFileName);
            if (!File.Exists(recordFile))
                return false;

            try
            {
                record = SerializableHelper.JsonDerialize<ICloudBackupScanRecordInfo>(File.ReadAllText(recordFile));
                // Records with a blank AccountId get one derived from UserName, so later account
                // comparisons still work.
                if (record != null && string.IsNullOrWhiteSpace(record.AccountId))
                    record.AccountId = NormalizeAccountId(record.UserName);
                return record != null;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("ReadICloudBackupScanRecord", ex);
                return false;
            }
        }

        public static void RemoveScanRecord(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath))
                return;

            string recordFile = Path.Combine(rootPath, ScanRecordFileName);
            try
            {
                if (File.Exists(recordFile))
                    File.Delete(recordFile);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("RemoveICloudBackupScanRecord", ex);
            }

            // Runs outside the try, so index entries pointing at this root are removed even if
            // deleting the scan record failed.
            RemoveLatestRecordByPath(rootPath);
        }

        public static void DeleteBackupDirectory(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
                return;

            try
            {
                // Index entries are dropped before the folder is deleted. If the deletion then
                // throws, those entries are already gone and only the error is logged.
                RemoveLatestRecordByPath(rootPath);
                DiskHelper.DeleteDirectory(rootPath);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("DeleteICloudBackupDirectory", ex);
            }
        }

        /// <summary>
        /// Tries the cheap index file first. The directory scan is the fallback, and it saves what
        /// it finds, so the next call for the same account is answered from the index.
        /// </summary>
        public static bool TryLoadLatestRecord(string userName, out ICloudBackupLatestRecordInfo latestRecord)
        {
            latestRecord = null;
            string accountId = NormalizeAccountId(userName);
            if (string.IsNullOrWhiteSpace(accountId))
                return false;

            if (TryLoadLatestRecordFromIndex(accountId, out latestRecord))
                return true;

            return TryLoadLatestRecordFromDirectories(userName, accountId, out latestRecord);
        }

        /// <summary>
        /// Deletes only this account's index file and leaves the scan records inside the backups. A
        /// later TryLoadLatestRecord can therefore rebuild the entry from the folders.
        /// </summary>
        public static void RemoveLatestRecord(string userName)
        {
            string accountId = NormalizeAccountId(userName);
            if (string.IsNullOrWhiteSpace(accountId))
                return;

            string filePath = GetLatestRecordFilePath(accountId);
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("RemoveICloudBackupLatestRecord", ex);
            }
        }

        /// <summary>
        /// Index files are keyed by account hash rather than by path, so every file must be read to
        /// find those whose BackupPath matches this root. Unreadable files are logged and skipped.
        /// A failing File.Delete ends the loop through the outer catch.
        /// </summary>
        public static void RemoveLatestRecordByPath(string path)
        {
            string rootPath = GetBackupRootPath(path);
            if (string.IsNullOrWhiteSpace(rootPath))
                return;

            string directory = GetLatestRecordDirectory();
            if (!Directory.Exists(directory))
                return;

            try
            {
                foreach (string file in Directory.GetFiles(directory, "*.json"))
                {
                    ICloudBackupLatestRecordInfo record = null;
                    try
                    {
                        record = SerializableHelper.JsonDerialize<ICloudBackupLatestRecordInfo>(File.ReadAllText(file));
                    }
                    catch (Exception ex)
                    {
                        ICR_LogHelper.WriteLog("ReadICloudBackupLatestRecord", ex);
                    }

                    if (record != null && IsSamePath(record.BackupPath, rootPath))
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("RemoveICloudBackupLatestRecordByPath", ex);
            }
        }

        /// <summary>
        /// Deletes the parent folder of a backup root only when that parent is a direct child of
        /// the runtime data root and the backup is not under the iCloud backup root. For example,
        /// with runtime root R, "R\batch1\Backup\Snapshot" resolves to payload "R\batch1", whose
        /// parent is R, so "R\batch1" is deleted. "R\a\b\Backup" gives payload "R\a\b", whose
        /// parent "R\a" is not R, so nothing is deleted.
        /// </summary>
        public static void CleanupBatchArtifacts(string sourceBackupPath)
        {
            string rootPath = GetBackupRootPath(sourceBackupPath);
            if (string.IsNullOrWhiteSpace(rootPath))
                return;

            var payloadDirectory = Directory.GetParent(rootPath);
            if (payloadDirectory == null || !payloadDirectory.Exists)
                return;

            if (IsDescendantPath(rootPath, GetICloudBackupRootDirectory()))
                return;

            string runtimeRoot = GetLegacyRuntimeDataRootDirectory();
            if (string.IsNullOrWhiteSpace(runtimeRoot) || !IsDescendantPath(payloadDirectory.FullName, runtimeRoot))
                return;

            var sessionDirectory = payloadDirectory.Parent;
            // Trailing separators are trimmed so "R\" and "R" compare equal; the comparison
            // ignores case.
            if (sessionDirectory == null || !string.Equals(sessionDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar), runtimeRoot.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return;

            try
            {
                if (payloadDirectory.Exists)
                    DiskHelper.DeleteDirectory(payloadDirectory.FullName);
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("CleanupICloudBackupBatchRoot", ex);
            }
        }

        /// <summary>
        /// A case-insensitive set of file names that belong to a backup's own metadata, including
        /// the scan record written here.
        /// </summary>
        private static readonly HashSet<string> MetadataFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Manifest.plist",
            "Manifest.db",
            "Manifest.mbdb",
            "Status.plist",
            "Info.plist",
            "info.plist",
            "BackupInfo.json",
            "SaveTime.txt",
            ScanRecordFileName
        };

        /// <summary>
        /// A file only counts when it sits directly in payloadRoot, so a file with the same name in
        /// a subfolder returns false. Directory paths are compared without case and without a
        /// trailing separator.
        /// </summary>
        private static bool IsMetadataFile(string payloadRoot, string filePath)
        {
            if (!string.Equals(Path.GetFullPath(Path.GetDirectoryName(filePath) ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(payloadRoot).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return false;

            return MetadataFileNames.Contains(Path.GetFileName(filePath));
        }

        /// <summary>
        /// Appending one separator to both paths stops "C:\data2" from matching parent "C:\data". A
        /// path equal to its parent also counts as a descendant.
        /// </summary>
        private static bool IsDescendantPath(string childPath, string parentPath)
        {
            string fullChildPath = Path.GetFullPath(childPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullParentPath = Path.GetFullPath(parentPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullChildPath.StartsWith(fullParentPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The index entry is accepted only when all of these hold: its account matches, its backup
        /// is still valid, and that backup's scan record names the same account. Otherwise the
        /// index file is deleted and false sends the caller to the directory scan, which writes a
        /// fresh entry.
        /// </summary>
        private static bool TryLoadLatestRecordFromIndex(string accountId, out ICloudBackupLatestRecordInfo latestRecord)
        {
            latestRecord = null;
            string filePath = GetLatestRecordFilePath(accountId);
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return false;

            try
            {
                latestRecord = SerializableHelper.JsonDerialize<ICloudBackupLatestRecordInfo>(File.ReadAllText(filePath));
                if (latestRecord == null)
                    return false;

                if (string.IsNullOrWhiteSpace(latestRecord.AccountId))
                    latestRecord.AccountId = accountId;

                if (!string.Equals(latestRecord.AccountId, accountId, StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrWhiteSpace(latestRecord.BackupPath) ||
                    !IsValidBackup(latestRecord.BackupPath) ||
                    !TryLoadScanRecord(latestRecord.BackupPath, out var scanRecord) ||
                    !string.Equals(GetAccountId(scanRecord), accountId, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(filePath);
                    latestRecord = null;
                    return false;
                }

                // The short-circuit in the check above guarantees scanRecord was loaded here. The
                // scan record's user name fills a blank one, and its ScannedAt replaces the stored
                // one unless it is DateTime.MinValue.
                latestRecord.UserName = string.IsNullOrWhiteSpace(latestRecord.UserName) ? scanRecord.UserName : latestRecord.UserName;
                latestRecord.ScannedAt = scanRecord.ScannedAt > DateTime.MinValue ? scanRecord.ScannedAt : latestRecord.ScannedAt;
                latestRecord.BackupPath = GetBackupRootPath(latestRecord.BackupPath);
                return true;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("LoadICloudBackupLatestRecord", ex);
                latestRecord = null;
                return false;
            }
        }

        /// <summary>
        /// Looks only at the immediate subfolders of the account's folder and ignores those whose
        /// scan record names another account. The newest ScannedAt wins; on a tie, the folder
        /// listed first by GetDirectories is kept.
        /// </summary>
        private static bool TryLoadLatestRecordFromDirectories(string userName, string accountId, out ICloudBackupLatestRecordInfo latestRecord)
        {
            latestRecord = null;
            string accountRoot = GetAccountBackupRootDirectory(accountId);
            if (!Directory.Exists(accountRoot))
                return false;

            try
            {
                foreach (string directory in Directory.GetDirectories(accountRoot))
                {
                    if (TryLoadScanRecord(directory, out var scanRecord) &&
                        string.Equals(GetAccountId(scanRecord), accountId, StringComparison.OrdinalIgnoreCase))
                    {
                        // An invalid backup loses its scan record and any index entries, so later
                        // scans skip it without parsing it again.
                        if (!IsValidBackup(directory))
                        {
                            RemoveScanRecord(directory);
                            continue;
                        }

                        var candidate = new ICloudBackupLatestRecordInfo
                        {
                            UserName = string.IsNullOrWhiteSpace(scanRecord.UserName) ? userName : scanRecord.UserName,
                            AccountId = accountId,
                            BackupPath = GetBackupRootPath(directory),
                            ScannedAt = scanRecord.ScannedAt
                        };

                        if (latestRecord == null || candidate.ScannedAt > latestRecord.ScannedAt)
                            latestRecord = candidate;
                    }
                }

                if (latestRecord == null)
                    return false;

                // Persisting the winner lets the next lookup succeed through
                // TryLoadLatestRecordFromIndex.
                SaveLatestRecord(latestRecord);
                return true;
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("LoadICloudBackupLatestRecordFromDirectories", ex);
                latestRecord = null;
                return false;
            }
        }

        /// <summary>
        /// There is one index file per account, and it is overwritten on each save. Records without
        /// an AccountId or BackupPath are dropped silently.
        /// </summary>
        private static void SaveLatestRecord(ICloudBackupLatestRecordInfo latestRecord)
        {
            if (latestRecord == null || string.IsNullOrWhiteSpace(latestRecord.AccountId) || string.IsNullOrWhiteSpace(latestRecord.BackupPath))
                return;

            try
            {
                string directory = GetLatestRecordDirectory();
                string filePath = GetLatestRecordFilePath(latestRecord.AccountId);
                if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(filePath))
                    return;

                Directory.CreateDirectory(directory);
                File.WriteAllText(filePath, SerializableHelper.JsonSerialize(latestRecord));
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("SaveICloudBackupLatestRecord", ex);
            }
        }

        private static string GetLatestRecordDirectory()
        {
            string backupRoot = GetICloudBackupRootDirectory();
            return string.IsNullOrWhiteSpace(backupRoot) ? string.Empty : Path.Combine(backupRoot, LatestRecordDirectoryName);
        }

        private static string GetLatestRecordFilePath(string accountId)
        {
            string directory = GetLatestRecordDirectory();
            if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(accountId))
                return string.Empty;

            return Path.Combine(directory, CmdHelper.GenerateMD5ForString(accountId) + ".json");
        }

        /// <summary>
        /// Builds "&lt;disk root&gt;\&lt;Product&gt;\iCloud_Backup" from the disk helper's
        /// largest-free-space lookup. A null Product drops that segment, and any exception gives an
        /// empty string.
        /// </summary>
        private static string GetICloudBackupRootDirectory()
        {
            try
            {
                string diskRoot = DiskHelper.GetHardDiskLargestFreeSpace(true);
                return string.IsNullOrWhiteSpace(diskRoot) ? string.Empty : Path.Combine(diskRoot, iCloudResourceResetHelper.ProductInfo.Product ?? "", "iCloud_Backup");
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetLegacyRuntimeDataRootDirectory()
        {
            try
            {
                // Resolves to the full path of "<save path>\iCloudBackupRuntime\data", or an empty
                // string if building it throws.
                return Path.GetFullPath(Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "iCloudBackupRuntime", "data"));
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetAccountBackupRootDirectory(string userName)
        {
            return GetAccountBackupRootDirectoryById(NormalizeAccountId(userName));
        }

        /// <summary>
        /// An empty account id returns the backup root itself. Otherwise the id, with characters
        /// invalid in paths replaced by "_", becomes a subfolder of that root.
        /// </summary>
        public static string GetAccountBackupRootDirectoryById(string accountId)
        {
            string backupRoot = GetICloudBackupRootDirectory();
            if (string.IsNullOrWhiteSpace(backupRoot))
                return string.Empty;

            if (string.IsNullOrWhiteSpace(accountId))
                return backupRoot;

            return Path.Combine(backupRoot, ICR_FilePathHelper.ReplaceInvalidChars(accountId, "_"));
        }

        /// <summary>
        /// Takes the first non-blank name in this order: the configured iCloud user, the backup
        /// pipe's user name, then the scan pipe's. The result is trimmed and is empty if none is
        /// set.
        /// </summary>
        private static string GetCurrentUserName()
        {
            string configuredUserName = ConfigSqliteHelper.Instance.ReadConfig(Module.Enum.ConfigKey.iCloudUser);
            if (!string.IsNullOrWhiteSpace(configuredUserName))
                return configuredUserName.Trim();

            if (!string.IsNullOrWhiteSpace(NamedPipeiCloudBackup.Instance.UserName))
                return NamedPipeiCloudBackup.Instance.UserName.Trim();

            return NamedPipeiCloudScan.Instance.UserName?.Trim() ?? string.Empty;
        }

        private static string GetAccountId(ICloudBackupScanRecordInfo record)
        {
            // Prefers the stored AccountId over UserName and normalizes whichever is used; a null
            // record gives an empty id.
            return record == null ? string.Empty : NormalizeAccountId(!string.IsNullOrWhiteSpace(record.AccountId) ? record.AccountId : record.UserName);
        }

        private static string NormalizeAccountId(string userName)
        {
            return string.IsNullOrWhiteSpace(userName) ? string.Empty : userName.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Both sides pass through GetBackupRootPath first, so "...\Backup1\Snapshot" equals
        /// "...\Backup1". The comparison ignores case, and a blank side never matches.
        /// </summary>
        private static bool IsSamePath(string left, string right)
        {
            if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
                return false;

            return string.Equals(
                Path.GetFullPath(GetBackupRootPath(left)).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(GetBackupRootPath(right)).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
