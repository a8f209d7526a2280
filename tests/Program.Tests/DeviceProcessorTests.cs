using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.EventArgs;
using DeviceProcessor.Extends;
using DeviceProcessor.Factorys;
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

        /// <summary>
        /// A plain analyser: queues what it is given and finishes, as the device analysers do.
        /// </summary>
        private class ContactAnalysis : AnalysisBase
        {
            public List<AnalysisContactInfo> Contacts;

            public override void StartAnalysis()
            {
                base.StartAnalysis();
                AnalysisContact(AppType.Contact, Contacts);
                _currentProgress = 100;
                Finished();
            }
        }

        [Fact]
        public void Analysis_PushesQueuedContactsThenFinishes()
        {
            var analysis = new ContactAnalysis
            {
                Contacts = new List<AnalysisContactInfo> { new AnalysisContactInfo { Id = "1", Title = "Ann" } },
                InitInfo = new AnalysisInitInfo
                {
                    LogPath = Path.Combine(_dir, "log"),
                    ConfigPath = Path.Combine(_dir, "config"),
                    TempPath = Path.Combine(_dir, "temp"),
                    AnalysisPath = _dir,
                    Model = AnalysisModel.BackupFolder,
                    ScanTypes = new List<AppType> { AppType.Contact },
                },
            };
            ContactDataEventArgs contacts = null;
            AnalysisFinishEventArgsBase finish = null;
            var done = new ManualResetEventSlim();
            analysis.ContactEvent += (s, e) => contacts = e;
            analysis.FinishEvent += (s, e) => { finish = e; done.Set(); };

            analysis.Init();
            analysis.StartAnalysis();

            Assert.True(done.Wait(TimeSpan.FromSeconds(15)));
            Assert.True(Directory.Exists(analysis.InitInfo.TempPath));
            Assert.Equal(AppType.Contact, contacts.AppType);
            Assert.Equal("Ann", Assert.Single(contacts.Data).Title);
            Assert.Equal(0, finish.Code);
            Assert.Equal("Success", finish.Message);
        }

        [Fact]
        public void Analysis_InitRejectsMissingScanTypes()
        {
            var analysis = new ContactAnalysis
            {
                InitInfo = new AnalysisInitInfo { LogPath = _dir, ConfigPath = _dir, TempPath = _dir, Model = AnalysisModel.BackupFolder },
            };
            Assert.Equal("ScanTypes not value", Assert.Throws<Exception>(() => analysis.Init()).Message);
        }

        [Fact]
        public void AnalysisFactory_CreatesTheAnalysisOfTheDeviceTypeWithItsInitInfo()
        {
            var info = new AnalysisInitInfo { AnalysisPath = _dir };
            var analysis = AnalysisFactory.Create(DeviceType.iCloud, info);

            Assert.Equal(DeviceType.iCloud, analysis.DeviceType);
            Assert.Same(info, analysis.InitInfo);
            Assert.NotSame(analysis, AnalysisFactory.Create(DeviceType.iCloud, info));
        }

        [Fact]
        public void BackupFactory_ReturnsNullForADeviceNotConnected()
        {
            Assert.Null(BackupFactory.Create(new BackupInitInfo { DeviceId = "not-connected" }));
        }

        [Fact]
        public void Recover_WritesChatPagesForEachSession()
        {
            var session = new AnalysisChatSessionInfo { Id = "s1", Title = "Ann", SessionType = SessionType.Normal, LastTime = new DateTime(2020, 3, 15, 8, 5, 9) };
            session.Messages.Add(new AnalysisChatMessageInfo(AppType.WhatsApp, "Ann") { Id = "m1", ContentType = ChatContentType.Text, Content = "hi\nthere", SendTime = session.LastTime });
            var chat = new AnalysisChatInfo();
            chat.Sessions.Add(session);
            var recover = new RecoverBase { ChatPath = _dir, HtmlTitle = "Chats", ChatDatas = new List<AnalysisChatInfo> { chat } };
            var ended = false;
            recover.RecoverEndEvent += s => ended = true;

            recover.StartRecover();

            Assert.True(ended);
            Assert.Equal(1, recover.SessionSuccessNum);
            var list = File.ReadAllText(Path.Combine(_dir, "chatContent.json"));
            Assert.StartsWith("listCallbackFunc(", list);
            Assert.Contains("\"Name\":\"Ann\"", list);
            Assert.Contains("\"Type\":\"personal\"", list);
            var page = File.ReadAllText(Path.Combine(_dir, "Json", "0.json"));
            Assert.Contains("\"Msg\":\"hi<br>there</br>\"", page);
            Assert.Contains("\"Position\":\"left\"", page);
        }

        [Theory]
        [InlineData("8613812345678", "+86 138 1234 5678")]
        [InlineData("13812345678@s.whatsapp.net", "138 1234 5678")]
        [InlineData("12345@s.whatsapp.net", "12345@s.whatsapp.net")]
        public void AnalysisUtil_FormatsMemberIdsAsPhoneNumbers(string id, string name)
        {
            Assert.Equal(name, AnalysisUtil.GetMemberName(id));
        }

        [Fact]
        public void AnalysisUtil_PartialMemberUpdateKeepsStoredHeadImage()
        {
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Kik, "m-1", new MemberInfo { Name = "Ann", HeadImg = "a.png" });
            AnalysisUtil.AddOrUpldateMemberInfo(AppType.Kik, "m-1", new MemberInfo { Name = "Anne" });

            var member = AnalysisUtil.GetMemberInfo(AppType.Kik, "m-1");
            Assert.Equal("Anne", member.Name);
            Assert.Equal("a.png", member.HeadImg);
        }

        [Theory]
        [InlineData("1", ChatContentType.Image)]
        [InlineData("abc", ChatContentType.None)]
        [InlineData("99999", ChatContentType.None)]
        public void TypeConvert_MapsContentTypeCodes(string code, ChatContentType expected)
        {
            Assert.Equal(expected, code.ToChatContentType());
        }

        [Theory]
        [InlineData(ChatContentType.Url, "\"Url\"")]
        [InlineData(ChatContentType.Image, "\"Image\"")]
        [InlineData(ChatContentType.None, "\"None\"")]
        public void ChatContentType_IsWrittenUnderItsOwnName(ChatContentType type, string json)
        {
            Assert.Equal(json, Newtonsoft.Json.JsonConvert.SerializeObject(type));
        }
    }
}
