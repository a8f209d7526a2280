using System;
using System.Collections.Generic;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// What a finished iCloud scan saved: where its results are kept and what it found.
    /// </summary>
    public class ICloudHistoryInfo
    {
        /// <summary>
        /// The archive holding the scanned data.
        /// </summary>
        public string SaveFilePath { get; set; }

        public int ScanResultCode { get; set; }

        public DateTime ScanTime { get; set; }

        public long FileCount { get; set; }

        /// <summary>
        /// Total size in bytes.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// The categories scanned and their item counts.
        /// </summary>
        public Dictionary<ICloudTypeNumber, int> ScanTypes { get; set; }
    }
}
