namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 备份还原相关的状态
    /// </summary>
    public enum BackUpOrRestoreState
    {
        /// <summary>
        /// 准备备份
        /// </summary>
        ReadyToBackUp,
        /// <summary>
        /// 开始备份
        /// </summary>        
        IsBackUp,
        /// <summary>
        /// 备份成功
        /// </summary>        
        BackupSuccess,
        /// <summary>
        /// 备份失败
        /// </summary>        
        BackUpFailed,

        /// <summary>
        /// 准备还原
        /// </summary>
        ReadyToRestore,
        /// <summary>
        /// 开始还原
        /// </summary>        
        IsRestore,
        /// <summary>
        /// 还原结果成功
        /// </summary>        
        ReStoreSuccess,
        /// <summary>
        /// 还原结果失败
        /// </summary>        
        ReStoreFailed,

        /// <summary>
        /// 上次备份时间-查看图标
        /// </summary>        
        ViewBackupHistory,
    }
}
