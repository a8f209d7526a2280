namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 转换功能类型
    /// </summary>
    public enum ConvertFunctionType
    {
        /// <summary>
        /// 批量转换图片 heic转jpg格式
        /// </summary>
        HeicToJpg,
        /// <summary>
        /// epub 电子书转换成 PDF文档
        /// </summary>
        EpubToPdf
    }
}
