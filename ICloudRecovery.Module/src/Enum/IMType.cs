/*
 * Instant messaging apps. Each member's Description attribute repeats its own name, so reading the
 * description gives the same text as ToString.
 */
using System;
using System.ComponentModel;


namespace ICloudRecovery.Module.Enum
{
    public enum IMType
    {
        [Description("WeChat")]
        WeChat,
        [Description("WhatsApp")]
        WhatsApp,
        [Description("Line")]
        Line,
        [Description("Viber")]
        Viber,
        [Description("Instagram")]
        Instagram,
        [Description("KakaoTalk")]
        KakaoTalk,
        [Description("Kik")]
        Kik,
    }
}
