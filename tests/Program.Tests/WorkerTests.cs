/*
 * Drives the worker's pipe command handler directly: each request is a PipeMsg envelope whose
 * payload is serialized JSON, it is handed to HandlePipeMessage, and the reply is read back
 * through JSON as a client would. The constructor sets the log folder variable and the static
 * Backup engine, then sends Init and requires success, so every test starts from an initialized
 * worker. Commands that start background work are followed by Poll, which resends a query command
 * until the returned state reports completion or ten seconds pass. The worker assembly is reached
 * through the extern alias, as it defines types with the same names as the module's.
 */
extern alias worker;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The worker's command handling, fed the requests the module writes to the pipe (the pipes
    /// themselves need Windows): requests and replies go through the module's own message types
    /// and serializer. The engine stand-in refuses sign-in as "no network" (code 10).
    /// </summary>
    public class WorkerTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so logs and data from one test never mix with another's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "WorkerTests_" + Guid.NewGuid().ToString("N"));

        public WorkerTests()
        {
            // Set before Init, so the worker's logs land in this test's folder; Dispose clears it
            // again.
            Environment.SetEnvironmentVariable("ICLOUD_RECOVERY_WORKER_LOG_DIR", _dir);
            // Backup is static on the worker's Program, so each test instance sets it again before
            // sending commands.
            worker::iCloudBackupWorker.Program.Backup = libTSiCloudBackup.TSiCloudBackup.Instance();
            // The Init payload is a tuple of log folder, data folder and region as an int,
            // serialized with Item1 to Item3 as its members.
            PipeMsg<string> reply = Send(ICloudBackupPipeCmd.Init, Tuple.Create(Path.Combine(_dir, "log"), Path.Combine(_dir, "data"), (int)ICloudBackupServerRegion.GLOBAL));
            Assert.Equal((sbyte)ICloudBackupPipeCmd.Init, reply.Cmd);
            Assert.Equal(0, reply.Code);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ICLOUD_RECOVERY_WORKER_LOG_DIR", null);
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void Login_ReplyCarriesEngineCodeAndMessage()
        {
            PipeMsg<string> reply = Send(ICloudBackupPipeCmd.Login, Tuple.Create("someone@example.com", "secret"));

            Assert.Equal((sbyte)ICloudBackupPipeCmd.Login, reply.Cmd);
            Assert.Equal(10, reply.Code);
            Assert.Equal("no network", reply.Msg);
        }

        [Fact]
        public void BackupListQuery_RunsInBackgroundAndReportsEngineError()
        {
            // The start command only reports that the job was accepted; the engine's result
            // arrives through the query state.
            Assert.Equal(0, Send(ICloudBackupPipeCmd.StartGetAccountBackupInfo, null).Code);

            ICloudBackupListStateData state = Poll<ICloudBackupListStateData>(ICloudBackupPipeCmd.QueryGetAccountBackupInfoState, s => s.IsCompleted);

            // After completion the state must no longer report running, and an engine error leaves
            // no backup entries.
            Assert.False(state.IsRunning);
            Assert.Equal(10, state.ResultCode);
            Assert.Equal("no network", state.Message);
            Assert.Empty(state.BackupInfos);
        }

        [Fact]
        public void Download_RunsInBackgroundAndReportsEngineError()
        {
            // The payload pairs a device id with an unsigned number; the worker returns the id in
            // the download state.
            Assert.Equal(0, Send(ICloudBackupPipeCmd.StartDownloadAccountBackup, Tuple.Create("00008030-0011", 7u)).Code);

            ICloudBackupDownloadStateData state = Poll<ICloudBackupDownloadStateData>(ICloudBackupPipeCmd.QueryDownloadState, s => s.IsCompleted);

            Assert.Equal("00008030-0011", state.Udid);
            Assert.Equal(10, state.ResultCode);
            Assert.Equal("no network", state.Message);
            // On failure the progress never reaches 100.
            Assert.NotEqual(100, state.Progress);
        }

        [Theory]
        [InlineData((sbyte)99, null, "unsupported command: 99")]
        [InlineData((sbyte)ICloudBackupPipeCmd.Init, null, "init parameter invalid")]
        [InlineData((sbyte)ICloudBackupPipeCmd.StartDownloadAccountBackup, "{\"Item1\":\"\",\"Item2\":0}", "download parameter invalid")]
        [InlineData((sbyte)ICloudBackupPipeCmd.SendSmsCode, null, "sms code parameter invalid")]
        [InlineData((sbyte)ICloudBackupPipeCmd.AuthCodeVerify, null, "auth code parameter invalid")]
        public void UnknownOrMalformedCommand_GetsFailureReply(sbyte cmd, string data, string message)
        {
            // Calls Handle directly so the command byte and raw Data go through exactly as given,
            // even a command with no enum member.
            PipeMsg<string> reply = Handle(new PipeMsg<string> { Cmd = cmd, Data = data });

            // Even failure replies echo the request's command byte.
            Assert.Equal(cmd, reply.Cmd);
            Assert.Equal(-1, reply.Code);
            Assert.Equal(message, reply.Msg);
        }

        /// <summary>
        /// Builds the request as NamedPipeiCloudBackup.SendBackupMsg does (the payload serialized
        /// into Data, then the whole envelope), hands it to the worker, and reads the reply the
        /// worker writes back as the client reads it.
        /// </summary>
        private static PipeMsg<string> Send(ICloudBackupPipeCmd cmd, object data)
        {
            // A null payload leaves Data null, as the query commands send it.
            return Handle(new PipeMsg<string> { Cmd = (sbyte)cmd, Data = data?.JsonSerialize() });
        }

        private static PipeMsg<string> Handle(PipeMsg<string> request)
        {
            // The request reaches the worker as a JSON string, the form in which it travels over
            // the pipe.
            var reply = worker::iCloudBackupWorker.Program.HandlePipeMessage(request.JsonSerialize());
            // The reply is the worker's own message type, so it is serialized with the worker's
            // helper and read back into the module's PipeMsg<string>.
            return worker::ICloudRecovery.Module.Helper.SerializableHelper.JsonSerialize(reply).JsonDerialize<PipeMsg<string>>();
        }

        private static T Poll<T>(ICloudBackupPipeCmd query, Func<T, bool> done) where T : class
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                PipeMsg<string> reply = Send(query, null);
                // Each query must succeed at the pipe level; the job's outcome is read from the
                // state in Data.
                Assert.Equal(0, reply.Code);
                T state = reply.Data.JsonDerialize<T>();
                // After ten seconds the last state is returned even if it is not done, and the
                // caller's asserts then fail on it.
                if (done(state) || watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return state;
                }
                // A short pause between queries gives the background job time to move on.
                Thread.Sleep(20);
            }
        }
    }
}
