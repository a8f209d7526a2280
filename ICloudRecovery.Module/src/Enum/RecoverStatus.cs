using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 恢复状态枚举
    /// </summary>
    public enum RecoverStatus
    {
        /// <summary>
        /// 恢复中
        /// </summary>
        Recovering,
        /// <summary>
        /// 恢复成功
        /// </summary>
        RecoverSucc,
        /// <summary>
        /// 恢复失败
        /// </summary>
        RecoverFail
    }
}
