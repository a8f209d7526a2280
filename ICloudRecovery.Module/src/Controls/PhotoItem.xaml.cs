/*
 * Shows a thumbnail for one photo or video attachment, with a placeholder resource until a local
 * image file can be read. ViewLoaded runs on Loaded and again on every ImagePath change. It takes
 * the file record either from the attachment model in DataContext or, for a web or ftp ImagePath,
 * from the SQLite record store keyed by that URL. If that record is not yet downloaded, the
 * control listens to its PropertyChanged and swaps in the image once Status reaches
 * DownloadSuccess; Unloaded removes that listener. SetImage reads every image file shown here into
 * imgPre.
 */
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// PhotoItem.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoItem : UserControl
    {
        /// <summary>
        /// The record whose download state drives the picture and the object Info_PropertyChanged
        /// is attached to; it is set only when a model already carried an Info or a URL lookup ran.
        /// </summary>
        private InsFileInfo _info { get; set; }
        public static readonly DependencyProperty ContentProperty =
               DependencyProperty.Register(
                       "Content",
                       typeof(ImageSource), // dependency's data type
                       typeof(PhotoItem), // above type's declarer
                       new PropertyMetadata(null, OnImageSourceChanged)
               );
        public PhotoItem()
        {
            InitializeComponent();
            // The placeholder is shown at once so the item has a picture before ViewLoaded picks
            // one.
            imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
            this.Loaded += PhotoItem_Loaded;
            this.Unloaded += PhotoItem_Unloaded;
        }
        /// <summary>
        /// 卸载控件是卸载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhotoItem_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching the status listener stops a pending download record from holding on to and
            // updating a control that has left the tree.
            if (_info != null)
                _info.PropertyChanged -= Info_PropertyChanged;
        }

        private void PhotoItem_Loaded(object sender, RoutedEventArgs e)
        {
            ViewLoaded();
        }

        /// <summary>
        /// Picks the picture source in a fixed order: an attachment model in DataContext first,
        /// then ImagePath as empty, local file, or http/https/ftp URL looked up in the record
        /// store, and the placeholder for anything else.
        /// </summary>
        public void ViewLoaded()
        {
            if (this.DataContext is ViewModels.Manager.Attachments.AttachPhotoModel)
            {
                 var _image = (this.DataContext as ViewModels.Manager.Attachments.AttachPhotoModel);
                // When the model has no Info yet, a new one is attached to it but _info keeps its
                // previous value, so in that case the ImagePath branch below chooses the picture.
                if (_image.Info == null)
                    _image.Info = new InsFileInfo( DeviceProcessor.Enums.Interlayers.MediaType.Image);
                else
                    _info = _image.Info;
                var temp = Base.SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(_image.Data.mediaId);
                // A missing record counts as already downloaded, so items without a download entry
                // are read straight from their path.
                _image.Info.Status = (temp == null ? Enum.DownloadFileStatus.DownloadSuccess : temp.Status);
                _image.Info.Path = _image.ImgSource;
            }
            else if (this.DataContext is ViewModels.Manager.Attachments.AttachVideoModel)
            {
                var _video = (this.DataContext as ViewModels.Manager.Attachments.AttachVideoModel);
                if (_video.Info == null)
                    _video.Info = new InsFileInfo(DeviceProcessor.Enums.Interlayers.MediaType.Video);
                else
                    _info = _video.Info;
                var temp = Base.SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(_video.Data.mediaId);
                _video.Info.Status = (temp == null ? Enum.DownloadFileStatus.DownloadSuccess : temp.Status);
                // A video's Path comes from its Url, and a still is generated from that path only
                // while VideoImage is empty.
                _video.Info.Path = _video.Info.Url;
                if (string.IsNullOrEmpty(_video.Info.VideoImage))
                {
                    _video.Info.VideoImage = ICR_FileHelper.GetVideoPic(_video.Info.Path);
                }
            }
            if (_info != null)
            {
                if (_info.Status == Enum.DownloadFileStatus.DownloadSuccess)
                {
                    // GetImage supplies the file path that SetImage opens.
                    SetImage(_info.GetImage);
                }
                else
                {
                    // Not downloaded yet: keep the placeholder and wait for Info_PropertyChanged
                    // to report a final Status.
                    _info.PropertyChanged += Info_PropertyChanged;
                    imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.ImagePath))
                {
                    imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                }
                else if (File.Exists(this.ImagePath))
                {
                    SetImage(this.ImagePath);
                }
                else if (this.ImagePath.StartsWith("http://") || this.ImagePath.StartsWith("https://") || this.ImagePath.StartsWith("ftp://"))
                {
                    // Here the record store is keyed by the URL, whereas the model branches above
                    // look records up by mediaId.
                    _info = Base.SqliteHelperBase<InsFileRecordSqliteHelper>.Instance.FirstOrDefault(this.ImagePath);
                    if (_info == null)
                    {
                        imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                    }
                    else if (_info.Status == Enum.DownloadFileStatus.DownloadSuccess)
                    {
                        SetImage(_info.GetImage);
                    }
                    else
                    {
                        _info.PropertyChanged += Info_PropertyChanged;
                        imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                    }
                }
                else
                {
                    imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                }
            }
        }
        /// <summary>
        /// 图片状态更改 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Info_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Status changes matter; DownloadSuccess and FileExpired are treated as final, so
            // the handler detaches itself on either, and only success replaces the placeholder.
            if(sender is InsFileInfo)
            {
                var info = sender as InsFileInfo;
                if(string.Equals("Status", e.PropertyName))
                {
                    if (Enum.DownloadFileStatus.DownloadSuccess.Equals(info.Status)
                     || Enum.DownloadFileStatus.FileExpired.Equals(info.Status))
                    {
                        info.PropertyChanged -= Info_PropertyChanged;
                        if (info.Status == Enum.DownloadFileStatus.DownloadSuccess)
                            SetImage(info.GetImage);
                    }
                }
            }
        }

        public ImageSource Content
        {
            get { return (ImageSource)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue;
        }
        public static readonly DependencyProperty BottomVisibleProperty =
              DependencyProperty.Register("BottomVisible",
              typeof(Visibility),
              typeof(PhotoItem),
              new PropertyMetadata(Visibility.Visible));
        public Visibility BottomVisible
        {
            get { return (Visibility)GetValue(BottomVisibleProperty); }
            set { SetValue(BottomVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty =
              DependencyProperty.Register("IsSelected",
              typeof(bool),
              typeof(PhotoItem),
              new PropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Every ImagePath change reruns ViewLoaded through OnImagePathChanged, including changes
        /// made before the control has loaded.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register("ImagePath", typeof(string), typeof(PhotoItem), new PropertyMetadata(string.Empty, OnImagePathChanged));
        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        private static void OnImagePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PhotoItem).ViewLoaded();
        }

        /// <summary>
        /// Failures to open or to decode the file both end in the placeholder rather than an
        /// exception.
        /// </summary>
        public void SetImage(string newFilepath)
        {
            try
            {
                // The stream is opened read-only with FileShare.Read so other readers of the same
                // file are not blocked.
                using (var file = new FileStream(newFilepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // OnLoad decodes the whole image during EndInit, which is required because
                        // the stream is disposed when the using block ends.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = file;
                        bitmapImage.EndInit();
                        // Freezing makes the bitmap read-only and usable from any thread.
                        bitmapImage.Freeze();
                        imgPre.Source = bitmapImage;
                    }
                    catch (Exception ex)
                    {
                        // The placeholder is set through the application dispatcher, which runs it
                        // synchronously on the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    imgPre.Source = (App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage);
                }));
            }
        }
        private void InitResource()
        {
            //初始化资源
            if (!Application.Current.Resources.MergedDictionaries.Any(x => x.Source != null && x.Source.OriginalString.Contains("/WPFAssets;component/Assets.xaml")))
            {
                Helper.iCloudPurchaseInitHelper.EnsureDictionaryLoaded("pack://application:,,,/WPFAssets;component/Assets.xaml");
            }
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            PhotoItem item = sender as PhotoItem;
            item.imgPre.Source = null;
        }
    }
}
