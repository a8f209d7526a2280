using ServiceStack.DataAnnotations;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 附件管理界面列表数据类型
    /// </summary>
    [EnumAsInt]
    public enum AttachmentsType
    {
        /// <summary>
        /// 图片类型
        /// </summary>
        Photos, Videos, Audios, Documents, Others
    }
}
