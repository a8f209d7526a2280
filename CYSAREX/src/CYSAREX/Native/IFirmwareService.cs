/*
 * Contract for resolving a device type string to a FirmwareInfo.
 */
using System;

namespace CYSAREX.Native
{
    public interface IFirmwareService
    {
        FirmwareInfo GetFirmwareInfo(String deviceType);
    }
}
