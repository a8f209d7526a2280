/*
 * Builds the firmware catalogue from the official version list, which is a plist dictionary. It
 * walks the list from version groups to device types to builds, and turns each build's Restore
 * dictionary into a FirmwareInfo. firmwareInfoDic keeps one entry per device type, and IsNewer
 * decides when a later candidate replaces it. Nodes of the wrong shape are skipped one by one, so
 * one bad node does not stop the walk. After the walk, netVersion's list is rebuilt from the
 * dictionary. GetString and IsNewer are the only helpers the walk needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYSAREX.Native;
using TS.Common.PList.Nodes;

namespace ComponentPart.Services
{
    public partial class FirmwareFromOfficialService
    {
        /// <summary>
        /// Fills netVersion and firmwareInfoDic from the official version list: for each device type,
        /// the restore entry with the highest ProductVersion. A failed download leaves both empty.
        /// </summary>
        private void InitFirmwareFile()
        {
            DictionaryNode root;
            try
            {
                root = DownloadFirmwareVersionInfo();
            }
            catch
            {
                // Any exception from the download ends the fill quietly, so callers get no error
                // back.
                return;
            }
            // The root must hold a MobileDeviceSoftwareVersionsByVersion dictionary; otherwise
            // netVersion is never created here.
            if (root == null || !root.TryGetValue("MobileDeviceSoftwareVersionsByVersion", out PNode byVersion) || !(byVersion is DictionaryNode groups))
            {
                return;
            }
            netVersion = new MobileDeviceSoftwareVersionsByVersion() { DeviceSoftwareVersion = new List<MobileDeviceSoftwareVersion>() };
            foreach (String groupId in groups.Keys)
            {
                if (!(groups[groupId] is DictionaryNode group) || !group.TryGetValue("MobileDeviceSoftwareVersions", out PNode versions) || !(versions is DictionaryNode devices))
                {
                    continue;
                }
                // Each group that has a device dictionary overwrites ID, so the last such group in
                // key order wins.
                netVersion.ID = groupId;
                foreach (String deviceType in devices.Keys)
                {
                    if (!(devices[deviceType] is DictionaryNode builds))
                    {
                        continue;
                    }
                    foreach (String buildId in builds.Keys)
                    {
                        // A build without a Restore dictionary is skipped.
                        if (!(builds[buildId] is DictionaryNode build) || !build.TryGetValue("Restore", out PNode restoreNode) || !(restoreNode is DictionaryNode restore))
                        {
                            continue;
                        }
                        // BuildId falls back to the build's key when Restore has no BuildVersion,
                        // and Identifier and Device both carry the device type.
                        FirmwareInfo info = new FirmwareInfo()
                        {
                            Identifier = deviceType,
                            Device = deviceType,
                            Version = GetString(restore, "ProductVersion"),
                            BuildId = GetString(restore, "BuildVersion") ?? buildId,
                            Sha1Sum = GetString(restore, "FirmwareSHA1"),
                            Url = GetString(restore, "FirmwareURL"),
                        };
                        // A missing FirmwareURL gives a null Url, and GetFileName then returns
                        // null.
                        info.Filename = Path.GetFileName(info.Url);
                        // The first entry for a device type is always stored. For example, a later
                        // 17.0 replaces a stored 16.5 because 17.0 > 16.5, but an unparsable
                        // version never replaces an entry.
                        if (!firmwareInfoDic.TryGetValue(deviceType, out FirmwareInfo known) || IsNewer(info.Version, known.Version))
                        {
                            firmwareInfoDic[deviceType] = info;
                        }
                    }
                }
            }
            // The list is filled from the whole dictionary, including any entries it already held
            // before this call.
            foreach (KeyValuePair<String, FirmwareInfo> pair in firmwareInfoDic)
            {
                netVersion.DeviceSoftwareVersion.Add(new MobileDeviceSoftwareVersion() { DeviceType = pair.Key, Info = pair.Value });
            }
        }

        private static String GetString(DictionaryNode dic, String key)
        {
            // Returns null when the key is missing or its node is not a StringNode.
            return dic.TryGetValue(key, out PNode node) ? (node as StringNode)?.Value : null;
        }

        private static bool IsNewer(String version, String than)
        {
            Version.TryParse(version, out Version a);
            Version.TryParse(than, out Version b);
            // A parsable candidate beats an unparsable current version.
            return a != null && (b == null || a > b);
        }
    }
}
