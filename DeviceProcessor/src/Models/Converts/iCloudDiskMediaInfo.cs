/*
 * One file in an iCloud Drive listing: name, extension, size and media type, with Id and
 * DownloadId kept as separate values.
 */
using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// iCloud云盘文件
    /// </summary>
    public class iCloudDiskMediaInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Ext { get; set; }
        public long Size { get; set; }
        public string DownloadId { get; set; }
        public MediaType MediaType { get; set; }
    }
}
