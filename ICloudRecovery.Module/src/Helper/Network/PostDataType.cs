using System;

namespace ICloudRecovery.Module.Helper.Network
{
    /// <summary>
    /// Post请求类型枚举
    /// </summary>
    public enum PostDataType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String,
        /// <summary>
        /// 字节流
        /// </summary>
        Byte,
        /// <summary>
        /// 本地文件
        /// </summary>
        FilePath,
    }
}
