/*
 * Defines two plain data holders: a list of device records, and a record that pairs a device
 * string with an integer index.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModel;
using System.Collections.Generic;
using ICloudRecovery.Module.Helper;
using Newtonsoft.Json;
using ICloudRecovery.Module.Model.iCloud;
using ProtoBuf;

namespace ICloudRecovery.Module.Manager
{
    public class AllDevicesList
    {
        public List<DeviceRecord> devices { get; set; }
    }

    public class DeviceRecord
    {
        public string device { get; set; }
        public int index { get; set; }
    }
}
