/*
 * Runs FirmwareService against a local HttpListener. The constructor picks a free loopback port
 * and registers a WebRequest creator for the service's two fixed https hosts that sends each
 * request to that port with its path and query kept. A background thread answers a few known paths
 * with canned bodies and everything else with 404. Which paths answer decides which source each
 * model falls through to, so the theory checks the fallback order and the last test a model that
 * no source knows.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CYSAREX.Native;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The firmware lookup against a server on 127.0.0.1: the service's fixed https addresses are
    /// routed there, so nothing leaves the machine.
    /// </summary>
    public class FirmwareTests : IDisposable
    {
        /// <summary>
        /// The official list holds two builds for one model; the expected result is the 16.6 build,
        /// the newest, not the first listed.
        /// </summary>
        private const string OfficialPlist = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
            "<key>MobileDeviceSoftwareVersionsByVersion</key><dict><key>5</key><dict><key>MobileDeviceSoftwareVersions</key><dict>" +
            "<key>iPhone9,1</key><dict>" +
            "<key>19H12</key><dict><key>Restore</key><dict><key>ProductVersion</key><string>15.7</string><key>BuildVersion</key><string>19H12</string><key>FirmwareURL</key><string>http://example.invalid/a/iPhone9,1_15.7_19H12_Restore.ipsw</string></dict></dict>" +
            "<key>20G75</key><dict><key>Restore</key><dict><key>ProductVersion</key><string>16.6</string><key>BuildVersion</key><string>20G75</string><key>FirmwareURL</key><string>http://example.invalid/b/iPhone9,1_16.6_20G75_Restore.ipsw</string></dict></dict>" +
            "</dict></dict></dict></dict></dict></plist>";

        /// <summary>
        /// Static so the creator can read it: RegisterPrefix is process-wide and refuses a prefix
        /// that is already registered, so the creator from the first test instance stays in use and
        /// must follow the port of the current instance.
        /// </summary>
        private static int _port;
        private readonly HttpListener _listener = new HttpListener();

        private class LocalCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri("http://127.0.0.1:" + _port + uri.PathAndQuery));
            }
        }

        public FirmwareTests()
        {
            // Port 0 lets the system choose a free port; the probe is stopped again so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            WebRequest.RegisterPrefix("https://api.ipsw.me/", new LocalCreator());
            WebRequest.RegisterPrefix("https://itunes.apple.com/", new LocalCreator());
            _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks; once Dispose closes the listener it throws, and the
                    // thread ends here.
                    context = _listener.GetContext();
                }
                catch
                {
                    return;
                }
                // Unescaped so a comma in a model identifier still matches when the request sends
                // it percent-encoded.
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                byte[] body = null;
                if (path == "/v2.1/iPhone10,3/latest/info.json")
                {
                    body = Encoding.UTF8.GetBytes("[{\"identifier\":\"iPhone10,3\",\"version\":\"16.7\",\"buildid\":\"20H19\",\"url\":\"http://example.invalid/iPhone10,3_16.7_20H19_Restore.ipsw\",\"signed\":true}]");
                }
                else if (path == "/v2.1/iPad7,5/latest/info.json")
                {
                    // An empty array counts as no answer, so the service moves on to the device
                    // endpoint.
                    body = Encoding.UTF8.GetBytes("[]");
                }
                else if (path == "/v4/device/iPad7,5")
                {
                    body = Encoding.UTF8.GetBytes("{\"name\":\"iPad 6\",\"firmwares\":[{\"identifier\":\"iPad7,5\",\"version\":\"17.7\",\"buildid\":\"21H16\",\"url\":\"http://example.invalid/iPad7,5_17.7_21H16_Restore.ipsw\",\"signed\":true}]}");
                }
                else if (path.StartsWith("/WebObjects/"))
                {
                    using (var packed = new MemoryStream())
                    {
                        // The official list is served gzip-compressed; the GZipStream is disposed
                        // before ToArray so its final block is written, and ToArray still works on
                        // the closed MemoryStream.
                        using (var gzip = new GZipStream(packed, CompressionMode.Compress))
                        {
                            byte[] plist = Encoding.UTF8.GetBytes(OfficialPlist);
                            gzip.Write(plist, 0, plist.Length);
                        }
                        body = packed.ToArray();
                    }
                }
                // Any other path is a 404: for iPhone9,1 both JSON sources fail this way and only
                // the official list answers.
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Theory]
        [InlineData("iPhone10,3", "16.7", "iPhone10,3_16.7_20H19_Restore.ipsw")] // first source answers
        [InlineData("iPad7,5", "17.7", "iPad7,5_17.7_21H16_Restore.ipsw")]      // first source empty: the second is asked
        [InlineData("iPhone9,1", "16.6", "iPhone9,1_16.6_20G75_Restore.ipsw")]   // both fail: the official list, newest entry
        public void GetFirmwareInfo_TakesTheFirstSourceThatAnswers(string device, string version, string fileName)
        {
            FirmwareInfo info = new FirmwareService().GetFirmwareInfo(device);

            Assert.Equal(version, info?.Version);
            Assert.Equal(fileName, info?.Filename);
        }

        [Fact]
        public void GetFirmwareInfo_ModelKnownToNoSource_ReturnsNull()
        {
            // iPod1,1 gets 404 from both JSON sources and has no entry in the official list, so
            // the result is null.
            Assert.Null(new FirmwareService().GetFirmwareInfo("iPod1,1"));
        }
    }
}
