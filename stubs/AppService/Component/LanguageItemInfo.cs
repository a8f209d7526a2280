// Stand-in for the host shell's language entry (AppService.Component.LanguageItemInfo).
using System;
using System.Globalization;
using System.Windows;

namespace AppService.Component
{
    public class LanguageItemInfo
    {
        /// <summary>File name of the language dictionary, e.g. "en" or "zhcn".</summary>
        public string Name { get; set; }

        public CultureInfo Culture { get; set; }

        public Uri Source { get; set; }

        /// <summary>The loaded language dictionary; null until the language is first chosen.</summary>
        public ResourceDictionary Resource { get; set; }
    }

    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(LanguageItemInfo newValue)
        {
            NewValue = newValue;
        }

        public LanguageItemInfo NewValue { get; }
    }
}
