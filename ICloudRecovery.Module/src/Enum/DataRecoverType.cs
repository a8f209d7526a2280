/*
 * Where recovered data goes: to the computer or back to the device, numbered 0 and 1.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    //数据恢复方式
    public enum DataRecoverType
    {
        RecoverToPC,
        RecoverToDevice
    }
}
