/*
 * Downloads images over HTTP into local files and identifies image types from the first bytes of a
 * file. DownloadImage synchronously writes a URL's body to a given path. GetEmoje first looks
 * under the ICR_photos folder of the save path; if the file is not there, it returns
 * DefaultHeadImage at once and starts DownLoadEmoje, which reports the final path through a
 * callback. DownLoadEmoje serializes its folder and file writes through face_lock and races the
 * download against a 32-second timer. CheckImageType turns a file's first two bytes into an
 * ImageExtension, and GetExtention turns that into a file suffix.
 */
using ICloudRecovery.Module.Hosting;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.Helper
{
    public class ImageDownloadHelper
    {
        /// <summary>
        /// Pack URI of a bundled image, returned in place of a local file when the resource name is
        /// empty, the download is still running, or the download has failed.
        /// </summary>
        public const string DefaultHeadImage = @"pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/loadFailed.png";

        /// <summary>
        /// Blocks until the whole response body is buffered and written to path, overwriting any
        /// existing file. Any exception is swallowed, and downloadCallBack still receives path from
        /// the finally block, so the caller must check the file to know whether the download
        /// worked.
        /// </summary>
        public static void DownloadImage(string url, string path, Action<string> downloadCallBack = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ServicePoint.Expect100Continue = false;
            request.Method = "GET";
            request.KeepAlive = true;
            request.ContentType = "image/*";
            HttpWebResponse myResponse = null;
            Stream responseStream = null;
            try
            {
                myResponse = (HttpWebResponse)request.GetResponse();
                responseStream = myResponse.GetResponseStream();
                MemoryStream memoryStream = StreamToMemoryStream(responseStream);
                //此两步，把memoryStream中的指针先放回开头，否则从memoryStream读取长度内容时，什么都读不到，因为指针移到末尾到了。。。
                memoryStream.Seek(0, SeekOrigin.Begin);

                int byteLength = (int)memoryStream.Length;
                byte[] fileBytes = new byte[byteLength];
                memoryStream.Read(fileBytes, 0, byteLength);
                memoryStream.Flush();
                memoryStream.Close();
                responseStream.Flush();
                responseStream.Close();
                File.WriteAllBytes(path, fileBytes);
            }
            catch (Exception)
            {
                
            }
            finally
            {
                // On success the streams were already closed inside try, so these calls repeat
                // that; they matter when an exception left the streams open.
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
                if (myResponse != null)
                {
                    myResponse.Close();
                    myResponse.Dispose();
                }
                downloadCallBack?.Invoke(path);
            }
        }

        /// <summary>
        /// Copies instream from its current position to its end in 4 KB chunks and leaves the
        /// returned stream positioned at its end. An empty source yields an empty stream.
        /// </summary>
        private static MemoryStream StreamToMemoryStream(Stream instream)
        {
            MemoryStream memStream = new MemoryStream();
            const int bufferSize = 1024 * 4;//每4K作为一个单位
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            while ((bytesRead = instream.Read(buffer, 0, bufferSize)) > 0)
            {
                memStream.Write(buffer, 0, bytesRead);
            }
            return memStream;
        }

        /// <summary>
        /// Shared by every DownLoadEmoje completion handler, so concurrent downloads cannot create
        /// the folder or write files at the same time.
        /// </summary>
        static object face_lock = new object();

        /// <summary>
        /// Only a response with Content-Type application/octet-stream is saved. Any other content
        /// type, or no response at all, calls ErrorCallBack. An error, cancellation or empty body
        /// that still came with that content type calls neither callback.
        /// </summary>
        public static void DownLoadEmoje(string resourceName, string url, Action ErrorCallBack = null, Action SuccessCallBack = null)
        {
            // The completion handler cancels this first, which stops the 32-second timer below
            // from raising ErrorCallBack.
            var cts = new CancellationTokenSource();
            var client = new WebClient();
            client.DownloadDataCompleted += (s, e) =>
            {
                cts.Cancel();
                if (((WebClient)s).ResponseHeaders?.GetValue("Content-Type") != "application/octet-stream")
                {
                    ErrorCallBack?.Invoke();
                    return;
                }
                if (e.Error != null || e.Cancelled || e.Result.Length == 0)
                {
                    return;
                }
                lock (face_lock)
                {
                    var data = e.Result;
                    string dir = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "ICR_photos");
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    string newFile = Path.Combine(dir, resourceName);
                    // A file that already exists under that name is kept unchanged and counts as
                    // success without a write.
                    if (File.Exists(newFile))
                    {
                        SuccessCallBack?.Invoke();
                        return;
                    }
                    File.WriteAllBytes(newFile, data);
                    SuccessCallBack?.Invoke();
                }
            };
            // DownloadDataAsync only starts the transfer, so this task ends soon after the request
            // begins, and the timer that follows measures from about the start of the download.
            var emojeDataTask = Task.Run(() =>
            {
                var address = url;
                client.DownloadDataAsync(new Uri(address));

            });
            emojeDataTask.ContinueWith(task =>
            {
                // If the completion handler has not cancelled cts within 32000 ms, ErrorCallBack
                // runs from this continuation; a cancelled delay ends here silently.
                Task.Delay(32000, cts.Token).ContinueWith(t =>
                {
                    if (t.IsCanceled) return;
                    ErrorCallBack?.Invoke();
                });

            });
        }

        public static String GetEmoje(string resourceName, string url, Action<string> downloadcallback = null)
        {
            string headImagePath;
            if (string.IsNullOrEmpty(resourceName))
            {
                headImagePath = DefaultHeadImage;
                return headImagePath;
            }
            headImagePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "ICR_photos", resourceName);
            if (File.Exists(headImagePath))
            {
                return headImagePath;
            }

            //下载表情包
            DownLoadEmoje(resourceName, url, () =>
            {
                //下载失败
                downloadcallback?.Invoke(DefaultHeadImage);
            }, () =>
            {
                //下载成功
                downloadcallback?.Invoke(headImagePath);
            });
            // Returned while the download is in flight; downloadcallback later receives
            // headImagePath on success, or DefaultHeadImage on failure or timeout.
            return DefaultHeadImage;

        }

        /// <summary>
        /// 判断文件图片类型
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static ImageExtension CheckImageType(String fileName)
        {
            // Only the first two bytes are read. A file shorter than that makes ReadByte throw,
            // and the exception reaches the caller after the finally block closes both readers.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fs);
            string fileclass = "";
            try
            {
                byte buffer = r.ReadByte();
                // Each byte is written as its decimal text with no separator, so bytes 1 and 10
                // give "110".
                fileclass = buffer.ToString();
                buffer = r.ReadByte();
                fileclass += buffer.ToString();
                ImageExtension imageExtension;
                try
                {
                    // Enum.Parse reads an all-digit string as a number, so the result is the enum
                    // value equal to that concatenation even when no member is declared for it; a
                    // number too large for the enum's underlying type throws and becomes
                    // VALIDFILE.
                    imageExtension = (ImageExtension)System.Enum.Parse(typeof(ImageExtension), fileclass);
                }
                catch
                {
                    imageExtension = ImageExtension.VALIDFILE;
                }

                return imageExtension;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    r.Close();
                }

            }

        }

        /// <summary>
        /// 获取扩展名
        /// </summary>
        /// <param name="extention"></param>
        /// <returns></returns>
        public static string GetExtention(ImageExtension extention)
        {
            // VALIDFILE and any value with no case here map to an empty suffix.
            switch (extention)
            {
                case ImageExtension.JPG:
                    return ".jpg";
                case ImageExtension.GIF:
                    return ".gif";
                case ImageExtension.PNG:
                    return ".png";
                case ImageExtension.SWF:
                    return ".swf";
                case ImageExtension.RAR:
                    return ".rar";
                case ImageExtension.ZIP:
                    return ".zip";
                case ImageExtension._7Z:
                    return @".7z";
                case ImageExtension.VALIDFILE:
                    return "";
                default:
                    return "";
            }
        }
    }
}
