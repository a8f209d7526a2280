namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// Operate types of ShowInputPwdDialog.
    /// </summary>
    public static class ShowInputPwdType
    {
        /// <summary>
        /// Nothing is sent; the dialog waits for the device to report the password was entered.
        /// </summary>
        public const int SettingsSocialAppDataCallback = 2;
    }
}
