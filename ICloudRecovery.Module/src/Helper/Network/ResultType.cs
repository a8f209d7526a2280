using System;

namespace ICloudRecovery.Module.Helper.Network
{
    /// <summary>
    /// 返回结果类型枚举
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 字符串
        /// </summary>
        String,
        /// <summary>
        /// 字节流
        /// </summary>
        Byte,
    }
}
