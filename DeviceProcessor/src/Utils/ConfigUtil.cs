/*
 * Holds process-wide settings: the ffmpeg path is stored in ConfigVariable, and the
 * message-database folder is kept in a static field.
 */
using DeviceProcessor.Models.Variables;
using System.IO;

namespace DeviceProcessor.Utils
{
    public class ConfigUtil
    {
        #region 设置ffmpeg路径 =SetFfmpegPath(string path)
        /// <summary>
        /// 设置ffmpeg路径
        /// </summary>
        /// <param name="path">路径</param>
        public static void SetFfmpegPath(string path)
        {
            ConfigVariable.Ffmpeg = path;
        }
        #endregion

        #region 数据库地址 -string _dbFolderPath =SetMsgDbFolderPath(string path) +GetDbFolderPath()
        /// <summary>
        /// Null until it is set, or until GetDbFolderPath fills in the default.
        /// </summary>
        private static string _dbFolderPath;
        
        public static void SetMsgDbFolderPath(string path)
        {
            _dbFolderPath = path;
        }

        internal static string GetDbFolderPath()
        {
            // Setting an empty path makes the next call fall back to the default folder, MsgDbs
            // under the common application data folder. The default is then stored and reused.
            if(!string.IsNullOrEmpty(_dbFolderPath))
                return _dbFolderPath;
            _dbFolderPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MsgDbs");
            return _dbFolderPath;
        }
        #endregion
    }
}
