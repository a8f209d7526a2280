/*
 * Reads the metadata of a backup folder from its property-list files into private fields, which
 * the getters then return. Parse resets every field and stores the folder path. It then reads
 * Manifest.plist (falling back to Snapshot/Manifest.plist) and after that Info.plist, so a date
 * found in Info.plist replaces the manifest's date. Only the manifest read decides what Parse
 * returns; the Info.plist read is best-effort. The folder size is not read during parsing:
 * UpdateBackupSize computes it on request and caches it until the next Reset.
 */
using System;
using System.Security.Cryptography;
using AppService.Core;
using ICloudRecovery.Module.Manager;
using TS.Common;
using TS.Common.Helper;
using TS.Common.PList;
using TS.Common.PList.Nodes;
using TS.Foundation.Message.Device;
using System.IO;
using System.Runtime.Serialization.Json;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 备份文件的
    /// </summary>
    public class BackupInfoHelper
    {

        private string m_Path = "";
        private string m_Version = "";
        private string m_Name = "";
        private string m_Display = "";
        private DateTime m_Date;
        private string m_Phone = "";
        private string m_ProductType = "";
        private string m_ProductVersion = "";
        private string m_SerialNumber = "";
        private string m_uuid = "";
        private long m_Size = 0;
        /// <summary>
        /// Default used when Info.plist has no "Options" string that parses as a uint; Reset
        /// restores this all-bits-set value rather than zero.
        /// </summary>
        private uint m_Options = 0xFFFFFFFF;
        private bool m_IsEncrypted = false;
        private bool m_IsCustomized = false;

        public BackupInfoHelper()        
        {
            Reset();
        }

        public void Reset() 
        {
            m_Path = "";
            m_Version = "";
            m_Name = "";
            m_Display = "";
            m_Phone = "";
            m_ProductType = "";
            m_ProductVersion = "";
            m_SerialNumber = "";
            m_uuid = "";
            // new DateTime() equals DateTime.MinValue, so a backup whose plists carry no date node
            // reports that value from GetDate.
            m_Date = new DateTime();
            m_Size = 0;
            m_Options = 0xFFFFFFFF;
            m_IsEncrypted = false;
            m_IsCustomized = false;
        }

        /// <summary>
        /// 解析备份信息
        /// </summary>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public bool Parse(string localPath)
        {
            // A null or empty path returns before Reset, so the values from any earlier successful
            // Parse stay readable.
            if (string.IsNullOrEmpty(localPath))
                return false;

            Reset();

            // The path must be stored before either plist reader runs, because both build their
            // file names with Path.Combine on m_Path.
            m_Path = localPath;

            // The manifest is read first so that Info.plist's "Last Backup Date", read second,
            // overwrites the manifest's "Date" when both exist; ParseInfoPlist's result is
            // discarded.
            bool bRet = ParseManifestPlist();
            ParseInfoPlist();

            return bRet;
        }

        public string GetPath() 
        {
            return m_Path;
        }

        public string GetVersion() 
        {
            return m_Version;
        }

        public string GetName() 
        {
            return m_Name;
        }

        public string GetDisplay() 
        {
            return m_Display;
        }

        public DateTime GetDate() 
        {
            return m_Date;
        }

        public string GetPhone() 
        {
            return m_Phone;
        }

        public string GetProductType() 
        {
            return m_ProductType;
        }

        public string GetProductVersion() 
        {
            return m_ProductVersion;
        }

        public string GetSerial() 
        {
            return m_SerialNumber;
        }

        public string GetUuid() 
        {
            return m_uuid;
        }

        public bool IsEncrypted() 
        {
            return m_IsEncrypted;
        }

        public bool IsCustomized() 
        {
            return m_IsCustomized;
        }

        public uint GetOptions()
        {
            return m_Options;
        }

        public bool UpdateBackupSize()
        {
            // The size is computed only while it is zero or negative, so repeated calls reuse the
            // first result until Reset clears it; the method returns true in every case.
            if (m_Size <= 0)
            {
                m_Size = DiskHelper.GetFolderSize(m_Path);
            }
            return true;
        }

        public long GetSize() 
        {
            return m_Size;
        }

        public bool ParseManifestPlist()
        {
            FileStream fin = null;
            bool bRet = false;

            // The root folder is checked first and the Snapshot subfolder second; if neither holds
            // the file, the method returns false and all fields keep their Reset defaults.
            string plistFile = Path.Combine(m_Path, "Manifest.plist");
            if (!File.Exists(plistFile))
            {
                plistFile = Path.Combine(m_Path,"Snapshot", "Manifest.plist");
                if(!File.Exists(plistFile))
                    return bRet;
            }

            DictionaryNode root = null;
            try
            {
                // FileShare.ReadWrite allows the open to succeed while another process still has
                // the file open for writing.
                fin = new FileStream(plistFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Load errors are swallowed and leave root null, as does a root that is not a
                // dictionary; in both cases the method returns false, and the stream is still
                // disposed further down.
                root = PList.Load(fin) as DictionaryNode;
            }
            catch (Exception e)
            {

            }
            if (root != null)
            {
                PNode node = null;
                if (root.TryGetValue("Date", out node))
                {
                    // A "Date" value of any other node type is ignored, which leaves the Reset
                    // default in place.
                    DateNode datenode = node as DateNode;
                    if (datenode != null)
                        m_Date = datenode.Value;
                }

                if (root.TryGetValue("IsEncrypted", out node))
                {
                    BooleanNode boolNode = node as BooleanNode;
                    if (boolNode != null)
                    {
                        m_IsEncrypted = boolNode.Value;
                    }
                }


                // bRet becomes true only when a "Lockdown" dictionary exists, so a manifest that
                // has Date and IsEncrypted but no Lockdown still returns false after setting those
                // two fields.
                if (root.TryGetValue("Lockdown", out node))
                {
                    DictionaryNode dict = node as DictionaryNode;
                    if (dict.TryGetValue("BuildVersion", out node))
                    {
                        StringNode stringNode1 = node as StringNode;
                        m_Version = stringNode1.Value;
                    }
                    if (dict.TryGetValue("DeviceName", out node))
                    {
                        // The device name fills both m_Name and m_Display, which therefore start
                        // out identical after every parse.
                        StringNode stringNode2 = node as StringNode;
                        m_Name = stringNode2.Value;
                        m_Display = stringNode2.Value;
                    }
                    if (dict.TryGetValue("ProductType", out node))
                    {
                        StringNode stringNode3 = node as StringNode;
                        m_ProductType = stringNode3.Value;
                    }
                    if (dict.TryGetValue("ProductVersion", out node))
                    {
                        StringNode stringNode4 = node as StringNode;
                        m_ProductVersion = stringNode4.Value;
                    }
                    if (dict.TryGetValue("SerialNumber", out node))
                    {
                        StringNode stringNode5 = node as StringNode;
                        m_SerialNumber = stringNode5.Value;
                    }
                    if (dict.TryGetValue("UniqueDeviceID", out node))
                    {
                        StringNode stringNode6 = node as StringNode;
                        m_uuid = stringNode6.Value;
                    }
                    bRet = true;
                }
            }
            // The stream is disposed here instead of in a finally block; this line is reached on
            // every path after the open, including a failed load.
            if (fin != null)
            {
                fin.Dispose();
                fin = null;
            }

            return bRet;
        }

        public bool ParseInfoPlist()
        {

            FileStream fin = null;
            bool bRet = false;

            string plistFile = Path.Combine(m_Path, "Info.plist");
            // Unlike the manifest, Info.plist is looked for only in the folder root, never under
            // Snapshot.
            if (File.Exists(plistFile))
            {
                DictionaryNode root = null;
                try
                {
                    fin = new FileStream(plistFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    root = PList.Load(fin) as DictionaryNode;
                }
                catch (Exception e)
                {

                }
                if (root != null)
                {

                    PNode node = null;
                    // This overwrites any date taken from the manifest, so a backup that has both
                    // files reports Info.plist's date.
                    if (root.TryGetValue("Last Backup Date", out node))
                    {
                        DateNode datenode = node as DateNode;
                        if (datenode != null)
                            m_Date = datenode.Value;
                    }

                    if (root.TryGetValue("IsCustomized", out node))
                    {
                        BooleanNode boolNode = node as BooleanNode;
                        if (boolNode != null)
                        {
                            m_IsCustomized = boolNode.Value;
                        }
                    }

                    if (root.TryGetValue("Options", out node))
                    {
                        // "Options" is read only when it is stored as a string node; integer nodes
                        // are skipped.
                        StringNode stringNode = node as StringNode;
                        if (stringNode != null)
                        {
                            uint dwResult = 0;
                            // The string parses as a decimal uint: "12" gives 12, while text such
                            // as "-1" or "abc" fails and keeps 0xFFFFFFFF.
                            if (uint.TryParse(stringNode.Value, out dwResult))
                            {
                                m_Options = dwResult;
                            }
                        }
                    }
                    // This is true whenever the root dictionary loaded, even if none of the three
                    // keys were present.
                    bRet = true;
                }
            }

            if (fin != null)
            {
                fin.Dispose();
                fin = null;
            }

            return bRet;
        }

    }
}
