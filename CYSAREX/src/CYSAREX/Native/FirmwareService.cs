/*
 * Looks up the latest firmware for a device identifier by querying the ipsw.me JSON API in two
 * formats, falling back to FirmwareFromOfficialService when both yield nothing. Each lookup builds
 * a callback that parses the response stream into a FirmwareInfo kept in a captured local, then
 * hands it to RequestWebapi. RequestWebapi sends the request with POST and then GET, stopping at
 * the first attempt whose callback reports success. The lookup returns whatever the callback left
 * in that local, so null means no attempt produced data. Two further helpers read the same v4
 * response, one to pick a signed firmware below a given version and one to list every signed
 * firmware.
 */
using ComponentPart.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using TS.Common.Helper;

namespace CYSAREX.Native
{
    /// <summary>
    /// Flat record of one firmware build, filled by JSON deserialization in the v2 lookup, field by
    /// field from v4 JSON, or as an XML element under MobileDeviceSoftwareVersion. Every field
    /// except Signed is a string, including Size and both dates, kept as the source gave them.
    /// </summary>
    public class FirmwareInfo
    {
        public String Identifier { get; set; }

        public String Version { get; set; }

        public String Device { get; set; }

        public String BuildId { get; set; }

        public String Sha1Sum { get; set; }

        public String Md5Sum { get; set; }

        public String Size { get; set; }

        public String ReleaseDate { get; set; }

        public String UploadDate { get; set; }

        public String Url { get; set; }

        public Boolean Signed { get; set; }

        /// <summary>
        /// Each lookup sets this to Path.GetFileName(Url), so a Url ending in /a/b.ipsw gives
        /// b.ipsw, and a null Url gives null.
        /// </summary>
        public String Filename { get; set; }
    }

    public class FirmwareService : IFirmwareService
    {
        /// <summary>
        /// Tries the sources in a fixed order and stops at the first non-null result: ipsw.me v2,
        /// then ipsw.me v4, then the official-service dictionary.
        /// </summary>
        public FirmwareInfo GetFirmwareInfo(String deviceType)
        {
            FirmwareInfo info = null;

            // A null or empty deviceType skips every request and returns null.
            if (!String.IsNullOrEmpty(deviceType))
            {
                info = GetFirmwareDataFromIpswMeV2(deviceType);
                if (info == null)
                {
                    info = GetFirmwareDataFromIpswMeV4(deviceType);
                    if (info == null)
                    {
                        // A new instance is built on each fallback, so its constructor's
                        // InitFirmwareFile call runs every time this branch is reached.
                        FirmwareFromOfficialService officialService = new FirmwareFromOfficialService();
                        info = officialService.GetFirmwareInfo(deviceType);
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, so any chain,
        /// name-mismatch or missing-certificate error fails the TLS handshake.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return (errors == SslPolicyErrors.None);
        }

        // https://docs.ipsw.me/api/v2.1
        private FirmwareInfo GetFirmwareDataFromIpswMeV2(String deviceType)
        {
            String api = String.Format("https://api.ipsw.me/v2.1/{0}/latest/info.json", deviceType);

            FirmwareInfo firmware = null;

            // The callback deserializes the body as a list and keeps only its first element. It
            // returns false when the list is null or empty, which makes RequestWebapi try the next
            // HTTP method.
            var fn = new Func<StreamReader, Boolean>(p =>
            {
                Boolean result = false;
                List<FirmwareInfo> firmwareInfos = (List<FirmwareInfo>)(ObjSerializer.JsonToObject(p, typeof(List<FirmwareInfo>)));
                firmware = firmwareInfos?.FirstOrDefault();
                if (firmware != null)
                {
                    try
                    {
                        // Path.GetFileName can throw on characters it rejects in a path; the empty
                        // catch keeps the record and leaves Filename as deserialized.
                        firmware.Filename = Path.GetFileName(firmware.Url);
                    }
                    catch
                    {
                    }
                    result = true;
                }
                return (result);
            });

            RequestWebapi(api, fn);

            return (firmware);
        }

        // https://docs.ipsw.me/api/v4
        private FirmwareInfo GetFirmwareDataFromIpswMeV4(String deviceType)
        {
            String api = String.Format("https://api.ipsw.me/v4/device/{0}", deviceType);

            FirmwareInfo firmware = null;

            // Uses only firmwares[0] and does not check its signed flag. Device comes from the
            // top-level "name", and every other field comes from the array element.
            var fn = new Func<StreamReader, Boolean>(p =>
            {
                Boolean result = false;
                JObject responseText = JObject.Parse(p.ReadToEnd());
                if (responseText.GetValue("firmwares") is JArray firmwares)
                {
                    if (firmwares.Count > 0)
                    {
                        if (firmwares[0] is JObject newFirmware)
                        {
                            firmware = new FirmwareInfo();
                            firmware.Device = responseText.GetValue("name")?.ToString();
                            firmware.Identifier = newFirmware.GetValue("identifier")?.ToString();
                            firmware.Version = newFirmware.GetValue("version")?.ToString();
                            firmware.BuildId = newFirmware.GetValue("buildid")?.ToString();
                            firmware.Sha1Sum = newFirmware.GetValue("sha1sum")?.ToString();
                            firmware.Md5Sum = newFirmware.GetValue("md5sum")?.ToString();
                            firmware.Size = newFirmware.GetValue("filesize")?.ToString();
                            firmware.ReleaseDate = newFirmware.GetValue("releasedate")?.ToString();
                            firmware.UploadDate = newFirmware.GetValue("uploaddate")?.ToString();
                            firmware.Url = newFirmware.GetValue("url")?.ToString();
                            // If "signed" is absent, GetValue returns null and this call throws;
                            // RequestWebapi catches the exception and moves on to the next method.
                            firmware.Signed = newFirmware.GetValue("signed").ToObject<Boolean>();
                            firmware.Filename = Path.GetFileName(firmware.Url);
                            result = true;
                        }
                    }
                }
                return (result);
            });

            RequestWebapi(api, fn);

            return (firmware);
        }

        // https://docs.ipsw.me/api/v4
        private FirmwareInfo GetFirmwareDataForNewiOSSupport(String deviceType, Version baseVersion)
        {
            String api = String.Format("https://api.ipsw.me/v4/device/{0}", deviceType);

            FirmwareInfo firmware = null;

            var fn = new Func<StreamReader, Boolean>(p =>
            {
                Boolean result = false;
                JObject responseText = JObject.Parse(p.ReadToEnd());
                if (responseText.GetValue("firmwares") is JArray firmwares)
                {
                    if (firmwares.Count > 0)
                    {
                        foreach (JToken firmwareWithSigned in firmwares)
                        {
                            JObject newFirmware = firmwareWithSigned.ToObject<JObject>();
                            Boolean signed = newFirmware.GetValue("signed").ToObject<Boolean>();
                            if (signed)
                            {
                                String newFirmwareVersion = newFirmware.GetValue("version")?.ToString();
                                // The Version constructor needs at least major.minor, so a value
                                // such as "12" or a missing version throws here and aborts this
                                // attempt.
                                if (new Version(newFirmwareVersion) < baseVersion)
                                {
                                    firmware = new FirmwareInfo();
                                    firmware.Device = responseText.GetValue("name")?.ToString();
                                    firmware.Identifier = newFirmware.GetValue("identifier")?.ToString();
                                    firmware.Version = newFirmwareVersion;
                                    firmware.BuildId = newFirmware.GetValue("buildid")?.ToString();
                                    firmware.Sha1Sum = newFirmware.GetValue("sha1sum")?.ToString();
                                    firmware.Md5Sum = newFirmware.GetValue("md5sum")?.ToString();
                                    firmware.Size = newFirmware.GetValue("filesize")?.ToString();
                                    firmware.ReleaseDate = newFirmware.GetValue("releasedate")?.ToString();
                                    firmware.UploadDate = newFirmware.GetValue("uploaddate")?.ToString();
                                    firmware.Url = newFirmware.GetValue("url")?.ToString();
                                    firmware.Signed = newFirmware.GetValue("signed").ToObject<Boolean>();
                                    firmware.Filename = Path.GetFileName(firmware.Url);
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                return (result);
            });

            RequestWebapi(api, fn);

            return (firmware);
        }
        // https://docs.ipsw.me/api/v4
        private Boolean RequestWebapi(String api, Func<StreamReader, Boolean> func)
        {
            Boolean result = true;

            List<String> methods = new List<String>();
            methods.Add("POST");
            methods.Add("GET");

            foreach (String method in methods)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(api);

                    if (api.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    {
                        // ServicePointManager settings are process-wide, so this validation
                        // callback and protocol set apply to every later request in the process,
                        // not just this one.
                        ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        request = WebRequest.Create(api) as HttpWebRequest;
                        // Forces HTTP/1.0 for HTTPS calls.
                        request.ProtocolVersion = HttpVersion.Version10;
                    }
                    else
                    {
                        request = WebRequest.Create(api) as HttpWebRequest;
                    }

                    request.Method = method;
                    request.KeepAlive = false;
                    // Both timeouts are in milliseconds: 30 seconds for getting the response and
                    // 30 seconds for each read or write.
                    request.Timeout = 30000;
                    request.ReadWriteTimeout = 30000;
                    // Zero length with buffering off sends POST with an empty body without the
                    // request stream ever being opened.
                    request.ContentLength = 0;
                    request.AllowWriteStreamBuffering = false;

                    using (WebResponse response = request.GetResponse())
                    {
                        using (System.IO.Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                if (func.Invoke(reader))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    Console.WriteLine(ex.Message, ex);
                }
            }

            return (result);
        }
        /// <summary>
        /// Collects every signed entry into one list and returns it even on failure, so the caller
        /// gets an empty list, never null, when nothing matched or every attempt threw. The
        /// callback reports success only when at least one entry was added.
        /// </summary>
        private List<FirmwareInfo> GetFirmwareDatasFromIpswMeV4(String deviceType)
        {
            String api = String.Format("https://api.ipsw.me/v4/device/{0}", deviceType);

            List<FirmwareInfo> infos = new List<FirmwareInfo>();

            var fn = new Func<StreamReader, Boolean>(p =>
            {
                JObject responseText = JObject.Parse(p.ReadToEnd());
                JArray firmwares = responseText.GetValue("firmwares") as JArray;
                if (firmwares != null && firmwares.Count > 0)
                {
                    foreach (JToken firmware in firmwares)
                    {
                        JObject newFirmware = firmware.ToObject<JObject>();
                        Boolean signed = newFirmware.GetValue("signed").ToObject<Boolean>();
                        if (signed)
                        {
                            FirmwareInfo info = new FirmwareInfo();
                            info.Device = responseText.GetValue("name")?.ToString();
                            info.Identifier = newFirmware.GetValue("identifier")?.ToString();
                            info.Version = newFirmware.GetValue("version")?.ToString();
                            info.BuildId = newFirmware.GetValue("buildid")?.ToString();
                            info.Sha1Sum = newFirmware.GetValue("sha1sum")?.ToString();
                            info.Md5Sum = newFirmware.GetValue("md5sum")?.ToString();
                            info.Size = newFirmware.GetValue("filesize")?.ToString();
                            info.ReleaseDate = newFirmware.GetValue("releasedate")?.ToString();
                            info.UploadDate = newFirmware.GetValue("uploaddate")?.ToString();
                            info.Url = newFirmware.GetValue("url")?.ToString();
                            info.Signed = signed;
                            info.Filename = Path.GetFileName(info.Url);
                            infos.Add(info);
                        }
                    }
                }
                return infos.Count > 0;
            });

            RequestWebapi(api, fn);

            return infos;
        }
    }
}
