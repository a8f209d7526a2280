/*
 * Holds device-side constants: candidate folder fragments for iTunes backups and a map from
 * manufacturer name strings to ManufacturerType values.
 */
using DeviceProcessor.Enums.Interlayers;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DeviceProcessor.Models.Constants
{
    /// <summary>
    /// The backup paths begin with a backslash and carry no drive, so each one is a fragment that
    /// must follow a root directory, and the list is tried in its declared order. Manufacturer keys
    /// are lowercase, and the default ConcurrentDictionary comparer is case-sensitive, so a value
    /// such as Xiaomi matches only after lowercasing. The key qualcomm yields
    /// ManufacturerType.Vivo.
    /// </summary>
    class DeviceConstant
    {
        /// <summary>
        /// iTunes备份路径
        /// </summary>
        internal static readonly List<string> ITunesBackupPaths = new List<string>
        {
            "\\AppData\\Roaming\\Apple Computer\\MobileSync\\Backup",
            "\\AppData\\Roaming\\Apple Computer\\MobileSync",
            "\\Apple\\MobileSync\\Backup",
        }; 


        /// <summary>
        /// 厂家配置
        /// </summary>
        internal static readonly ConcurrentDictionary<string,ManufacturerType> ManufacturerTypes = new ConcurrentDictionary<string, ManufacturerType>
        {
            ["xiaomi"] = ManufacturerType.Xiaomi,
            ["huawei"] = ManufacturerType.Huawei,
            ["samsung"] = ManufacturerType.Samsung,
            ["oneplus"] = ManufacturerType.OnePlus,
            ["vivo"] = ManufacturerType.Vivo,
            ["qualcomm"] = ManufacturerType.Vivo,
            ["oppo"] = ManufacturerType.Oppo,
            ["meizu"] = ManufacturerType.Meizu,
            ["asus"] = ManufacturerType.Asus,
            ["lge"] = ManufacturerType.LG,
            ["google"] = ManufacturerType.Google,
            ["htc"] = ManufacturerType.Htc,
            ["motorola"] = ManufacturerType.Motorola,
            ["sony"] = ManufacturerType.Sony,
            ["lenovo"] = ManufacturerType.Lenovo,
        };
    }
}
