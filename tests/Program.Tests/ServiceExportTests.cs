/*
 * Runs the service's export jobs on records built in memory and checks the files they write, their
 * return codes and the progress events they raise. Each test instance gets its own temporary root
 * holding a three-byte source file, and the constructor points the IoC lookup at an invariant
 * language service before any job runs. Job maps an expected output path to a processor holding
 * records or an empty list, so a test can join the output folder with that same path to find the
 * file. The photo tests run PhotoExportProcessor on a background task through a list data source
 * built by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ICloudRecovery.Service;
using ICloudRecovery.Service.Core;
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Process;
using IProcessor = ICloudRecovery.Service.Core.IProcessor;
using ICloudRecovery.Service.Processor.Contact;
using ICloudRecovery.Service.Processor.Export;
using TS.Common.Helper;
using TS.Foundation;
using TS.Foundation.Data.Attachment;
using TS.Foundation.Data.Bookmark;
using TS.Foundation.Data.Calendar;
using TS.Foundation.Data.CallHistory;
using TS.Foundation.Data.Contact;
using TS.Foundation.Data.Message;
using TS.Foundation.Data.Note;
using TS.Foundation.Data.Photo;
using TS.Foundation.Data.Reminder;
using TS.Foundation.Data.Restore;
using TS.Foundation.Message.Contact;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The service's export jobs, run on records built here, writing under a temporary folder.
    /// </summary>
    public class ServiceExportTests : IDisposable
    {
        /// <summary>
        /// One shared context is passed to every job; it is static, so all tests use the same
        /// object.
        /// </summary>
        private static readonly ApplicationContext Context = ApplicationContext.SignAppContext;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named root
        /// and no test sees another's output.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ServiceExportTests_" + Guid.NewGuid().ToString("N"));
        private readonly string _source;

        /// <summary>
        /// Language service handed out by the IoC hook: GetString returns the key itself and the
        /// current culture is invariant, so exported text and formats do not depend on the
        /// machine's settings.
        /// </summary>
        private class InvariantLanguage : ILanguageService
        {
            public event EventHandler LanguageChangedEvent;
            public void InitializeLanguage(string localFolder) { }
            public void ChangeLanguage(LanguageInfo info) { }
            public LanguageInfo GetCurrentLanguageInfo() => new LanguageInfo { Info = CultureInfo.InvariantCulture };
            public LanguageInfo GetLanguageInfo(uint index) => null;
            public uint GetLanguageCount() => 0;
            public string GetCurrentLanguageFlag() => "en";
            public string GetString(string key) => key;
        }

        /// <summary>
        /// Serves both as the progress sink of the plain jobs and as the photo callback, and
        /// records only start, completion, failure and the photo stage events, in the order they
        /// arrive.
        /// </summary>
        private class Recorder : IProgressor, IPhotoExportProcessCallback
        {
            public readonly List<string> Events = new List<string>();
            public string[] Paths;
            public void OnProgressStarted(object obj) => Events.Add("started");
            public void OnProgressCompleted(object obj) => Events.Add("completed");
            public void OnProgressUpdated(double dblProgress, ProgressMsgArgs args) { }
            public void OnProgressFailured(int iError, object obj) => Events.Add("failed");
            public void OnProgressSucceed(object obj) { }
            /// <summary>
            /// Returning false means no job under test ever sees a cancellation request.
            /// </summary>
            public bool OnProgressCancelled() => false;
            public void OnPhotoExportStarted() => Events.Add("export started");
            public void OnPhotoExportCalculateStarted() => Events.Add("calculate started");
            /// <summary>
            /// Keeps the calculated paths for later asserts and logs count and size as "calculated
            /// count/size". For example, 3 items of 10 and 5 bytes give "calculated 3/15".
            /// </summary>
            public void OnPhotoExportCalculateCompleted(int totalCount, ulong totalSize, string[] path) { Paths = path; Events.Add("calculated " + totalCount + "/" + totalSize); }
            public void OnPhotoExportProgressUpdated(int currentIndex, ulong currentSize, ulong currentTotalSize) { }
            public void OnPhotoExportCompleted(string remoteName) { }
        }

        /// <summary>
        /// Runs before each test, so the root, the source file and the IoC hook are in place before
        /// any job is built.
        /// </summary>
        public ServiceExportTests()
        {
            Directory.CreateDirectory(_root);
            _source = Path.Combine(_root, "source.bin");
            // The three bytes are the content of the photo and the attachment jobs, which is why
            // their sizes are given as 3.
            File.WriteAllBytes(_source, new byte[] { 1, 2, 3 });
            // The hook is global and static: only ILanguageService lookups get an object, and any
            // other type asked for gets null.
            IoC.GetInstance = (type, key) => type == typeof(ILanguageService) ? new InvariantLanguage() : null;
        }

        public void Dispose()
        {
            // Deleting recursively removes everything the jobs wrote, along with the source file.
            Directory.Delete(_root, true);
        }

        private static List<ContactInfoWrapper> Contacts() => new List<ContactInfoWrapper>
        {
            new ContactInfoWrapper
            {
                ID = "1", FirstName = "Ann", LastName = "Lee", Birthday = "1990-05-17T00:00:00",
                PhoneNumbers = new List<PhoneNumberInfoWrapper> { new PhoneNumberInfoWrapper { Type = "mobile", Number = "555 0100" } },
                Emails = new List<EmailInfoWrapper> { new EmailInfoWrapper { Type = "home", Email = "ann@example.invalid" } },
            },
        };

        private static List<MessageInfoWrapper> Messages() => new List<MessageInfoWrapper>
        {
            new MessageInfoWrapper
            {
                Name = "Ann", Phone = "555 0100",
                Contents = new List<MessageContentWrapper>
                {
                    new MessageContentWrapper { Content = "hello", Date = new DateTime(2024, 1, 2, 3, 4, 5), ContentTypeFlag = MessageContentType.Text, Type = MessageType.Receive },
                    new MessageContentWrapper { Content = "hi", Date = new DateTime(2024, 1, 2, 3, 5, 0), ContentTypeFlag = MessageContentType.Text, Type = MessageType.Send },
                },
            },
        };

        /// <summary>Each job with its records, or with the given list left empty.</summary>
        private IProcessor Job(string name, string folder, bool empty = false)
        {
            // Fixed timestamp, so the dated records are the same on every run.
            DateTime date = new DateTime(2024, 1, 2, 3, 4, 5);
            // The case labels are the paths each job writes relative to its folder, so the same
            // string picks the job and locates its output.
            switch (name)
            {
                case "Contacts.csv":
                    return new LocalContactExportProcessor(Context, empty ? new List<ContactInfoWrapper>() : Contacts(), folder);
                case "Contacts.xml":
                    return new ContactExportProcessor(Context, empty ? new List<ContactInfoWrapper>() : Contacts(), folder);
                case "Messages.xls":
                    return new LocalMessageExportProcessor(Context, empty ? new List<MessageInfoWrapper>() : Messages(), RestoreOptionType.Messages, folder);
                case "Messages.html":
                    // This is the only job given an extra boolean argument, passed as true.
                    return new LocalMessageExportToHtmlProcessor(Context, empty ? new List<MessageInfoWrapper>() : Messages(), RestoreOptionType.Messages, folder, true);
                case "Notes.xls":
                    return new LocalNoteExportProcessor(Context, empty ? new List<NoteInfoWrapper>() : new List<NoteInfoWrapper>
                    {
                        new NoteInfoWrapper { Title = "Shopping", DateCreated = date, Contents = new List<NoteContentInfo> { new NoteContentInfo { Type = NoteContentType.Content, Content = "milk" } } },
                    }, folder);
                case "Calendars.xls":
                    return new LocalCalendarExportProcessor(Context, empty ? new List<CalendarInfoWrapper>() : new List<CalendarInfoWrapper>
                    {
                        new CalendarInfoWrapper { Title = "Meeting", Location = "Office", DateStarted = date, DateEnded = date.AddHours(1) },
                    }, folder);
                case "CallHistory.xls":
                    return new LocalCallHistoryExportProcessor(Context, empty ? new List<CallHistoryInfoWrapper>() : new List<CallHistoryInfoWrapper>
                    {
                        new CallHistoryInfoWrapper { Name = "Ann", Number = "555 0100", Date = date, Duration = 65, Type = CallHistoryType.Incoming },
                    }, folder);
                case "Reminders.xls":
                    return new LocalReminderExportProcessor(Context, empty ? new List<ReminderInfoWrapper>() : new List<ReminderInfoWrapper>
                    {
                        new ReminderInfoWrapper { Title = "Call Ann", List = "Home", Date = date },
                    }, folder);
                case "Bookmarks.html":
                    return new LocalBookmarkExportProcessor(Context, empty ? new List<BookmarkInfoWrapper>() : new List<BookmarkInfoWrapper>
                    {
                        new BookmarkInfoWrapper { Name = "Example", Url = "http://example.invalid/" },
                    }, folder);
                // The album key and AlbumName are both "Camera", and the photo's Title is the file
                // name, which together make the "Camera/IMG_0001.JPG" output path.
                case "Camera/IMG_0001.JPG":
                    return new LocalAlbumExportProcessor(Context, empty ? new Dictionary<string, PhotoAlbum>() : new Dictionary<string, PhotoAlbum>
                    {
                        ["Camera"] = new PhotoAlbum { AlbumName = "Camera", Photos = new List<PhotoInfo> { new PhotoInfo { Title = "IMG_0001.JPG", LocalPath = _source, ImageSize = 3, UniformType = UniformTypes.JPG } } },
                    }, folder);
                case "note.txt":
                    // The attachment job takes a list of object and is told its type by
                    // RestoreOptionType.MESSAGEATTACHMENT; the attachment's Name becomes the
                    // output file name.
                    return new LocalOptionExportProcessor(Context, empty ? new List<object>() : new List<object>
                    {
                        new AttachmentInfoWrapper { Name = "note.txt", Path = _source, Size = 3 },
                    }, RestoreOptionType.MESSAGEATTACHMENT, folder);
            }
            // An unknown name throws, so a mistyped InlineData fails the test instead of running
            // nothing.
            throw new ArgumentException(name);
        }

        // The .xls writers (messages, notes, calendar, call history, reminders) take their culture from
        // LanguageInfo, which holds a WPF ResourceDictionary and so does not load under Mono: only their
        // input checks run here (next test).
        [Theory]
        [InlineData("Contacts.csv")]
        [InlineData("Contacts.xml")]
        [InlineData("Messages.html")]
        [InlineData("Bookmarks.html")]
        [InlineData("Camera/IMG_0001.JPG")]
        [InlineData("note.txt")]
        public void Export_WritesItsFile(string file)
        {
            string folder = Path.Combine(_root, "out");
            var recorder = new Recorder();

            // The recorder is passed as the job's progressor; zero is the success code checked
            // below.
            int result = Job(file, folder).Process(recorder);

            Assert.Equal(0, result);
            // FileInfo.Length throws if the file is absent, so this check fails both on a missing
            // file and on an empty one.
            Assert.True(new FileInfo(Path.Combine(folder, file)).Length > 0, file);
            // The exact sequence also proves that no "failed" event was raised along the way.
            Assert.Equal(new[] { "started", "completed" }, recorder.Events.ToArray());
        }

        [Theory]
        [InlineData("Contacts.csv")]
        [InlineData("Contacts.xml")]
        [InlineData("Messages.xls")]
        [InlineData("Messages.html")]
        [InlineData("Notes.xls")]
        [InlineData("Calendars.xls")]
        [InlineData("CallHistory.xls")]
        [InlineData("Reminders.xls")]
        [InlineData("Bookmarks.html")]
        [InlineData("Camera/IMG_0001.JPG")]
        [InlineData("note.txt")]
        public void Export_EmptyInputOrUnusableFolder_FailsAndWritesNothing(string file)
        {
            // For example, the root/source.bin/out path would need a directory where source.bin is
            // a file, so creating it fails.
            string blocked = Path.Combine(_source, "out"); // a folder below a file cannot be made
            var empty = new Recorder();
            var badPath = new Recorder();

            // Same folder as the success test, but with every record list empty: the job must
            // refuse to run.
            Assert.NotEqual(0, Job(file, Path.Combine(_root, "out"), empty: true).Process(empty));
            // Full records this time, so only the unusable folder can make this call fail.
            Assert.NotEqual(0, Job(file, blocked).Process(badPath));

            Assert.Contains("failed", empty.Events);
            Assert.Contains("failed", badPath.Events);
            // The empty-input run was given root/out and still must not create it, so the input
            // check has to come before any folder is made.
            Assert.False(Directory.Exists(Path.Combine(_root, "out")));
        }

        [Fact]
        public void ContactExportProcessor_EmptyPath_ReportsFailureAndCompletion()
        {
            var recorder = new Recorder();

            // An empty folder path makes this job return -3, and failure is reported between start
            // and completion rather than in place of completion.
            Assert.Equal(-3, Job("Contacts.xml", "").Process(recorder));
            Assert.Equal(new[] { "started", "failed", "completed" }, recorder.Events.ToArray());
        }

        [Fact]
        public void LocalMessageExportToHtmlProcessor_FileCannotBeWritten_Fails()
        {
            string folder = Path.Combine(_root, "out");
            Directory.CreateDirectory(Path.Combine(folder, "Messages.html")); // a folder where the file goes
            var recorder = new Recorder();

            // Writing the HTML onto a path that is already a directory has to fail.
            Assert.NotEqual(0, Job("Messages.html", folder).Process(recorder));
            Assert.Contains("failed", recorder.Events);
        }

        [Fact]
        public void PhotoExportProcessor_QueuesEachPhotoAndItsLiveVideo_ThenRunsTheExport()
        {
            string folder = Path.Combine(_root, "photos");
            var recorder = new Recorder();
            // The albums go in a List<object> because that is what the list data source is built
            // from.
            var albums = new List<object>
            {
                new PhotoAlbum { AlbumName = "Camera", Photos = new List<PhotoInfo>
                {
                    new PhotoInfo { Path = "/DCIM/100APPLE/IMG_0001.HEIC", ImageSize = 10, UniformType = UniformTypes.HEIC | MediaType.LivePhoto },
                    new PhotoInfo { Path = "/DCIM/100APPLE/IMG_0002.JPG", AdjustPath = "/DCIM/Mutations/IMG_0002.JPG", Adjustments = 1, ImageSize = 5, UniformType = UniformTypes.JPG },
                } },
            };
            // SetCallback returns the processor, so the photo events below land in the recorder.
            var processor = new PhotoExportProcessor(Context, "device-1", folder).SetCallback(recorder);

            // Run on a worker task so the wait below can put a time limit on it, and a hung export
            // fails the test instead of blocking the run.
            Task<int> run = Task.Run(() => processor.Process(NewListDataSource(albums)));

            Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "the export did not finish");
            Assert.Equal(-1, run.Result); // no device is connected
            // The live video counts as a third item, but the total stays 10 + 5 = 15, so it adds
            // nothing to the size.
            Assert.Equal(new[] { "calculate started", "calculated 3/15", "export started" }, recorder.Events.ToArray());
            // Only file names are compared, so the folder prefix of each calculated path does not
            // matter.
            Assert.Equal(new[] { "IMG_0001.HEIC", "IMG_0001.MOV", "IMG_0002.JPG" }, recorder.Paths.Select(Path.GetFileName).ToArray());
            // The album folder is created even though the run then fails.
            Assert.True(Directory.Exists(Path.Combine(folder, "Camera")));
        }

        [Fact]
        public void PhotoExportProcessor_AlbumNameWithSeparator_GetsOneFolder()
        {
            string folder = Path.Combine(_root, "photos");
            var albums = new List<object>
            {
                new PhotoAlbum { AlbumName = "Trips/2020", Photos = new List<PhotoInfo> { new PhotoInfo { Path = "/DCIM/IMG_0001.JPG", ImageSize = 10 } } },
            };
            var processor = new PhotoExportProcessor(Context, "device-1", folder).SetCallback(new Recorder());

            Task<int> run = Task.Run(() => processor.Process(NewListDataSource(albums)));

            Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "the export did not finish");
            // The "/" in "Trips/2020" becomes "_", giving one folder "Trips_2020" rather than a
            // "Trips" folder with "2020" nested inside.
            Assert.Equal(new[] { "Trips_2020" }, Directory.GetDirectories(folder).Select(Path.GetFileName).ToArray());
        }

        [Fact]
        public void PhotoExportProcessor_TrialQuota_LimitsThePhotosAndIsCharged()
        {
            // The quota file sits in the application base directory, where the processor reads it;
            // the finally block removes it so other tests run without a quota.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Trail.config");
            // A quota of one file: of two photos sized 10 and 5, only the first is counted.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"ExportPhotosRemaindFiles\" value=\"1\" /></appSettings></configuration>");
            try
            {
                var recorder = new Recorder();
                var albums = new List<object>
                {
                    new PhotoAlbum { AlbumName = "Camera", Photos = new List<PhotoInfo>
                    {
                        new PhotoInfo { Path = "/DCIM/IMG_0001.JPG", ImageSize = 10 },
                        new PhotoInfo { Path = "/DCIM/IMG_0002.JPG", ImageSize = 5 },
                    } },
                };
                var processor = new PhotoExportProcessor(Context, "device-1", Path.Combine(_root, "photos")).SetCallback(recorder);

                Task<int> run = Task.Run(() => processor.Process(NewListDataSource(albums)));

                Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "the export did not finish");
                // One photo of 10 bytes is counted instead of the full 2 photos and 15 bytes.
                Assert.Contains("calculated 1/10", recorder.Events);
                // The export takes its one file from the quota and writes it back, so the stored
                // value drops from 1 to 0.
                Assert.Equal("0", new AppConfigHelper(config).ReadConfig("ExportPhotosRemaindFiles"));
            }
            finally
            {
                File.Delete(config);
            }
        }

        /// <summary>The service's list data source (its constructor is private).</summary>
        private static IDataSource NewListDataSource(List<object> items)
        {
            // The only constructor is non-public and takes its list by reference, hence NonPublic
            // | Instance and MakeByRefType; if no constructor matches that signature, ctor is null
            // and Invoke throws.
            ConstructorInfo ctor = typeof(ListDataSource).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(List<object>).MakeByRefType() }, null);
            // Invoke gets the list in an argument array, which is how a by-reference parameter is
            // passed through reflection.
            return (IDataSource)ctor.Invoke(new object[] { items });
        }
    }
}
