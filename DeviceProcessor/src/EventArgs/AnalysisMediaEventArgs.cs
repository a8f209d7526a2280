/*
 * Carries a list of analysed media items and offers a view of it for each media type. Images,
 * Audios, Videos and Documents each call GetMedias, which filters Data by MediaType on first read
 * and keeps the result in its own field. Later reads return that same list instance, so Data
 * should be set before any typed view is read.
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
    public class AnalysisMediaEventArgs : System.EventArgs
    {
        /// <summary>
        /// Caches for each media type, filled lazily by GetMedias. A null field means no filtered
        /// list has been stored yet.
        /// </summary>
        private List<AnalysisMediaInfo> _images;
        private List<AnalysisMediaInfo> _audios;
        private List<AnalysisMediaInfo> _videos;
        private List<AnalysisMediaInfo> _documents;

        /// <summary>
        /// 媒体信息
        /// </summary>
        public List<AnalysisMediaInfo> Data { get; set; }

        /// <summary>
        /// 图片媒体信息
        /// </summary>
        public List<AnalysisMediaInfo> Images => GetMedias(MediaType.Image);

        /// <summary>
        /// 音频媒体信息
        /// </summary>
        public List<AnalysisMediaInfo> Audios => GetMedias(MediaType.Audio);

        /// <summary>
        /// 视频媒体信息
        /// </summary>
        public List<AnalysisMediaInfo> Videos => GetMedias(MediaType.Video);

        /// <summary>
        /// 文档媒体信息
        /// </summary>
        public List<AnalysisMediaInfo> Documents => GetMedias(MediaType.Document);

        /// <summary>
        /// 获取媒体得信息
        /// </summary>
        /// <returns>The medias.</returns>
        /// <param name="mediaType">Media type.</param>
        private List<AnalysisMediaInfo> GetMedias(MediaType mediaType)
        {
            // Each branch computes its list once and then reuses it. If Data is null, the filter
            // yields null and the cache stays null, so a later call tries again after Data is set.
            // Once a list is cached, replacing Data does not refresh it.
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

                // Any type other than Image, Audio or Video falls through to here and shares the
                // _documents cache. The properties shown only pass Document.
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
