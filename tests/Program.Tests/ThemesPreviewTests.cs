using System;
using System.Collections.Generic;
using CYSAREX.Preview.Utils;
using TS.Base;
using Xunit;

namespace Program.Tests
{
    // The converters (DurationConverter, the marquee converters) and the preview controls'
    // file-type and size-unit rules live in WPF types, which do not load under Mono.
    public class ThemesPreviewTests
    {
        private class RecordingLog : ILogBase
        {
            public readonly List<string> Lines = new List<string>();

            public void Error(string msg, Exception ex) => Lines.Add("E:" + msg + ":" + ex.Message);

            public void Info(string format, params object[] args) => Lines.Add("I:" + (args == null ? format : string.Format(format, args)));

            public void Log(object msgObj, LogLevel level) => Lines.Add("L:" + msgObj + ":" + level);
        }

        [Fact]
        public void LogUtil_ForwardsToTheLoggerGivenToInit()
        {
            var log = new RecordingLog();
            LogUtil.Init(log);
            try
            {
                LogUtil.Error("load failed", new InvalidOperationException("bad file"));
                LogUtil.Info("plain {0}");
                LogUtil.Info("took {0} ms", 12);
                LogUtil.Log("done", LogLevel.Error);
            }
            finally
            {
                LogUtil.Init(null);
            }
            LogUtil.Info("after reset");

            Assert.Equal(new[] { "E:load failed:bad file", "I:plain {0}", "I:took 12 ms", "L:done:Error" }, log.Lines);
        }
    }
}
