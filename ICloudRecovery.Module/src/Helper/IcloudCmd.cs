namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 与云备份交互类
    /// </summary>
    public enum ICloudCmd
    {
        /// <summary>
        /// 账号登陆
        /// </summary>
        Login = 0,
        /// <summary>
        /// The values are explicit and run from 0 to 8 with no gaps.
        /// </summary>
        LoginCode = 1,
        PhoneMessage = 2,
        SendVerify = 3,
        /// <summary>
        /// 发送添加数据类型
        /// </summary>
        RefreshType = 4,
        /// <summary>
        /// 开始扫描
        /// </summary>
        StartScan = 5,
        /// <summary>
        /// 终止扫描
        /// </summary>
        StopScan = 6,
        /// <summary>
        /// 开始恢复
        /// </summary>
        StartRecovery = 7,
        /// <summary>
        /// 停止恢复
        /// </summary>
        StopRecovery = 8
    }
}
