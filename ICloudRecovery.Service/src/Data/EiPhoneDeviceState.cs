namespace ICloudRecovery.Service.Data
{
    /// <summary>
    /// Result codes of the export processors; Success is 0.
    /// </summary>
    public enum EiPhoneDeviceState
    {
        Success = 0,
        InvalidArgument,
        NullOrEmpty,
        InvalidPath,
        DirectoryCreateFailed,
        SaveFileFailed,
    }
}
