/*
 * Makes video thumbnails and reads video durations. GetOneFrameImageFromVideo gets raw image bytes
 * from the DeviceManager singleton through GetVideoImageEx and writes them to a "_ori" file beside
 * the target. ImageHelper then shrinks that file into thumbnailPath, the temp file is deleted and
 * the callback runs, all under a static write lock so these calls run one at a time.
 * GetOneFrameImageFromLocalPath instead starts the bundled ffmpeg.exe and returns at once; the
 * callback fires later from a stream event. GetVideoDuration asks NReco's FFProbe and falls back
 * to "00:00:00".
 */
using AppService.Core;
using ICloudRecovery.Module.Hosting;
using ICloudRecovery.Module.Manager;
using log4net;
using NReco.VideoInfo;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ICloudRecovery.Module.Helper
{
    public static class FFmpegHelper
    {
        static ILog logger = LogManager.GetLogger("FFmpegHelper");

        private static readonly object obj_lock = new object();
        /// <summary>
        /// Taken in write mode for the whole of each GetOneFrameImageFromVideo call, so concurrent
        /// callers wait for one another.
        /// </summary>
        private static ReaderWriterLockSlim thumbnailWriteLock = new ReaderWriterLockSlim();
        
        internal static string GetFFmpegPath()
        {
            return ICloudRecoveryRuntimeResolver.ResolveExistingFile("resources\\ffmpegs\\ffmpeg.exe");
        }

        /// <summary>
        /// UseShellExecute must be false for the stream redirection to work; the process is
        /// configured here but not started.
        /// </summary>
        private static Process CreateProcess(string filename)
        {
            Process p = new Process();
            p.StartInfo.FileName = filename;
            p.StartInfo.RedirectStandardOutput = true;//是否将应用程序的输出写入到Process.StandardOutput流
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;//隐藏窗口
            p.StartInfo.CreateNoWindow = true;//不创建窗口
            p.StartInfo.RedirectStandardInput = true;//是否将应用程序的输入写入到Process.StandardInput流
            p.StartInfo.RedirectStandardError = true;//是否将应用程序的输出写入到Process.StandardError流
            return p;
        }

        private static Process GetFFmpegPropcess()
        {
            Process[] pProcesses = Process.GetProcesses();
            foreach (Process p in pProcesses)
            {
                // Any process whose lowercased name contains "ffmpeg" matches, and the first one
                // found is returned.
                if (p.ProcessName.ToLower().Contains("ffmpeg"))
                    return p;
            }
            return null;
        }



        /// <summary>
        /// 截取视频图片到本地
        /// </summary>
        /// <param name="videoPath">视频文件路径</param>
        public static void GetOneFrameImageFromVideo(string videoPath, string thumbnailPath, Action callback)
        {
            thumbnailWriteLock.EnterWriteLock();
            try
            {
                // Example: "C:\t\a.jpg" gives the temp file "C:\t\a.jpg_ori".
                string oriSaveFile = thumbnailPath + "_ori";
                // A null result writes nothing and skips the callback.
                byte[] originImage = GetVideoImageEx(videoPath, 122, 122);
                if (originImage != null)
                {
                    //保存原始图像
                    using (FileStream fs = new FileStream(oriSaveFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        fs.Write(originImage, 0, originImage.Length);
                        fs.Flush();
                    }

                    //进行缩略图保存处理
                    if (File.Exists(oriSaveFile))
                    {
                        ImageHelper.SaveThubmFile(oriSaveFile, thumbnailPath, 122, false);

                        //删除原始图像
                        File.Delete(oriSaveFile);
                    }
                    //回调
                    callback?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above also skips the callback, or is raised by the
                // callback itself.
                logger.Error(ex.Message, ex);
            }
            // The exit is outside a finally; the catch above makes sure it is still reached after
            // an exception.
            thumbnailWriteLock.ExitWriteLock();
        }

        public static byte[] GetVideoImageEx(string videoPath, int width, int height)
        {
            byte[] originImage = null;
            // The bytes come back through the ref argument; if the manager assigns nothing, null
            // is returned.
            Singleton<DeviceManager>.GetInstance().GetVideoThumb(videoPath, width, height, ref originImage);
            return originImage;
        }

        #region 获取视频图片

        /// <summary> 
        /// 截取视频图片到本地 
        /// </summary> 
        /// <param name="videoPath">视频文件路径</param> 
        public static void GetOneFrameImageFromLocalPath(string videoPath,string thumbnailPath, Action callback)
        {
            var ffmpeg = GetFFmpegPath();

            // An empty resolved path or a missing exe ends the call with no callback.
            if (string.IsNullOrWhiteSpace(ffmpeg) || !File.Exists(ffmpeg))
            {
                logger.Error("ffmpeg.exe not found when generating video preview image.");
                return;
            }

            // Disposing the Process object here does not stop ffmpeg; the async readers started
            // just above keep running against it.
            using (Process pForVideoImage = CreateProcess(ffmpeg))
            {
                // Quoting keeps paths with spaces as one ffmpeg argument.
                string paramSource = $"\"{videoPath}\"";
                // -q:v 2 asks for high JPEG quality; image2 writes one image file to
                // thumbnailPath.
                pForVideoImage.StartInfo.Arguments = " -i " + paramSource + " -q:v 2 -f image2 " + $"\"{thumbnailPath}\"";

                // Shared by both handlers; Interlocked.Exchange lets only the first handler that
                // passes the checks run the callback.
                int callbackFired = 0;

                //异常处理函数
                pForVideoImage.ErrorDataReceived += (sender, e) => 
                {
                    // Null Data marks the end of the stream. If the image is not on disk when both
                    // streams end, the callback never fires.
                    if (e.Data == null && File.Exists(thumbnailPath) && Interlocked.Exchange(ref callbackFired, 1) == 0)
                    {
                        callback?.Invoke();
                    }
                };

                //消息处理函数 备用
                pForVideoImage.OutputDataReceived += (sender, e) => 
                {
                    if (e.Data == null && File.Exists(thumbnailPath) && Interlocked.Exchange(ref callbackFired, 1) == 0)
                    {
                        callback?.Invoke();
                    }
                };

                //启动进程
                pForVideoImage.Start();

                // Async reading must start after Start; without it the end-of-stream events that
                // drive the callback are never raised.
                pForVideoImage.BeginErrorReadLine();
                pForVideoImage.BeginOutputReadLine();
            }
        }

        #endregion

        #region 获取视频时长 
        /// <summary> 
        /// 获取视频时长 
        /// </summary> 
        /// <param name="videoPath"></param> 
        /// <returns></returns> 
        public static string GetVideoDuration(String videoPath)
        {
            // A missing file returns the zero duration without starting a probe.
            if (!File.Exists(videoPath)) return "00:00:00";
            try
            {
                var ffProbe = new FFProbe();

                var mediaInfo = ffProbe.GetMediaInfo(videoPath);

                var vedioDuationMinute = mediaInfo.Duration;

                // "hh" is the hours part of the TimeSpan, so days are dropped: 25:10:05 gives
                // "01:10:05".
                return vedioDuationMinute.ToString(@"hh\:mm\:ss");
            }
            catch (Exception)
            {
                // Any probe failure gives the same value as a missing file.
                return "00:00:00";
            }
        }
        #endregion

    }
}
