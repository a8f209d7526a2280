using System;
using System.Diagnostics;

namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 日志，写到 Trace 的监听者
    /// </summary>
    public static class LogUtil
    {
        public static void Info(string msg)
        {
            Trace.TraceInformation(msg);
        }

        public static void Error(string msg, Exception ex)
        {
            Trace.TraceError(msg + "\r\n" + ex);
        }
    }
}
