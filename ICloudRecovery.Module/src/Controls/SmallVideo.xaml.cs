/*
 * Shows a video's first frame as a preview picture, scaled to fit inside 240 by 135 with its
 * aspect ratio kept, and a placeholder resource until a frame is available. Setting VideoPath to
 * an existing file starts SetPreviewImageView, which picks a preview path, then extracts a frame
 * on a background task and applies it on the UI thread. When the file is missing, the Tag of a
 * MsgModel DataContext is used as the preview path instead. Setting VideoPreviewImage loads that
 * file, when it exists, through SetVideoPreviewImage.
 */
using DeviceProcessor;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// SmallVideo.xaml 的交互逻辑
    /// </summary>
    public partial class SmallVideo : UserControl
    {
        public SmallVideo()
        {
            InitializeComponent();
            
            // Removing the handler before adding it keeps a single Loaded subscription.
            Loaded -= SmallVideo_Loaded;
            Loaded += SmallVideo_Loaded;

        }

        /// <summary>
        /// Bounding box for every picture this control shows; each sizing block scales on width
        /// first, then on height, so the result fits both limits with the aspect ratio kept.
        /// </summary>
        private static Size _maxSize = new Size(240, 135);
        private void SmallVideo_Loaded(object sender, RoutedEventArgs e)
        {
            var originalImage = App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
            if (originalImage != null)
            {
                double width = originalImage.Width;
                double height = originalImage.Height;
                // For example a 480 by 270 image becomes 240 by 135 after the width step, while a
                // 200 by 300 image skips it and becomes 90 by 135 after the height step.
                if (width > _maxSize.Width)
                {
                    height = (_maxSize.Width * height) / width;
                    width = _maxSize.Width;
                }
                if (height > _maxSize.Height)
                {
                    width = (_maxSize.Height * width) / height;
                    height = _maxSize.Height;
                }
                this.Width = width;
                this.Height = height;
                // The placeholder is applied only when no frame has been set yet, so a frame that
                // arrived before Loaded is kept.
                if(imgFirstFrame.Source==null)
                imgFirstFrame.Source = originalImage;
            }
        }

        /// <summary>
        /// No default is given, so VideoPath starts as null and the callback runs only on an actual
        /// change.
        /// </summary>
        public static readonly DependencyProperty VideoPathProperty = DependencyProperty.Register("VideoPath", typeof(string), typeof(SmallVideo), new PropertyMetadata(OnVideoPathPropertyChanged));
        public string VideoPath
        {
            get { return (string)GetValue(VideoPathProperty); }
            set { SetValue(VideoPathProperty, value); }
        }

        private static void OnVideoPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var smallVideo = d as SmallVideo;
            if (System.IO.File.Exists(e.NewValue as string))
            {
                smallVideo.SetPreviewImageView();
            }
            else if(smallVideo.DataContext is MsgModel)
            {
                // The Tag becomes the preview path, which SetVideoPreviewImage loads only if it
                // names an existing file.
                smallVideo.VideoPreviewImage = (smallVideo.DataContext as MsgModel).Tag;
            }
        }

        private void SetPreviewImageView()
        {
            // A preview path is reused while it points to an existing file; otherwise a new unique
            // .jpg name is made under the CutFirstFrame folder, and since that file does not exist
            // yet, setting VideoPreviewImage to it loads nothing.
            if (string.IsNullOrWhiteSpace(prvieImagePath) || !File.Exists(prvieImagePath))
            {
                var saveDir = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Peldabex", "CutFirstFrame");
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                VideoPreviewImage = prvieImagePath = Path.Combine(saveDir, Guid.NewGuid() + ".jpg");
            }
            else
            {
                VideoPreviewImage = prvieImagePath;
            }
            // The frame is extracted even when an existing preview file was just shown.
            GetOneFrameImageFromVideo();
        }

        /// <summary>
        /// Remembers the last preview path across VideoPath changes.
        /// </summary>
        private string prvieImagePath = string.Empty;

        public static readonly DependencyProperty VideoPreviewImageProperty = DependencyProperty.Register("VideoPreviewImage", typeof(string), typeof(SmallVideo), new PropertyMetadata(OnVideoPreviewImagePropertyChanged));
        public string VideoPreviewImage
        {
            get { return (string)GetValue(VideoPreviewImageProperty); }
            set { SetValue(VideoPreviewImageProperty, value); }
        }

        private static void OnVideoPreviewImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var smallVideo = d as SmallVideo;
            smallVideo.SetVideoPreviewImage();
        }

        private void SetVideoPreviewImage()
        {
            // Paths that do not exist, including null, are ignored so the current picture stays.
            if (System.IO.File.Exists(VideoPreviewImage))
            {
                // OnLoad reads the whole file at load time, so the file is not kept open
                // afterwards.
                var originalImage = new BitmapImage(new Uri(VideoPreviewImage, UriKind.RelativeOrAbsolute)) { CacheOption = BitmapCacheOption.OnLoad };
                double width = originalImage.Width;
                double height = originalImage.Height;
                if (width > _maxSize.Width)
                {
                    height = (_maxSize.Width * height) / width;
                    width = _maxSize.Width;
                }
                if (height > _maxSize.Height)
                {
                    width = (_maxSize.Height * width) / height;
                    height = _maxSize.Height;
                }
                this.Width = width;
                this.Height = height;
                imgFirstFrame.Source = originalImage;
            }
        }

        private void GetOneFrameImageFromVideo()
        {
            // A VideoPath that is already an image is shown directly, without a background task.
            if(ImageHelperEx.IsRealImage(VideoPath))
            {
                VideoPreviewImage = VideoPath;
                return;
            }
            // VideoPath is copied first because a dependency property must be read on the UI
            // thread, not inside Task.Run.
            var path = VideoPath;
            Task.Run(() =>
            {
                // This local holds the extracted frame's path and hides the field of the same
                // name; if no file is produced, the current picture stays.
                var prvieImagePath = AnalysisUtil.GetVideoImage(path, null, false);
                if (!File.Exists(prvieImagePath))
                {
                    return;
                }
                // The bitmap and control size are set on the UI thread, and any load error is
                // swallowed, leaving the previous picture in place.
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        var originalImage = new BitmapImage(new Uri(prvieImagePath, UriKind.RelativeOrAbsolute)) { CacheOption = BitmapCacheOption.OnLoad };
                        double width = originalImage.Width;
                        double height = originalImage.Height;
                        if (width > _maxSize.Width)
                        {
                            height = (_maxSize.Width * height) / width;
                            width = _maxSize.Width;
                        }
                        if (height > _maxSize.Height)
                        {
                            width = (_maxSize.Height * width) / height;
                            height = _maxSize.Height;
                        }
                        this.Width = width;
                        this.Height = height;
                        imgFirstFrame.Source = originalImage;
                    }
                    catch { }
                }));
            });
        }
    }
}
