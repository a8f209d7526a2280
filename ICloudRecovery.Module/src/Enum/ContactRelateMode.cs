namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 头像框的类型
    /// </summary>
    public enum ContactRelateMode
    {
        /// <summary>
        /// 默认的枚举
        /// </summary>
        None,
        /// <summary>
        /// 显示为联系人
        /// </summary>
        ShowCall, 
        /// <summary>
        /// 显示为联系表
        /// </summary>
        ShowContact,
        ShowMessage
    }
}
