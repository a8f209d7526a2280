/*
 * Turns one StructReminderData record into display-ready text for a reminders list and collects
 * thumbnails for its picture attachments. The constructor sets Data, SortStr and IsDeleted at
 * once. The text fields are filled later by a callback queued on the WPF dispatcher, so they are
 * still unset when the constructor returns. That callback starts a background task, which writes
 * one thumbnail per existing picture attachment into a temp folder and sends each result back to
 * the dispatcher, where it is added to ImageSources and ImagesPath. AttachSourceModel pairs an
 * attachment path with its thumbnail path.
 */
using AppService.VVM;
using AppService.Component;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using UltDataLibs.DataAnalysis;
using ICloudRecovery.Module.Helper;
using System.IO;
using System.Threading.Tasks;

namespace ICloudRecovery.Module.ViewModels.Manager.Reminders
{
    public class RemindersModel : ViewModelBase
    {
        public RemindersModel(StructReminderData data)
        {
            Data = data;
            // BeginInvoke only queues this work, so the SortStr and IsDeleted assignments at the
            // end of the constructor run before any of it.
            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                Title = data.utf_Title;
                if (string.IsNullOrEmpty(Title))
                {
                    Title = Components.LanSer.GetString("ICR_ListView_CallHistory_Unknown");
                }

                // The "SiriFoundInApps" list name is shown as the localized reminders label; any
                // other list name is shown unchanged.
                List = data.utf_List == "SiriFoundInApps" ? Components.LanSer.GetString("ICR_ListView_Parameter_Reminders") : data.utf_List;
                // Both the two-character sequence backslash-n and a real newline become a space,
                // so "Home\nOffice" is shown as "Home Office".
                Location = data.utf_Address.Replace("\\n", " ").Replace("\n", " ");
                Status = data.status == 1 ? Components.LanSer.GetString("ICR_ListView_Reminder_Complete") : Components.LanSer.GetString("ICR_ListView_Reminder_Incomplete");

                try
                {
                    // Parsing uses the invariant culture. Any failure, including a null
                    // start_date, is caught and gives 0001-01-01 00:00.
                    ReminderTime = DateTime.Parse(data.start_date, DateTimeFormatInfo.InvariantInfo);
                }
                catch (Exception ex)
                {
                    ReminderTime = new DateTime(1, 1, 1, 0, 0, 0);
                }
                Flag = data.flagged == 1 ? Components.LanSer.GetString("ICR_btn_yes") : "";
                // Only the values 0, 9, 5 and 1 map to None, Low, Medium and High; any other value
                // leaves Priority null.
                if (data.priority == 0)
                {
                    Priority = Components.LanSer.GetString("ICR_ListView_Reminder_None");
                }
                else if (data.priority == 9)
                {
                    Priority = Components.LanSer.GetString("ICR_ListView_Reminder_Low");
                }
                else if (data.priority == 5)
                {
                    Priority = Components.LanSer.GetString("ICR_ListView_Reminder_Medium");
                }
                else if (data.priority == 1)
                {
                    Priority = Components.LanSer.GetString("ICR_ListView_Reminder_High");
                }
                URL = data.url;
                Note = data.description;
                // Subtasks go one per line and labels are joined by two spaces; a null or empty
                // list gives "".
                SubTasks = data.subTaks != null && data.subTaks.Any() ? string.Join("\n", data.subTaks.ToArray()) : "";
                Labels = data.labels != null && data.labels.Any() ? string.Join("  ", data.labels.ToArray()) : "";

                if (ImageSources == null)
                {
                    ImageSources = new ObservableCollection<AttachSourceModel>();
                }
                else
                {
                    ImageSources.Clear();
                }

                // Thumbnail generation runs off the UI thread so file work does not block the
                // dispatcher callback.
                Task.Factory.StartNew(new Action(() =>
                {
                        // 创建临时显示图片的文件夹
                        string tempDir = System.IO.Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Peldabex", "Reminder");
                        // All reminders share this one folder, which is created on first use.
                        if (!Directory.Exists(tempDir))
                        {
                            Directory.CreateDirectory(tempDir);
                        }

                        // Only attachments with media_type 0 whose backup file exists on disk are
                        // processed.
                        foreach (var item in data.attachments)
                        {
                            // 不处理非图片
                            if (item.media_type != 0 || !File.Exists(item.backup_path))
                                continue;

                            AttachSourceModel attach = new AttachSourceModel();
                            // The thumbnail name is the source file name with its extension
                            // replaced by ".jpg", so two attachments with the same base name write
                            // to the same file. If thumbnail creation fails, the error is
                            // swallowed and the attachment is still added with ThumbPath null.
                            try
                            {
                                string name = System.IO.Path.GetFileNameWithoutExtension(item.backup_path);
                                string thubmFileName = System.IO.Path.Combine(tempDir, name + ".jpg");
                                ImageHelper.SaveThubmFile(item.backup_path, thubmFileName, 122, false);
                                attach.ThumbPath = thubmFileName;
                            }
                            catch (Exception)
                            {
                            }
                            // Invoke blocks until the UI thread has added the item, so
                            // ImageSources and ImagesPath are only changed on the dispatcher
                            // thread and each item is added in attachment order.
                            App.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                attach.FilePath = item.backup_path;
                                this.ImageSources.Add(attach);
                                ImagesPath.Add(item.backup_path);
                            }));
                        }
                }), TaskCreationOptions.PreferFairness);
            }));
            // Deleted reminders get "a" and others "b", so an ascending sort on SortStr lists
            // deleted ones first.
            SortStr = data.tag == "deleted" ? "a" : "b";
            IsDeleted = data.tag == "deleted" ? true : false;
        }
        private bool _isSelected = false;
        public StructReminderData Data { get; set; }
        public bool IsDeleted { get; set; }//是否已经删除
        // 是否选中
        public bool IsSelected
        {
            // Only IsSelected, and ThumbPath in AttachSourceModel, raise change notifications; the
            // other properties here are plain auto-properties.
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }
        public string SortStr { get; set; }

        public string Title { get; set; }
        public string List { get; set; }
        public string Status { get; set; }
        public DateTime ReminderTime { get; set; }
        public string Flag { get; set; }
        public string Priority { get; set; }
        public string Location { get; set; }
        public string URL { get; set; }
        public string Note { get; set; }
        public ObservableCollection<AttachSourceModel> ImageSources { get; set; }//资源
        public string SubTasks { get; set; }
        public string Labels { get; set; }

        /// <summary>
        /// Initialized before the constructor body runs, so the list exists when the attachment
        /// task appends to it.
        /// </summary>
        public List<string> ImagesPath { get; set; } = new List<string>();
    }

    public class AttachSourceModel : ViewModelBase
    {
        public string FilePath { get; set; }

        /// <summary>
        /// FilePath raises no notification, so it must be set before the model is added to a bound
        /// collection, as the constructor above does.
        /// </summary>
        private string _thumbPath;
        public string ThumbPath
        {
            get { return _thumbPath; }
            set
            {
                _thumbPath = value;
                this.RaisePropertyChanged("ThumbPath");
            }
        }
    }
}
