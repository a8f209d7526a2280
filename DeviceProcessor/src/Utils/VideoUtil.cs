using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using DeviceProcessor.Models.Variables;

namespace DeviceProcessor.Utils
{
    /// <summary>
    /// 音视频信息，通过 ffmpeg（ConfigUtil.SetFfmpegPath 设置的路径）
    /// </summary>
    public static class VideoUtil
    {
        private static readonly Regex DurationRegex = new Regex(@"Duration:\s*(\d+):(\d+):(\d+(?:\.\d+)?)", RegexOptions.Compiled);

        /// <summary>
        /// Duration in milliseconds, read from ffmpeg's stream report; 0 when it reports none.
        /// </summary>
        public static long GetDuration(string path)
        {
            var output = RunFfmpeg($"-i \"{path}\"");
            var match = DurationRegex.Match(output);
            if (!match.Success)
            {
                return 0;
            }
            var hours = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            var minutes = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            var seconds = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            return (long)((hours * 3600 + minutes * 60 + seconds) * 1000);
        }

        /// <summary>
        /// Writes the first frame of the video to outPath as an image.
        /// </summary>
        public static void GetVideoFirstFrame(string path, string outPath)
        {
            RunFfmpeg($"-y -i \"{path}\" -vframes 1 -f image2 \"{outPath}\"");
        }

        /// <summary>
        /// Runs ffmpeg and returns what it wrote to stderr, where it reports the streams.
        /// </summary>
        private static string RunFfmpeg(string arguments)
        {
            var info = new ProcessStartInfo(ConfigVariable.Ffmpeg, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
