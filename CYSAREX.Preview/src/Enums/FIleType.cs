/*
 * Declares the enum of file categories, whose values are numbered in declaration order starting at
 * zero.
 */
namespace CYSAREX.Preview.Enums
{
    /// <summary>文件类型</summary>
    public enum FileType
    {
        /// <summary>图片</summary>
        Image,
        /// <summary>音频</summary>
        Audio,
        /// <summary>视频</summary>
        Video,
        /// <summary>文档</summary>
        Document,
        OTHER,
        Evernote
    }
}
