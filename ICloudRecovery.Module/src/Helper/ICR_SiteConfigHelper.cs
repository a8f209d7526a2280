/*
 * Answers which site this build runs under by comparing one cached, lower-cased site code against
 * fixed names. The code is read from `AppConfig.Site` on the first check and stored in
 * `CurrentSite`. All three checks share that cached value.
 */
using AppService;
using System;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 区域设置帮助类
    /// </summary>
    public class ICR_SiteConfigHelper
    {
        /// <summary>
        /// 区域设置,与SuitConfig里的Site字段对应,自动获取
        /// </summary>
        public static string CurrentSite { get; set; } = string.Empty;

        /// <summary>
        /// 是否为中国站点
        /// </summary>
        /// <returns></returns>
        public static bool IsCnSite()
        {
            // The config is only read while `CurrentSite` is blank, so a value set once, whether
            // by this call or assigned directly, is never refreshed by later calls.
            if (string.IsNullOrWhiteSpace(CurrentSite))
            {
                CurrentSite = AppService.Component.Components.AppConfig.Site.ToLower();
            }

            // The comparisons are exact and case-sensitive, so a value assigned directly to
            // `CurrentSite` must already be lower case to match.
            return CurrentSite.Equals("tscn") || CurrentSite.Equals("nxzsw");
        }


        /// <summary>
        /// 是否为GaltaNix站点
        /// </summary>
        /// <returns></returns>
        public static bool IsGaltaNixSite()
        {
            if (string.IsNullOrWhiteSpace(CurrentSite))
            {
                CurrentSite = AppService.Component.Components.AppConfig.Site.ToLower();
            }

            // Either of the two codes counts as this site.
            return CurrentSite.Equals("galtanix") || CurrentSite.Equals("galtanixnet");
        }

        /// <summary>
        /// It uses the same lazy load as the other checks, so whichever check runs first fixes
        /// `CurrentSite` for all of them.
        /// </summary>
        public static bool Is4DDiGNetSite()
        {
            if (string.IsNullOrWhiteSpace(CurrentSite))
            {
                CurrentSite = AppService.Component.Components.AppConfig.Site.ToLower();
            }

            return CurrentSite.Equals("4ddignet");
        }
    }
}
