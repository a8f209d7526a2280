/*
 * Holds the media items found on an iCloud disk as Data and exposes a filtered list for each media
 * type. The typed properties route through GetMedias, which builds the list for a type the first
 * time it is asked for and keeps it in a field. Every later read returns that stored instance, so
 * Data needs to be assigned before the first read of Images, Audios, Videos or Documents.
 */
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Converts;
using System.Collections.Generic;
using System.Linq;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 应用解析完成委托
    /// </summary>
    public class iCloudDiskMediaEventArgs : System.EventArgs
    {
        /// <summary>
        /// Lists for each type built lazily from Data. They stay null until a filter has produced a
        /// result.
        /// </summary>
        private List<iCloudDiskMediaInfo> _images;
        private List<iCloudDiskMediaInfo> _audios;
        private List<iCloudDiskMediaInfo> _videos;
        private List<iCloudDiskMediaInfo> _documents;

        /// <summary>
        /// 媒体信息
        /// </summary>
        public List<iCloudDiskMediaInfo> Data { get; set; }

        /// <summary>
        /// 图片媒体信息
        /// </summary>
        public List<iCloudDiskMediaInfo> Images => GetMedias(MediaType.Image);

        /// <summary>
        /// 音频媒体信息
        /// </summary>
        public List<iCloudDiskMediaInfo> Audios => GetMedias(MediaType.Audio);

        /// <summary>
        /// 视频媒体信息
        /// </summary>
        public List<iCloudDiskMediaInfo> Videos => GetMedias(MediaType.Video);

        /// <summary>
        /// 文档媒体信息
        /// </summary>
        public List<iCloudDiskMediaInfo> Documents => GetMedias(MediaType.Document);

        /// <summary>
        /// 获取媒体得信息
        /// </summary>
        /// <returns>The medias.</returns>
        /// <param name="mediaType">Media type.</param>
        private List<iCloudDiskMediaInfo> GetMedias(MediaType mediaType)
        {
            // The pattern is the same in every branch. A null Data gives a null result that is not
            // stored, so the next access filters again. A non-null result is kept even if Data is
            // later replaced.
            switch (mediaType)
            {
                case MediaType.Image:
                    if (_images is null)
                        _images = Data?
                                    .Where(x => x.MediaType == mediaType)
                                    .ToList();
                    return _images;

                case MediaType.Audio:
                    if (_audios is null)
                        _audios = Data?
                                    .Where(x => x.MediaType == mediaType)
                                    .ToList();
                    return _audios;

                case MediaType.Video:
                    if (_videos is null)
                        _videos = Data?
                                    .Where(x => x.MediaType == mediaType)
                                    .ToList();
                    return _videos;

                // Catches every type not matched above and stores its result in _documents. Only
                // Document reaches it from the properties shown.
                default:
                    if (_documents is null)
                        _documents = Data?
                                    .Where(x => x.MediaType == mediaType)
                                    .ToList();
                    return _documents;
            }
        }
    }
}
