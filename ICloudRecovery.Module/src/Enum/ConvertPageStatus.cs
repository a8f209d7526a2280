namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 转换界面状态
    /// </summary>
    public enum ConvertPageStatus
    {
        /// <summary>
        /// 转换前
        /// </summary>
        ConvertBefore,
        /// <summary>
        /// 正在转换中
        /// </summary>
        Converting,
        /// <summary>
        /// 转换后
        /// </summary>
        ConvertAfter,
        /// <summary>
        /// 正在保存
        /// </summary>
        Saving,
        /// <summary>
        /// 保存失败
        /// </summary>
        SaveFail,
        /// <summary>
        /// 保存成功
        /// </summary>
        SaveSuccess
    }
}
