/*
 * Per-file download states; NetworkError and LackOfSpace reuse two DownloadErrorType names as
 * statuses.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum DownloadFileStatus
    {
        NotDownload,
        Downloading,
        DownloadSuccess,
        DownloadFailed,
        FileExpired,
        NetworkError,
        LackOfSpace
    }
}
