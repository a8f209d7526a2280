/*
 * Extracts a video's first frame to an image file by running the bundled ffmpeg.exe. Each finished
 * extraction is remembered in a static dictionary keyed by the quoted input path, so a repeat
 * request for the same output skips the process.
 */
using ICloudRecovery.Module.Hosting;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace ICloudRecovery.Module.Helper
{
    public class VideoHelper
    {
        static ConcurrentDictionary<string, string> _videoImages = new ConcurrentDictionary<string, string>();
        static object _lock = new object();

        static string GetFFmpegPath()
        {
            return ICloudRecoveryRuntimeResolver.ResolveExistingFile(new[] { @"resources\ffmpegs\ffmpeg.exe" });
        }

        /// <summary>
        /// Blocks until ffmpeg exits. The result only reports whether the process started, not
        /// ffmpeg's exit code, and is false when the executable cannot be found.
        /// </summary>
        static bool ExecuteCmd(string cmd)
        {
            bool bo;
            string ffmpegPath = GetFFmpegPath();
            if (string.IsNullOrWhiteSpace(ffmpegPath) || !File.Exists(ffmpegPath))
            {
                return false;
            }
            Process p = new Process
            {
                StartInfo = { FileName = ffmpegPath, Arguments = cmd, CreateNoWindow = true, UseShellExecute = false }
            };

            bo = p.Start();
            p.WaitForExit();
            return bo;
        }

        static string QuoteArgument(string value)
        {
            // Removes any double quotes inside the value before wrapping it in quotes; null
            // becomes an empty quoted argument.
            return @"""" + (value ?? string.Empty).Replace(@"""", string.Empty) + @"""";
        }

        public static bool GetVideoFirstFrame(string inputPath, string outputPath)
        {
            inputPath = QuoteArgument(inputPath);

            // The key is the quoted input. A repeat call returns true without running ffmpeg
            // only when it asks for the same outputPath as the cached one.
            if (_videoImages.TryGetValue(inputPath, out string cachedOutput) && cachedOutput == QuoteArgument(outputPath))
            {
                return true;
            }

            string outputFile = outputPath;
            outputPath = QuoteArgument(outputPath);
            ExecuteCmd("-i " + inputPath + " -vframes 1 -q:v 1 " + outputPath);

            // Success is judged by the output file existing rather than by ExecuteCmd's result, so
            // a file left by an earlier run also counts and is cached.
            if (File.Exists(outputFile))
            {
                _videoImages[inputPath] = outputPath;
                return true;
            }
            return false;
        }


    }
}
