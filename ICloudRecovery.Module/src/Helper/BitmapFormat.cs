using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Stored as a single byte, with explicit values 0 to 2.
    /// </summary>
    public enum BitmapFormat : Byte
    {
        /// <summary>
        /// png格式
        /// </summary>
        Png = 0,
        /// <summary>
        /// jpg格式
        /// </summary>
        Jpg = 1,
        /// <summary>
        /// bmp格式
        /// </summary>
        Bmp = 2
    }
}
