using System.IO;

namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 路径操作
    /// </summary>
    public static class PathUtil
    {
        /// <summary>
        /// A null or empty path gives null.
        /// </summary>
        public static string GetFileName(string path)
        {
            return string.IsNullOrEmpty(path) ? null : Path.GetFileName(path);
        }

        public static string GetExtension(string path)
        {
            return string.IsNullOrEmpty(path) ? null : Path.GetExtension(path);
        }

        /// <summary>
        /// The folder itself when it does not exist yet, otherwise the first free "folder(n)".
        /// </summary>
        public static string GetNotExistFolderPath(string folderPath)
        {
            var path = folderPath;
            var index = 1;
            while (Directory.Exists(path))
            {
                path = $"{folderPath}({index})";
                index++;
            }
            return path;
        }
    }
}
