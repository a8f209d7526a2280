using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// The values are explicit. Recved is 0, so an uninitialized state reads as received.
    /// </summary>
    public enum MessageState
    {
        /// <summary>
        /// 已接收
        /// </summary>
        Recved = 0,
        /// <summary>
        /// 接收失败
        /// </summary>
        RecvFailed = 1,
        /// <summary>
        /// 已发送
        /// </summary>
        Sended = 2,
        /// <summary>
        /// 发送失败
        /// </summary>
        SendFailed = 3,
        /// <summary>
        /// 草稿
        /// </summary>
        Draft = 4
    }
}
