/*
 * Picks working folders on a local drive when the class is first used, creates them hidden, and
 * hands their paths to the rest of the module. The static constructor fixes every path once:
 * recovery output, backup and analysis history, iCloud previews and firmware downloads. If a
 * folder cannot be created, that path falls back to the drive root. The save and analysis getters
 * read MainViewModel's DataRecoveryMode. In Backup mode they point into the history folders, and
 * the save folder is named from the time passed to SetBackupTime, so that call must come first.
 * FileSizeHelper formats byte counts for display and hashes files with MD5 or SHA-1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AppService.Core;
using DeviceProcessor;
using DeviceProcessor.Extends;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model.iCloud;
using UltDataLibs.iCloudWrapper;
using TS.Common.Helper;
using ICloudRecovery.Module.ViewModels;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_DiskSpaceHelper
    {
        public static readonly string LargestDiskSpaceDirectory = string.Empty;
        private static readonly string FirmwareDownloadPath = string.Empty;
        private static readonly string BackupHistoryPath = string.Empty;
        private static readonly string AnalysisHistoryPath = string.Empty;
        private static readonly string _ultdataTempPath = string.Empty;
        private static readonly string _ultdataSavePath = string.Empty;
        private static readonly string _maxDisk = string.Empty;
        private static DateTime _backupTime;

        static ICR_DiskSpaceHelper()
        {
            // Every path below except the two built with Path.Combine is made by appending text
            // straight onto this value, so it has to end with a separator.
            _maxDisk = DiskHelper.GetHardDiskLargestFreeSpace(true);
            LargestDiskSpaceDirectory = _maxDisk + $@"TS_UltData_Save_Path\";
            // The firmware folder uses its own drive choice from SetFirmwareSaveDisk. If no drive
            // qualifies there, the prefix is empty and the path is relative to the working
            // directory.
            FirmwareDownloadPath = SetFirmwareSaveDisk() + $@"Peldabex\Firmware";
            BackupHistoryPath = _maxDisk + $@"TS\Ultdata\Backup";
            AnalysisHistoryPath = _maxDisk + $@"TS\Ultdata\Analysis";
            _ultdataTempPath = Path.Combine(_maxDisk, $@"UltDataiCloudTemp\");   //文件临时预览存放目录
            _ultdataSavePath = Path.Combine(_maxDisk, $@"UltDataCommoniCloudSave\");


            //创建备份存储目录
            if (!Directory.Exists(LargestDiskSpaceDirectory))
            {
                //设置为隐藏
                try
                {
                    // First run: the save root is created and marked hidden.
                    Directory.CreateDirectory(LargestDiskSpaceDirectory);
                    File.SetAttributes(LargestDiskSpaceDirectory, FileAttributes.Hidden);
                }
                catch (Exception e)
                {
                    ICR_LogHelper.WriteLog("TS_UltData_Save_Path create failed. " + e.Message);
                    // Only the save root switches to the fallback. The backup, analysis and iCloud
                    // paths already built from _maxDisk keep their values.
                    LargestDiskSpaceDirectory = DiskHelper.GetHardDiskLargestFreeSpace(false);
                }
            }
            else
            {
                // Later runs: the existing save root is renamed aside and recreated empty.
                // Leftover save roots on other fixed drives are removed, and finally the renamed
                // copy is deleted.
                try
                {
                    // Drops the trailing backslash so the folder itself can be moved. For example,
                    // C:\TS_UltData_Save_Path\ becomes C:\TS_UltData_Save_Path, and the move
                    // target becomes C:\TS_UltData_Save_Path_ followed by the current file time.
                    var sname = LargestDiskSpaceDirectory.Substring(0, LargestDiskSpaceDirectory.Length - 1);
                    var ftime = DateTime.Now.ToFileTimeUtc().ToString();
                    string oldDirectoryName = sname + '_' + ftime;
                    // The rename comes before the create, so an empty root exists at once. The old
                    // contents are deleted only after the new root exists.
                    Directory.Move(sname, oldDirectoryName);
                    Directory.CreateDirectory(LargestDiskSpaceDirectory);
                    File.SetAttributes(LargestDiskSpaceDirectory, FileAttributes.Hidden);

                    var drives = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed);
                    foreach (DriveInfo drive in drives)
                    {
                        var root = drive.Name;
                        // Any fixed drive whose root differs from the chosen drive loses its own
                        // TS_UltData_Save_Path folder.
                        if (root != DiskHelper.GetHardDiskLargestFreeSpace(true) &&
                            Directory.Exists(root + $@"TS_UltData_Save_Path\"))
                        {
                            DiskHelper.DeleteDirectory(root + $@"TS_UltData_Save_Path\");
                        }
                    }
                    if (Directory.Exists(oldDirectoryName))
                    {
                        DiskHelper.DeleteDirectory(oldDirectoryName);
                    }
                }
                catch (Exception e)
                {
                    // An exception here is only written to the console, and the remaining steps
                    // are skipped. The renamed folder can therefore stay on disk.
                    Console.WriteLine(e);
                }
            }

            // Unlike the save root and the backup folder, the firmware folder is not hidden.
            if (!Directory.Exists(FirmwareDownloadPath))
            {
                try
                {
                    Directory.CreateDirectory(FirmwareDownloadPath);
                }
                catch (Exception e)
                {
                    ICR_LogHelper.WriteLog("TS_UltData_Save_Path create failed. " + e.Message);
                    FirmwareDownloadPath = DiskHelper.GetHardDiskLargestFreeSpace(false);
                }
            }

            // The analysis folder and the two iCloud folders are not created in this constructor.
            // The iCloud folders are made by InitiCloudTempDir.
            if (!Directory.Exists(BackupHistoryPath))
            {
                try
                {
                    Directory.CreateDirectory(BackupHistoryPath);
                    File.SetAttributes(BackupHistoryPath, FileAttributes.Hidden);
                }
                catch (Exception e)
                {
                    ICR_LogHelper.WriteLog("TS_UltData_Save_Path create failed. " + e.Message);
                    BackupHistoryPath = DiskHelper.GetHardDiskLargestFreeSpace(false);
                }
            }
        }

        /// <summary>
        /// Sets the name of the Backup-mode save folder. Until this is called, GetUltdataSavePath
        /// uses the default DateTime.
        /// </summary>
        public static void SetBackupTime(DateTime time)
        {
            _backupTime = time;
        }

        /// <summary>
        /// 初始化数据恢复文件存储目录
        /// </summary>
        public static void InitiCloudTempDir()
        {
            // Both folders are created hidden and system through CreateDir. Failures are only
            // logged.
            CreateDir(_ultdataTempPath);
            CreateDir(_ultdataSavePath);
        }
        
        /// <summary>
        /// 获取iCloud文件存储目录
        /// </summary>
        public static string GetiCloudSave()
        {
            return _ultdataSavePath;
        }

        /// <summary>
        /// 获取iCloud文件预览文件路径
        /// </summary>
        public static string GetTempFile(DiskFile file)
        {
            //权限不够，抛UnauthorizedAccessException异常
            try
            {
                //iCloud缩略图存放文件夹
                string dir = Path.Combine(_ultdataTempPath, file.Extension.TrimStart('.'));
                // Thumbnails are grouped by extension without its dot. For example, a file with
                // Extension ".png" and Id 42 maps to UltDataiCloudTemp\png\42.jpg. Any exception,
                // such as denied access, makes the method return null.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    File.SetAttributes(dir, FileAttributes.Hidden | FileAttributes.System);
                }
                //iCloud缩略图存放路径
                return Path.Combine(dir, $"{file.Id}.jpg");
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// 创建媒体预览需要用到的同名源文件格式临时文件
        /// </summary>
        /// <param name="file"></param>
        public static string GetPreviewPlayableFile(DiskFile file)
        {
            try
            {
                // With no file, no source path or a missing source file, the method returns
                // SourcePath as it is, or null when file is null.
                if (file == null || string.IsNullOrWhiteSpace(file.SourcePath) || !File.Exists(file.SourcePath))
                {
                    return file?.SourcePath;
                }

                // A copy is made only when the extension taken from FileName differs from the
                // source file's extension. In every other case the source path is returned
                // unchanged.
                var expectExtension = ICR_PathHelper.GetExtension(file.FileName);
                if (string.IsNullOrWhiteSpace(expectExtension))
                {
                    return file.SourcePath;
                }

                var sourceExtension = Path.GetExtension(file.SourcePath);
                if (sourceExtension.Equals(expectExtension, StringComparison.OrdinalIgnoreCase))
                {
                    return file.SourcePath;
                }

                //获取预览文件存储临时路径
                string dir = Path.Combine(_ultdataTempPath, expectExtension.TrimStart('.'));

                CreateDir(dir);
                //临时预览文件存储路径
                string previewFile = Path.Combine(dir, $"{file.Id}{expectExtension}");
                // An existing copy is reused only when its length and last write time both match
                // the source. Otherwise it is overwritten.
                bool needCopy = !File.Exists(previewFile);
                if (!needCopy)
                {
                    FileInfo sourceInfo = new FileInfo(file.SourcePath);
                    FileInfo targetInfo = new FileInfo(previewFile);
                    needCopy = sourceInfo.Length != targetInfo.Length ||
                               sourceInfo.LastWriteTimeUtc != targetInfo.LastWriteTimeUtc;
                }

                if (needCopy)
                {
                    File.Copy(file.SourcePath, previewFile, true);
                    // Stamping the source's write time onto the copy is what lets the check above
                    // recognise an up-to-date copy on the next call.
                    File.SetLastWriteTimeUtc(previewFile, File.GetLastWriteTimeUtc(file.SourcePath));
                }

                // For example, if FileName yields ".mov" and Id is 7, the result is
                // UltDataiCloudTemp\mov\7.mov.
                return previewFile;
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog($"GetPreviewPlayableFile failed: {file?.SourcePath}", e);
            }

            // If the copy fails, the method logs it and falls back to the original source path.
            return file?.SourcePath;
        }

        /// <summary>
        /// 删除预览临时文件夹目录
        /// </summary>
        public static void DeleteiCloudTemp()
        {
            // Removes the whole preview tree, including the thumbnails written by GetTempFile.
            CmdHelper.DelDir(_ultdataTempPath);
        }

        /// <summary>
        /// Deletes the folders in the backup folder that hold no backup of the history (left by
        /// backups that did not finish).
        /// </summary>
        public static void BackupDeleteExtraFiles()
        {
            if (!Directory.Exists(BackupHistoryPath))
            {
                return;
            }
            // Each record path is normalised to a full path with exactly one trailing backslash.
            // The prefix test then matches whole folder names only: Backup\123\ matches the folder
            // Backup\123 but not Backup\12.
            var recordPaths = HistoryRecordSqliteHelper.Instance.ReadAll()
                .Where(x => !string.IsNullOrEmpty(x.FolderPath))
                .Select(x => Path.GetFullPath(x.FolderPath).TrimEnd('\\') + "\\")
                .ToList();
            foreach (var dir in Directory.GetDirectories(BackupHistoryPath))
            {
                string prefix = Path.GetFullPath(dir).TrimEnd('\\') + "\\";
                // A top-level folder is kept when any history record's folder is that folder or
                // lies inside it. Every other folder is deleted.
                if (!recordPaths.Any(p => p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                {
                    CmdHelper.DelDir(dir);
                }
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        public static string CreateDir(string dir)
        {
            //权限不够，抛UnauthorizedAccessException异常
            try
            {
                //目录缓存存放路径
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    // The folder is marked hidden and system.
                    File.SetAttributes(dir, FileAttributes.Hidden | FileAttributes.System);
                }
            }
            catch (Exception ex)
            {
                ICR_LogHelper.WriteLog("CreateDir Failed: " + dir, ex);
            }

            // The path is returned even when creation failed, so callers cannot assume the folder
            // exists.
            return dir;
        }

        /// <summary>
        /// 获取Ultdata数据恢复存储根目录，依据上下文环境确定是备份目录还是默认目录
        /// </summary>
        /// <returns></returns>
        public static string GetUltdataSavePath()
        {
            // In Backup mode the result is a subfolder of the backup history folder, named from
            // the timestamp of _backupTime. In every other mode it is the shared save root.
            if (DataRecoveryMode.Backup == MainViewModel.Instance.DataRecoveryMode)
            {
               return Path.Combine(BackupHistoryPath, _backupTime.ToTimestamp().ToString());
            }
            else
            {
                return LargestDiskSpaceDirectory;
            }
        }

        /// <summary>
        /// 获取Ultdata数据恢复存储分析根目录，依据上下文环境确定是分析目录还是默认目录
        /// </summary>
        /// <returns></returns>
        public static string GetUltdataAnalysisPath(string deviceId = null)
        {
            if (DataRecoveryMode.Backup == MainViewModel.Instance.DataRecoveryMode)
            {
                // In Backup mode the base is the analysis history folder, or its deviceId
                // subfolder when an id is given. That base is passed through
                // PathUtil.GetNotExistFolderPath. Other modes share the save root.
                return PathUtil.GetNotExistFolderPath(string.IsNullOrEmpty(deviceId) ? AnalysisHistoryPath: Path.Combine(AnalysisHistoryPath, deviceId));
            }
            else
            {
                return LargestDiskSpaceDirectory;
            }
        }
        public static string GetFirmwarePath()
        {
            // Holds the value fixed in the static constructor, or its drive-root fallback.
            return FirmwareDownloadPath;
        }

        /// <summary>
        /// 获取固件下载路径
        /// </summary>
        /// <returns></returns>
        public static string SetFirmwareSaveDisk()
        {
            // Returns the root of the drive with the most free space among drives that are ready,
            // not FAT32 and not external. CD-ROM, network, removable, RAM and rootless drives are
            // excluded. For example, C: with 50 GB free and D: with 200 GB free gives D:\. Ties
            // keep the first drive listed. The result is empty when none qualifies, and C:\ when
            // any exception occurs.
            string strDeskPath = string.Empty;
            //获取所有硬盘设备列表
            try
            {
                long _MaxSpace = 0;

                //得到所有外置硬盘
                List<string> strLstExtHardDisk = DiskHelper.GetExternalHardDisks();
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    //获取所有硬盘设备列表
                    if (info.DriveType != DriveType.CDRom &&
                        info.DriveType != DriveType.Network &&
                        info.DriveType != DriveType.NoRootDirectory &&
                        info.DriveType != DriveType.Ram &&
                        info.DriveType != DriveType.Removable &&     //去掉可以移除的驱动器
                        info.IsReady &&
                        info.DriveFormat.ToLower() != "fat32" &&    //去除fat格式的
                        !strLstExtHardDisk.Contains(info.Name) &&   //排除外置存储设备
                        info.TotalFreeSpace > _MaxSpace)          //取剩余空间最大的一个驱动盘符
                    {
                        _MaxSpace = info.TotalFreeSpace;
                        strDeskPath = info.RootDirectory.Name;
                    }
                }
            }
            catch (Exception)
            {
                strDeskPath = @"C:\";
            }

            return strDeskPath;
        }

        /// <summary>
        /// 获取指定文件结尾名加后面的数的技术方案
        /// </summary>
        /// <param name="rootDir"></param>
        public static string GetUniqueFilePath(string rootDir, string fileName)
        {
            // Cleans the name, then adds (1), (2) and so on before the extension until no file has
            // that path. For example, if a.txt and a(1).txt exist, the result is a(2).txt. Only
            // files are checked, not folders.
            int i = 0;
            //一次性全部替换，不考虑如果是文件夹不能有后缀存在的情况
            fileName = ReplaceInvalidChars(fileName);
            var extension = ICR_PathHelper.GetExtension(fileName);
            if (string.IsNullOrWhiteSpace(extension))
            {
                // Without an extension the counter goes at the end, so "notes" becomes "notes(1)".
                string path = ICR_PathHelper.Combine(rootDir, fileName);
                while (File.Exists(path))
                {
                    i++;
                    path = ICR_PathHelper.Combine(rootDir, string.Format("{0}({1})", fileName, i));
                }

                return path;
            }
            else
            {
                string fileTailWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                string path = ICR_PathHelper.Combine(rootDir, fileTailWithoutExtension + extension);
                while (File.Exists(path))
                {
                    i++;
                    path = ICR_PathHelper.Combine(rootDir, string.Format("{0}({1}){2}", fileTailWithoutExtension, i, extension));
                }

                return path;
            }
        }

        /// <summary>
        /// 获取精确文件结尾名加后面的数的技术方案
        /// </summary>
        public static string GetUniqueFilePath(string rootDir, string nameNoExtension, string extension)
        {
            // Uses the same counter scheme with a caller-supplied extension. Only the name part is
            // cleaned, not the extension.
            int i = 0;
            //一次性全部替换，不考虑如果是文件夹不能有后缀存在的情况
            nameNoExtension = ReplaceInvalidChars(nameNoExtension);
            string path = ICR_PathHelper.Combine(rootDir, nameNoExtension + extension);
            
            while (File.Exists(path))
            {
                i++;
                path = ICR_PathHelper.Combine(rootDir, string.Format("{0}({1}){2}", nameNoExtension, i, extension));
            }

            return path;
        }


        /// <summary>
        /// Replaces each character that is invalid in file names with strNewChar, so "a:b?.txt"
        /// becomes "a_b_.txt". A name of exactly "." becomes "_".
        /// </summary>
        private static string ReplaceInvalidChars(string strFilePath, string strNewChar = "_")
        {
            if (strFilePath.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                {
                    strFilePath = strFilePath.Replace(invalidChar.ToString(), strNewChar);
                }
            }

            //特殊处理 并不是Path.GetInvalidFileNameChars内容,而是文件名为.时不允许
            if (strFilePath.Equals("."))
            {
                strFilePath = "_";
            }

            return strFilePath;
        }
    }

    /// <summary>
    /// Uses binary units, so 1 KB is 1024 bytes.
    /// </summary>
    public class FileSizeHelper
    {
        // Return file size

        private const int GB = 1024 * 1024 * 1024; //定义GB的计算常量
        private const int MB = 1024 * 1024; //定义MB的计算常量
        private const int KB = 1024; //定义KB的计算常量
         
        
        /// <summary>
        /// A missing file gives "0MB". Otherwise the largest unit of at least one is used, rounded
        /// to two places in the current culture's number format. For example, 1536 bytes gives
        /// 1.5KB and 500 bytes gives 500B.
        /// </summary>
        public static string GetFileSize(string filePath)
        {
            if(!File.Exists(filePath))
            {
                return "0MB";
            }

            FileInfo fileInfo = new FileInfo(filePath);
            long size = fileInfo.Length;

            if (size / GB >= 1) //如果当前Byte的值大于等于1GB
            {
                return (Math.Round(size / (float)GB, 2)).ToString() + "GB"; //将其转换成GB格式的字符串
            }

            if (size / MB >= 1) //如果当前Byte的值大于等于1MB
            {
                return (Math.Round(size / (float)MB, 2)).ToString() + "MB"; //将其转换成MB格式的字符串

            }

            return size / KB >= 1  //如果当前Byte的值大于等于1KB
                ? (Math.Round(size / (float)KB, 2)).ToString() + "KB"  //将其转换成KB格式的字符串
                : size.ToString() + "B"; //显示Byte值

        }

        /// <summary>
        /// 接受long内容而不是string string转long注定丢失局部精度
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public static string GetFileSize(long fileSize)
        {

            if (fileSize / GB >= 1) //如果当前Byte的值大于等于1GB
            {
                return (Math.Round(fileSize / (float)GB, 2)).ToString() + "GB"; //将其转换成GB格式的字符串
            }

            if (fileSize / MB >= 1) //如果当前Byte的值大于等于1MB
            {
                return (Math.Round(fileSize / (float)MB, 2)).ToString() + "MB"; //将其转换成MB格式的字符串

            }

            return fileSize / KB >= 1  //如果当前Byte的值大于等于1KB
                ? (Math.Round(fileSize / (float)KB, 2)).ToString() + "KB"  //将其转换成KB格式的字符串
                : fileSize.ToString() + "B"; //显示Byte值
        }

        /// <summary>
        /// Returns the raw byte length for sorting, or 0 for a missing file.
        /// </summary>
        public static long GetSortSize(String filePath)
        {
            if (!File.Exists(filePath))
            {
                return 0;
            }
            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }

        //计算文件的MD5

        public static string GetMD5HashFromFile(string fileName)
        {
            // Returns 32 lowercase hex characters. Any failure is rethrown as a plain Exception
            // that carries only the original message.
            try
            {
                FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                file.Dispose();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail, error:" + ex.Message);
            }
        }

        #region  计算机文件的MD5?

        public static string GetMD5File(string fileName)
        {
            // Unlike GetMD5HashFromFile, this gives uppercase hex. It returns an empty string for
            // a missing file or a failed hash.
            return HashFile(fileName, "md5");
        }

        #endregion

        #region 计算文件的SHA1值

        public static string GetSHA1File(string fileName)
        {
            return HashFile(fileName, "sha1");
        }

        #endregion

        #region 计算文件的哈希值，仅通过文件流读取算法可以重复使用
        private static string HashFile(string fileName, string algName)
        {
            if (!File.Exists(fileName))
                return string.Empty;

            // FileShare.ReadWrite lets a file be hashed while other processes still have it open
            // for writing.
            using (FileStream fs = new FileStream(fileName, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    return ByteArrayToHexString(HashData(fs, algName));

                }
                catch (Exception ex)
                {
                    ICR_LogHelper.WriteLog("Calculate hash value:" + ex.Message, ex);
                    fs.Close();

                    return string.Empty;
                }
            }
        }

        // 计算字节数组或文件流的哈希值，用于计算多个数据的哈希值，不需要关闭 hashAlgorithm
        private static byte[] HashData(Stream stream, string algName)
        {
            // Only "sha1" or "md5" are accepted, in any letter case. Any other name throws, and
            // HashFile turns that into an empty result.
            if (algName == null)
                throw new ArgumentNullException("algName 不能为 null");

            HashAlgorithm hashAlgorithm;
            if (string.Compare(algName, "sha1", true) == 0)
                hashAlgorithm = System.Security.Cryptography.SHA1.Create();
            else if (string.Compare(algName, "md5", true) == 0)
                hashAlgorithm = System.Security.Cryptography.MD5.Create();
            else
                throw new Exception("algName 只能使用 sha1 或 md5");

            return hashAlgorithm.ComputeHash(stream);
        }

        // 将字节数组格式化成 Hash 字符串格式
        private static string ByteArrayToHexString(byte[] buf)
        {
            // For example, bytes 0xAB, 0x01 become "AB01".
            return BitConverter.ToString(buf).Replace("-", "");
        }
        #endregion
    }
}
