namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    /// <summary>
    /// Which iCloud function the user chose: recover from an iCloud backup or from iCloud data.
    /// </summary>
    public enum ICloudFunctionType
    {
        Backup,
        CloudData
    }
}
