namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// How a failed iCloud backup list is shown.
    /// </summary>
    public enum ICloudBackupListErrorDisplayType
    {
        Retryable,
        UnsupportedAccount
    }
}
