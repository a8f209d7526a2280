/*
 * Adds display-ready strings to the backup account record, each with a fallback when the source
 * value is blank or cannot be formatted. A static holder records which backup is selected and
 * where it was downloaded. BuildBackupWrapper turns that selection into the backup-file wrapper
 * used elsewhere in the module.
 */
using System;
using System.Collections.Generic;
using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// iCloud 备份账号信息（Kotlin 返回：mBackupList.Data）
    /// </summary>
    public partial class ICloudBackupAccountInfoData : SelectedBindBase
    {
        /// <summary>
        /// 最终展示用的设备名（空则回退占位文案）
        /// </summary>
        public string DisplayDeviceName
        {
            get { return !string.IsNullOrWhiteSpace(DeviceName) ? DeviceName : "Unknown Device"; }
        }

        /// <summary>
        /// 最终展示用的型号（空则回退 -）
        /// </summary>
        public string DisplayModelName
        {
            get { return !string.IsNullOrWhiteSpace(ModelName) ? ModelName : "-"; }
        }

        /// <summary>
        /// 最终展示用的系统版本（空则回退 -）
        /// </summary>
        public string DisplayIOSVersion
        {
            get { return !string.IsNullOrWhiteSpace(IOSVersion) ? IOSVersion : "-"; }
        }

        /// <summary>
        /// 备份日期（Unix 时间戳 → DateTime）
        /// </summary>
        public string DisplayBackupDate
        {
            get
            {
                try
                {
                    // Values above 9999999999 are read as milliseconds. For example, 1700000000000
                    // becomes 1700000000 seconds, while 1700000000 is used as seconds directly.
                    double ts = BackupTimestamp > 9999999999L
                        ? BackupTimestamp / 1000.0
                        : BackupTimestamp;
                    // Counts from the Unix epoch in UTC, then converts to local time. Any
                    // exception, such as an out-of-range date, yields "-".
                    var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(ts).ToLocalTime();
                    return dt.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception)
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// 备份大小（字节 → KB/MB 等可读字符串）
        /// </summary>
        public string DisplayBackupSize
        {
            get
            {
                try
                {
                    // Sizes above long.MaxValue are clamped before the cast, so the helper always
                    // receives a non-negative long.
                    return Helper.FileSizeHelper.GetFileSize((long)(BackupSize > long.MaxValue ? long.MaxValue : BackupSize));
                }
                catch (Exception)
                {
                    return "-";
                }
            }
        }
    }

    /// <summary>
    /// 记录当前选中的备份账号及其本地下载路径
    /// </summary>
    public static class ICloudBackupSelectionState
    {
        public static ICloudBackupAccountInfoData SelectedBackup { get; set; }

        public static string DownloadRootDirectory { get; set; }

        public static string DownloadedBackupPath { get; set; }

        public static bool IsActive
        {
            get { return SelectedBackup != null; }
        }

        /// <summary>
        /// Passing true keeps the selected backup and clears only the two paths, so IsActive stays
        /// true afterwards.
        /// </summary>
        public static void Clear(bool keepSelectedBackup = false)
        {
            if (!keepSelectedBackup)
            {
                SelectedBackup = null;
            }

            DownloadRootDirectory = null;
            DownloadedBackupPath = null;
        }

        /// <summary>
        /// Returns null when nothing is selected. The path comes from folderPath if given, else the
        /// downloaded path, else an empty string. Name and Model use the raw fields, not the
        /// Display fallbacks, so a blank version yields a value like "ModelName ()".
        /// </summary>
        public static Module.ViewModel.BackupFileInfoWrapper BuildBackupWrapper(string folderPath = null)
        {
            if (SelectedBackup == null)
            {
                return null;
            }

            return new Module.ViewModel.BackupFileInfoWrapper(
                new TS.Foundation.Data.Backup.BackupFileInfo
                {
                    Name = SelectedBackup.DeviceName,
                    Model = string.Format("{0} ({1})", SelectedBackup.ModelName, SelectedBackup.IOSVersion),
                    Date = SelectedBackup.DisplayBackupDate,
                    Path = folderPath != null ? folderPath : (DownloadedBackupPath != null ? DownloadedBackupPath : string.Empty),
                    Owner = "ICR_iCloud",
                    Size = SelectedBackup.BackupSize,
                    Options = uint.MaxValue,
                    IsEncrypted = false,
                    Uuid = SelectedBackup.Udid
                });
        }
    }
}
