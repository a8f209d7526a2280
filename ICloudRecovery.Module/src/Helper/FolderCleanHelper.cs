/*
 * Deletes directory content in best-effort passes logged through log4net and returns a text
 * summary. Both methods first replace the given path with its parent directory, so a path such as
 * C:\data\cache\x.db leads to clearing C:\data\cache. Each file or folder deletion is tried on its
 * own. A failure is logged and the loop continues, so the completion line is appended even when
 * some items remain.
 */
using log4net;
using System;
using System.IO;

namespace ICloudRecovery.Module.Helper
{
    public static class FolderCleanHelper
    {
        private static ILog logger = LogManager.GetLogger("FolderCleanHelper");

        /// <summary>
        /// 遍历指定文件夹，并删除其中所有的文件和文件夹
        /// </summary>
        /// <param name="folderPath"></param>
        public static string DeleteAllContent(string folderPath)
        {
            string resultString = string.Empty;

            // The path must have a parent: for a root such as C:\, GetParent returns null and
            // FullName throws before anything is deleted.
            folderPath = Directory.GetParent(folderPath).FullName;
            if (!Directory.Exists(folderPath))
            {
                logger.Info("NO Exists folderPath");
                return resultString;
            }
            
            // 2. 清空文件夹里的所有文件 
            string[] filePaths = Directory.GetFiles(folderPath);
            // Files are deleted before subdirectories. A read-only file makes File.Delete throw
            // UnauthorizedAccessException, which is only logged, so that file stays.
            foreach (var filePath in filePaths)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (UnauthorizedAccessException)
                {
                    logger.Info("NO UnauthorizedAccessException");
                }
                catch (IOException)
                {
                    logger.Info("IOException");
                }
                catch (Exception ex)
                {
                    logger.Info(string.Format("DeletException:{0}", ex));
                }
            }
            // 3.清空文件夹下的所有文件夹
            string[] dirPaths = Directory.GetDirectories(folderPath);
            foreach (var dirPath in dirPaths)
            {
                try
                {
                    // The delete is recursive. A locked item inside the subtree makes the call
                    // fail with the exception logged, possibly after part of the subtree is
                    // already gone.
                    Directory.Delete(dirPath, true);
                }
                catch (UnauthorizedAccessException)
                {
                    logger.Info("NO UnauthorizedAccessException");
                }
                catch (IOException)
                {
                    logger.Info("IOException");
                }
                catch (Exception ex)
                {
                    logger.Info(string.Format("DeletException:{0}", ex));
                }
            }
            // The summary reports only that the pass finished, not how many items failed.
            resultString = resultString + "全部清理操作执行完毕" + Environment.NewLine;

            return resultString;
        }


        /// <summary>
        /// 仅删除指定文件夹下名称以 chunk_ 开头的所有文件夹（不区分大小写），忽略文件。
        /// </summary>
        /// <param name="parentPath">要扫描的父目录，例如 @"D:\parent"</param>
        /// <param name="ignoreCase">是否忽略大小写，默认为 true</param>
        public static string DeleteChunkPrefixFolders(string parentPath, bool ignoreCase = true)
        {
            string resultString = string.Empty;

            parentPath = Directory.GetParent(parentPath).FullName;
            if (!Directory.Exists(parentPath))
            {
                logger.Info("NO Exists folderPath");
                return resultString;
            }

            // ignoreCase chooses between two ordinal comparisons, so the current culture never
            // affects the prefix match.
            var comp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            // 遍历一级子目录
            foreach (var dirPath in Directory.GetDirectories(parentPath))
            {
                var dirInfo = new DirectoryInfo(dirPath);
                // Only first-level subdirectories are tested, so deeper chunk_ folders and all
                // files are left alone. With ignoreCase true, CHUNK_01 matches; with false it does
                // not.
                if (dirInfo.Name.StartsWith("chunk_", comp))
                {
                    try
                    {
                        Directory.Delete(dirPath, true);
                        // Only successful deletions are listed. Failures appear in the log alone.
                        resultString = resultString + "成功删除：" + dirPath + Environment.NewLine;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        logger.Info("NO UnauthorizedAccessException");
                    }
                    catch (IOException)
                    {
                        logger.Info("IOException");
                    }
                    catch (Exception ex)
                    {
                        logger.Info(string.Format("DeletException:{0}", ex));
                    }

                }
            }
            resultString = resultString + "chunk_ 目录清理操作执行完毕" + Environment.NewLine;

            return resultString;
        }
    }
}
