namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 升级弹出页面来源区分
    /// </summary>
    public enum ShowUpgradeSource
    {
        /// <summary>
        /// None is 0 and means no trigger. The other values follow declaration order, so inserting
        /// a member renumbers every trigger after it. Any code that stores or compares these
        /// numbers relies on that order.
        /// </summary>
        None,
        /// <summary>
        /// 点击恢复
        /// </summary>
        ClickRecover,
        /// <summary>
        /// 点击解锁
        /// </summary>
        ClickUnlock,
        /// <summary>
        /// 自动恢复预览结束
        /// </summary>
        Auto_ScanCompleted,
        /// <summary>
        /// 自动恢复预览到一半
        /// </summary>
        Auto_ScanStopped,
        /// <summary>
        /// 双击预览的文件
        /// </summary>
        DoubleClick,
        /// <summary>
        /// 点击修复
        /// </summary>
        ClickRepair,
        /// <summary>
        /// 点击备份还原
        /// </summary>
        ClickRestore,
        /// <summary>
        /// 点击退出恢复模式
        /// </summary>
        ClickExitRecovery
    }
}
