/*
 * Server regions numbered 0 to 2, with CN as the default value.
 */
namespace ICloudRecovery.Module.Helper
{
    public enum ICloudBackupServerRegion
    {
        CN,
        GLOBAL,
        TEST
    }
}
