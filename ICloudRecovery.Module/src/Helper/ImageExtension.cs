namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 图片格式枚举
    /// </summary>
    public enum ImageExtension
    {
        /// <summary>
        /// 图片格式：jpg
        /// </summary>
        JPG = 255216,
        /// <summary>
        /// 图片格式：GIF
        /// </summary>
        GIF = 7173,
        /// <summary>
        ///  图片格式：PNG
        /// </summary>
        PNG = 13780,
        /// <summary>
        /// 图片格式：SWF
        /// </summary>
        SWF = 6787,
        /// <summary>
        /// 文件格式：压缩文件：rar
        /// </summary>
        RAR = 8297,
        /// <summary>
        /// 文件格式：压缩文件：zip
        /// </summary>
        ZIP = 8075,
        /// <summary>
        /// The values here are explicit, not bit flags. VALIDFILE lies far outside the others.
        /// </summary>
        _7Z = 55122,
        VALIDFILE = 9999999
    }
}
