/*
 * Loads a picture from a path or URI into a WPF Image, decoding it at a reduced size and adding
 * placeholder images, load state and optional rounded corners. A load starts when the control is
 * loaded, or when SourceImage changes while it is loaded. The path is resolved on the UI thread. A
 * worker thread then reads the file's pixel size, which is cached per path in a static dictionary
 * shared by all instances, works out a decode size from the layout size, Stretch and
 * BitmapMultiplier, and builds a BitmapImage. State and progress updates are marshalled back to
 * the UI thread, and LoadResultCmd receives the matching FileLoadedState. A finished bitmap whose
 * URI no longer matches the latest request is dropped.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using TS.ControlLibV2.Bases.InterfaceDefaultImplements;
using TS.ControlLibV2.Enums;
using TS.ControlLibV2.Interfaces;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// 控件资源图片
    /// </summary>
    public class Image : System.Windows.Controls.Image
    {
        /// <summary>
        /// 图片路径
        /// </summary>
        public static readonly DependencyProperty SourceImageProperty = DependencyProperty.Register(nameof(SourceImage), typeof(string), typeof(Image), new PropertyMetadata(null, OnSourceImageChanged));

        /// <summary>
        /// 待加载时的图片
        /// </summary>
        public static readonly DependencyProperty LoadingImageProperty = DependencyProperty.Register(nameof(LoadingImage), typeof(ImageSource), typeof(Image), new PropertyMetadata(null));

        /// <summary>
        /// 读取失败时的图片
        /// </summary>
        public static readonly DependencyProperty ErrorImageProperty = DependencyProperty.Register(nameof(ErrorImage), typeof(ImageSource), typeof(Image), new PropertyMetadata(null));

        /// <summary>
        /// 边框圆角半径
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(Image), new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));

        /// <summary>
        /// 控件指定的大小
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(nameof(Size), typeof(Size), typeof(Image), new PropertyMetadata(default(Size)));

        /// <summary>
        /// Read-only, so only this class can set it, through the key. It starts as Empty, moves to
        /// Loading, Error or Success during a load, and unloading resets it to Empty.
        /// </summary>
        private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly(nameof(State), typeof(ImageState), typeof(Image),
               new PropertyMetadata(ImageState.Empty));

        /// <summary>
        /// 图片加载的状态向依赖属性
        /// </summary>
        public static System.Windows.DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;

        /// <summary>
        /// 文件读取的进行值向依赖属性。
        /// </summary>
        public static readonly DependencyPropertyKey ProgressPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Progress), typeof(double), typeof(Image), new PropertyMetadata(0D));

        /// <summary>
        /// 文件读取的进行值向依赖属性。
        /// </summary>
        public static System.Windows.DependencyProperty ProgressProperty = ProgressPropertyKey.DependencyProperty;

        /// <summary>
        /// 待加载的位图比指定大小多出的倍数。
        /// </summary>
        public static readonly DependencyProperty BitmapMultiplierProperty = DependencyProperty.Register(nameof(BitmapMultiplier), typeof(int), typeof(Image), new PropertyMetadata(1));

        /// <summary>
        /// 照片处理。
        /// </summary>
        public static readonly DependencyProperty SourceImageProcessProperty = DependencyProperty.Register(nameof(SourceImageProcess), typeof(ISourceImageProcess), typeof(Image), new PropertyMetadata(new DefaultSourceImageProcessBase()));

        /// <summary>
        /// Image加载完成执行命令。
        /// </summary>
        public static readonly DependencyProperty LoadResultCmdProperty = DependencyProperty.Register(nameof(LoadResultCmd), typeof(ICommand), typeof(Image), new PropertyMetadata(null));

        /// <summary>
        /// 控件的实际大小
        /// </summary>
        protected static ConcurrentDictionary<string, Size> _sizes = new ConcurrentDictionary<string, Size>();
        /// <summary>
        /// Set on Loaded and cleared on Unloaded; the SourceImage callback checks the framework's
        /// IsLoaded instead.
        /// </summary>
        protected bool _isLoaded = false;
        /// <summary>
        /// Decides whether LoadResultCmd runs for the current load; each OnLoaded(bool) call
        /// overwrites it, and both the Loaded event and SourceImage changes pass true.
        /// </summary>
        private bool _isLoad = false;
        /// <summary>
        /// Path of the most recent request after GetSourceImage; Completed compares a finished
        /// bitmap's URI against it so that a slower earlier load cannot replace a newer image.
        /// </summary>
        protected string _requestedSource;

        /// <summary>
        /// 图片路径
        /// </summary>
        public string SourceImage
        {
            get { return (string)GetValue(SourceImageProperty); }
            set { SetValue(SourceImageProperty, value); }
        }

        /// <summary>
        /// 待加载时的图片
        /// </summary>
        public ImageSource LoadingImage
        {
            get { return (ImageSource)GetValue(LoadingImageProperty); }
            set { SetValue(LoadingImageProperty, value); }
        }

        /// <summary>
        /// 读取失败时的图片
        /// </summary>
        public ImageSource ErrorImage
        {
            get { return (ImageSource)GetValue(ErrorImageProperty); }
            set { SetValue(ErrorImageProperty, value); }
        }

        /// <summary>
        /// 边框圆角半径
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// 控件指定的大小
        /// </summary>
        public Size Size
        {
            get { return (Size)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// 图片加载的状态
        /// </summary>
        public ImageState State
        {
            get { return (ImageState)GetValue(StateProperty); }
        }

        /// <summary>
        /// 文件读取的进行值。
        /// </summary>
        public double Progress => (double)GetValue(ProgressProperty);

        /// <summary>
        /// 待加载的位图比指定大小多出的倍数。
        /// </summary>
        public int BitmapMultiplier
        {
            get { return (int)GetValue(BitmapMultiplierProperty); }
            set { SetValue(BitmapMultiplierProperty, value); }
        }

        /// <summary>
        /// 照片处理。
        /// </summary>
        public ISourceImageProcess SourceImageProcess
        {
            get { return (ISourceImageProcess)GetValue(SourceImageProcessProperty); }
            set { SetValue(SourceImageProcessProperty, value); }
        }

        /// <summary>
        /// Image加载完成执行命令
        /// </summary>
        public ICommand LoadResultCmd
        {
            get { return (ICommand)GetValue(LoadResultCmdProperty); }
            set { SetValue(LoadResultCmdProperty, value); }
        }

        /// <summary>
        /// 控件的图片路径变更事件
        /// </summary>
        private static void OnSourceImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image)
            {
                // Before the control is in the tree a new path is only stored; the Loaded handler
                // starts the load, so a value set in XAML loads once.
                if (!image.IsLoaded) return;

                image.OnLoaded();
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public Image()
        {
            // The handlers stay attached for the life of the instance, so a control that is
            // unloaded and loaded again reloads its SourceImage each time.
            Loaded += Image_Loaded;
            Unloaded += Image_Unloaded;
            ImageFailed += Image_ImageFailed;
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            OnLoaded();
        }

        private void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
            OnUnLoaded();
        }

        /// <summary>
        /// Raised when the Source set on the control cannot be shown; it switches to ErrorImage and
        /// reports Error.
        /// </summary>
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ImageStateChanged(ImageState.Error);
            });
        }

        /// <summary>
        /// 控件圆角变化时处理
        /// </summary>
        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image img)
            {
                // The callback only runs when the value changes from the default zero radius, so
                // no mask exists until a radius is set. The first change installs a white Border
                // inside a VisualBrush as the opacity mask, and only the Border's rounded shape
                // lets the image show.
                if (img.OpacityMask == null)
                {
                    System.Windows.Controls.Border border = new System.Windows.Controls.Border() { Background = Brushes.White };
                    VisualBrush rectangle = new VisualBrush(border);
                    img.OpacityMask = rectangle;
                    // Keeps the mask Border at the control's actual size so that the radius is
                    // applied in the control's own units; this handler is attached once, because
                    // the mask is non-null afterwards.
                    img.SizeChanged += (sender, args) =>
                    {
                        border.Width = img.ActualWidth;
                        border.Height = img.ActualHeight;
                    };
                }
                // Later changes reuse the existing Border. If OpacityMask was set to anything
                // other than a VisualBrush over a Border, the radius has no effect.
                if (img.OpacityMask is VisualBrush v)
                {
                    if (v.Visual is System.Windows.Controls.Border border)
                    {
                        border.CornerRadius = (CornerRadius)e.NewValue;
                    }
                }
            }
        }

        internal void OnLoaded(bool isLoad = true)
        {
            _isLoad = isLoad;

            var sourceImage = GetSourceImage(SourceImage);
            _requestedSource = sourceImage;

            // An empty path still goes through the worker, so the state ends in Error and
            // ErrorImage is shown.
            if (string.IsNullOrEmpty(sourceImage))
            {
                Task.Run(delegate
                {
                    OnLoaded(sourceImage);
                });
                return;
            }
            
            // Explicit Width and Height win. If either is unset (NaN) or not positive, both come
            // from Size, whose default of 0 by 0 leads to a load with no decode limit.
            var width = this.Width;
            var height = this.Height;

            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
            {
                width = this.Size.Width;
                height = this.Size.Height;
            }

            // These dependency properties are read here on the UI thread because the worker below
            // cannot access them.
            var bitmapMultiplier = this.BitmapMultiplier;
            var stretch = this.Stretch;

            Task.Run(delegate
            {
                if(width > 0 && height > 0)
                {
                    var decodeSize = GetSize(sourceImage, new Size(width, height), bitmapMultiplier, stretch);

                    // After GetSize, an existing file is in _sizes only if its header could be
                    // read, so an existing but unreadable file goes to Error. A path that is not a
                    // local file, such as a web URI, is loaded with the requested size times the
                    // multiplier as its decode size.
                    if (_sizes.ContainsKey(sourceImage) || !File.Exists(sourceImage))
                    {
                        OnLoaded(sourceImage, Convert.ToInt32(decodeSize.Width), Convert.ToInt32(decodeSize.Height));
                    }
                    else if (File.Exists(sourceImage))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ImageStateChanged(ImageState.Error);
                        });
                    }
                    return;                    
                }
                else if(File.Exists(sourceImage))
                {
                    var size = GetImageFileSize(sourceImage);

                    if (size.IsEmpty)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ImageStateChanged(ImageState.Error);
                        });

                        return;
                    }
                }

                OnLoaded(sourceImage);               
            });
            
        }

        /// <summary>
        /// Returns the pixel size to decode to, scaled by bitmapMultiplier. Non-local paths and
        /// files whose size cannot be read get the requested size times the multiplier. A path
        /// already in _sizes gets its stored file size times the multiplier, without being fitted
        /// to the requested size.
        /// </summary>
        private Size GetSize(string path, Size size,int bitmapMultiplier, System.Windows.Media.Stretch stretch)
        {
            int width = 0;
            int height = 0;

            if (!File.Exists(path))
            {
                width = Convert.ToInt32(size.Width * bitmapMultiplier);
                height = Convert.ToInt32(size.Height * bitmapMultiplier);

                return new Size(width, height);
            }

            if (_sizes.TryGetValue(path,out var fileSize))
            {
                width = Convert.ToInt32(fileSize.Width * bitmapMultiplier);
                height = Convert.ToInt32(fileSize.Height * bitmapMultiplier);

                return new Size(width, height);
            }

            fileSize = GetImageFileSize(path);

            if (fileSize.IsEmpty)
            {
                width = Convert.ToInt32(size.Width * bitmapMultiplier);
                height = Convert.ToInt32(size.Height * bitmapMultiplier);

                return new Size(width, height);
            }

            // For Uniform and UniformToFill the decode size keeps the file's aspect ratio:
            // UniformToFill covers the requested box and Uniform fits inside it. Example: a
            // 4000x3000 file (ratio 1.333) in a 100x100 box with multiplier 2 gives 267x200 for
            // UniformToFill and 200x150 for Uniform.
            switch (stretch)
            {
                case System.Windows.Media.Stretch.UniformToFill:
                    {
                        var bl = 1.0 * fileSize.Width / fileSize.Height;
                        var bf = size.Width / size.Height;
                        if (bl < bf)
                        {
                            width = Convert.ToInt32(size.Width * bitmapMultiplier);
                            height = Convert.ToInt32(size.Width / bl * bitmapMultiplier);
                        }
                        else if (bl > bf)
                        {
                            width = Convert.ToInt32(size.Height * bl * bitmapMultiplier);
                            height = Convert.ToInt32(size.Height * bitmapMultiplier);
                        }
                        else
                        {
                            width = Convert.ToInt32(size.Width * bitmapMultiplier);
                            height = Convert.ToInt32(size.Height * bitmapMultiplier);
                        }
                    }
                    break;
                case System.Windows.Media.Stretch.Uniform:
                    {
                        var bl = 1.0 * fileSize.Width / fileSize.Height;
                        var bf = 1.0 * size.Width / size.Height;
                        if (bl < bf)
                        {
                            width = Convert.ToInt32(size.Height * bl * bitmapMultiplier);
                            height = Convert.ToInt32(size.Height * bitmapMultiplier);
                        }
                        else if (bl > bf)
                        {
                            width = Convert.ToInt32(size.Width * bitmapMultiplier);
                            height = Convert.ToInt32(size.Width / bl * bitmapMultiplier);
                        }
                        else
                        {
                            width = Convert.ToInt32(size.Width * bitmapMultiplier);
                            height = Convert.ToInt32(size.Height * bitmapMultiplier);
                        }
                    }
                    break;
                // Other Stretch values decode straight to the requested size times the multiplier,
                // which can change the image's aspect ratio.
                default:
                    width = Convert.ToInt32(size.Width * bitmapMultiplier);
                    height = Convert.ToInt32(size.Height * bitmapMultiplier);
                    break;
            }

            return new Size(width,height);
        }

        /// <summary>
        /// Reads only the dimensions, through System.Drawing, with colour management and image-data
        /// validation turned off. Any failure, including a missing or non-image file, gives
        /// Size.Empty. Only successful reads are cached, so a failing path is reopened on every
        /// call.
        /// </summary>
        private Size GetImageFileSize(string path)
        {
            if (string.IsNullOrEmpty(path)) return Size.Empty;
                       
            if (_sizes.TryGetValue(path, out var size))
            {
                return size;
            }

            size = Size.Empty;

            try
            {
                using (var fileStream = File.OpenRead(path))
                {
                    using (var image = System.Drawing.Image.FromStream(fileStream, false, false))
                    {
                        size = new Size(image.Width, image.Height);

                        _sizes.TryAdd(path, size);
                    }
                }
            }
            catch { }

            return size;            
        }

        /// <summary>
        /// Raised while a remote bitmap downloads; the value is forwarded to Progress on the UI
        /// thread.
        /// </summary>
        private void Bmp_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            ProgressChanged(e.Progress);
        }

        private void Bmp_DecodeFailed(object sender, ExceptionEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                ImageStateChanged(ImageState.Error);
            });
        }

        private void Bmp_DownloadFailed(object sender, ExceptionEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                ImageStateChanged(ImageState.Error);
            });
        }

        private void Bmp_DownloadCompleted(object sender, EventArgs e)
        {
            if(sender is BitmapImage bmp)
            {
                Completed(bmp);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    ImageStateChanged(ImageState.Error);
                });
            }            
        }

        private void ExecuteLoadResultCmd(FileLoadedState state)
        {
            if (_isLoad)
            {
                // Empty and Loading both reach the command as FileLoadedState.Loading.
                this.LoadResultCmd?.Execute(state);
            }
        }

        /// <summary>
        /// 判断指定路径是否是图片
        /// </summary>
        protected bool IsImage(string path)
        {
            // As a side effect, caches the path's size when it can be read.
            return !GetImageFileSize(path).IsEmpty;
        }

        /// <summary>
        /// 获取处理后的图片。
        /// </summary>
        protected virtual string GetSourceImage(string sourceImage)
        {
            // Returns the path unchanged. Overrides can map SourceImage to another path or URI,
            // which then becomes both what is loaded and _requestedSource.
            return sourceImage;
        }

        /// <summary>
        /// 图片的进行值变更
        /// </summary>
        protected virtual void ProgressChanged(double e)
        {
            // Dispatcher.Invoke blocks the calling worker until the UI thread has set Progress.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate
            {
                this.SetValue(ProgressPropertyKey, e);
            });
        }

        /// <summary>
        /// 图片的状态变更
        /// </summary>
        protected virtual void ImageStateChanged(ImageState e)
        {
            // Must run on the UI thread, since it sets Source and State. No caller in this class
            // passes Success, because Completed sets that state directly.
            if (e == ImageState.Empty)
                ExecuteLoadResultCmd(FileLoadedState.Loading);
            else if (e == ImageState.Loading)
            {
                Source = LoadingImage;
                ExecuteLoadResultCmd(FileLoadedState.Loading);
            }
            else if(e == ImageState.Error)
            {
                Source = ErrorImage;
                ExecuteLoadResultCmd(FileLoadedState.Error);
            }

            this.SetValue(StatePropertyKey, e);
        }

        /// <summary>
        /// 图片加载完成
        /// </summary>
        protected virtual void Completed(ImageSource e)
        {
            // Frozen so that a bitmap built on a worker thread can be used by the UI thread.
            e.Freeze();

            this.Dispatcher.Invoke(delegate
            {
                // Drops a stale result. For example, if SourceImage switches from a.jpg to b.jpg
                // and a.jpg finishes last, its UriSource no longer equals the request and b.jpg
                // stays. A bitmap without a UriSource always passes, while a request that is not
                // an absolute URI rejects any bitmap that has one.
                if (e is BitmapImage bmp && bmp.UriSource != null &&
                    (!Uri.TryCreate(_requestedSource, UriKind.Absolute, out var current) || bmp.UriSource != current))
                {
                    return;
                }

                Source = e;
                this.SetValue(ProgressPropertyKey, 100.0);
                this.SetValue(StatePropertyKey, ImageState.Success);
                ExecuteLoadResultCmd(FileLoadedState.Success);
            });
        }

        /// <summary>
        /// 控件加载时处理
        /// </summary>
        protected virtual void OnLoaded(string sourceImage, int width = 0, int height = 0)
        {
            // Runs on a worker thread; a width and height of 0 mean no decode limit.
            try
            {
                if (string.IsNullOrEmpty(sourceImage))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(delegate
                    {
                        ImageStateChanged(ImageState.Error);
                    });

                    return;
                }

                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    ImageStateChanged(ImageState.Loading);
                });

                // The bitmap is created on this worker thread, and Completed freezes it before
                // handing it to the UI thread.
                var bmp = new BitmapImage();

                bmp.DecodeFailed += Bmp_DecodeFailed;
                bmp.BeginInit();
                // With OnLoad the whole image is read at EndInit, so a local file is fully decoded
                // before Completed runs.
                bmp.CacheOption = GetCacheOption();
                // A relative path makes new Uri throw, and the catch below turns that into Error.
                bmp.UriSource = new Uri(sourceImage);

                //控件存在时大小时进行图片解码大小限制
                if (width > 0 && height > 0)
                {
                    // Setting both dimensions decodes to exactly this size; for Uniform and
                    // UniformToFill, GetSize has already matched the file's aspect ratio.
                    bmp.DecodePixelWidth = width;
                    bmp.DecodePixelHeight = height;
                }

                bmp.EndInit();

                if (File.Exists(sourceImage))
                {
                    Completed(bmp);
                }
                //缓存路径在Web中时 可能存在没有反馈图片的第一个像素点
                else if (bmp.Width > 1 || bmp.Height > 1)
                {
                    Completed(bmp);
                }
                else
                {
                    // The bitmap is not yet available, so completion, failure and progress arrive
                    // through these events instead.
                    bmp.DownloadProgress += Bmp_DownloadProgress;
                    bmp.DownloadCompleted += Bmp_DownloadCompleted;
                    bmp.DownloadFailed += Bmp_DownloadFailed;
                }
            }
            catch (Exception)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    this.ImageStateChanged(ImageState.Error);
                });
            }
        }

        /// <summary>
        /// Clears the shown image and resets State to Empty without running LoadResultCmd. Bitmaps
        /// loaded by URI have a null StreamSource, so nothing is disposed for them.
        /// </summary>
        protected virtual void OnUnLoaded()
        {
            if (this.Source is BitmapImage bmp)
            {
                bmp.StreamSource?.Dispose();
            }

            Source = null;
            this.SetValue(StatePropertyKey, ImageState.Empty);
        }

        /// <summary>
        /// 图片解码设置。
        /// </summary>
        protected virtual BitmapCacheOption GetCacheOption()
        {
            // OnLoad keeps no file handle open after decoding. An override changes the cache
            // option for every load this control makes.
            return BitmapCacheOption.OnLoad;
        }
    }
}
