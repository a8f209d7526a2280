// Stand-in for NReco.VideoInfo (FFProbe, a wrapper of the ffprobe program). The ffprobe engine is not
// rebuilt: GetMediaInfo reports no metadata (zero duration).
using System;

namespace NReco.VideoInfo
{
    public class FFProbe
    {
        public MediaInfo GetMediaInfo(string inputFile)
        {
            return new MediaInfo();
        }
    }

    public class MediaInfo
    {
        public TimeSpan Duration { get; } = TimeSpan.Zero;
    }
}
