// Stand-in for the questionnaire library's host-callback interface (TSQuestionnaireLib.Service.IPlatformMethods):
// the methods the library calls back on its host, as the host side (ContextHelers) implements them.
using System;
using System.Globalization;

namespace TSQuestionnaireLib.Service
{
    public interface IPlatformMethods
    {
        void ChangedLanguage(CultureInfo culture);

        int GAReport(int pid, string category, string action, string label, string dimension, string regEmail = "");

        int GAReportAsyn(int pid, string category, string action, string label, string dimension, string regEmail = "");

        int GetPID();

        void JumpLinkOther(string linkkey);

        void SetVersion(Version versions);
    }
}
