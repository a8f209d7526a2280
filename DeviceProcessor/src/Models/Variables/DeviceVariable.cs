using System.Collections.Concurrent;
using DeviceProcessor.Bases;

namespace DeviceProcessor.Models.Variables
{
    /// <summary>
    /// 已连接的设备，按设备ID
    /// </summary>
    public static class DeviceVariable
    {
        public static readonly ConcurrentDictionary<string, DeviceContextBase> Devices = new ConcurrentDictionary<string, DeviceContextBase>();
    }
}
