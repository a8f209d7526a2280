/*
 * Loads thumbnails for iCloud photo and video items into WPF Image elements on a shared background
 * STA thread, while the binding itself only shows a placeholder icon. Convert sets the
 * placeholder, stamps the Image's Uid with a fresh number and queues the file under that number in
 * a static dictionary; the worker wakes on an AutoResetEvent, takes the lowest number first,
 * decodes or extracts the picture and hands it back through the Image's dispatcher. OnImageRender
 * applies it only if the Image's Uid still holds that number, so re-bound or unloaded Images drop
 * stale results. In Scan mode a request made while the list's scroll thumb is dragged does not
 * wake the worker; finishing the drag renders already-cached thumbnails at once and then wakes it.
 * All state is static and shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model.iCloud;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// 缩略图解析
    /// </summary>
    public class ThumbParseConverter : IMultiValueConverter
    {
        /// <summary>
        /// 匹配图标类型
        /// </summary>
        private static readonly Dictionary<FolderType, ImageSource> _iconTypeDic = new Dictionary<FolderType, ImageSource>()
        {
            {FolderType.BPhoto, Application.Current.Resources["ICR_ImageFailDrawingImage"] as DrawingImage},
            {FolderType.CVideo, Application.Current.Resources["ICR_VideoFailDrawingImage"] as DrawingImage},
            {FolderType.DDocument, Application.Current.Resources["ICR_DocumentFailDrawingImage"] as DrawingImage},
            {FolderType.EAudio, Application.Current.Resources["ICR_AudioFailDrawingImage"] as DrawingImage},
            {FolderType.GNote, Application.Current.Resources["ICR_DocumentFailDrawingImage"] as DrawingImage},
            {FolderType.JAll, Application.Current.Resources["ICR_DocumentFailDrawingImage"] as DrawingImage},
        };
        /// <summary>
        /// 线程取消
        /// </summary>
        private static readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// 线程信号量
        /// </summary>
        private static readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// 文件字典
        /// </summary>
        private static readonly ConcurrentDictionary<ulong, Tuple<DiskFile, Image>> _fileDic = new ConcurrentDictionary<ulong, Tuple<DiskFile, Image>>();
        /// <summary>
        /// 扫描滚动条
        /// </summary>
        private static ScrollBar _scanScrollBar = null;
        /// <summary>
        /// 预览滚动条
        /// </summary>
        private static ScrollBar _previewScrollBar = null;
        /// <summary>
        /// 扫描游标
        /// </summary>
        private static Thumb _scanThumb = null;
        /// <summary>
        /// 是否初始化
        /// </summary>
        private static long _isInited = 0L;
        /// <summary>
        /// 解析线程
        /// </summary>
        private static Thread _parseThread = null;
        /// <summary>
        /// 图像编号
        /// </summary>
        private static ulong _id = 0;

        /// <summary>
        /// 是否初始化
        /// </summary>
        public static bool IsInited
        {
            // The flag is a long read and written through Interlocked so the UI thread and the
            // worker see a consistent value.
            get { return Interlocked.Read(ref _isInited) == 1L; }
            private set { Interlocked.Exchange(ref _isInited, value ? 1 : 0); }
        }

        /// <summary>
        /// 构造器
        /// </summary>
        public ThumbParseConverter()
        {
            // The first constructed instance starts the worker; later instances find the flag set
            // and share that thread and the static queue.
            if (!IsInited)
            {
                IsInited = true;
                _parseThread = new Thread(() => { OnParseThumb(); });
                // As a background thread the worker does not keep the process alive; its loop runs
                // until _tokenSource is cancelled.
                _parseThread.IsBackground = true;
                // The apartment state is set before Start, the only point at which it can be
                // changed.
                _parseThread.SetApartmentState(ApartmentState.STA);
                _parseThread.Start();
            }
        }

        /// <summary>
        /// 模式
        /// </summary>
        public ThumbMode Mode { get; set; }

        /// <summary>
        /// BingValue转换器
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values != null && values.Length >= 2)
                {
                    DiskFile file = null;
                    Image image = null;
                    if (Mode == ThumbMode.Note)
                    {
                        // In Note mode the first value is a note field whose AttachmentId is
                        // looked up in ICloudDataHelper.NoteFileDic; a null or unknown id leaves
                        // file null and nothing is shown.
                        var field = values[0] as NoteLabelField;
                        file = field != null && field.AttachmentId != null && ICloudDataHelper.NoteFileDic.ContainsKey(field.AttachmentId) ? ICloudDataHelper.NoteFileDic[field.AttachmentId] : null;
                    }
                    else
                    {
                        file = values[0] as DiskFile;
                    }
                    image = values[1] as Image;
                    // Both a file and an Image are required; otherwise nothing, not even the
                    // placeholder, is set.
                    if (file != null && image != null)
                    {
                        // The placeholder is set first, so the Image shows the type icon until a
                        // thumbnail arrives, or for good if none is queued.
                        InitImage(file, image);
                        // Mode None stops after the placeholder, so no real thumbnail is ever
                        // queued for it.
                        if (Mode != ThumbMode.None)
                        {
                            if (_id + 1000000 > ulong.MaxValue)
                                _id = 0;
                            // An Image re-bound to another item still carries the number of its
                            // previous request; removing that queue entry stops the worker from
                            // decoding a file the Image no longer shows.
                            if (image.Uid != null)
                            {
                                ulong id;
                                if (ulong.TryParse(image.Uid, out id))
                                {
                                    Tuple<DiskFile, Image> tuple;
                                    _fileDic.TryRemove(id, out tuple);
                                }
                            }

                            // Each request gets a new number and the Image's Uid is overwritten
                            // with it, so any result still in flight for the old number is later
                            // dropped by OnImageRender.
                            _id += 1;
                            image.Uid = string.Format("{0}", _id);
                            // Only videos, and previewable photos with a positive size, are
                            // queued; other types keep their placeholder icon.
                            if (file.FolderType == FolderType.CVideo)
                            {
                                AddFileDic(file, _id, image);
                                // The file is queued before signalling, so the worker finds it
                                // when it wakes.
                                ScrollBarHandle(image, Mode);
                            }
                            else if (file.FolderType == FolderType.BPhoto && BitmapExtensions.IsSupportImagePreview(file.FileName))
                            {
                                if (file.Size > 0)
                                {
                                    AddFileDic(file, _id, image);
                                    ScrollBarHandle(image, Mode);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            // The bound property always receives null; the picture reaches the Image through its
            // Source, set directly here as a placeholder and later by the worker's render.
            return null;
        }

        /// <summary>
        /// 初始化图像
        /// </summary>
        /// <param name="file"></param>
        /// <param name="image"></param>
        private void InitImage(DiskFile file, Image image)
        {
            // A file with no extension, or whose folder type has no entry in the icon table, gets
            // the JAll icon.
            if (string.IsNullOrWhiteSpace(file.Extension))
            {
                image.Source = _iconTypeDic[FolderType.JAll];
            }
            else if (_iconTypeDic.ContainsKey(file.FolderType))
            {
                image.Source = _iconTypeDic[file.FolderType];
            }
            else
            {
                image.Source = _iconTypeDic[FolderType.JAll];
            }
            // Stretch.None shows the icon at its natural size; OnImageRender switches to
            // UniformToFill once a real thumbnail arrives.
            image.Stretch = Stretch.None;
        }

        /// <summary>
        /// 加载缓存图像文件
        /// </summary>
        private static void LoadCacheImageFile()
        {
            // Iterates a snapshot of the keys; the ContainsKey check skips entries the worker has
            // taken since.
            foreach (var key in _fileDic.Keys.ToList())
            {
                if (_fileDic.ContainsKey(key))
                {
                    var file = _fileDic[key].Item1;
                    // Only files already Normal whose temp file exists are rendered here; the rest
                    // stay queued for the worker.
                    if (file.FileDecode == FileDecode.Normal)
                    {
                        string source = ICR_DiskSpaceHelper.GetTempFile(file);
                        if (!string.IsNullOrWhiteSpace(source) && File.Exists(source))
                        {
                            var image = _fileDic[key].Item2;
                            var bitmapSource = BitmapExtensions.ToBitmap(source);
                            Tuple<DiskFile, Image> tuple;
                            // The entry is removed before rendering so the worker does not decode
                            // the same file again.
                            _fileDic.TryRemove(key, out tuple);
                            image.Dispatcher?.Invoke(() =>{ OnImageRender(key, image, bitmapSource);}, DispatcherPriority.Background);
                        }
                    }
                }
            }
            // Wakes the worker for whatever still needs decoding.
            if (_fileDic.Count > 0)
                _autoResetEvent.Set();
        }

        /// <summary>
        /// 添加文件到文件字典
        /// </summary>
        /// <param name="file"></param>
        /// <param name="id"></param>
        /// <param name="image"></param>
        private static void AddFileDic(DiskFile file, ulong id, Image image)
        {
            // The Unloaded handler drops the queue entry and releases the Image's source when it
            // leaves the visual tree; TryAdd ignores a number already present.
            image.Unloaded -= OnImageUnloaded;
            image.Unloaded += OnImageUnloaded;
            _fileDic.TryAdd(id, Tuple.Create(file, image));
        }

        /// <summary>
        /// 获取滚动条
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private static ScrollBar GetScrollBar(Image image)
        {
            // Walks up to the enclosing ScrollViewer named PART_ViewScroll and down to its
            // PART_VerticalScrollBar; if either is absent the result is null and no drag is ever
            // detected.
            var viewScroll = image.FindVisualParent<ScrollViewer>("PART_ViewScroll");
            if (viewScroll != null)
            {
                var scrollBar = viewScroll.FindVisualTree<ScrollBar>("PART_VerticalScrollBar");
                if (scrollBar != null)
                {
                    // On unload the cached scroll bar reference is cleared, so the next request
                    // looks it up again.
                    scrollBar.Unloaded -= OnScrollBarUnloaded;
                    scrollBar.Unloaded += OnScrollBarUnloaded;
                    return scrollBar;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取游标
        /// </summary>
        /// <param name="scrollBar"></param>
        /// <returns></returns>
        private static Thumb GetThumb(ScrollBar scrollBar)
        {
            // Needs the scroll bar's Track and its Thumb; a null scroll bar from GetScrollBar
            // simply yields null.
            if (scrollBar != null && scrollBar.Track != null && scrollBar.Track.Thumb != null)
            {
                scrollBar.Track.Thumb.Unloaded -= OnThumbUnloaded;
                scrollBar.Track.Thumb.Unloaded += OnThumbUnloaded;
                // Finishing a drag runs LoadCacheImageFile, which renders cached thumbnails and
                // wakes the worker for the rest.
                scrollBar.Track.Thumb.DragCompleted -= OnThumbDragCompleted;
                scrollBar.Track.Thumb.DragCompleted += OnThumbDragCompleted;
                return scrollBar.Track.Thumb;
            }
            return null;
        }

        /// <summary>
        /// 滚动条卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnScrollBarUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var scrollBar = sender as ScrollBar;
                if (scrollBar == null)
                    return;
                // A cached scroll bar field is cleared if it holds the one unloaded, so
                // GetScrollBar looks it up anew.
                scrollBar.Unloaded -= OnScrollBarUnloaded;
                if (_scanScrollBar == scrollBar)
                    _scanScrollBar = null;
                if (_previewScrollBar == scrollBar)
                    _previewScrollBar = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 游标卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnThumbUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var thumb = sender as Thumb;
                if (thumb == null)
                    return;
                // Both handlers are detached and the cached thumb cleared, so a new thumb is found
                // and subscribed on the next Scan request.
                thumb.Unloaded -= OnThumbUnloaded;
                thumb.DragCompleted -= OnThumbDragCompleted;
                if (_scanThumb == thumb)
                    _scanThumb = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 滚动条事件触发
        /// </summary>
        /// <param name="image"></param>
        /// <param name="mode"></param>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static void ScrollBarHandle(Image image, ThumbMode mode)
        {
            // With HandleProcessCorruptedStateExceptions, this catch also receives corrupted-state
            // exceptions that would otherwise end the process on .NET Framework.
            try
            {
                Thumb thumb = null;
                // Only Scan mode looks up the scroll thumb; in other modes thumb stays null and
                // the worker is always woken.
                if (mode == ThumbMode.Scan)
                {
                    if (_scanScrollBar == null)
                    {
                        _scanScrollBar = GetScrollBar(image);
                    }
                    if (_scanThumb == null)
                    {
                        _scanThumb = GetThumb(_scanScrollBar);
                    }
                    thumb = _scanThumb;
                }
                // While the thumb is being dragged the request stays queued but does not wake the
                // worker; the DragCompleted handler does that.
                if (thumb != null && thumb.IsDragging)
                    return;
                _autoResetEvent?.Set();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 游标拖动完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        private static void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Drag over: render what is already cached, then wake the worker for the rest.
                LoadCacheImageFile();
            }
            catch (Exception) { }
        }

        #region 线程解析

        /// <summary>
        /// 解析缩略图
        /// </summary>
        private static void OnParseThumb()
        {
            // Worker loop: sleep while the queue is empty, otherwise take and process one entry
            // per pass.
            while (!_tokenSource.IsCancellationRequested)
            {
                try
                {
                    // An AutoResetEvent set while the worker was busy stays signalled, so the next
                    // WaitOne returns at once and a request queued just before waiting is not
                    // missed.
                    if (_fileDic.Count == 0)
                    {
                        _autoResetEvent.WaitOne();
                        continue;
                    }
                    // Lowest number means oldest pending request; if another thread removes it
                    // first, TryRemove fails and the loop retries, and if the queue empties before
                    // Min, the outer catch absorbs the exception.
                    var sort = _fileDic.Keys.Min();
                    Tuple<DiskFile, Image> tuple;
                    if (!_fileDic.TryRemove(sort, out tuple))
                        continue;
                    var file = tuple.Item1;
                    try
                    {
                        //加载文件
                        if (file == null || file.FileDecode == FileDecode.Fail)
                            continue;
                        // Any scan type or folder type not listed here is dequeued without work
                        // and keeps its placeholder.
                        switch (file.ScanType)
                        {
                            //iCloud云盘
                            case FileScanType.ICLOUD_DISK_SCAN:
                                // For a disk-scan file, IsExist picks the decoder: with it set the
                                // file is read like a photo, otherwise GetiCloudPhotoFileThumb
                                // builds the thumbnail.
                                if (file.IsExist)
                                {
                                    OniCloudPhotoConvert(tuple.Item2, sort, file);
                                }
                                else
                                {
                                    OniCloudDiskPhotoConvert(tuple.Item2, sort, file);
                                }
                                break;
                            case FileScanType.ICLOUD_PHOTO_SCAN:
                            case FileScanType.ICLOUD_VIDEO_SCAN:
                            case FileScanType.ICLOUD_NOTE_ATTACH_SCAN:
                            case FileScanType.ICLOUD_CALENDAR_ATTACH_SCAN:
                                if (file.FolderType == FolderType.BPhoto)//iCloud图片
                                {
                                    OniCloudPhotoConvert(tuple.Item2, sort, file);
                                }
                                else if (file.FolderType == FolderType.CVideo)//iCloud视频
                                {
                                    OniCloudAVConvert(tuple.Item2, sort, file);
                                }
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // A decoding exception marks the file Fail on the UI thread, so the worker
                        // skips it if it is queued again.
                        if (file != null)
                        {
                            tuple.Item2.Dispatcher?.Invoke(() =>
                            {
                                file.FileDecode = FileDecode.Fail;
                            }, DispatcherPriority.Background);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// 返回预览文件
        /// </summary>
        /// <param name="image"></param>
        /// <param name="id"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private static void OniCloudDiskPhotoConvert(Image image, ulong id, DiskFile file)
        {
            // Thumbnail for a disk-scan file whose IsExist is false: Normal means a temp file from
            // an earlier pass should exist and is decoded with 120; otherwise
            // GetiCloudPhotoFileThumb produces the thumbnail for the temp path.
            BitmapSource source = null;
            // A Normal file whose temp file is missing falls through and nothing is rendered,
            // leaving the placeholder.
            if (file.FileDecode == FileDecode.Normal)
            {
                string path = ICR_DiskSpaceHelper.GetTempFile(file);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    bool cut;
                    source = BitmapExtensions.ToBitmap(path, ICR_PathHelper.GetExtension(file.FileName), 120, out cut);
                    // Decoding happens on the worker; only the state change and rendering go to
                    // the Image's dispatcher, and Invoke blocks the worker until they finish.
                    image.Dispatcher?.Invoke(() =>
                    {
                        if (source == null)
                        {
                            file.FileDecode = FileDecode.Fail;
                            return;
                        }
                        OnImageRender(id, image, source);
                    }, DispatcherPriority.Background);
                    return;
                }
            }
            else
            {
                string path = ICR_DiskSpaceHelper.GetTempFile(file);
                source = BitmapExtensions.GetiCloudPhotoFileThumb(file, path, 120);
                image.Dispatcher?.Invoke(() =>
                {
                    if (source == null)
                    {
                        file.FileDecode = FileDecode.Fail;
                        return;
                    }
                    // Recording the temp path and Normal makes later requests take the cached
                    // branch above.
                    file.SourcePath = path;
                    file.FileDecode = FileDecode.Normal;
                    OnImageRender(id, image, source);
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 返回预览文件
        /// </summary>
        /// <param name="image"></param>
        /// <param name="id"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private static void OniCloudPhotoConvert(Image image, ulong id, DiskFile file)
        {
            // Photo thumbnail: a Normal file reloads its cached temp image; otherwise the source
            // file is decoded with 120 and saved as JPEG to the temp path, so the next request for
            // it takes the cached branch.
            BitmapSource source = null;
            if (file.FileDecode == FileDecode.Normal)
            {
                string path = ICR_DiskSpaceHelper.GetTempFile(file);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    source = BitmapExtensions.ToBitmap(path);
                    image.Dispatcher?.Invoke(() =>
                    {
                        if (source == null)
                        {
                            file.FileDecode = FileDecode.Fail;
                            return;
                        }
                        OnImageRender(id, image, source);
                    }, DispatcherPriority.Background);
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(file.SourcePath) && File.Exists(file.SourcePath))
                {
                    bool cut;
                    source = BitmapExtensions.ToBitmap(file.SourcePath, ICR_PathHelper.GetExtension(file.FileName), 120, out cut);
                    if (source != null)
                    {
                        BitmapExtensions.Save(source, ICR_DiskSpaceHelper.GetTempFile(file), BitmapFormat.Jpg);
                    }
                    image.Dispatcher?.Invoke(() =>
                    {
                        if (source == null)
                        {
                            file.FileDecode = FileDecode.Fail;
                            return;
                        }
                        file.FileDecode = FileDecode.Normal;
                        OnImageRender(id, image, source);
                    }, DispatcherPriority.Background);
                    return;
                }
                // No readable source file: marking Fail makes the worker skip this file from now
                // on.
                image.Dispatcher?.Invoke(() =>
                {
                    file.FileDecode = FileDecode.Fail;
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 返回预览文件
        /// </summary>
        /// <param name="image"></param>
        /// <param name="id"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private static void OniCloudAVConvert(Image image, ulong id, DiskFile file)
        {
            // Video thumbnail: same caching scheme as photos, but the picture is the video's first
            // frame, written by VideoHelper to the temp path.
            BitmapSource source = null;
            if (file.FileDecode == FileDecode.Normal)
            {
                string path = ICR_DiskSpaceHelper.GetTempFile(file);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    source = BitmapExtensions.ToBitmap(path);
                    image.Dispatcher?.Invoke(() =>
                    {
                        if (source == null)
                        {
                            file.FileDecode = FileDecode.Fail;
                            return;
                        }
                        OnImageRender(id, image, source);
                    }, DispatcherPriority.Background);
                    return;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(file.SourcePath)
                    && File.Exists(file.SourcePath))
                {
                    // Frame extraction runs on a separate task and is given 30 seconds; on timeout
                    // ICR_Win32Helper.KillProcess is called with "ffmpeg" and the code still loads
                    // whatever is at the temp path, a null bitmap marking the file Fail.
                    string jpg = ICR_DiskSpaceHelper.GetTempFile(file);
                    //视频预览文件
                    if (!Task.Factory.StartNew(() => { VideoHelper.GetVideoFirstFrame(file.SourcePath, jpg); }, TaskCreationOptions.PreferFairness).Wait(TimeSpan.FromSeconds(30)))
                    {
                        //线程失效
                        ICR_Win32Helper.KillProcess("ffmpeg");
                    }

                    source = BitmapExtensions.ToBitmap(jpg);
                    if (source != null)
                    {
                        // The decoded frame is written back to the temp path as JPEG, the file the
                        // Normal branch reads next time.
                        BitmapExtensions.Save(source, ICR_DiskSpaceHelper.GetTempFile(file), BitmapFormat.Jpg);
                    }
                    image.Dispatcher?.Invoke(() =>
                    {
                        if (source == null)
                        {
                            file.FileDecode = FileDecode.Fail;
                            return;
                        }
                        file.FileDecode = FileDecode.Normal;
                        OnImageRender(id, image, source);
                    }, DispatcherPriority.Background);
                    return;
                }
                image.Dispatcher?.Invoke(() =>
                {
                    file.FileDecode = FileDecode.Fail;
                }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 图像呈现
        /// </summary>
        /// <param name="id"></param>
        /// <param name="image"></param>
        /// <param name="source"></param>
        private static void OnImageRender(ulong id, Image image, BitmapSource source)
        {
            try
            {
                // The Uid acts as a ticket: empty means the Image was unloaded, another number
                // means it was re-bound to a newer request, and in both cases the new bitmap is
                // disposed instead of shown.
                var uid = image.Uid;
                if (string.IsNullOrWhiteSpace(uid))
                {
                    source.ImageSourceDispose();
                    return;
                }
                ulong uuid;
                if (ulong.TryParse(uid, out uuid) && id == uuid)
                {
                    // The placeholder or previous bitmap is released before the new one takes its
                    // place, and UniformToFill lets the thumbnail fill the Image.
                    image.Source.ImageSourceDispose();
                    image.Source = source;
                    image.Stretch = Stretch.UniformToFill;
                }
                else
                {
                    source.ImageSourceDispose();

                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 图片卸载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnImageUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Image img;
                if ((img = sender as Image) == null)
                    return;
                img.Unloaded -= OnImageUnloaded;
                ulong ulg;
                // Removing the entry stops the worker from decoding for an Image that is gone, and
                // clearing Uid makes any render still on its way discard its bitmap.
                if (img.Uid != null && ulong.TryParse(img.Uid, out ulg))
                {
                    Tuple<DiskFile, Image> tuple;
                    _fileDic.TryRemove(ulg, out tuple);
                }
                img.Uid = null;
                // The shown bitmap is disposed and Source cleared so the decoded image is not held
                // by the unloaded element.
                img.Source.ImageSourceDispose();
                img.Source = null;
            }
            catch (Exception) { }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public static void  Reset()
        {
            // Reset only empties the queue; numbering and the worker continue.
            _fileDic?.Clear();
        }

        /// <summary>
        /// 清理
        /// </summary>
        public static void Clear()
        {
            try
            {
                _fileDic?.Clear();
                // Clear also restarts numbering at zero and disposes NamedPipeFileImage.Instance;
                // the worker thread keeps running.
                _id = 0;
                NamedPipeFileImage.Instance.Dispose();
            }
            catch (Exception) { }
        }

        #endregion
    }
}
