using SqlSugar;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// A downloaded iCloud file: the download id it came from, where it was saved and the
    /// first-frame image of a video.
    /// </summary>
    public class NetworkFileInfo
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string DownloadID { get; set; }

        public string Path { get; set; }

        public string VideoImage { get; set; }
    }
}
