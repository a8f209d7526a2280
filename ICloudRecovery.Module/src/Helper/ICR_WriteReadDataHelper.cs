using System;
using System.IO;
using System.Text;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Small text files: stamps written beside downloads and the record of where a purchase or
    /// registration was started.
    /// </summary>
    public static class ICR_WriteReadDataHelper
    {
        public static void WriteData(string path, string data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data, Encoding.UTF8);
        }

        /// <summary>
        /// The text of the file (trimmed when asked), or an empty string when there is no file.
        /// </summary>
        public static string ReadData(string path, bool trim)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            string data = File.ReadAllText(path, Encoding.UTF8);
            return trim ? data.Trim() : data;
        }

        /// <summary>
        /// Records where a purchase or registration was started (e.g. "ShopCartiCon") under the
        /// given name, in the module's data folder.
        /// </summary>
        public static void WriteBuyOrRegisterInfo(string source, string name)
        {
            WriteData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iCloudCommondbs", name + ".txt"), source);
        }
    }
}
