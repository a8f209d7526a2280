/*
 * Code-behind for a video attachments grid, built like the photo view. It keeps the list caption
 * localized, separates single from double clicks on a thumbnail with a counter and a 200 ms
 * DispatcherTimer, and loads each item's thumbnail image from disk the first time the item loads.
 * A single click, confirmed when the timer fires, toggles the item's check state through
 * SetDataCheckedCommand. A double click opens a preview through ScanImageCommand for
 * AttachmentsModelVM or through PreviewWindow for AppDataVM. The fields i, hasDoubleClick and
 * currentModel carry state between the mouse handler, the timer callbacks and SelectFileDirectory.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.Photo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// VideoAttView.xaml 的交互逻辑
    /// </summary>
    public partial class VideoAttView : UserControl
    {
        private ILanguageService _languageSer;
        public VideoAttView()
        {
            InitializeComponent();
            this.Unloaded += AudioAttView_Unloaded;
            this.Loaded += VideoAttView_Loaded;
        }

        /// <summary>
        /// The caption is only set for an AttachmentsModelVM DataContext.
        /// </summary>
        private void VideoAttView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Videos");
            }

            // Kept for Unloaded to unsubscribe from; removing before adding leaves a single
            // subscription.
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
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Videos");
            }
        }
        /// <summary>
        /// Relies on Loaded having stored the service; also detaches Loaded, so a reload of this
        /// instance does not subscribe again.
        /// </summary>
        private void AudioAttView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AudioAttView_Unloaded;
            this.Loaded -= VideoAttView_Loaded;
            _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        /// <summary>
        /// Number of presses in the current 200 ms window; even means the second press of a pair.
        /// </summary>
        int i = 0;
        /// <summary>
        /// True between a handled double click and the moment the first press's timer fires.
        /// </summary>
        bool hasDoubleClick = false;
        /// <summary>
        /// Most recently pressed model, used by the double-click branch and by SelectFileDirectory.
        /// </summary>
        AttachVideoModel currentModel;
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Expects the sender to be a FileImage whose DataContext is the video model.
            FileImage image = sender as FileImage;
            AttachVideoModel model = image.DataContext as AttachVideoModel;
            currentModel = model;
            i++;
            // A new timer per press; each Tick lambda stops only the timer it captured.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            // Single click example: one press sets i to 1, and 200 ms later this fires with
            // hasDoubleClick false, so SelectFileDirectory runs the check command. Double click
            // example: the second press sets hasDoubleClick true and disables its own timer, so
            // when the first timer fires here, SelectFileDirectory does nothing and the flag is
            // then cleared.
            timer.Tick += (s, e1) =>
              {
                  timer.IsEnabled = false;
                  i = 0;
                  SelectFileDirectory();
                  // Cleared after SelectFileDirectory so that call still sees the double-click
                  // flag.
                  hasDoubleClick = false;
              };
            timer.IsEnabled = true;
            // A second press after the first timer has fired finds i reset to 0 and counts as a
            // new first press.
            if (i % 2 == 0)
            {
                // Only this press's timer stops; the first press's timer still fires and resets
                // the shared state.
                timer.IsEnabled = false;
                i = 0;
                hasDoubleClick = true;
                if (this.DataContext is AttachmentsModelVM vm)
                {
                    // The command reads the view model from "context1" and the clicked model from
                    // "context2".
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("context1", vm);
                    dic.Add("context2", model);
                    vm.ScanImageCommand.Execute(dic);
                }
                else if (this.DataContext is AppDataVM appVM)
                {
                    if (currentModel is AttachVideoModel item)
                    {
                        List<CYSAREX.Preview.Interfaces.IPreview> previews = new List<CYSAREX.Preview.Interfaces.IPreview>();
                        // Every item is cast to AttachVideoModel, so appVM.Items must hold only
                        // video models.
                        foreach (AttachVideoModel m in appVM.Items)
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
        /// Skips the check toggle when the press was part of a double click.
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
        private System.Windows.Media.Imaging.BitmapImage GetThumbImage(string filePath)
        {
            // A null or empty path fails File.Exists and gets the fallback image.
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            System.Windows.Media.Imaging.BitmapImage bmpImage = new System.Windows.Media.Imaging.BitmapImage();
                            bmpImage.BeginInit();
                            bmpImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad decodes everything during EndInit, so the image outlives the
                            // stream the using block closes.
                            bmpImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bmpImage.StreamSource = stream;
                            bmpImage.EndInit();
                            // Freezing makes the bitmap immutable and usable across threads.
                            bmpImage.Freeze();
                            return bmpImage;
                        }
                        catch (Exception)
                        {
                            // Decoding failed; returns the placeholder, which is null if the
                            // resource is absent or not a BitmapImage.
                            return Application.Current.TryFindResource("ICR_ImagePreview") as System.Windows.Media.Imaging.BitmapImage;
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when the file cannot be opened, for example when access is denied.
                    return Application.Current.TryFindResource("ICR_ImagePreview") as System.Windows.Media.Imaging.BitmapImage;
                }
            }
            else
            {
                return Application.Current.TryFindResource("ICR_ImagePreview") as System.Windows.Media.Imaging.BitmapImage;
            }
        }

        private void PhotoItem_Loaded(object sender, RoutedEventArgs e)
        {
            PhotoItem item = sender as PhotoItem;
            // ImgSource is the file path of the image that represents the video.
            AttachVideoModel model = item.DataContext as AttachVideoModel;
            if (null != model)
            {
                // Reads from disk only once per item; an item that already shows an image is left
                // alone.
                if (null == item.imgPre.Source)
                {
                    item.imgPre.Source = GetThumbImage(model.ImgSource);
                }
            }
        }
    }
}
