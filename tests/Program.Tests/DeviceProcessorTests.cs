/*
 * Exercises RecoverBase's chat and media export and several static helpers, each test instance
 * working in its own temporary folder that Dispose deletes when it exists. The export tests fill
 * ChatDatas or MediaDatas, call StartRecover, then read back the files and counters, so they rely
 * on the export being complete when StartRecover returns. The member tests write into
 * AnalysisUtil's static store, so each uses its own AppType and number to stay independent of test
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Extends;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Models.Infos.Interlayers;
using DeviceProcessor.Utils;
using Xunit;

namespace Program.Tests
{
    public class DeviceProcessorTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dp-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void Recover_WritesChatPagesForEachSession()
        {
            var session = new AnalysisChatSessionInfo { Id = "s1", Title = "Ann", SessionType = SessionType.Normal, LastTime = new DateTime(2020, 3, 15, 8, 5, 9) };
            // The newline in the content is what the page check below looks for: it must come out
            // as hi<br>there</br>, not as a raw line break.
            session.Messages.Add(new AnalysisChatMessageInfo(AppType.WhatsApp, "Ann") { Id = "m1", ContentType = ChatContentType.Text, Content = "hi\nthere", SendTime = session.LastTime });
            var chat = new AnalysisChatInfo();
            chat.Sessions.Add(session);
            var recover = new RecoverBase { ChatPath = _dir, HtmlTitle = "Chats", ChatDatas = new List<AnalysisChatInfo> { chat } };
            var ended = false;
            // The flag is read straight after StartRecover returns, so the end event has to be
            // raised before the call returns.
            recover.RecoverEndEvent += s => ended = true;

            recover.StartRecover();

            Assert.True(ended);
            Assert.Equal(1, recover.SessionSuccessNum);
            // The session list is wrapped in a listCallbackFunc( call; the entry takes its Name
            // from the session title, and a SessionType.Normal session is typed personal.
            var list = File.ReadAllText(Path.Combine(_dir, "chatContent.json"));
            Assert.StartsWith("listCallbackFunc(", list);
            Assert.Contains("\"Name\":\"Ann\"", list);
            Assert.Contains("\"Type\":\"personal\"", list);
            var page = File.ReadAllText(Path.Combine(_dir, "Json", "0.json"));
            Assert.Contains("\"Msg\":\"hi<br>there</br>\"", page);
            Assert.Contains("\"Position\":\"left\"", page);
        }

        [Fact]
        public void Recover_WritesMarkupCharactersOfATextMessageAsText()
        {
            var session = new AnalysisChatSessionInfo { Id = "s1", Title = "Ann", SessionType = SessionType.Normal };
            session.Messages.Add(new AnalysisChatMessageInfo(AppType.WhatsApp, "Ann") { Id = "m1", ContentType = ChatContentType.Text, Content = "I <3 you" });
            var chat = new AnalysisChatInfo();
            chat.Sessions.Add(session);
            new RecoverBase { ChatPath = _dir, HtmlTitle = "Chats", ChatDatas = new List<AnalysisChatInfo> { chat } }.StartRecover();

            // The < is HTML-encoded, so the viewer shows it as a character instead of reading it
            // as the start of a tag.
            Assert.Contains("\"Msg\":\"I &lt;3 you\"", File.ReadAllText(Path.Combine(_dir, "Json", "0.json")));
        }

        [Fact]
        public void Recover_CopiesEachMediaFileIntoTheFolderOfItsType()
        {
            string photo = Path.Combine(_dir, "f1"), voice = Path.Combine(_dir, "f2");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(photo, "jpg");
            File.WriteAllText(voice, "m4a");
            // Two images share one source, one named with a folder and no extension and one
            // already IMG_1.jpg; the audio has no MediaName, so its name comes from the last part
            // of RelativePath; the video's source does not exist. Both images end up as IMG_1.jpg,
            // so the second one copied is renamed IMG_1(1).jpg instead of overwriting the first.
            var recover = new RecoverBase
            {
                ImagePath = Path.Combine(_dir, "Photos"), AudioPath = Path.Combine(_dir, "Audio"),
                VideoPath = Path.Combine(_dir, "Videos"), FilePath = Path.Combine(_dir, "Files"),
                MediaDatas = new List<AnalysisMediaInfo>
                {
                    new AnalysisMediaInfo { MediaType = MediaType.Image, MediaName = "Media/IMG_1", BackupPath = photo },
                    new AnalysisMediaInfo { MediaType = MediaType.Image, MediaName = "IMG_1.jpg", BackupPath = photo },
                    new AnalysisMediaInfo { MediaType = MediaType.Audio, RelativePath = "Library/voice.m4a", BackupPath = voice },
                    new AnalysisMediaInfo { MediaType = MediaType.Video, MediaName = "gone.mov", BackupPath = Path.Combine(_dir, "missing") },
                },
            };

            recover.StartRecover();

            Assert.Equal("jpg", File.ReadAllText(Path.Combine(_dir, "Photos", "IMG_1.jpg")));
            Assert.Equal("jpg", File.ReadAllText(Path.Combine(_dir, "Photos", "IMG_1(1).jpg")));
            Assert.Equal("m4a", File.ReadAllText(Path.Combine(_dir, "Audio", "voice.m4a")));
            // Traced: 2 images plus 1 audio give a progress of 3; the missing video counts neither
            // as a fail nor toward progress, so TotalFail stays 0 and progress is 3, not 4.
            Assert.Equal(new[] { 2, 1, 0, 3 }, new[] { recover.ImageSuccessNum, recover.AudioSuccessNum, recover.TotalFail, recover.CurrentProgress });
            // A type's folder is only created when something of that type is copied, and no item
            // here is a file.
            Assert.False(Directory.Exists(Path.Combine(_dir, "Files")));
        }

        [Fact]
        public void AnalysisUtil_NamesMembersByPhoneNumberAndKeepsStoredHeadImage()
        {
            // With no name stored, the name is built from the digits before the @: 13812345678
            // becomes 138 1234 5678, in groups of 3, 4 and 4.
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Kik, "13812345678@s.whatsapp.net", new MemberInfo { HeadImg = "a.png" });
            Assert.Equal("138 1234 5678", AnalysisUtil.GetMemberInfo(AppType.Kik, "13812345678@s.whatsapp.net").Name);
            // A later update that carries only a name replaces the name but keeps the stored head
            // image.
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Kik, "13812345678@s.whatsapp.net", new MemberInfo { Name = "Anne" });

            var member = AnalysisUtil.GetMemberInfo(AppType.Kik, "13812345678@s.whatsapp.net");
            Assert.Equal("Anne", member.Name);
            Assert.Equal("a.png", member.HeadImg);
            // A number starting with 86 gets a + and a space after those digits before the same
            // grouping; a short number such as 12345 comes back unchanged, suffix included.
            Assert.Equal("+86 138 1234 5678", AnalysisUtil.GetMemberName("8613812345678"));
            Assert.Equal("12345@s.whatsapp.net", AnalysisUtil.GetMemberName("12345@s.whatsapp.net"));
        }

        [Fact]
        public void AnalysisUtil_KeepsStoredNameWhenOnlyTheHeadImageIsUpdated()
        {
            // The reverse case: an update that carries only a head image leaves the stored name in
            // place.
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Line, "13900001111@s.whatsapp.net", new MemberInfo { Name = "Bob" });
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Line, "13900001111@s.whatsapp.net", new MemberInfo { HeadImg = "b.png" });

            Assert.Equal("Bob", AnalysisUtil.GetMemberInfo(AppType.Line, "13900001111@s.whatsapp.net").Name);
        }

        [Fact]
        public void DateTimeUtil_ShowsTheHoursOfAnHourLongDuration()
        {
            // 3725000 ms is 3725 s, that is 1 h, 2 min and 5 s, shown with the hour field as
            // 01:02:05.
            Assert.Equal("01:02:05", DateTimeUtil.GetTimeSpan(3725000));
        }

        /// <summary>
        /// Code 1 maps to Image; a code that is not a number, or a number that no content type
        /// uses, gives None.
        /// </summary>
        [Theory]
        [InlineData("1", ChatContentType.Image)]
        [InlineData("abc", ChatContentType.None)]
        [InlineData("99999", ChatContentType.None)]
        public void TypeConvert_MapsContentTypeCodes(string code, ChatContentType expected)
        {
            Assert.Equal(expected, code.ToChatContentType());
        }

        [Fact]
        public void CommonExtend_Clear_RemovesEveryHandlerOfTheCallersEvent()
        {
            // Both variables hold the same two-handler delegate; delegates are immutable, so
            // clearing one leaves the other set, and each Clear must null its own ref argument.
            EventHandler<int> deviceEvent = (s, e) => { };
            deviceEvent += (s, e) => { };
            EventHandler<int> previewEvent = deviceEvent;

            CommonExtend.Clear(ref deviceEvent);
            CYSAREX.Preview.Extends.CommonExtend.Clear(ref previewEvent);

            Assert.Null(deviceEvent);
            Assert.Null(previewEvent);
        }
    }
}
