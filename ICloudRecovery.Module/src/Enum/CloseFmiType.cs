namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 查找我的iphone开关的类型
    /// </summary>
    public enum CloseFmiType
    {
        /// <summary>
        ///普通三種類型 ：重置密碼 輸入密碼  備份
        /// </summary>
        Default,

        /// <summary>
        /// 删除备份密码
        /// </summary>
        RemoveBackupPassword,
    }
}
