/*
 * Loads a list of languages from language.xml, then loads the chosen language's key/value strings
 * into a dictionary that GetString reads, falling back to the key itself. A single shared instance
 * is created lazily under a lock. InitializeLanguage must run first: it fills the language map and
 * activates entry 0 through ChangeLanguage, which replaces the dictionary, records the current
 * language and raises LanguageChangedEvent.
 */
#region

using System.Collections.Generic;
using System.Text;
using System.Xml;

#endregion

namespace ICloudRecovery.Service
{
  public class LanguageService : ILanguageService
    {
        /// <summary>
        /// Both the creation and the return happen inside the lock, so concurrent first calls
        /// receive the same instance.
        /// </summary>
        public static LanguageService Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = new LanguageService();
                    return _instance;
                }
            }
        }

        public void InitializeLanguage(string localFolder)
        {
            // localFolder is joined without a separator, so it needs a trailing one; the same
            // prefix goes before each language file name.
            var strPath = localFolder + "language.xml";

            var doc = new System.Xml.XmlDocument();
            // With a null resolver, external resources such as DTDs are not fetched while the XML
            // loads.
            doc.XmlResolver = null;

            doc.Load(strPath);

            var root = doc.DocumentElement;

            _languageInfoMap = new Dictionary<uint, LanguageInfo>();
            for (var index = 0; index < root.ChildNodes.Count; ++index)
            {
                var element = root.ChildNodes[index] as XmlElement;

                // Fields are read by position, not by name: flag, file name, language, country,
                // description, encoding. Each entry therefore needs at least six child nodes in
                // that order.
                var flag = element.ChildNodes[0].InnerText;
                var fileName = element.ChildNodes[1].InnerText;
                var language = element.ChildNodes[2].InnerText;
                var country = element.ChildNodes[3].InnerText;
                var description = element.ChildNodes[4].InnerText;

                var encoding = Encoding.UTF8;
                var encodingStr = element.ChildNodes[5].InnerText;
                // An empty encoding field keeps UTF-8; any other value is looked up with
                // Encoding.GetEncoding.
                if (!string.IsNullOrEmpty(encodingStr))
                {
                    encoding = Encoding.GetEncoding(encodingStr);
                }

                _languageInfoMap.Add(
                    (uint) index,
                    new LanguageInfo(
                        flag,
                        localFolder + fileName,
                        language,
                        country,
                        description,
                        encoding));
            }

            // Entry 0 becomes the active language; an empty list makes this lookup throw
            // KeyNotFoundException.
            ChangeLanguage(_languageInfoMap[0]);
        }

        public void ChangeLanguage(LanguageInfo info)
        {
            // The flag is cleared before the rebuild and set again only after every pair has
            // loaded and the current language has been recorded.
            HasInitialized = false;
            // build dictionary
            _stringDict = new Dictionary<string, string>();

            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;

            doc.Load(info.Path);

            var root = doc.DocumentElement;

            for (var index = 0; index < root.ChildNodes.Count; ++index)
            {
                var element = root.ChildNodes[index] as XmlElement;

                var key = element.GetAttribute("key");
                var value = element.GetAttribute("value");

                // A repeated key makes Add throw, which leaves the new dictionary part-filled and
                // the current language unchanged.
                _stringDict.Add(key, value);
            }

            _currentLanguageInfo = info;

            HasInitialized = true;

            // Handlers receive null event args and must query the service for the new language.
            LanguageChangedEvent?.Invoke(this, null);
        }

        public LanguageInfo GetCurrentLanguageInfo()
        {
            return _currentLanguageInfo;
        }

        public LanguageInfo GetLanguageInfo(uint index)
        {
            return _languageInfoMap[index];
        }

        public uint GetLanguageCount()
        {
            return (uint) _languageInfoMap.Count;
        } 

        public string GetCurrentLanguageFlag()
        {
            return _currentLanguageInfo.Flag;
        }

        /// <summary>
        /// An unknown key comes back as itself; calling this before any language has loaded throws,
        /// because the dictionary is still null.
        /// </summary>
        public string GetString(string key)
        {
            if (_stringDict.ContainsKey(key))
                return _stringDict[key];

            return key;
        }

        public event System.EventHandler LanguageChangedEvent;

        #region Private

        private bool HasInitialized
        {
            set
            {
                _hasInitialized = value;
            }
        }

        private LanguageService()
        {
            
        }
        private static object _instanceLock = new object();

        private static LanguageService _instance = null;

        private Dictionary<uint, LanguageInfo> _languageInfoMap = null;

        private Dictionary<string, string> _stringDict = null;

        private LanguageInfo _currentLanguageInfo;

        private bool _hasInitialized = false;

        #endregion
    }
}
