using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 文件大小单位枚举
    /// </summary>
    public enum SizeUnit : Byte
    {
        /// <summary>
        /// 自动转换
        /// </summary>
        Auto = 0,
        /// <summary>
        /// GB
        /// </summary>
        GB = 1,
        /// <summary>
        /// MB
        /// </summary>
        MB = 2,
        /// <summary>
        /// KB
        /// </summary>
        KB = 3,
        /// <summary>
        /// Byte
        /// </summary>
        Byte = 4
    }
}
