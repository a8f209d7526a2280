using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Stored as a byte with explicit values 0 to 2.
    /// </summary>
    public enum RecoveryType : Byte
    {
        /// <summary>
        /// 恢复文件夹
        /// </summary>
        Recover = 0,
        /// <summary>
        /// 预览文件夹
        /// </summary>
        Preview = 1,
        /// <summary>
        /// 右键菜单
        /// </summary>
        RightClick = 2
    }
}
