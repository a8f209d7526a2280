/*
 * Gives the module access to the WPF application, holds a settable current language, and turns UI
 * text keys into display strings from that language's resource table. If no string is found, the
 * key itself is returned.
 */
using AppService.Component;
using System;
using System.Reflection;
using System.Windows;
using TS.MvvmLight.Messaging;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using TS.UI.Presentations;

namespace ICloudRecovery.Module
{
    public static class App
    {
        public static Application Current => Application.Current;

        public static LanguageItemInfo CurrentLang { get; set; }

        public static string GetLang(string key)
        {
            // If no language or resource table is set yet, the key is shown as it is, so text
            // still renders before a language loads.
            if (CurrentLang?.Resource == null)
                return key;

            //兼容繁体场景和不同后端资源名格式问题资源key统一配置UI层 其他层不处理 减少兼容性
            var r_key = ICloudLanguageKeyHelper.Normalize(key);

            // The normalized key is tried first. If it misses, the raw key is tried, so an entry
            // stored under the original spelling still resolves.
            if (CurrentLang.Resource.Contains(r_key))
            {
                return CurrentLang.Resource[r_key].ToString();
            }

            //Hit fromat_key failed. check origin key again！
            if (CurrentLang.Resource.Contains(key))
            {
                return CurrentLang.Resource[key].ToString();
            }

            return key;
        }

        public static void ReleaseProgramInstanceLock()
        {
        }
    }
}
