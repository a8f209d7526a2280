/*
 * Device mode states, numbered implicitly from 0 with DFU first.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum DeviceModeState
    {
        DFU,
        RecoveryIsExit,
        RecoveryExitSuccess,
        RecoveryExitPrepair
    }
}
