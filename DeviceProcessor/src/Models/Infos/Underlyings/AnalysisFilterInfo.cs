/*
 * Bundle of paths handed to the analysis engine: a package type, a temp folder, one object with
 * the paths of the app data files, and extra values.
 */
namespace DeviceProcessor.Models.Infos.Underlyings
{
    /// <summary>
    /// 交给解析引擎的文件路径信息
    /// </summary>
    public class AnalysisFilterInfo
    {
        public int PackageType { get; set; }
        public string TempFolder { get; set; }
        public AnalysisFilterFileObject PrimaryFileObject { get; set; }
        public AnalysisFilterOtherInfo OtherInfo { get; set; }
        /// <summary>
        /// The property name is spelled AddtionalParam, and any reader that looks it up by name
        /// must use that spelling.
        /// </summary>
        public string AddtionalParam { get; set; }
    }

    public class AnalysisFilterFileObject
    {
        public string MsgFilePath { get; set; }
        public string NameFilePath { get; set; }
        public string OwnerPlistFilePath { get; set; }
        public string LineFilePath { get; set; }
        public string WaFilePath { get; set; }
        public string WaFilesPath { get; set; }
    }

    public class AnalysisFilterOtherInfo
    {
        /// <summary>
        /// HasSubDir is a string rather than a bool, so the engine reads its text.
        /// </summary>
        public string HasSubDir { get; set; }
    }
}
