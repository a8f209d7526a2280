/*
 * Media groupings; the four App members come first, holding values 0 to 3.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 文件类型枚举
    /// </summary>
    public enum FileMediaType
    {
        AppPhoto,
        AppVideo,
        AppDocument,
        AppAudio,
        //云备份
        iCloud,
        Videos,
        Music
    }
}
