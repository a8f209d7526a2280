/*
 * Keys for the stored iCloud login settings in the application configuration.
 */
namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// AppConfig key
    /// </summary>
    public enum ConfigKey
    {
        iCloudRememberPassword,
        iCloudUser,
        iCloudPassword,
        
    }
}
