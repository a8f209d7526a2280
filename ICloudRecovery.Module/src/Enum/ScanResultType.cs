/*
 * Scan states numbered from 0, so an unset value reads as Scanning.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum ScanResultType
    {
        Scanning,
        Completed,
        Stoped,
        Opened
    }
}
