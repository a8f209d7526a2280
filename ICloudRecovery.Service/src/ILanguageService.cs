/*
 * Contract for loading a language list from a folder, switching the active language, reading
 * entries by index, and looking up strings by key, with a change event.
 */
#region

using System;

#endregion

namespace ICloudRecovery.Service
{
    public interface ILanguageService
    {
        event EventHandler LanguageChangedEvent;

        void InitializeLanguage(string localFolder);

        void ChangeLanguage(LanguageInfo info);

        LanguageInfo GetCurrentLanguageInfo();

        LanguageInfo GetLanguageInfo(uint index);

        uint GetLanguageCount();

        string GetCurrentLanguageFlag();

        string GetString(string key);
    }
}
