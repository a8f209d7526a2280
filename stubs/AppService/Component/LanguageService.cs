// Stand-in for the host shell's language service: loads the language ResourceDictionaries the
// module hands it and swaps them in Application.Current.Resources; English lies beneath the others.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace AppService.Component
{
    internal class LanguageService : ILanguageService
    {
        /// <summary>Language file names whose culture is not the file name itself.</summary>
        private static readonly Dictionary<string, string> CultureNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "zhcn", "zh-CN" }, { "zhtw", "zh-TW" }, { "ar", "ar-AE" }, { "en", "en-US" }
        };

        private readonly List<LanguageItemInfo> _items = new List<LanguageItemInfo>();

        public event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;

        public LanguageItemInfo CurrentInfo { get; private set; }

        public void Init(List<Uri> languageResources)
        {
            _items.Clear();
            foreach (var uri in languageResources)
            {
                var name = Path.GetFileNameWithoutExtension(uri.OriginalString);
                _items.Add(new LanguageItemInfo
                {
                    Name = name,
                    Culture = CultureInfo.GetCultureInfo(CultureNames.TryGetValue(name, out var culture) ? culture : name),
                    Source = uri
                });
            }
            if (CurrentInfo == null)
            {
                ChangeLanguage("en");
            }
        }

        public void ChangeLanguage(string name)
        {
            var item = _items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (item == null || item == CurrentInfo)
            {
                return;
            }
            if (item.Resource == null)
            {
                item.Resource = (ResourceDictionary)Application.LoadComponent(item.Source);
                // English lies beneath a chosen language, so a text the language lacks shows in English.
                var english = _items.FirstOrDefault(x => string.Equals(x.Name, "en", StringComparison.OrdinalIgnoreCase));
                if (english != null && english != item)
                {
                    item.Resource.MergedDictionaries.Insert(0, (ResourceDictionary)Application.LoadComponent(english.Source));
                }
            }
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (CurrentInfo?.Resource != null)
            {
                dictionaries.Remove(CurrentInfo.Resource);
            }
            dictionaries.Add(item.Resource);
            CurrentInfo = item;
            LanguageChangedEvent?.Invoke(this, new LanguageChangedEventArgs(item));
        }

        /// <summary>Returns the text of the current language, then any application resource, else the key.</summary>
        public string GetString(string key)
        {
            if (CurrentInfo?.Resource != null && CurrentInfo.Resource.Contains(key))
            {
                return CurrentInfo.Resource[key]?.ToString();
            }
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
