/*
 * Answers firmware lookups from an in-memory dictionary and declares the XML shapes of a Firmwares
 * document holding per-device FirmwareInfo entries. The constructor runs InitFirmwareFile before
 * any lookup can happen. A helper downloads a gzip-compressed property list from the iTunes
 * version-check endpoint and parses it into a dictionary node. Another helper maps a DataRow to a
 * MobileDeviceSoftwareVersion.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Data;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using CYSAREX.Native;
using TS.Common.PList;
using static System.Data.DataRowExtensions;
using System.Xml.Serialization;
using TS.Common.PList.Nodes;
using System.IO.Compression;

namespace ComponentPart.Services
{
    /// <summary>
    /// One device entry: the device type is an XML attribute and the firmware details are a nested
    /// FirmwareInfo element.
    /// </summary>
    public class MobileDeviceSoftwareVersion
    {
        [XmlAttribute("DeviceType")]
        public String DeviceType { set; get; }
        [XmlElement("FirmwareInfo")]
        public CYSAREX.Native.FirmwareInfo Info { set; get; }
    }

    /// <summary>
    /// Root Firmwares element with an ID attribute. Because the list carries XmlElement, its items
    /// appear as repeated DeviceSoftwareVersion children with no wrapping element.
    /// </summary>
    [XmlRoot("Firmwares")]
    public class MobileDeviceSoftwareVersionsByVersion
    {
        [XmlAttribute("ID")]
        public String ID { set; get; }
        [XmlElement("DeviceSoftwareVersion")]
        public List<MobileDeviceSoftwareVersion> DeviceSoftwareVersion { set; get; }
    }

    public partial class FirmwareFromOfficialService : IFirmwareService
    {
        private MobileDeviceSoftwareVersionsByVersion netVersion = null;
        private Dictionary<String, CYSAREX.Native.FirmwareInfo> firmwareInfoDic = new Dictionary<String, CYSAREX.Native.FirmwareInfo>();

        public FirmwareFromOfficialService()
        {
            InitFirmwareFile();
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return (errors == SslPolicyErrors.None);
        }

        /// <summary>
        /// Sends an empty POST that asks for gzip, decompresses the whole body into memory, and
        /// parses it as a property list. The result is null when the root is not a dictionary.
        /// Request and parse errors propagate to the caller.
        /// </summary>
        private DictionaryNode DownloadFirmwareVersionInfo()
        {
            String api = "https://itunes.apple.com/WebObjects/MZStore.woa/wa/com.apple.jingle.appserver.client.MZITunesClientCheck/version";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(api);

            if (api.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                request = WebRequest.Create(api) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(api) as HttpWebRequest;
            }

            request.Headers.Add("Accept-Encoding", "gzip");
            request.Method = "POST";
            request.KeepAlive = false;
            request.Timeout = 20000;
            request.ReadWriteTimeout = 10000;
            request.ContentLength = 0;
            request.AllowWriteStreamBuffering = false;

            DictionaryNode dic;

            try
            {
                using (WebResponse response = request.GetResponse())
                using (System.IO.Stream responseStream = response.GetResponseStream())
                {
                    GZipStream gzipStream = new GZipStream(responseStream, CompressionMode.Decompress);
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        gzipStream.CopyTo(memoryStream);
                        // Rewinds the buffer so PList.Load reads from the first decompressed byte
                        // rather than from the end.
                        memoryStream.Position = 0;
                        dic = PList.Load(memoryStream) as DictionaryNode;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dic;
        }

        /// <summary>
        /// Copies only the DeviceType column; Info is a new FirmwareInfo with every field empty.
        /// DataRowExtensions.Field returns null for a DBNull cell.
        /// </summary>
        private MobileDeviceSoftwareVersion ConvertDataRowToMobileDeviceSoftwareVersion(DataRow row)
        {
            return new MobileDeviceSoftwareVersion()
            {
                DeviceType = DataRowExtensions.Field<String>(row, "DeviceType"),
                Info = new CYSAREX.Native.FirmwareInfo()
            };
        }

        /// <summary>
        /// Returns the stored record for an exact, case-sensitive key match and null otherwise. A
        /// null key makes ContainsKey throw ArgumentNullException, which the empty catch turns into
        /// a null result.
        /// </summary>
        public CYSAREX.Native.FirmwareInfo GetFirmwareInfo(String key)
        {
            try
            {
                if (firmwareInfoDic != null && firmwareInfoDic.ContainsKey(key))
                {
                    return firmwareInfoDic[key];
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
