// Stand-in for the analytics (weblog/GA) wrapper DllWrapper.Weblog.WeblogWrapper: reports go nowhere;
// each call answers 0, the value of a report that was sent.
namespace DllWrapper.Weblog
{
    public class WeblogWrapper
    {
        private static readonly WeblogWrapper _instance = new WeblogWrapper();

        public static WeblogWrapper Instance()
        {
            return _instance;
        }

        public int GAReport(int pid, string category, string action, string label, string dimension, string regEmail = "")
        {
            return 0;
        }

        public int GAReportAsyn(int pid, string category, string action, string label, string dimension, string regEmail = "")
        {
            return 0;
        }
    }
}
