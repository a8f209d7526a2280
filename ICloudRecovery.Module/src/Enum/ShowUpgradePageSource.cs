namespace ICloudRecovery.Module.Enum
{
    public enum ShowUpgradePageSource
    {
        /// <summary>
        /// None is 0 and means no source page.
        /// </summary>
        None,
        /// <summary>
        /// 扫描页面
        /// </summary>
        Scan,
        /// <summary>
        /// 预览页面
        /// </summary>
        Preview,
        /// <summary>
        /// 恢复页面
        /// </summary>
        Restore,
        /// <summary>
        /// 修复页面
        /// </summary>
        Repair,
        /// <summary>
        /// 恢复页面可点击退出恢复模式（iTunes恢复时，IM应用备份恢复模式，文件提取转换）
        /// </summary>
        Recovery
    }
}
