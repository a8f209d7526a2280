// Stand-in for the host context TSCommon.BaseContextHelpers (language, product id, version, web links of the host
// program). The host is not here: the culture and version are kept, there is no product id (0), and no page is opened.
using System;
using System.Globalization;

namespace TSCommon
{
    public class BaseContextHelpers
    {
        private static readonly BaseContextHelpers _instance = new BaseContextHelpers();

        public static BaseContextHelpers Instance()
        {
            return _instance;
        }

        public CultureInfo Culture { get; private set; }

        public Version Version { get; private set; }

        public void ChangedLanguage(CultureInfo culture)
        {
            Culture = culture;
        }

        public int GetPID()
        {
            return 0;
        }

        public void JumpLink(ProductLinkType linkType, string linkKey = "")
        {
            new AgentSupportImpl().JumpLink(linkType, linkKey);
        }

        public void SetVersion(Version version)
        {
            Version = version;
        }
    }
}
