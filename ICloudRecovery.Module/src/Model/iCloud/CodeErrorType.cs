namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Why sending or checking the iCloud verification code failed; None when it did not.
    /// </summary>
    public enum CodeErrorType
    {
        None,
        NetError,
        OtherError,
        CodeError,
        TimesError
    }
}
