/*
 * Code-behind for the reminders view. It binds the view to the shared RemindersVM instance, and on
 * a double-click of a photo item it builds a preview list from every image source of the reminder
 * bound to the ct element. It then opens the preview window positioned at the clicked attachment.
 */
using AppService.Component;
using DeviceProcessor.Extends;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Base;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace ICloudRecovery.Module.Views.Manager.Reminders
{
    /// <summary>
    /// RemindersView.xaml 的交互逻辑
    /// </summary>
    public partial class RemindersView : UserControl
    {
        private ILanguageService LanService;
        public RemindersView()
        {
            InitializeComponent();
            this.DataContext = RemindersVM.Instance;
        }

        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks are ignored; only a ClickCount of 2 or more opens the preview.
            if (e.ClickCount < 2)
            {
                return;
            }

            var border = sender as PhotoItem;
            var attachmodel = border.DataContext as AttachSourceModel;
            // The reminder comes from ct's DataContext rather than from the clicked item, so the
            // preview can page through all of that reminder's images.
            var remindersmodel = this.ct.DataContext as ICloudRecovery.Module.ViewModels.Manager.Reminders.RemindersModel;

            // The window starts at the entry whose Path equals the clicked attachment's FilePath,
            // or at null if none matches.
            var li = new List<CYSAREX.Preview.Interfaces.IPreview>();
            foreach (var item in remindersmodel.ImageSources)
            {
                // The displayed name is taken from the thumbnail's file name when ThumbPath is
                // set, and from FilePath otherwise.
                var my = new PreviewBase()
                {
                    Path = item.FilePath,
                    FileName = string.IsNullOrEmpty(item.ThumbPath) ? System.IO.Path.GetFileName(item.FilePath) : System.IO.Path.GetFileName(item.ThumbPath),
                    PreviewImage = item.ThumbPath
                };

                // Errors while reading the file size are swallowed, and a missing file leaves
                // FileSize at its default.
                try
                {
                    if (System.IO.File.Exists(item.FilePath))
                        my.FileSize = new System.IO.FileInfo(item.FilePath).Length;
                }
                catch
                {

                }

                my.Type = FileUtil.GteFileType(item.FilePath).ToEnum<FileType>();
                li.Add(my);
            }

            //显示预览
            ICloudRecovery.Module.Views.Manager.Photo.PreviewWindow.Show(li, li.FirstOrDefault(x => x.Path == attachmodel.FilePath), false);
        }
    }
}
