namespace CYSAREX.Preview.Enums
{
    /// <summary>文件大小单位</summary>
    public enum FileSizeUnit
    {
        /// <summary>字节</summary>
        B = 0,
        /// <summary>千字节</summary>
        KB = 1,
        /// <summary>兆字节</summary>
        MB = 2,
        /// <summary>千兆字节</summary>
        GB = 3,
        /// <summary>万亿字节</summary>
        TB = 4,
    }
}
