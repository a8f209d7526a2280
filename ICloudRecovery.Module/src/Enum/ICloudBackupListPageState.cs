namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// State of the iCloud backup list page.
    /// </summary>
    public enum ICloudBackupListPageState
    {
        Loading,
        Success,
        Empty,
        Failed
    }
}
