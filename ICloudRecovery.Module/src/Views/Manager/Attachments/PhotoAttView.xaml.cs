/*
 * Code-behind for a photo attachments grid. It keeps the list caption localized, tells single
 * clicks from double clicks on a thumbnail with a counter and a 200 ms DispatcherTimer, and loads
 * each item's thumbnail from disk the first time the item loads. A double click opens a preview
 * through ScanImageCommand when the DataContext is AttachmentsModelVM, or through PreviewWindow
 * when it is AppDataVM. The fields i, hasDoubleClick and currentModel are shared by the mouse
 * handler, its timer callbacks and SelectFileDirectory. Files that cannot be read show the
 * ICR_ImagePreview application resource instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Controls;
using System.IO;
using System.Windows.Threading;
using TS.UI.Presentations;
using ICloudRecovery.Module.Views.Manager.Photo;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// PhotoAttView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoAttView : UserControl
    {
        private ILanguageService _languageSer;
        public PhotoAttView()
        {
            InitializeComponent();
            this.Unloaded += AudioAttView_Unloaded;
            this.Loaded += PhotoAttView_Loaded;
        }

        /// <summary>
        /// Only an AttachmentsModelVM gets a caption; AppDataVM contexts are left as they are.
        /// </summary>
        private void PhotoAttView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Photos");
            }

            // Stored so Unloaded can unsubscribe from the same service; removing first avoids a
            // double subscription when Loaded runs again.
            _languageSer = IoC.Get<ILanguageService>();
            if (null != _languageSer)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
        }
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Photos");
            }
        }
        /// <summary>
        /// Also removes the Loaded handler, so a reload of this instance will not resubscribe to
        /// language changes.
        /// </summary>
        private void AudioAttView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AudioAttView_Unloaded;
            this.Loaded -= PhotoAttView_Loaded;
            _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        /// <summary>
        /// Count of presses inside the current 200 ms window; an even value marks the second press
        /// of a pair.
        /// </summary>
        int i = 0;
        /// <summary>
        /// Set when a pair of presses has been handled as a double click; cleared when the first
        /// press's timer fires.
        /// </summary>
        bool hasDoubleClick = false;
        /// <summary>
        /// The model under the most recent press, read by the double-click branch and by
        /// SelectFileDirectory.
        /// </summary>
        AttachPhotoModel currentModel;
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Expects the sender to be a FileImage whose DataContext is the photo model.
            FileImage image = sender as FileImage;
            AttachPhotoModel model = image.DataContext as AttachPhotoModel;
            currentModel = model;
            i++;
            // Each press gets its own timer, and its Tick lambda captures that timer so it only
            // stops itself.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += (s, e1) =>
              {
                  timer.IsEnabled = false;
                  i = 0;
                  hasDoubleClick = false;
              };
            timer.IsEnabled = true;
            // Example: the first press sets i to 1 and starts timer A; a second press within 200
            // ms sets i to 2, so this branch runs. If instead timer A fires first, i returns to 0
            // and the next press counts as a new first press.
            if (i % 2 == 0)
            {
                // Stops only this press's timer; timer A from the first press is still running and
                // later resets i and hasDoubleClick.
                timer.IsEnabled = false;
                i = 0;
                hasDoubleClick = true;
                if (this.DataContext is AttachmentsModelVM vm)
                {
                    // The command receives the view model under "context1" and the clicked model
                    // under "context2"; whatever reads it must use the same keys.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("context1", vm);
                    dic.Add("context2", model);
                    vm.ScanImageCommand.Execute(dic);
                }
                else if(this.DataContext is AppDataVM appVM)
                {
                    if (currentModel is AttachPhotoModel item)
                    {
                        List<CYSAREX.Preview.Interfaces.IPreview> previews = new List<CYSAREX.Preview.Interfaces.IPreview>();
                        // Casts every item to AttachPhotoModel, so appVM.Items must hold only
                        // photo models.
                        foreach (AttachPhotoModel m in appVM.Items)
                        {
                            previews.Add(m);
                        }
                        PreviewWindow window = PreviewWindow.Show(previews, item);
                        window.CheckedChanged += (s, arg) =>
                        {
                            appVM?.SetDataChecked(new object());
                        };
                    }
                }
            }
        }

        /// <summary>
        /// When no double click is in progress, passes the last pressed model to
        /// SetDataCheckedCommand on whichever view model is the DataContext.
        /// </summary>
        private void SelectFileDirectory()
        {
            if (!hasDoubleClick)
            {
                if (this.DataContext is AttachmentsModelVM vm)
                {
                    vm.SetDataCheckedCommand.Execute(currentModel);
                }
                else if (this.DataContext is AppDataVM appVM)
                {
                    appVM.SetDataCheckedCommand.Execute(currentModel);
                }
            }
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapImage GetThumbImage(string filePath)
        {
            // File.Exists is false for a null or empty path, so those also get the fallback image.
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    // FileShare.Read lets other readers keep the file open while the thumbnail is
                    // decoded.
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            BitmapImage bmpImage = new BitmapImage();
                            bmpImage.BeginInit();
                            // Skips embedded color profiles during decoding.
                            bmpImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad reads the whole image during EndInit, so the bitmap stays
                            // valid after the using block closes the stream.
                            bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                            bmpImage.StreamSource = stream;
                            bmpImage.EndInit();
                            // A frozen bitmap is immutable and can be used from threads other than
                            // the one that created it.
                            bmpImage.Freeze();
                            return bmpImage;
                        }
                        catch (Exception)
                        {
                            // Decoding failed; the fallback is null if the resource is missing or
                            // is not a BitmapImage.
                            return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                        }
                    }
                }
                catch (Exception)
                {
                    // Opening the file failed, for example on a denied or locked file, so the same
                    // fallback is returned.
                    return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                }
            }
            else
            {
                return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
            }
        }

        private void PhotoItem_Loaded(object sender, RoutedEventArgs e)
        {
            PhotoItem item = sender as PhotoItem;
            AttachPhotoModel model = item.DataContext as AttachPhotoModel;
            if (null != model)
            {
                // Loads from disk only when no image is set, so an item loaded again keeps its
                // existing image.
                if (null == item.imgPre.Source)
                {
                    item.imgPre.Source = GetThumbImage(model.ImgSource);
                }
            }
        }
    }
}
