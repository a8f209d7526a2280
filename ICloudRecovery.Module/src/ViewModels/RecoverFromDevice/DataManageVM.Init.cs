/*
 * Handles four jobs for the data-manage view model: stopping a running scan after the user
 * confirms, tracking scan progress as a percentage, building the two lists of recoverable data
 * types, and refreshing localized texts. Init subscribes to language changes and to a messenger
 * notification that recomputes the found-item count and size. That notification sums TypeDataCount
 * over the lists that InitDataType fills, so both lists must exist before it arrives. Progress
 * keeps an unrounded running value in PercentInternal and publishes a copy rounded to two decimals
 * in ScanPercent. The language handler reuses the cached size string and count from the last
 * notification, so no recomputation is needed.
 */
#region

using System;
using System.Linq;
using AppService.Component;
using AppService.Core;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using ICloudRecovery.Themes.Controls;
using TS.ControlLibV2.Extends;
using TS.Foundation.Data.Backup;
using TS.MvvmLight.Messaging;
using TS.UI.Controls;
using TS.UI.Presentations;

#endregion

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataManageVM : ViewModelBase
    {
        #region Function

        #region Propertys

        #region 命令

        /// <summary>
        ///     停止扫描命令
        /// </summary>
        public RelayCommand StopAnalyseDataCommand
        {
            // The command is created on first access and cached in _stopAnalyseDataCommand, so
            // every binding receives the same instance.
            get
            {
                return _stopAnalyseDataCommand ??
                       (_stopAnalyseDataCommand = new RelayCommand(StopAnalyseData));
            }
        }

        /// <summary>
        ///     停止扫描命令对应的函数
        /// </summary>
        /// <param name="para">动作的参数</param>
        private void StopAnalyseData(object para)
        {

            // Shows a modal Yes/No dialog owned by the main window. Only a Yes result stops the
            // scan; Cancel or closing the dialog leaves the scan running and the button state
            // unchanged.
            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ICR_StopScanTip2"),
                                         Components.LanSer.GetString("ICR_StopScanTip1"),
                                         Components.LanSer.GetString("ICR_Stop"),
                                         Components.LanSer.GetString("ICR_btn_cancel"),
                                         System.Windows.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow) == MessageBoxResult.Yes)
            {
                // The button flag, stopping flag and tip text are set before the stop request is
                // sent. Nothing in this method resets them, so whatever code finishes the stop
                // must restore them.
                StopAnalysisBtnEnable = false;
                IsStopping = true;
                ScanDownDataTip = Components.LanSer.GetString("ICR_Stopping_ScanningBackup_Tips");
                //判断是iCloud扫描还是备份扫描
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    // Only iCloud mode goes to iCloudDataSelectVM. Every other recovery mode,
                    // including device and iTunes, goes to DataSelectVM.StopOperate in the else
                    // branch.
                    iCloudDataSelectVM.Instance.Stop();
                }
                else
                {
                    DataSelectVM.Instance.StopOperate();
                }
            }
        }

        #endregion

        #endregion

        #region Methods


        /// <summary>
        ///     添加扫描进度
        /// </summary>
        /// <param name="add">进度变化</param>
        public void ProgressIncrease(double add)
        {
            // Zero or negative increments are ignored. The sum is built on PercentInternal, not
            // ScanPercent, so rounding errors don't accumulate across calls.
            if (add > 0)
            {
                var tmp = PercentInternal + add;
                // Clamps the result at 100. For example, PercentInternal 98.5 plus add 2.7 gives
                // 101.2, and both fields are stored as 100.
                if (tmp > 100)
                    tmp = 100;
                // Math.Round with two digits uses the default to-even midpoint rule. For example,
                // PercentInternal 33.3333 plus 0.0001 publishes 33.33, while the internal value
                // keeps 33.3334 for the next increment.
                ScanPercent = Math.Round(tmp, 2);
                PercentInternal = tmp;
            }
        }

        /// <summary>
        ///     设置进度
        /// </summary>
        /// <param name="progress">设置进度值</param>
        public void SetProgressValue(double progress)
        {
            // Sets an absolute value instead of adding, and rejects only negative input. Unlike
            // ProgressIncrease, there is no upper clamp, so 150 would be stored as is. Later
            // increments continue from whatever value is stored here.
            if (progress >= 0)
            {
                var tmp = progress;
                ScanPercent = Math.Round(tmp, 2);
                PercentInternal = tmp;
            }
        }

        /// <summary>
        ///     初始化DataTypeItems
        /// </summary>
        private void InitDataType()
        {
            // If either collection is null, both are recreated, replacing the other even if it
            // already existed. Otherwise both are cleared in place, so views bound to them keep
            // the same instances. Either way, repeated calls never duplicate entries.
            if (DataTypeItems == null || ThreePartDataTypeItems == null)
            {
                DataTypeItems = new BindableCollection<DataModel> ();
                ThreePartDataTypeItems = new BindableCollection<DataModel> ();
            }
            else
            {
                DataTypeItems.Clear();
                ThreePartDataTypeItems.Clear();
            }
            // Entries are added in display order. TypeName holds either plain text or an ICR_
            // resource key, and each entry later goes through TypeNameLangChanged on a language
            // change. DataCategoryType groups built-in entries into VideoPhoto, SmsCallHistory or
            // MemOther.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Photo",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Photos.png",
                DataType = BackupOptionType.Photo,
                SwitchType = DataManageType.Photos,
                DataCategoryType = DataCategory.VideoPhoto
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Photo Videos",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/PhotoVideo.png",
                DataType = BackupOptionType.PhotoVideo,
                SwitchType = DataManageType.PhotoVideo,
                DataCategoryType = DataCategory.VideoPhoto
            });
            // The video and music entries reuse the Photos.png image path of the first entry.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "ICR_TvVideo",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Photos.png",
                DataType = BackupOptionType.Video,
                SwitchType = DataManageType.Videos,
                DataCategoryType = DataCategory.VideoPhoto
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "ICR_MusicAudio",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Photos.png",
                DataType = BackupOptionType.Music,
                SwitchType = DataManageType.Music,
                DataCategoryType = DataCategory.VideoPhoto
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Messages",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Messages.png",
                DataType = BackupOptionType.Message,
                SwitchType = DataManageType.Messages,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            // This attachment entry sets no DataType, so it keeps DataModel's default. It is told
            // apart from the plain Messages entry only by SwitchType. The Notes, Reminders and
            // Calendar attachment entries follow the same pattern.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Messages & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Messages.png",
                SwitchType = DataManageType.MessagesAttachment,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Contacts",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Contacts.png",
                DataType = BackupOptionType.Contact,
                SwitchType = DataManageType.Contacts,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Voicemail",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Voicemail.png",
                DataType = BackupOptionType.Voicemail,
                SwitchType = DataManageType.Voicemails,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Voice Memos",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/VoiceMemos.png",
                DataType = BackupOptionType.VoiceMemos,
                SwitchType = DataManageType.VoiceMemos,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Call History",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Phone.png",
                DataType = BackupOptionType.CallHistory,
                SwitchType = DataManageType.CallHistory,
                DataCategoryType = DataCategory.SmsCallHistory
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Notes",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                DataType = BackupOptionType.Note,
                SwitchType = DataManageType.Notes,
                DataCategoryType = DataCategory.MemOther
            });
            // Like Messages & attachments, this entry has no DataType; only SwitchType
            // NotesAttachment identifies it.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Notes & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                SwitchType = DataManageType.NotesAttachment,
                DataCategoryType = DataCategory.MemOther
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Reminders",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Reminders.png",
                DataType = BackupOptionType.Reminders,
                SwitchType = DataManageType.Reminders,
                DataCategoryType = DataCategory.MemOther
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Reminders & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Reminders.png",
                SwitchType = DataManageType.RemindersAttachment,
                DataCategoryType = DataCategory.MemOther
            });
            // Calendar and its attachment entry share Calendar.png. Only the first of the two
            // carries BackupOptionType.Calendar.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Calendar",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                DataType = BackupOptionType.Calendar,
                SwitchType = DataManageType.Calendars,
                DataCategoryType = DataCategory.MemOther
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Calendar & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                SwitchType = DataManageType.CalendarsAttachment,
                DataCategoryType = DataCategory.MemOther
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Safari History",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Safari.png",
                DataType = BackupOptionType.SafariHistory,
                SwitchType = DataManageType.SafariHistory,
                DataCategoryType = DataCategory.MemOther
            });
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Safari BoomMarks",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Safari.png",
                DataType = BackupOptionType.SafariBookmark,
                SwitchType = DataManageType.Bookmarks,
                DataCategoryType = DataCategory.MemOther
            });
            // FaceTime is last in the list but belongs to SmsCallHistory, so grouping by category
            // does not follow list order.
            DataTypeItems.Add(new DataModel
            {
                TypeName = "Face Time",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/FaceTime.png",
                DataType = BackupOptionType.Facetime,
                SwitchType = DataManageType.FaceTime,
                DataCategoryType = DataCategory.SmsCallHistory
            });

            #region [三方应用类型]

            // Third-party entries set no DataCategoryType, so every one keeps DataModel's default
            // category.
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "WhatsApp",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/WhatsApp.png",
                DataType = BackupOptionType.WhatsAppMessage,
                SwitchType = DataManageType.WhatsApp
            });
            // As with the built-in attachment entries, the WhatsApp attachment entry has no
            // DataType and is identified only by SwitchType.
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "WhatsApp & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/WhatsApp.png",
                SwitchType = DataManageType.WhatsAppAttachment
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "LINE",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                DataType = BackupOptionType.LineMessage,
                SwitchType = DataManageType.Line
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "LINE & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                SwitchType = DataManageType.LineAttachment
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "Messenger",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Messenger.png",
                DataType = BackupOptionType.MessengerMessage,
                SwitchType = DataManageType.Messenger
            });
            // Both Instagram entries use the LINE.png image path.
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "Instagram",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                DataType = BackupOptionType.InstagramMessage,
                SwitchType = DataManageType.Instagram
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "Instagram & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/LINE.png",
                SwitchType = DataManageType.InstagramAttachment
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "KakaoTalk",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kakaotalk.png",
                DataType = BackupOptionType.KakaoTalkMessage,
                SwitchType = DataManageType.KakaoTalk
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "KakaoTalk & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Kakaotalk.png",
                SwitchType = DataManageType.KakaoTalkAttachment
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "WeChat",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/WeChat.png",
                DataType = BackupOptionType.WeChatMessage,
                SwitchType = DataManageType.WeChat
            }); 
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "WeChat & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/WeChat.png",
                SwitchType = DataManageType.WeChatAttachment
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "Viber",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png",
                DataType = BackupOptionType.ViberMessage,
                SwitchType = DataManageType.Viber
            });
            // Unlike the other attachment entries, this one sets DataType to ViberMessage, the
            // same value as the plain Viber entry above. The two are told apart only by
            // SwitchType.
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "Viber & attachments",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Viber.png",
                DataType = BackupOptionType.ViberMessage,
                SwitchType = DataManageType.ViberAttachment
            });
            // The four app-media entries map to the OtherApp* backup types and share OtherApp.png.
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "App Photos",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/OtherApp.png",
                DataType = BackupOptionType.OtherAppPhoto,
                SwitchType = DataManageType.AppPhotos
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "App Videos",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/OtherApp.png",
                DataType = BackupOptionType.OtherAppVideo,
                SwitchType = DataManageType.AppVideos
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "App Audio",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/OtherApp.png",
                DataType = BackupOptionType.OtherAppAudio,
                SwitchType = DataManageType.AppAudios
            });
            ThreePartDataTypeItems.Add(new DataModel
            {
                TypeName = "App Documents",
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/OtherApp.png",
                DataType = BackupOptionType.OtherAppDocument,
                SwitchType = DataManageType.AppDocuments
            });

            #endregion
        }

        /// <summary>
        ///     初始化
        /// </summary>
        private void Init()
        {
            // The handler is removed before it is added, so calling Init more than once leaves a
            // single subscription. For a standard event, removing a handler that is not attached
            // does nothing.
            Components.LanSer.LanguageChangedEvent -= LanguageChangedEventHandler;
            Components.LanSer.LanguageChangedEvent += LanguageChangedEventHandler;
            // Registers for DataManageFindFileCount messages that carry a bool. The handler
            // ignores that value and treats the message purely as a signal to recompute totals.
            Messenger
                .Default
                .Register(this, MessengerToken.DataManageFindFileCount, (bool p) =>
                {
                    // Sums TypeDataCount across both lists, so InitDataType must have created them
                    // first. For example, built-in counts of 10, 5 and 0 plus an app count of 2
                    // give FindFileCount 17.
                    FindFileCount = DataTypeItems.Sum(x => x.TypeDataCount) +
                                    ThreePartDataTypeItems.Sum(x => x.TypeDataCount);
                    FindFileCountText = string.Format(Components.LanSer.GetString("ICR_FindItemsCount"),
                        FindFileCount);
                    // _findFileSizeTmp is turned into a display string, and that string is cached
                    // in _fileSize. The language handler reformats the size text from this cache
                    // without recomputing it.
                    _fileSize = FileSizeHelper.GetFileSize(_findFileSizeTmp);
                    // Strips unit suffixes to leave just the number, for example "1.5MB" becomes
                    // "1.5". The order matters: removing "B" first would turn "1.5MB" into "1.5M",
                    // and the later "MB" replace would no longer match.
                    FindFileSize = _fileSize.Replace("GB","").Replace("MB", "").Replace("KB", "").Replace("B", "");
                    // The full string, with its unit, goes into the localized size text, while
                    // FindFileSize above holds only the number.
                    FindFileSizeText = string.Format(Components.LanSer.GetString("ICR_FindSize"), _fileSize);
                }, true);
        }

        /// <summary>
        ///     语言改变时的操作
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        public void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            // Only the block passed to Execute.OnUIThread is marshalled to the UI thread. The
            // three statements after it run on whatever thread raised the language event.
            Execute.OnUIThread(() =>
            {
                // The tip texts are chosen by recovery mode. Any mode other than these three
                // leaves DataRevTipText and ScanDownDataTip unchanged.
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                {
                    // Writes through the static Instance rather than this object, so it only
                    // updates the current object when this is that instance.
                    Instance.DataRevTipText =
                        Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsOne");
                    ScanDownDataTip = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_Scaning");

                }
                else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiTunes)
                {
                    Instance.DataRevTipText =
                        Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsTwo");
                    ScanDownDataTip = Components.LanSer.GetString("ICR_RecoverDevice_Analysis_Scaning");

                }
                else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromiCloud)
                {
                    Instance.DataRevTipText =
                        Components.LanSer.GetString("ICR_ListView_Text_DontFindData_TipsThree");
                    // In iCloud mode the scan tip depends on whether iCloudListVM reports a
                    // local-file scan or a download in progress.
                    ScanDownDataTip = iCloudListVM.Instance.IsScanLocalFile
                        ? Components.LanSer.GetString("ICR_iCloud_IsScanningWaiting")
                        : Components.LanSer.GetString("ICR_iCloud_IsDownloadingWaiting");
                }

                // Null checks let this handler run safely before InitDataType has created either
                // collection. Each existing item is passed to TypeNameLangChanged so its displayed
                // name follows the new language.
                if (!ReferenceEquals(DataTypeItems, null))
                {
                    foreach (var item in DataTypeItems)
                    {
                        TypeNameLangChanged(item);
                    }
                }

               
                if (!ReferenceEquals(ThreePartDataTypeItems, null))
                {
                    foreach (var item in ThreePartDataTypeItems)
                    {
                        TypeNameLangChanged(item);
                    }
                }
            });
            // Re-formats both summary texts from the cached _fileSize and FindFileCount of the
            // last messenger update. If no update has happened yet, a null _fileSize formats as an
            // empty string.
            FindFileSizeText = string.Format(Components.LanSer.GetString("ICR_FindSize"), _fileSize);
            FindFileCountText = string.Format(Components.LanSer.GetString("ICR_FindItemsCount"), FindFileCount);
            // The scan title is refreshed last, after every text above has been updated for the
            // new language.
            RefreshSacnTitle();
        }

        #endregion

        #endregion
    }
}
