namespace DeviceProcessor.iCloud.Enums.Interlayers
{
    /// <summary>
    /// Step an iCloud sign-in has reached.
    /// </summary>
    public enum iCloudLoginStepType
    {
        LoginSucceess,
        NeedVerificationCode,
        Error
    }

    /// <summary>
    /// Why an iCloud sign-in failed.
    /// </summary>
    public enum iCloudLoginErrorType
    {
        None,
        AccountOrPasswordError,
        AccountLock,
        NetworkError
    }

    /// <summary>
    /// Where the two-factor verification code was sent.
    /// </summary>
    public enum iCloudLoginCodeType
    {
        MsgCode,
        DeviceCode
    }
}
