namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// State of the iCloud backup download page.
    /// </summary>
    public enum ICloudBackupDownloadPageState
    {
        Downloading,
        Completed,
        Failed,
        NetworkFailed
    }
}
