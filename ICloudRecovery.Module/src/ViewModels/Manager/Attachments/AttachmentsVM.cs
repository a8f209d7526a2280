/*
 * Holds the per-app attachment lists that the data manager shows, and turns UI commands on them
 * into view changes and selection state. Picking an attachment category clears its search text and
 * swaps the filter and content views in DataManageVM by attachment type. Outside iTunes mode it
 * then starts a background pass that writes 122-pixel JPEG thumbnails for photos and videos.
 * Checking a category pushes that check onto every item in its ItemsFilter, then recomputes the
 * all/part/none state of the parent app entry in DataManageVM. The shared instance seeds
 * AppDataItems with five media-file groups when it is first created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Attachments;
using TS.UI.Presentations;
using System.Threading.Tasks;
using System.Windows;

namespace ICloudRecovery.Module.ViewModels.Manager.Attachments
{
    public class AttachmentsVM : ViewModelBase
    {
        private static AttachmentsVM _instance;
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Double-checked lazy singleton. The second null test inside the lock stops two threads
        /// that both saw null from each building an instance, and InitAttachmentsTypes runs only
        /// for the instance actually created.
        /// </summary>
        public static AttachmentsVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new AttachmentsVM();
                            _instance.InitAttachmentsTypes();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Tells SelectOrUnSelect which app's list and parent entry to recompute; SelectOrUnSelect
        /// reads it through Instance.
        /// </summary>
        public SelectedAttachType SelectedAttType { get; set; }
        /// <summary>
        /// One list per source app or built-in data type. SelectOrUnSelect passes the list matching
        /// SelectedAttType to GetChecked; the Instagram and Kik lists have no case there.
        /// </summary>
        public List<AttachmentsModelVM> WhatsAppAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> KakaoTalkAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> InstagramAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> MessageAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> NotesAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> CalculatorAttachementItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> CallRecordingAttachementItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> ReminderAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> CalendarAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> ViberAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> LineAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> KikAttachItems { get; set; } = new List<AttachmentsModelVM>();
        public List<AttachmentsModelVM> WeChatAttachItems { get; set; } = new List<AttachmentsModelVM>();
        /// <summary>
        /// Filled by InitTypes with one entry per FileMediaType group.
        /// </summary>
        public List<AppMediaFilesVM> AppDataItems { get; set; } = new List<AppMediaFilesVM>();

        private RelayCommand _switchToDataDisplayCommand;
        public RelayCommand SwitchToDataDisplayCommand
        {
            get
            {
                if (_switchToDataDisplayCommand == null)
                {
                    // The command is enabled only for a non-null parameter, which
                    // SwitchToDataDisplay then treats as an AttachmentsModelVM.
                    _switchToDataDisplayCommand = new RelayCommand(SwitchToDataDisplay, o => o != null);
                }
                return _switchToDataDisplayCommand;
            }
        }
        /// <summary>
        /// Shows the chosen attachment category. It resets the category's search text and installs
        /// a search view bound to it unless a scan is running, then picks the content view from
        /// AttType.
        /// </summary>
        private void SwitchToDataDisplay(object para)
        {
            AttachmentsModelVM att = para as AttachmentsModelVM;
            att.SearchKey = string.Empty;
            if (!Equals(ScanResultType.Scanning, DataManageVM.Instance.ScanResult))
            {
                DataManageVM.Instance.DataFileterView = new AttachmensSearchView { DataContext = att };
            }
            // Cleared first so that an AttType outside the five handled cases leaves no stale
            // view. The thumbnail task below also reads this property and stops once it no longer
            // holds the matching view type.
            DataManageVM.Instance.SelectedDataTypeView = null;
            switch (att.AttType)
            {
                case AttachmentsType.Photos:
                    DataManageVM.Instance.SelectedDataTypeView = new PhotoAttView { DataContext = att };
                    break;

                case AttachmentsType.Videos:
                    DataManageVM.Instance.SelectedDataTypeView = new VideoAttView { DataContext = att };
                    break;

                case AttachmentsType.Audios:
                    DataManageVM.Instance.SelectedDataTypeView = new AudioAttView { DataContext = att };
                    break;

                case AttachmentsType.Documents:
                    DataManageVM.Instance.SelectedDataTypeView = new DocAttView { DataContext = att };
                    break;

                case AttachmentsType.Others:
                    DataManageVM.Instance.SelectedDataTypeView = new OtherAttView { DataContext = att };
                    break;
            }

            //优化内存，当att为照片和视频时预先处理预览图
            if (MainViewModel.Instance.DataRecoveryMode != DataRecoveryMode.FromiTunes)
            {             
                // Only photo and video categories get thumbnails here; audio, documents and others
                // get no preview image.
                if (att.AttType == AttachmentsType.Photos || att.AttType == AttachmentsType.Videos)
                {
                    // Runs off the UI thread so that building thumbnails for many items does not
                    // hold up the view switch. PreferFairness asks the scheduler to run
                    // earlier-queued tasks first.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Walks the items in order, re-checking the current view on each one.
                            // A switch to a different kind of attachment view ends the loop at the
                            // next item. A switch to another photo or video category keeps the
                            // same view type, so this loop continues.
                            foreach (var item in att.ItemsFilter)
                            {
                                // Base folder for thumbnail output, looked up again for each item.
                                string documentsFolderPath = ICR_DiskSpaceHelper.GetUltdataSavePath();                          //文档文件夹路径，所有导出文件都存放在此路径下

                                if (att.AttType == AttachmentsType.Photos)
                                {
                                    if (DataManageVM.Instance.SelectedDataTypeView is PhotoAttView)
                                    {
                                        AttachPhotoModel photoitem = item as AttachPhotoModel;
                                        string path = photoitem.Data.backup_path;
                                        // Work is done only when the backed-up file exists and the
                                        // item has no thumbnail on disk yet, so later visits reuse
                                        // thumbnails already written.
                                        if (File.Exists(path) && (string.IsNullOrWhiteSpace(photoitem.ImgSource) || !File.Exists(photoitem.ImgSource)))
                                        {
                                            var saveFolder = Path.Combine(documentsFolderPath, "Peldabex", "AttPhotoPath");                          //创建存储p文件夹
                                            if (!Directory.Exists(saveFolder))
                                            {
                                                Directory.CreateDirectory(saveFolder);
                                            }
                                            string filename = Path.GetFileNameWithoutExtension(path);
                                            // The thumbnail is named after the backup file plus
                                            // .jpg; for example, a backup file abc123 gives
                                            // Peldabex/AttPhotoPath/abc123.jpg.
                                            var saveFilePath = Path.Combine(saveFolder, filename + ".jpg");
                                            //因为是heic格式需要转换
                                            var index = photoitem.Data.relative_path.LastIndexOf(".");
                                            // The extension is taken from relative_path, not
                                            // backup_path. For example, IMG_0001.HEIC gives .heic,
                                            // while a path with no dot gives an empty string and
                                            // is handled as a non-HEIC image.
                                            string pictureExtension = index == -1 ? String.Empty : photoitem.Data.relative_path.Substring(index).ToLower();
                                            if (pictureExtension.Equals(".heic", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                //heic格式转换
                                                var saveHeicFolder = Path.Combine(documentsFolderPath, "temp");                          //创建存储heic文件文件夹
                                                if (!Directory.Exists(saveHeicFolder))
                                                {
                                                    Directory.CreateDirectory(saveHeicFolder);
                                                }
                                                string heicDst = Path.Combine(saveHeicFolder, Path.GetFileNameWithoutExtension(path) + ".jpg");
                                                // Converts into the temp folder. If no output file
                                                // appears, the original backup file goes on to
                                                // thumbnail scaling unchanged.
                                                Singleton<DeviceManager>.GetInstance().ConverterHeicPhoto(path, heicDst, 20);
                                                if (File.Exists(heicDst))
                                                {
                                                    path = heicDst;
                                                }
                                            }
                                            // Scales the source to a 122-pixel thumbnail, and only
                                            // after that records its path on the item.
                                            ImageHelper.SaveThubmFile(path, saveFilePath, 122, false);
                                            photoitem.ImgSource = saveFilePath;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (att.AttType == AttachmentsType.Videos)
                                {
                                    if (DataManageVM.Instance.SelectedDataTypeView is VideoAttView)
                                    {
                                        AttachVideoModel videoitem = item as AttachVideoModel;
                                        string path = videoitem.Data.backup_path;
                                        // Same rule as for photos: missing backups and items whose
                                        // thumbnail already exists are skipped.
                                        if (File.Exists(path))
                                        {
                                            if (string.IsNullOrWhiteSpace(videoitem.ImgSource) || !File.Exists(videoitem.ImgSource))
                                            {
                                                var saveFolder = Path.Combine(documentsFolderPath, "Peldabex", "CutPhotos");                          //创建存储视频预览图路径
                                                if (!Directory.Exists(saveFolder))
                                                {
                                                    Directory.CreateDirectory(saveFolder);
                                                }
                                                string filename = Path.GetFileNameWithoutExtension(path);
                                                var saveFilePath = Path.Combine(saveFolder, filename + ".jpg");
                                                // The raw frame goes to a side file named after the
                                                // thumbnail plus _ori, so it can be rescaled into
                                                // the final .jpg path and then removed.
                                                var saveFilePath_ori = saveFilePath + "_ori";
                                                // Grabs a 122 by 122 frame as image bytes. A null
                                                // result leaves ImgSource unset, so the item is
                                                // tried again the next time the category is opened.
                                                byte[] cutbytes = FFmpegHelper.GetVideoImageEx(path, 122, 122);
                                                if (cutbytes != null)
                                                {
                                                    using (FileStream fs = new FileStream(saveFilePath_ori, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                                                    {
                                                        fs.Write(cutbytes, 0, cutbytes.Length);
                                                        fs.Flush();
                                                    }
                                                    if (File.Exists(saveFilePath_ori))
                                                    {
                                                        // Same 122-pixel scaling as for photos. The raw
                                                        // frame is deleted after scaling and before
                                                        // ImgSource points at the finished file.
                                                        ImageHelper.SaveThubmFile(saveFilePath_ori, saveFilePath, 122, false);
                                                        File.Delete(saveFilePath_ori);
                                                        videoitem.ImgSource = saveFilePath;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                        
                    },TaskCreationOptions.PreferFairness);
                }
            }
        }

        private RelayCommand _selectOrUnSelectCommand;
        public RelayCommand SelectOrUnSelectCommand
        {
            get
            {
                if (_selectOrUnSelectCommand == null)
                {
                    // Has no CanExecute predicate, unlike SwitchToDataDisplayCommand.
                    _selectOrUnSelectCommand = new RelayCommand(SelectOrUnSelect);
                }
                return _selectOrUnSelectCommand;
            }
        }
        /// <summary>
        /// Applies a category's check box to its items, then updates the owning app's aggregated
        /// check state.
        /// </summary>
        private void SelectOrUnSelect(object para)
        {
            AttachmentsModelVM item = para as AttachmentsModelVM;
            // True selects every item in ItemsFilter; false and null both deselect.
            if (item.IsChecked == true)
            {
                foreach (CYSAREX.Preview.Interfaces.IPreview single in item.ItemsFilter)
                {
                    single.IsSelected = true;
                }
            }
            else
            {
                foreach (CYSAREX.Preview.Interfaces.IPreview single in item.ItemsFilter)
                {
                    single.IsSelected = false;
                }
            }

            // Third-party apps live in ThreePartDataTypeItems and built-in data in DataTypeItems.
            // The entry whose SwitchType matches gets its SelectedType from GetChecked, and values
            // with no case leave both lists untouched.
            switch (AttachmentsVM.Instance.SelectedAttType)
            {
                case SelectedAttachType.Whatsapp:
                    DataManageVM.Instance.ThreePartDataTypeItems.Where(x => x.SwitchType == DataManageType.WhatsAppAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.WhatsAppAttachItems);
                    break;
                case SelectedAttachType.KakaoTalk:
                    DataManageVM.Instance.ThreePartDataTypeItems.Where(x => x.SwitchType == DataManageType.KakaoTalkAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.KakaoTalkAttachItems);
                    break;
                case SelectedAttachType.Line:
                    DataManageVM.Instance.ThreePartDataTypeItems.Where(x => x.SwitchType == DataManageType.LineAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.LineAttachItems);
                    break;
                case SelectedAttachType.Wechat:
                    DataManageVM.Instance.ThreePartDataTypeItems.Where(x => x.SwitchType == DataManageType.WeChatAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.WeChatAttachItems);
                    break;
                case SelectedAttachType.Viber:
                    DataManageVM.Instance.ThreePartDataTypeItems.Where(x => x.SwitchType == DataManageType.ViberAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.ViberAttachItems);
                    break;
                case SelectedAttachType.Message:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.MessagesAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.MessageAttachItems);
                    break;
                case SelectedAttachType.Note:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.NotesAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.NotesAttachItems);
                    break;
                case SelectedAttachType.Calculator:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.CalculatorAttachement)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.CalculatorAttachementItems);
                    break;
                case SelectedAttachType.CallRecording:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.CallRecordingAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.CallRecordingAttachementItems);
                    break;
                case SelectedAttachType.Reminder:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.RemindersAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.ReminderAttachItems);
                    break;
                case SelectedAttachType.Calendar:
                    DataManageVM.Instance.DataTypeItems.Where(x => x.SwitchType == DataManageType.CalendarsAttachment)
                        .FirstOrDefault().SelectedType = GetChecked(AttachmentsVM.Instance.CalendarAttachItems);
                    break;
            }
            Common.SelectAllSelecteCtlType();
        }
        /// <summary>
        /// Folds the categories' IsChecked into one state: all true gives AllSelect, all false
        /// gives UnSelect, and anything else gives PartSelect. For example, 2 checked and 3
        /// unchecked give PartSelect. A null IsChecked counts as neither, so 2 true and 1 null also
        /// give PartSelect. An empty list gives AllSelect, because 0 checked equals 0 total and
        /// that test runs first.
        /// </summary>
        private DataSelectedType GetChecked(List<AttachmentsModelVM> items)
        {
            var totalcount = items.Count;
            var checkedcount = items.Count(x => x.IsChecked == true);
            var uncheckedcount = items.Count(x => x.IsChecked == false);
            if (checkedcount == totalcount)
            {
                return DataSelectedType.AllSelect;
            }
            else if (uncheckedcount == totalcount)
            {
                return DataSelectedType.UnSelect;
            }
            return DataSelectedType.PartSelect;
        }

        private void InitAttachmentsTypes()
        {
            InitTypes(AppDataItems);
        }
        /// <summary>
        /// Resets the list to five groups in a fixed order: iCloud, AppAudio, AppPhoto,
        /// AppDocument, AppVideo. AppDataItems is non-null from its initializer, so the call from
        /// InitAttachmentsTypes takes the Clear branch.
        /// </summary>
        private void InitTypes(List<AppMediaFilesVM> list)
        {
            if (list == null)
            {
                list = new List<AppMediaFilesVM>();
            }
            else
            {
                list.Clear();
            }

            list.Add(new AppMediaFilesVM { AppmediaType = FileMediaType.iCloud });
            list.Add(new AppMediaFilesVM { AppmediaType = FileMediaType.AppAudio });
            list.Add(new AppMediaFilesVM { AppmediaType = FileMediaType.AppPhoto });
            list.Add(new AppMediaFilesVM { AppmediaType = FileMediaType.AppDocument });
            list.Add(new AppMediaFilesVM { AppmediaType = FileMediaType.AppVideo });
        }
    }

}
