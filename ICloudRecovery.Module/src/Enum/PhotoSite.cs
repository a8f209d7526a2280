namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 数据存放位置
    /// </summary>
    public enum PhotoSite
    {
        /// <summary>
        /// kUnKnownPhoto is 0, so an uninitialized value reads as unknown.
        /// </summary>
        kUnKnownPhoto,   //未知
        kLocalPhoto,     //手机自带图片
        kiCloudPhoto     //iCloud图片
    }
}
