namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// apple id 二次验证类型
    /// </summary>
    public enum AppleIdCaptchaType
    {
        /// <summary>
        /// 选择手机
        /// </summary>
        SelectPhone = 0,
        /// <summary>
        /// 输入验证码
        /// </summary>
        InputCaptcha,
        /// <summary>
        /// 输入手机收到验证码
        /// </summary>
        InputPhoneCaptcha
    }
}
