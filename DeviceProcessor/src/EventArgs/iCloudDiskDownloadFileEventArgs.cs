using System;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// iCloud下载委托
    /// </summary>
    public class iCloudDiskDownloadFileEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="iCloudDiskDownloadFileEventArgs"/> class.
        /// </summary>
        /// <param name="downloadId">Download identifier.</param>
        /// <param name="path">Path.</param>
        public iCloudDiskDownloadFileEventArgs(String downloadId, String path)
        {
            // The values are set only here and the setters are private, so they cannot change
            // after the event is created.
            DownloadId = downloadId;
            Path = path;
        }

        /// <summary>
        /// 下载ID
        /// </summary>
        public String DownloadId { get; private set; }

        /// <summary>
        /// 应用下载目录
        /// </summary>
        public String Path { get; private set; }
    }
}
