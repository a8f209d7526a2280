using CYSAREX.Preview.Enums;

namespace CYSAREX.Preview.Interfaces
{
    /// <summary>
    /// 预览接口
    /// </summary>
    public interface IPreview
    {
        /// <summary>是否选中</summary>
        bool IsSelected { get; set; }
        /// <summary>文件路径</summary>
        string Path { get; set; }
        /// <summary>文件名称</summary>
        string FileName { get; set; }
        /// <summary>文件大小</summary>
        long FileSize { get; set; }
        /// <summary>文件封面（视频缩略图，动图封面等）</summary>
        string PreviewImage { get; set; }
        /// <summary>文件类型</summary>
        FileType Type { get; set; }
    }
}
