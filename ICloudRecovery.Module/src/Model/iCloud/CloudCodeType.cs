namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Where the iCloud verification code is sent.
    /// </summary>
    public enum CloudCodeType
    {
        Device,
        SMS,
        Phone
    }
}
