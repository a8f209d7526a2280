namespace CYSAREX.Preview.Enums
{
    /// <summary>
    /// 异常资源类型
    /// </summary>
    public enum PreviewErrorType
    {
        /// <summary>无异常</summary>
        None,
        /// <summary>资源大小超标</summary>
        MaxSize,
        /// <summary>超时</summary>
        Timeout,
        /// <summary>资源格式不支持</summary>
        UnsupportedFormats,
        Unknown
    }
}
