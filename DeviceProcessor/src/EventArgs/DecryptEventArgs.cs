using DeviceProcessor.Enums.Interlayers;
using System;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 解密委托
    /// </summary>
    public class DecryptEventArgs : System.EventArgs
    {
        /// <summary>
        /// 解密状态
        /// </summary>
        public DecryptStatus Status { get; set; }

        /// <summary>
        /// 当前解密成功的密码
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// 解密后的路径
        /// </summary>
        public String DecryptedPath { get; set; }
    }
}
