/*
 * Maps iOS app enum values to the bundle identifier strings for six apps, returned as a new
 * dictionary on every read.
 */
using DeviceProcessor.Enums.Interlayers;
using System.Collections.Generic;

namespace DeviceProcessor.Models.Constants
{
    /// <summary>
    /// Internal class, so only this assembly can read its table.
    /// </summary>
    class AppConstants
    {
        /// <summary>
        /// IOS设备应用类型
        /// </summary>
        internal static Dictionary<AppType, string> IOSDeviceAppIndertifer
        {
            // Each read allocates a fresh dictionary, so a caller that adds or removes entries
            // changes only its own copy, and other reads still get the six original pairs.
            get {
                 return new Dictionary<AppType, string>{
                    [AppType.WhatsApp] = "net.whatsapp.WhatsApp",
                    [AppType.WhatsAppBusiness] = "net.whatsapp.WhatsAppSMB",
                    [AppType.Line] = "jp.naver.line",
                    [AppType.Kik] = "com.kik.chat",
                    [AppType.Viber] = "com.viber",
                    [AppType.WeChat] = "com.tencent.xin"
                };
             }
        }
    }
}
