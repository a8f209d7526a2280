/*
 * Tests the module's non-UI helpers one by one: language lookup, config-file resolution, size and
 * number strings, the HTML, vCard and CSV exports, the cancellable thread, message types and two
 * download paths. Each instance creates its own temporary folder and deletes it in Dispose, which
 * also resets the static runtime-directory override that the resolver test sets. The download
 * tests use loopback servers that either break off a response or never answer, so the failure
 * paths run without reaching any outside network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.WebHelper;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The module's plain (non-WPF) rules that its start and its jobs rest on: language keys, the
    /// config-file lookup, size strings, message types and the HTML export.
    /// </summary>
    public class ModuleTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ModuleTests_" + Guid.NewGuid().ToString("N"));

        public ModuleTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The override is static; if it stayed set, later tests would resolve config files
            // under this deleted folder.
            iCloudPurchaseInitHelper.SetPrivateRuntimeDirectory(null);
            Directory.Delete(_dir, true);
        }

        [Theory]
        [InlineData("iCloud", "iCloud (prefixed entry)")]
        [InlineData("RecoverDevice_DataSelect_Photo", "Photos (plain entry)")]
        [InlineData("NoSuchKey", "NoSuchKey")]
        [InlineData("DisplayName", "English")] // a metadata key is never prefixed
        public void LanguageKey_GetString_TriesPrefixedKeyThenPlainKey(string key, string expected)
        {
            // Traced: iCloud finds ICR_iCloud; the photo key has no prefixed entry and falls back
            // to its plain one; an unknown key comes back as itself; DisplayName takes its plain
            // value although ICR_DisplayName exists. With no service the key is returned
            // unchanged.
            var service = new DictionaryLanguageService(new Dictionary<string, string>
            {
                ["ICR_iCloud"] = "iCloud (prefixed entry)",
                ["RecoverDevice_DataSelect_Photo"] = "Photos (plain entry)",
                ["DisplayName"] = "English",
                ["ICR_DisplayName"] = "DisplayName (prefixed entry)"
            });

            Assert.Equal(expected, ICloudLanguageKeyHelper.GetString(service, key));
            Assert.Equal(key, ICloudLanguageKeyHelper.GetString(null, key));
        }

        [Theory]
        [InlineData(new[] { "iCloudCommonConfig", "Config" }, "iCloudCommonConfig")]
        [InlineData(new[] { "Config" }, "Config")]
        [InlineData(new string[0], null)]
        public void RuntimeResolver_ResolveConfigFile_PrefersICloudCommonConfigFolder(string[] folders, string expectedFolder)
        {
            // A unique file name, so no other file in the probed folders can match.
            string fileName = "W4_" + Guid.NewGuid().ToString("N") + ".dat";
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(Path.Combine(_dir, folder));
                File.WriteAllText(Path.Combine(_dir, folder, fileName), folder);
            }
            // With both folders present the iCloudCommonConfig copy wins, with only Config that
            // copy is found, and with neither the result is null.
            iCloudPurchaseInitHelper.SetPrivateRuntimeDirectory(_dir);

            string expected = expectedFolder == null ? null : Path.Combine(_dir, expectedFolder, fileName);
            // Windows ignores case: there the "config" probe already finds a "Config" folder.
            Assert.Equal(expected, ICloudRecoveryRuntimeResolver.ResolveConfigFile(fileName), ignoreCase: true);
            Assert.Null(ICloudRecoveryRuntimeResolver.ResolveConfigFile(" "));
        }

        /// <summary>
        /// Traced: 1536 / 1024 = 1.50 KB; 1073741824 is 1024^3, so 1.00 GB; 3145728 is 3 MB,
        /// printed as 3.00 without its unit; 536870912 forced into GB is 0.50; 512 stays below 1024
        /// and shows as whole bytes; non-numeric text and null give an empty string.
        /// </summary>
        [Theory]
        [InlineData(1536L, SizeUnit.Auto, true, "1.50 KB")]
        [InlineData(1073741824L, SizeUnit.Auto, true, "1.00 GB")]
        [InlineData(3145728L, SizeUnit.Auto, false, "3.00")]
        [InlineData(536870912UL, SizeUnit.GB, true, "0.50 GB")]
        [InlineData(512, SizeUnit.Auto, true, "512 Byte")]
        [InlineData("not a number", SizeUnit.Auto, true, "")]
        [InlineData(null, SizeUnit.Auto, true, "")]
        public void SizeString_ByteToString_ScalesToUnit(object value, SizeUnit unit, bool showUnit, string expected)
        {
            Assert.Equal(expected, value.ByteToString(2, unit, showUnit));
        }

        [Theory]
        [InlineData(1234.5, "1234.50")]
        [InlineData(double.NaN, "0")]
        public void SizeString_ToString_FixedDecimalsWithoutGrouping(double value, string expected)
        {
            // 1234.5 keeps two decimals with no thousands separator and NaN becomes 0; 5400 s is
            // 1.5 h and 1500 ms is 1.5 s, both printed with two decimals.
            Assert.Equal(expected, SizeStringHelper.ToString(value));
            Assert.Equal("1.50", SizeStringHelper.SecondsToHour(5400));
            Assert.Equal("1.50", SizeStringHelper.MillsecondsToSeconds(1500));
        }

        [Fact]
        public void Html_Save_WritesEncodedTableOfRecords()
        {
            string path = Path.Combine(_dir, "Calendar.html");
            var titles = new List<string> { "Title", "Start" };
            var records = new List<List<string>>
            {
                new List<string> { "Dentist <3pm>", "2024-05-02 15:00" },
                new List<string> { "Tom & Jerry", "2024-05-03 09:30" }
            };

            // 0 means the file was written; the checks below cover the title, the styled header
            // cells, HTML-encoded cell text (<, > and &) and an ending with no newline after
            // </html>.
            Assert.Equal(0, HtmlHelper.Save(path, "Calendar", "sub", titles, records));

            string html = File.ReadAllText(path);
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<title>Calendar</title>", html);
            Assert.Contains(@"style=""padding:10px;"">Start</th>", html);
            Assert.Contains("<td>Dentist &lt;3pm&gt;</td>", html);
            Assert.Contains("<td>Tom &amp; Jerry</td>", html);
            Assert.EndsWith("</body>" + Environment.NewLine + "</html>", html);

            // A file that cannot be written gives -1.
            Assert.Equal(-1, HtmlHelper.Save(Path.Combine(_dir, "missing", "x.html"), "Calendar", "", titles, records));
        }

        /// <summary>
        /// The notes hold quotes and a comma, which the CSV export must quote; the phone label is
        /// upper case so the lowering done by the exports shows.
        /// </summary>
        private static ContactBase Contact() => new ContactBase
        {
            FirstName = "Ann", LastName = "Lee", Birthday = "1990-05-17", Notes = "say \"hi\", ok",
            Phones = new List<LabelField> { new LabelField { Label = "MOBILE", Field = "555 0100" } },
        };

        [Fact]
        public void Html_SaveToVCF_WritesOneCardPerContactNamedByTitleOrPhone()
        {
            string photo = Path.Combine(_dir, "1.png");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            // One title per contact: the first pairs a photo path with a name, the second is
            // empty, so that card is named by its first phone number instead.
            var titles = new List<Tuple<string, string>> { Tuple.Create(photo, "Ann Lee"), Tuple.Create("", "") };

            Assert.Equal(0, HtmlHelper.SaveToVCF(_dir, titles, new List<ContactBase> { Contact(), Contact() }));

            string card = File.ReadAllText(Path.Combine(_dir, "ContactsVcf", "Ann Lee.vcf"));
            Assert.StartsWith("BEGIN:VCARD", card);
            // Lines end in CRLF; N holds the last name, then the first name, then three empty
            // parts, and the phone label is written lowered as its TYPE.
            Assert.Contains("N:Lee;Ann;;;\r\n", card);
            Assert.Contains("BDAY;VALUE=DATE:1990-05-17\r\n", card);
            Assert.Contains("TEL;TYPE=mobile:555 0100\r\n", card);
            // The three photo bytes are embedded in base64.
            Assert.Contains("PHOTO;ENCODING=b;TYPE=JPEG:AQID\r\n", card);
            Assert.EndsWith("END:VCARD", card);
            Assert.Contains("FN:555 0100", File.ReadAllText(Path.Combine(_dir, "ContactsVcf", "555 0100.vcf")));
        }

        [Fact]
        public void Html_SaveToCSV_WritesAColumnPerSlotAndQuotesCells()
        {
            string path = Path.Combine(_dir, "Contacts.csv");

            // The int array sets how many numbered slots the repeating column groups get; with
            // these counts the header ends with one phone slot followed by Birthday and Notes.
            Assert.Equal(0, HtmlHelper.SaveToCSV(path, new List<string> { "Ann Lee" }, new[] { 1, 0, 0, 0, 0, 0, 0 }, new List<ContactBase> { Contact() }));

            string[] lines = File.ReadAllLines(path);
            Assert.EndsWith(",Organization 1 - Department,Phone 1 - Type,Phone 1 - Value,Birthday,Notes,", lines[0]);
            // Row traced: title, first name, an empty column, last name, empty columns, the group
            // value * My Contacts, the lowered phone label and number, the birthday, then the
            // notes wrapped in quotes with each inner quote doubled, and a trailing comma.
            Assert.Equal("Ann Lee,Ann,,Lee,,,,,,,* My Contacts,,,,mobile,555 0100,1990-05-17,\"say \"\"hi\"\", ok\",", lines[1]);
        }

        [Fact]
        public void Html_SaveToCSV_WritesEachProfileInItsOwnImSlot()
        {
            string path = Path.Combine(_dir, "Contacts.csv");
            var contact = new ContactBase
            {
                FirstName = "Ann",
                Profiles = new List<LabelUser> { new LabelUser { Label = "Twitter", User = "@ann" }, new LabelUser { Label = "Flickr", User = "ann.lee" } }
            };

            // The last count, 2, opens two profile slots; each is written as the lowered label
            // twice, then the user name, and the row ends in two commas.
            Assert.Equal(0, HtmlHelper.SaveToCSV(path, new List<string> { "Ann" }, new[] { 0, 0, 0, 0, 0, 0, 2 }, new List<ContactBase> { contact }));

            Assert.EndsWith(",twitter,twitter,@ann,flickr,flickr,ann.lee,,", File.ReadAllLines(path)[1]);
        }

        [Fact]
        public void CancellableThread_End_RunsForAnActionThatHasAlreadyFinished()
        {
            // The action is empty and the sleep lets it finish, so End is called on a finished
            // thread and must still run its callback before returning.
            var thread = CancellableThread.Run(() => { });
            Thread.Sleep(500);

            bool ended = false;
            thread.End(() => ended = true);

            Assert.True(ended);
        }

        [Fact]
        public void MessageType_GetMessageType_MapsLocationMimeToLocation()
        {
            Assert.Equal(MessageContentType.Location, MessageTypeHelper.GetMessageType("text/x-vlocation"));
        }

        [Fact]
        public void WebClientPro_Download_FailsWhenTheBodyIsCutShortAfterOk()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // 200 and a length of 100 bytes, then the body stalls after 10 until the timeout.
                var done = new ManualResetEventSlim();
                // The server task blocks until the test signals or 10 s pass, then aborts, so the
                // client sees a 200 whose body stops at 10 of the announced 100 bytes.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.ContentLength64 = 100;
                    context.Response.OutputStream.Write(new byte[10], 0, 10);
                    context.Response.OutputStream.Flush();
                    done.Wait(10000);
                    context.Response.Abort();
                });

                // Download must return false even though the status was 200, because the body
                // never reached its announced length.
                Assert.False(new WebClientPro(1000).Download(prefix + "a.jpg", Path.Combine(_dir, "a.jpg"), 1));
                // Releases the server task so it aborts the response before the listener is
                // disposed.
                done.Set();
            }
        }

        [Fact]
        public void FileHelper_Stop_EndsARunningDownloadAsFailed()
        {
            // The server takes the connection and never answers, so the download hangs.
            var server = new TcpListener(IPAddress.Loopback, 0);
            // The listener is started but never accepts: connections still complete through the
            // system's backlog, yet no HTTP response ever arrives.
            server.Start();
            try
            {
                var item = new InsFileInfo { Url = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/a.jpg", Path = Path.Combine(_dir, "a.jpg") };
                ICR_FileHelper.PushRange(new List<InsFileInfo> { item });
                // Polls up to 100 times, 50 ms apart (about 5 s), for the background download to
                // reach Downloading.
                for (int i = 0; i < 100 && item.Status != DownloadFileStatus.Downloading; i++)
                {
                    Thread.Sleep(50);
                }

                // The checks run straight after Stop returns, so Stop must mark the hung item
                // DownloadFailed and clear HasDownloading before it returns.
                ICR_FileHelper.Stop();

                Assert.Equal(DownloadFileStatus.DownloadFailed, item.Status);
                Assert.False(ICR_FileHelper.HasDownloading);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>Language service over a dictionary that, like the host's, returns the key itself on a miss.</summary>
        private sealed class DictionaryLanguageService : ILanguageService
        {
            private readonly Dictionary<string, string> _entries;

            public DictionaryLanguageService(Dictionary<string, string> entries)
            {
                _entries = entries;
            }

            public event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;

            public LanguageItemInfo CurrentInfo => null;

            public void Init(List<Uri> languageResources)
            {
            }

            public void ChangeLanguage(string name)
            {
            }

            public string GetString(string key)
            {
                // A miss returns the key itself, which the fallback cases in the language test
                // rely on.
                return _entries.TryGetValue(key, out string value) ? value : key;
            }
        }
    }
}
