using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ICloudRecovery.Module.Model
{
    /// <summary>
    /// Values shared across the module: the iCloud download folder, the file-extension groups
    /// (lower case, without the dot), the order of the iCloud file groups and the home view.
    /// </summary>
    public static class CommonVar
    {
        /// <summary>
        /// Folder the iCloud files are downloaded to.
        /// </summary>
        public static string iColudSavePath { get; set; }

        /// <summary>
        /// The view shown when going back home.
        /// </summary>
        public static object MainView { get; set; }

        /// <summary>
        /// Video path to the path of its first-frame image.
        /// </summary>
        public static ConcurrentDictionary<string, string> VideoImages { get; } = new ConcurrentDictionary<string, string>();

        public static readonly HashSet<string> Docs = new HashSet<string>
        {
            "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "rtf", "csv", "pages", "numbers", "key", "epub", "xml", "html", "htm"
        };

        public static readonly HashSet<string> Images = new HashSet<string>
        {
            "jpg", "jpeg", "png", "gif", "bmp", "heic", "heif", "tif", "tiff", "webp", "svg", "ico"
        };

        public static readonly HashSet<string> Videos = new HashSet<string>
        {
            "mp4", "mov", "m4v", "avi", "wmv", "mkv", "flv", "3gp", "mpg", "mpeg"
        };

        public static readonly HashSet<string> Audios = new HashSet<string>
        {
            "mp3", "m4a", "aac", "wav", "amr", "caf", "flac", "wma", "ogg", "aiff", "m4r"
        };

        /// <summary>
        /// Archives.
        /// </summary>
        public static readonly HashSet<string> Files = new HashSet<string>
        {
            "zip", "rar", "7z", "tar", "gz", "bz2", "iso"
        };

        /// <summary>
        /// Order of the iCloud file groups, by their resource keys (both key sets the views use).
        /// </summary>
        public static readonly List<string> iCloudFolderSorts = new List<string>
        {
            "ICR_ListView_Document_Photos", "ICR_ListView_Document_Videos", "ICR_ListView_Document_Audios",
            "ICR_ListView_Document_Phone", "ICR_Archives", "ICR_ListView_Document_Others",
            "ListView_Document_Photos", "ListView_Document_Videos", "ListView_Document_Audios",
            "ListView_Document_Phone", "Archives", "ListView_Document_Others"
        };
    }
}
