/*
 * None, at value 0, comes before the four app restore sources.
 */
namespace ICloudRecovery.Module.Enum
{
    public enum ShowUpgradeBackupSource
    {
        None,
        WhatsApp_Restore,
        Line_Restore,
        Viber_Restore,
        WeChat_Restore
    }
}
