// Stand-in for the host shell's language service contract (AppService.Component.ILanguageService).
using System;
using System.Collections.Generic;

namespace AppService.Component
{
    public interface ILanguageService
    {
        event EventHandler<LanguageChangedEventArgs> LanguageChangedEvent;

        LanguageItemInfo CurrentInfo { get; }

        void Init(List<Uri> languageResources);

        void ChangeLanguage(string name);

        string GetString(string key);
    }
}
