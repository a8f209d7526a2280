// Stand-in for the control library's logger (TS.ControlLibV2.Utils.LogUtil): writes each line to the
// trace listeners.
using System.Diagnostics;

namespace TS.ControlLibV2.Utils
{
    public static class LogUtil
    {
        public static void Info(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
