/*
 * Runs a background download queue for file items with at most ten downloads at once, plus
 * standalone helpers for single downloads, video thumbnails, extensions and copies. Callers add
 * work with Push or PushRange; a loop started by the static constructor pops items, taking a
 * semaphore slot for each, and runs every download on a CancellableThread whose end step counts
 * progress, sends analytics and releases the slot. Progress lives in the shared _args counters and
 * reaches listeners through DownloadProgressChanged, raised by the loop when _isChanged is set,
 * and the counters are reset once all queued items are counted. Stop empties the queues, stops
 * running threads and returns all slots.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.CustomizeEventArgs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.WebHelper;
using DownloadProgressChangedEventArgs = ICloudRecovery.Module.CustomizeEventArgs.DownloadProgressChangedEventArgs;

namespace ICloudRecovery.Module.Helper
{
    public static partial class ICR_FileHelper
    {
        /// <summary>
        /// Raised with an item's url and status, both from the download worker and again from the
        /// end step.
        /// </summary>
        public static event EventHandler<DownloadChangedEventArgs> DownloadChanged;
        /// <summary>
        /// Stop removes every listener, so they must subscribe again afterwards.
        /// </summary>
        public static event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Raised with the item's local path as sender when a download ends on network, permission
        /// or disk-space trouble.
        /// </summary>
        public static event EventHandler<DownloadErrorType> ErrorEvent;


        /// <summary>
        /// Worker threads kept so Stop can cancel them; accessed under lock and cleared by Init.
        /// </summary>
        private static List<CancellableThread> _treads = new List<CancellableThread>();

        /// <summary>
        /// _isChanged asks the loop to publish progress on its next pass; _isStop makes the loop
        /// take no new work.
        /// </summary>
        private static bool _isChanged = false;
        private static bool _isStop = false;

        /// <summary>
        /// Used both as the number of download slots and as the probe request timeout in seconds.
        /// </summary>
        private const int _num = 10;

        /// <summary>
        /// Batch items not yet finished: raised by PushRange, lowered in the end step, zeroed by
        /// Stop.
        /// </summary>
        private static int _batchNum = 0;

        /// <summary>
        /// Stacks, so the most recently pushed item is taken first; batch items are always taken
        /// before single items.
        /// </summary>
        private static ConcurrentStack<InsFileInfo> _singleInsFileInfos = new ConcurrentStack<InsFileInfo>();
        private static ConcurrentStack<InsFileInfo> _batchInsFileInfos = new ConcurrentStack<InsFileInfo>();

        /// <summary>
        /// Shared counters: _totalProgress grows with each push, _currentProgress with each
        /// finished or skipped item, _failProgress with each unsuccessful one.
        /// </summary>
        private static DownloadProgressChangedEventArgs _args = new DownloadProgressChangedEventArgs();

        /// <summary>
        /// True while any of the ten slots is taken, i.e. a download is running or being started.
        /// </summary>
        public static bool HasDownloading => _semaphore.CurrentCount < _num;

        static ICR_FileHelper()
        {
            // The loop never exits; it polls, so work pushed while it sleeps is picked up within
            // about 100 ms.
            Task.Run(() =>
            {
                while (true)
                {
                    if (_isChanged)
                    {
                        _isChanged = false;
                        // Counters are copied and clamped to the total so listeners never see more
                        // than the total, e.g. current 12 with total 10 is sent as 10.
                        var item = new DownloadProgressChangedEventArgs
                        {
                            _currentProgress = _args._currentProgress > _args._totalProgress
                                ? _args._totalProgress
                                : _args._currentProgress,
                            _failProgress = _args._failProgress > _args._totalProgress
                                ? _args._totalProgress
                                : _args._failProgress,
                            _totalProgress = _args._totalProgress
                        };

                        // Nothing is raised while the total is zero, such as right after a reset.
                        if (item.TotalProgress > 0 && item.CurrentProgress >= 0 &&
                            item.CurrentProgress <= item.TotalProgress)
                        {
                            DownloadProgressChanged?.Invoke(null, item);
                        }


                        // Once every pushed item is counted, counters and the thread list are
                        // reset so the next batch starts from zero; with both counters at zero
                        // this also runs.
                        if (item.CurrentProgress == item.TotalProgress)
                        {
                            Init();
                        }
                    }

                    // While Stop is running, the loop takes no new work.
                    if (_isStop)
                        continue;

                    // Reads as (both stacks empty) or (no free slot); either way it sleeps before
                    // polling again.
                    if (!_singleInsFileInfos.Any() && !_batchInsFileInfos.Any() || 0.Equals(_semaphore.CurrentCount))
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    // The slot taken here is released in the End callback, or on an early return
                    // in DownloadFile.
                    _semaphore.Wait();
                    DownloadFile();
                }
            });
        }

        private static void DownloadFile()
        {
            // Batch items take priority; a single item is used only when the batch stack is empty.
            bool isBatch = _batchInsFileInfos.TryPop(out InsFileInfo item);

            if (!isBatch)
            {
                // The stack can be empty by now even though the loop saw work, so the slot is
                // returned.
                if (!_singleInsFileInfos.TryPop(out item))
                {
                    _semaphore.Release();
                    return;
                }

                // Single items send a download event on their first attempt and a retry event when
                // their status is anything else.
                if (DownloadFileStatus.NotDownload.Equals(item.Status))
                {
                    try
                    {
                        SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment,
                            GAction.InsAttachDownload, new Dictionary<string, string>
                            {
                                ["Label1"] = item.Type.ToString(),
                                ["Label2"] = string.IsNullOrEmpty(item.FileName)
                                    ? Path.GetFileName(item.Path)
                                    : item.FileName,
                                ["Label3"] = TimeHelper.ToStr(DateTime.Now, "yyyyMMddHHmmss")
                            }
                        );
                    }
                    catch
                    {
                    }
                }
                else
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.InstagramAttachment,
                        GAction.InsAttachRetry,
                        item.Type.ToString());
                }
            }

            // Covers a null entry pushed through Push or PushRange; the slot is given back without
            // counting progress.
            if (item == null)
            {
                _semaphore.Release();
                return;
            }

            // Items already downloading, finished or expired are counted without another download,
            // so the total can still be reached.
            if (DownloadFileStatus.Downloading.Equals(item.Status) ||
                DownloadFileStatus.DownloadSuccess.Equals(item.Status) ||
                DownloadFileStatus.FileExpired.Equals(item.Status))
            {
                Interlocked.Increment(ref _args._currentProgress);
                _semaphore.Release();
                return;
            }

            // The worker runs on its own cancellable thread so Stop can cancel it; it is
            // registered before End is attached.
            var thread = CancellableThread.Run(() =>
            {
                DownloadFile(item);

            });
            lock (_treads)
            {
                _treads.Add(thread);
            }
            // End runs after the worker finishes or is stopped, and it is where the slot for a
            // started download is released.
            thread.End(() =>
            {
                Interlocked.Increment(ref _args._currentProgress);

                if (item.Status != DownloadFileStatus.DownloadSuccess)
                {
                    Interlocked.Increment(ref _args._failProgress);

                    // A worker that returned early or was stopped leaves Downloading behind; it
                    // becomes DownloadFailed so a later pass does not skip it as in progress.
                    if (DownloadFileStatus.Downloading.Equals(item.Status))
                    {
                        item.Status = DownloadFileStatus.DownloadFailed;
                    }
                }


                _semaphore.Release();

                if (isBatch)
                {
                    Interlocked.Decrement(ref _batchNum);

                    // Batch items add their byte size to _args.FileSize on success; a file that
                    // cannot be read is ignored.
                    if (DownloadFileStatus.DownloadSuccess.Equals(item.Status))
                    {
                        try
                        {
                            _args.FileSize += new FileInfo(item.Path).Length;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    switch (item.Status)
                    {
                        case DownloadFileStatus.DownloadSuccess:

                            var fileSize = 0d;

                            try
                            {
                                // Size is sent in MB with one decimal, e.g. 3,145,728 bytes gives
                                // "3.0".
                                fileSize = new FileInfo(item.Path).Length / 1024d / 1024d;

                                SendGAManager.GetInstance()?.SendMultiLabelGAReportAsyn(
                                    GACategory.InstagramAttachment, GAction.InsAttachDownloadSucc,
                                    new Dictionary<string, string>
                                    {
                                        ["Label1"] = item.Type.ToString(),
                                        ["Label2"] = string.IsNullOrEmpty(item.FileName)
                                            ? Path.GetFileName(item.Path)
                                            : item.FileName,
                                        ["Label3"] = TimeHelper.ToStr(DateTime.Now, "yyyyMMddHHmmss"),
                                        ["Label4"] = fileSize.ToString("f1")
                                    });
                            }
                            catch
                            {
                            }

                            break;

                        default:

                            try
                            {
                                SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(GACategory.InstagramAttachment,
                                    GAction.InsAttachDownloadFail, new Dictionary<string, string>
                                    {
                                        ["Label1"] = item.Type.ToString(),
                                        ["Label2"] = item.Status.ToString()
                                    });
                            }
                            catch
                            {
                            }

                            break;
                    }
                }

                // Sends the final status after the worker's own report, so statuses from early
                // returns such as FileExpired also reach listeners.
                DownloadChanged?.Invoke(null, new DownloadChangedEventArgs { Url = item.Url, Status = item.Status });
                // Lets the loop publish the updated counters on its next pass.
                _isChanged = true;
            });
        }

        /// <summary>
        /// Resets counters, flags and the thread list, but leaves _args.FileSize and _batchNum as
        /// they are.
        /// </summary>
        private static void Init()
        {
            _args._currentProgress = 0;
            _args._totalProgress = 0;
            _args._failProgress = 0;

            _isChanged = false;
            _isStop = false;

            lock (_treads)
            {
                _treads.Clear();
            }
        }

        /// <summary>
        /// The total grows before the item is queued, so the loop cannot count an item that is not
        /// yet in the total.
        /// </summary>
        public static void Push(InsFileInfo item)
        {
            _args._totalProgress++;
            _singleInsFileInfos.Push(item);
        }

        public static void PushRange(List<InsFileInfo> item)
        {
            // An empty list changes nothing and raises no event.
            if (0.Equals(item.Count))
                return;

            _args._totalProgress += item.Count;
            _batchNum += item.Count;

            // PushRange adds the whole array at once, so its items are taken in reverse list
            // order.
            _batchInsFileInfos.PushRange(item.ToArray());

            // Listeners see the grown total at once, clamped as in the loop.
            var args = new DownloadProgressChangedEventArgs
            {
                _currentProgress = _args._currentProgress > _args._totalProgress
                    ? _args._totalProgress
                    : _args._currentProgress,
                _failProgress = _args._failProgress > _args._totalProgress
                    ? _args._totalProgress
                    : _args._failProgress,
                _totalProgress = _args._totalProgress
            };

            DownloadProgressChanged?.Invoke(null, args);
        }

        public static void Stop()
        {
            // Keeps the loop from taking new work while queues and threads are torn down.
            _isStop = true;

            if (DownloadProgressChanged != null)
            {
                // Every progress listener is unsubscribed.
                foreach (Delegate item in DownloadProgressChanged.GetInvocationList())
                {
                    if (item is EventHandler<DownloadProgressChangedEventArgs> eventHandler)
                    {
                        DownloadProgressChanged -= eventHandler;
                    }
                }
            }

            _singleInsFileInfos.Clear();


            _batchInsFileInfos.Clear();
            _batchNum = 0;

            lock (_treads)
            {
                foreach (var c in _treads)
                {
                    // Each registered worker is cancelled under the lock before the list is
                    // emptied.
                    c.Stop();
                }


                _treads.Clear();
            }

            // Stopped downloads release their slots in their end step above; any slot still
            // taken, such as one the loop has just taken, is released here.
            while (HasDownloading)
            {
                // Releases one slot per pass until all ten are free; SemaphoreSlim here has no
                // upper limit, so the HasDownloading check is what stops the count at exactly
                // _num.
                _semaphore.Release();
            }

            // Counters and flags are reset only after the threads are gone, and then new work is
            // accepted again.
            Init();


            _isStop = false;
        }

        /// <summary>
        /// Returns the url it is given as is.
        /// </summary>
        public static string GetDownloadUrl(string url)
        {
            url.StartsWith("https://www.instagram.com/reel");

            return url;
        }
    }

    public static partial class ICR_FileHelper
    {
        /// <summary>
        /// Starts with _num free slots; the loop takes one per item and HasDownloading compares
        /// against _num.
        /// </summary>
        private static System.Threading.SemaphoreSlim _semaphore = new System.Threading.SemaphoreSlim(_num);

        private static void DownloadFile(InsFileInfo item, int num = 3)
        {
            // Set first so the end step can recognise a worker that ended without choosing a final
            // status.
            item.Status = DownloadFileStatus.Downloading;

            bool isDown;

            try
            {
                using (var client = new HttpClient())
                {
                    // The probe only checks the link: a 403 marks it FileExpired and no download
                    // is tried; the timeout is _num seconds, i.e. 10.
                    client.Timeout = new TimeSpan(0, 0, _num); //以秒为单位
                    // .Result wraps request failures in AggregateException, handled below.
                    var r = client.GetAsync(item.Url).Result;

                    if (HttpStatusCode.Forbidden.Equals(r.StatusCode))
                    {
                        item.Status = DownloadFileStatus.FileExpired;
                        return;
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Only a network-level failure ends here; any other AggregateException, such as a
                // timed-out probe, falls through to the download attempts.
                if (ex.InnerException is HttpRequestException && (ex.InnerException as HttpRequestException).InnerException is WebException)
                {
                    item.Status = DownloadFileStatus.NetworkError;
                    ErrorEvent?.Invoke(item.Path, DownloadErrorType.NetworkError);
                    return;
                }
            }
            catch (WebException)
            {
                item.Status = DownloadFileStatus.NetworkError;
                ErrorEvent?.Invoke(item.Path, DownloadErrorType.NetworkError);
                return;
            }
            catch (Exception ex)
            {
                // Other failures are logged and leave the status at Downloading, which the end
                // step turns into DownloadFailed.
                LogUtil.Error(ex.Message, ex);
                return;
            }

            isDown = false;
            // Up to num attempts, 3 by default, each with a 30-second timeout.
            for (int i = 0; i < num; i++)
            {
                var directory = Path.GetDirectoryName(item.Path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using (var client = new WebClientPro(30000 /* 30秒超时 */))
                {
                    try
                    {
                        // Any earlier file at the target is removed first, so the File.Exists
                        // check below reflects this attempt.
                        FileUtil.Delete(item.Path, false);
                        client.DownloadFile(item.Url, item.Path);
                    }
                    catch (WebException ex)
                    {
                        LogUtil.Error(ex.Message, ex);

                        // A WebException with no inner exception is taken as a network failure and
                        // ends without another attempt.
                        if (ex.InnerException == null)
                        {
                            item.Status = DownloadFileStatus.NetworkError;
                            ErrorEvent?.Invoke(item.Path, DownloadErrorType.NetworkError);
                            return;
                        }

                        // A missing target folder is reported as a permission problem.
                        if (ex.InnerException is DirectoryNotFoundException)
                        {
                            item.Status = DownloadFileStatus.DownloadFailed;
                            ErrorEvent?.Invoke(item.Path, DownloadErrorType.NoPermissions);
                            return;
                        }
                        else if (ex.InnerException is IOException)
                        {
                            // Other IO failures inside the WebException are reported as lack of
                            // space; any other inner exception falls through to the next attempt.
                            item.Status = DownloadFileStatus.LackOfSpace;
                            ErrorEvent?.Invoke(item.Path, DownloadErrorType.LackOfSpace);
                            return;
                        }
                    }
                    catch (IOException)
                    {
                        // An IOException thrown directly, e.g. by the delete, is reported the same
                        // way.
                        item.Status = DownloadFileStatus.LackOfSpace;
                        ErrorEvent?.Invoke(item.Path, DownloadErrorType.LackOfSpace);
                        return;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Error(ex.Message, ex);

                        isDown = false;
                    }
                }

                // Success is judged only by the file existing after the attempt.
                isDown = File.Exists(item.Path);

                if (isDown)
                    break;
            }

            DownloadChanged?.Invoke(null, new DownloadChangedEventArgs {
                Url = item.Url,
                Status = isDown ? DownloadFileStatus.DownloadSuccess : DownloadFileStatus.DownloadFailed
            });

            // The final status matches the event just raised.
            item.Status = isDown ? DownloadFileStatus.DownloadSuccess : DownloadFileStatus.DownloadFailed;

            if (isDown && FileUtil.GteFileType(item.Path) == MediaType.Video)
            {
                // The thumbnail sits beside the video, e.g. clip.mp4 gives clip_VideoImage.jpg,
                // and an existing one is reused without extracting again.
                var videoPic = Path.Combine(
                    Path.GetDirectoryName(item.Path),
                    Path.GetFileNameWithoutExtension(item.Path) + "_VideoImage.jpg");

                if (File.Exists(videoPic) || VideoHelper.GetVideoFirstFrame(item.Path, videoPic))
                {
                    item.VideoImage = videoPic;
                }
            }
        }

        /// <summary>
        /// 视频预览首帧
        /// </summary>
        /// <returns></returns>
        public static string GetVideoPic(string path)
        {
            // Builds the same sibling name as after a download; the path is returned even when
            // extraction fails or throws, so callers need to check that the file exists.
            var videoPic = Path.Combine(
                Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path) + "_VideoImage.jpg");

            try
            {
                if (File.Exists(videoPic) || VideoHelper.GetVideoFirstFrame(path, videoPic))
                {
                    return videoPic;
                }
            }
            catch { }

            return videoPic;
        }

        /// <summary>
        /// Any exception is logged and returns false at once, and a completed download breaks the
        /// loop, so the result is File.Exists after the first attempt.
        /// </summary>
        public static bool DownloadFile(string url, string filePath, int num = 3)
        {
            for (int i = 0; i < num; i++)
            {
                //download
                using (var client = new WebClientPro(30000 /* 30秒超时 */))
                {
                    try
                    {
                        var directory = Path.GetDirectoryName(filePath);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        client.DownloadFile(url, filePath);
                        break;
                    }
                    catch (WebException ex)
                    {
                        ICR_LogHelper.WriteLog($"DownloadFile1 {ex}");
                        return false;
                    }
                    catch (IOException ex)
                    {
                        ICR_LogHelper.WriteLog($"DownloadFile2 {ex}");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        ICR_LogHelper.WriteLog($"DownloadFile3 {ex}");
                        return false;
                    }
                }
            }

            return File.Exists(filePath);
        }

        public static bool HasExtension(string path)
        {
            // Path.HasExtension can throw on invalid path characters; that counts as no extension.
            try
            {
                return Path.HasExtension(path);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 这个方法只能在文件存在情况下才能获取到
        /// 如果不存在则拿到的是空字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetExtension(this string filePath)
        {
            var extension = "";
            // A missing file gives "" even when the name has an extension; otherwise the extension
            // keeps its dot and case, e.g. an existing "a.JPG" gives ".JPG".
            if (!File.Exists(filePath)) return extension;
            try
            {
                return HasExtension(filePath) ? Path.GetExtension(filePath) : "";
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Creates the target folder, then copies without overwriting; an existing target, a
        /// missing source or any other failure is swallowed, so callers get no sign that it failed.
        /// </summary>
        public static void CopyFile(string sourceFileName, string destFileName)
        {
            try
            {
                var directory = Path.GetDirectoryName(destFileName);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.Copy(sourceFileName, destFileName);
            }
            catch
            {
            }
        }
    }
}
