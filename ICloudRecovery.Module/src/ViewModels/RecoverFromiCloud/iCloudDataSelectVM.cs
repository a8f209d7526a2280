/*
 * Drives the iCloud recovery flow. The user ticks data kinds, a scan starts into a fresh
 * timestamped folder, and analysis events from the shared iCloud object are turned into the
 * Struct* records that DataSelectVM displays. Each event batch is both forwarded to DataSelectVM
 * and written to a numbered UICache_<type>_<n>.json file. The finish event then writes
 * UICache_ALL.json, which indexes those files so LoadLocalCache can later replay a folder without
 * rescanning. Selection state lives in DataTypes and AllSelectedType and is copied into
 * DataManageVM when a download starts. Reach the object through Instance so its data types and
 * event subscriptions are set up.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AppService.Component;
using AppService.Core;
using IoC = AppService.Core.IoC;
using AppService.VVM;
using DeviceProcessor.Bases;
using DeviceProcessor.EventArgs;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Converts;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views;
using ICloudRecovery.Themes.Controls;
using Newtonsoft.Json.Linq;
using TS.Common.Helper;
using TS.ControlLibV2.Extends;
using TS.Foundation.Data.Backup;
using TS.UI.Presentations;
using UltDataLibs;
using UltDataLibs.DataAnalysis;
using UltDataLibs.iCloudWrapper;
using DataModel = ICloudRecovery.Module.ViewModels.RecoverFromDevice.DataModel;

#endregion

namespace ICloudRecovery.Module.ViewModels.RecoverFromiCloud
{
    public class iCloudDataSelectVM : ViewModelBase
    {
        #region Initialize
        /// <summary>
        /// Guards the one-time creation inside Instance; it is static, so every thread that touches
        /// the singleton shares it.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Public delegate that ICloudDataSelectVM_SaveDownLoadDataAction is attached to in
        /// InitDataTypes; invoking it records the finished download in iCloudListVM's saved-records
        /// list.
        /// </summary>
        public System.Action SaveDownLoadDataAction;

        private ILanguageService _languageSer;

        /// <summary>
        /// Set to true by Wrapper_eventAllTypeFinish; nothing in this class sets it back to false.
        /// </summary>
        public bool IsFinish;

        private static iCloudDataSelectVM _instance;
        /// <summary>
        /// Double-checked lazy singleton: the outer null test skips the lock on later calls, and
        /// the inner one stops two threads that both saw null from each creating an instance. Only
        /// the instance created here gets its data types and iCloud event subscriptions. An object
        /// made with the public constructor directly has neither, and its DataTypes stays null.
        /// </summary>
        public static iCloudDataSelectVM Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new iCloudDataSelectVM();
                            _instance.InitDataTypes();
                            // InitDataActionRecieved reads SignIniCloudVM.Instance.iCloud, so that
                            // iCloud object has to exist before Instance is first read.
                            _instance.InitDataActionRecieved();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Does no setup of its own; initialization happens in the Instance getter.
        /// </summary>
        public iCloudDataSelectVM()
        {
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        private void InitDataTypes()
        {
            // Reuses the existing collection when there is one, so views bound to DataTypes keep
            // the same object. Otherwise it creates one through the setter, which raises the
            // change notification.
            if (DataTypes != null)
                DataTypes.Clear();
            else
                DataTypes = new BindableCollection<DataModel>();

            // The six entries are added in this order: iCloud Drive, Photos, Contacts, Notes,
            // Reminders, Calendar. That order is the display order and also the order
            // QueryDownload builds its scan list in. Only the iCloud Drive entry starts ticked;
            // the rest stay unticked until the user or SelectAllTypes selects them.
            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/SignIniCloud_2x.png",
                DataType = BackupOptionType.Protected,
                SwitchType = DataManageType.iCloud,
                DataCategoryType = DataCategory.iCloud,
                IsSelected = true,
                IsNewAppFlag = true,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.iCloudDrive
            });
            
            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer, "RecoverDevice_DataSelect_Photo"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/Photo.png",
                DataType = BackupOptionType.Photos,
                SwitchType = DataManageType.Photos,
                DataCategoryType = DataCategory.VideoPhoto,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Photos
            });
            
            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer,
                    "RecoverDevice_DataSelect_Contacts"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/Contact.png",
                DataType = BackupOptionType.Contacts,
                SwitchType = DataManageType.Contacts,
                DataCategoryType = DataCategory.MemOther,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Contacts
            });

            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer,
                    "RecoverDevice_DataSelect_Notes"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/Note.png",
                DataType = BackupOptionType.Notes,
                SwitchType = DataManageType.Notes,
                DataCategoryType = DataCategory.MemOther,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Notes
            });

            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer,
                    "ListView_Parameter_Reminders"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/Reminder.png",
                DataType = BackupOptionType.Reminders,
                SwitchType = DataManageType.Reminders,
                DataCategoryType = DataCategory.MemOther,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Reminders
            });

            DataTypes.Add(new DataModel
            {
                TypeName = ICloudLanguageKeyHelper.GetString(Components.LanSer,
                    "RecoverDevice_DataSelect_Calendar"),
                ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/Calendar.png",
                DataType = BackupOptionType.Calendar,
                SwitchType = DataManageType.Calendars,
                DataCategoryType = DataCategory.MemOther,
                iCloudType = DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Calendars
            });
            
            // Removing before adding keeps exactly one subscription of this handler even when
            // InitDataTypes runs more than once, because removing a handler that is not attached
            // has no effect.
            SaveDownLoadDataAction -= ICloudDataSelectVM_SaveDownLoadDataAction;
            SaveDownLoadDataAction += ICloudDataSelectVM_SaveDownLoadDataAction;

            // If the language service cannot be resolved, the entries keep the titles they were
            // built with and are not retitled when the language changes.
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
        }
        /// <summary>
        /// Resets only SelectedType on every entry; IsSelected, which decides what gets downloaded,
        /// is left unchanged. Returns at once when DataTypes is null or empty.
        /// </summary>
        internal void InitSelectType()
        {
            if (!(DataTypes?.Count > 0))
                return;
            DataTypes.ToList().ForEach(x =>
            {
                x.SelectedType = DataSelectedType.UnSelect;
            });
        }
        /// <summary>
        /// 语言切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            // Runs on the UI thread because TypeName is bound to the view. Each entry's title is
            // reloaded according to its SwitchType, and an entry whose SwitchType has no case
            // below keeps its old text.
            Execute.OnUIThread(() =>
            {
                //更新选中的数据类型集合
                if (DataTypes != null)
                    foreach (var type in DataTypes)
                    {
                        switch (type.SwitchType)
                        {
                            case DataManageType.Photos:
                                type.TypeName = Components.LanSer.GetString("RecoverDevice_DataSelect_Photo");
                                break;
                            case DataManageType.PhotoVideo:
                                type.TypeName = Components.LanSer.GetString("RecoverDevice_DataSelect_PhotoVideo");
                                break;
                            case DataManageType.Contacts:
                                type.TypeName = Components.LanSer.GetString("RecoverDevice_DataSelect_Contacts");
                                break;
                            case DataManageType.Notes:
                                type.TypeName = Components.LanSer.GetString("RecoverDevice_DataSelect_Notes");
                                break;
                            case DataManageType.Reminders:
                                type.TypeName = Components.LanSer.GetString("ListView_Parameter_Reminders");
                                break;
                            case DataManageType.Calendars:
                                type.TypeName = Components.LanSer.GetString("RecoverDevice_DataSelect_Calendar");
                                break;
                            case DataManageType.iCloud:
                                type.TypeName = Components.LanSer.GetString("iCloud");
                                break;
                        }
                    }
            });
        }

        private void InitDataActionRecieved()
        {
            // Each event is unsubscribed before it is subscribed, so a repeated call does not
            // deliver every batch twice. The handlers below do no thread switching themselves,
            // except where they explicitly marshal to the UI thread.
            SignIniCloudVM.Instance.iCloud.DiskMediaEvent -= new EventHandler<iCloudDiskMediaEventArgs>(ICloud_DiskMediaEvent);
            SignIniCloudVM.Instance.iCloud.MediaEvent -= new EventHandler<AnalysisMediaEventArgs>(ICloud_MediaEvent);
            SignIniCloudVM.Instance.iCloud.ChatEvent -= new EventHandler<ChatDataEventArgs>(ICloud_ChatEvent);
            SignIniCloudVM.Instance.iCloud.ContactEvent -= new EventHandler<ContactDataEventArgs>(ICloud_ContactEvent);
            SignIniCloudVM.Instance.iCloud.CalendarEvent -= new EventHandler<CalendarDataEventArgs>(ICloud_CalendarEvent);
            SignIniCloudVM.Instance.iCloud.ReminderEvent -= new EventHandler<ReminderDataEventArgs>(ICloud_ReminderEvent);
            SignIniCloudVM.Instance.iCloud.ProgressEvent -= new EventHandler<AnalysisProgressChangedEventArgs>(ICloud_ProgressEvent);
            SignIniCloudVM.Instance.iCloud.FinishEvent -= new EventHandler<AnalysisFinishEventArgsBase>(ICloud_FinishEvent);

            SignIniCloudVM.Instance.iCloud.DiskMediaEvent += new EventHandler<iCloudDiskMediaEventArgs>(ICloud_DiskMediaEvent);
            SignIniCloudVM.Instance.iCloud.MediaEvent += new EventHandler<AnalysisMediaEventArgs>(ICloud_MediaEvent);
            SignIniCloudVM.Instance.iCloud.ChatEvent += new EventHandler<ChatDataEventArgs>(ICloud_ChatEvent);
            SignIniCloudVM.Instance.iCloud.ContactEvent += new EventHandler<ContactDataEventArgs>(ICloud_ContactEvent);
            SignIniCloudVM.Instance.iCloud.CalendarEvent += new EventHandler<CalendarDataEventArgs>(ICloud_CalendarEvent);
            SignIniCloudVM.Instance.iCloud.ReminderEvent += new EventHandler<ReminderDataEventArgs>(ICloud_ReminderEvent);
            SignIniCloudVM.Instance.iCloud.ProgressEvent += new EventHandler<AnalysisProgressChangedEventArgs>(ICloud_ProgressEvent);
            SignIniCloudVM.Instance.iCloud.FinishEvent += new EventHandler<AnalysisFinishEventArgsBase>(ICloud_FinishEvent);
        }

        private void ICloud_FinishEvent(object sender, AnalysisFinishEventArgsBase e)
        {
            Logger.Info($"ICloud_FinishEvent: Code is {e.Code}, Message is {e.Message}, Take time is {e.Take.ToString()}");

            // Marks the six manager views complete, then writes UICache_ALL.json, which maps each
            // type key to the cache file names SaveToLocalCache recorded so far, e.g.
            // {"Reminder":["UICache_Reminder_1.json"]}. LoadLocalCache reads this same file back.
            // The completion flags are set before the data view is shown.
            ResetDataCompleteState(true);
            File.WriteAllText(Path.Combine(SignIniCloudVM.Instance.iCloud.InitInfo.AnalysisPath, "UICache_ALL.json"), _dicLocalCache.ToJson());

            // Forces a collection after the batches have been handed off and serialized, just
            // before the data view is built.
            GC.Collect();
            DataSelectVM.Instance.BeginShowDataView();
        }

        private void ICloud_ProgressEvent(object sender, AnalysisProgressChangedEventArgs e)
        {
            // The progress value is passed on unchanged to DataManageVM, which owns the progress
            // display.
            DataManageVM.Instance.SetProgressValue(e.ProgressValue);
        }

        private void ICloud_ReminderEvent(object sender, ReminderDataEventArgs e)
        {
            Logger.Info($"ICloud_ReminderEvent: AppType is {e.AppType.ToString()}, Count is {e.Data.Count}");
            // Each reminder is converted and pushed to DataSelectVM one at a time. The same
            // records are also collected so the whole batch is written as one cache file at the
            // end, even when the batch is empty.
            List<StructReminderData> list = new List<StructReminderData>();
            foreach (var rt in e.Data)
            {
                // A reminder whose conversion throws, for example one whose Details is null when
                // Priority is read, is logged and left out of both the view and the cache. The
                // loop then carries on with the next reminder.
                try
                {
                    // status becomes 0 for Finished and 1 for anything else, including a missing
                    // Details. tag is "deleted" for deleted reminders. start_date uses the 24-hour
                    // yyyy-MM-dd HH:mm:ss pattern, and every list is created empty so it is never
                    // null.
                    StructReminderData data = new StructReminderData()
                    {
                        url = rt?.Details?.Url ?? "",
                        description = rt?.Details?.Remark ?? "",
                        tag = rt.IsDeleted ? "deleted" : "",
                        utf_Title = rt.Title ?? "",
                        utf_List = rt?.Details?.List ?? "",
                        utf_Address = rt?.Details?.Address ?? "",
                        unique_identifier = rt.Id ?? "",
                        status = rt?.Details?.Status == DeviceProcessor.Enums.Interlayers.ReminderStatus.Finished ? 0 : 1,
                        start_date = rt.ReminderTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        priority = ConvertDeviceProcessorPriority(rt.Details.Priority),
                        flagged = 0,
                        subTaks = new List<string>(),
                        attachments = new List<StructMediaData>(),
                        labels = new List<string>()
                    };

                    // Each attachment keeps its absolute backup path in backup_path and a
                    // forward-slash copy in relative_path, so C:\x\a.jpg becomes C:/x/a.jpg.
                    // FileSize is cast to int.
                    if (rt.Details.Medias != null && rt.Details.Medias.Count > 0)
                    {
                        foreach (var e0 in rt.Details.Medias)
                        {
                            data.attachments.Add(new StructMediaData()
                            {
                                file_size = (int)e0.FileSize,
                                media_type = ConvertDeviceProcessorMediaType(e0.MediaType),
                                relative_path = e0?.BackupPath?.Replace(@"\", @"/") ?? "",
                                backup_path = e0.BackupPath ?? ""// 备份的绝对路径
                            });
                        }
                    }

                    list.Add(data);
                    DataSelectVM.Instance.Wrap_eventAnalysisReminder(this, data);
                }
                catch (Exception excp)
                {
                    Logger.Info($"ICloud_ReminderEvent exception: {excp.ToString()}");
                }
            }

            // Runs once per event, so several reminder events produce UICache_Reminder_1.json,
            // UICache_Reminder_2.json and so on.
            SaveToLocalCache("Reminder", list);
        }

        /// <summary>
        /// Maps Low to 0, High to 1 and every other priority value to 9; the starting -1 is always
        /// overwritten before it is returned.
        /// </summary>
        private int ConvertDeviceProcessorPriority(DeviceProcessor.Enums.Interlayers.ReminderPriority rp)
        {
            int nRet = -1;
            if (rp == DeviceProcessor.Enums.Interlayers.ReminderPriority.Low)
            {
                nRet = 0;
            }
            else if (rp == DeviceProcessor.Enums.Interlayers.ReminderPriority.High)
            {
                nRet = 1;
            }
            else
            {
                nRet = 9;
            }

            return nRet;
        }

        private void ICloud_CalendarEvent(object sender, CalendarDataEventArgs e)
        {
            Logger.Info($"ICloud_CalendarEvent: AppType is {e.AppType.ToString()}, Count is {e.Data.Count}");
            // Follows the same per-item convert, forward and batch-cache pattern as the reminder
            // handler. all_day is always set to 1, and is_reminder and the three attachment
            // counters to 0, whatever the source event holds.
            List<StructCalendarData> list = new List<StructCalendarData>();
            foreach (var ct in e.Data)
            {
                try
                {
                    StructCalendarData data = new StructCalendarData()
                    {
                        end_date = ct.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        start_date = ct.StartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        unique_identifier = ct.Id ?? "",
                        utf_Title = ct.Title ?? "",
                        tag = "",
                        address = ct.Address ?? "",
                        description = ct.Remark ?? "",
                        url = ct.Url ?? "",
                        participants = new List<string>(),
                        attachs = new List<StructMediaData>(),
                        attachNum = 0,
                        attachInvalidNum = 0,
                        attachNoPathNum = 0,
                        is_reminder = 0,
                        calendar = ct.Calendar ?? "",
                        all_day = 1
                    };

                    // Invitees and Files may each be null; they are copied only when present,
                    // otherwise the empty lists created above are kept.
                    if (ct.Invitees != null)
                        foreach (var e0 in ct.Invitees)
                        {
                            data.participants.Add(e0);
                        }

                    if (ct.Files != null)
                        foreach (var e0 in ct.Files)
                        {
                            // file_size is fixed at 0 here; only MediaType and FilePath are read
                            // from each file entry, with the path slash-converted as for
                            // reminders.
                            data.attachs.Add(new StructMediaData()
                            {
                                file_size = 0,
                                media_type = ConvertDeviceProcessorMediaType(e0.MediaType),
                                relative_path = e0?.FilePath?.Replace(@"\", @"/") ?? "",
                                backup_path = e0.FilePath ?? ""// 备份的绝对路径
                            });
                        }

                    list.Add(data);
                    DataSelectVM.Instance.Wrap_eventAnalysisCalendar(this, data);
                }
                catch (Exception excp)
                {
                    Logger.Info($"ICloud_CalendarEvent exception: {excp.ToString()}");
                }
            }

            SaveToLocalCache("Calendar", list);
        }

        private void ICloud_ContactEvent(object sender, ContactDataEventArgs e)
        {
            Logger.Info($"ICloud_ContactEvent: AppType is {e.AppType.ToString()}, Count is {e.Data.Count}");
            // Each contact becomes a StructContactData whose lists are all created up front, so
            // none is null even when the contact has no entries of that kind. The contact's Title
            // goes into First only, and the is_deleted and tag fields follow IsDelete.
            List<StructContactData> list = new List<StructContactData>();
            foreach (var ct in e.Data)
            {
                try
                {
                    // The birthday, like the date values below, has every occurrence of the
                    // literal text "1604-" removed; values without it pass through unchanged, and
                    // a null becomes an empty string.
                    StructContactData data = new StructContactData()
                    {
                        First = ct.Title ?? "",
                        is_deleted = ct.IsDelete ? 1 : 0,
                        guid = ct.Id ?? "",
                        thumb_path = ct.HeadImg ?? "",
                        JobTitle = ct.JobTitle ?? "",
                        Nickname = ct.NickName ?? "",
                        Organization = ct.CompanyName ?? "",
                        Note = ct.Notes ?? "",
                        birthday = ct?.Birthday?.Replace("1604-", "") ?? "",
                        tag = ct.IsDelete ? "deleted" : "",
                        phones = new List<StructContactItem>(),
                        emails = new List<StructContactItem>(),
                        urls = new List<StructContactItem>(),
                        dates = new List<StructContactItem>(),
                        addresses = new List<StructContactAddress>(),
                        ims = new List<StructContactAddress>(),
                        socials = new List<StructContactAddress>(),
                        relatenames = new List<StructContactItem>(),
                    };

                    // Entries in Details are stored as phone items. A null collection contributes
                    // nothing, because of the Enumerable.Empty fallback.
                    foreach (var p0 in ct.Details ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        data.phones.Add(new StructContactItem()
                        {
                            is_deleted = p0.IsDelete ? 1 : 0,
                            label_name = p0.Title ?? "",
                            values = p0.Value ?? ""
                        });
                    }

                    foreach (var e0 in ct.Emails ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        data.emails.Add(new StructContactItem()
                        {
                            is_deleted = e0.IsDelete ? 1 : 0,
                            label_name = e0.Title ?? "",
                            values = e0.Value ?? ""
                        });
                    }

                    foreach (var url0 in ct.Urls ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        data.urls.Add(new StructContactItem()
                        {
                            is_deleted = url0.IsDelete ? 1 : 0,
                            label_name = url0.Title ?? "",
                            values = url0.Value ?? ""
                        });
                    }

                    // Date values get the same "1604-" removal as the birthday above.
                    foreach (var d0 in ct.Dates ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        data.dates.Add(new StructContactItem()
                        {
                            is_deleted = d0.IsDelete ? 1 : 0,
                            label_name = d0.Title ?? "",
                            values = d0?.Value?.Replace("1604-", "") ?? ""
                        });
                    }

                    foreach (var r0 in ct.RelatedNames ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        data.relatenames.Add(new StructContactItem()
                        {
                            is_deleted = r0.IsDelete ? 1 : 0,
                            label_name = r0.Title ?? "",
                            values = r0.Value ?? ""
                        });
                    }

                    // IM entries with a blank value are skipped. Each kept entry becomes a two-key
                    // record: service from the title, and username from the value after URL
                    // decoding, so "user%40host" becomes "user@host". The label repeats the title.
                    foreach (var i0 in ct.IMs ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        if (string.IsNullOrWhiteSpace(i0.Value))
                            continue;

                        List<StructContactKeys> keylist = new List<StructContactKeys>();
                        keylist.Add(new StructContactKeys
                        {
                            keyName = "service",
                            keyValue = i0.Title
                        });
                        keylist.Add(new StructContactKeys
                        {
                            keyName = "username",
                            keyValue = WebUtility.UrlDecode(i0.Value),
                        });

                        data.ims.Add(new StructContactAddress()
                        {
                            label_name = i0.Title,
                            keys = keylist,
                            deleteStr = ""
                        });
                    }

                    // Social profiles use the same service/username layout as IMs. Unlike IMs,
                    // blank values are kept and the value is stored without URL decoding.
                    foreach (var p0 in ct.Profiles ?? Enumerable.Empty<AnalysisContactDetailInfo>())
                    {
                        List<StructContactKeys> keylist = new List<StructContactKeys>();
                        keylist.Add(new StructContactKeys
                        {
                            keyName = "service",
                            keyValue = p0.Title
                        });
                        keylist.Add(new StructContactKeys
                        {
                            keyName = "username",
                            keyValue = p0.Value,
                        });

                        data.socials.Add(new StructContactAddress()
                        {
                            label_name = p0.Title,
                            keys = keylist,
                            deleteStr = ""
                        });
                    }

                    // Each street address copies its key/value pairs one to one, in their original
                    // order, under the address title.
                    foreach (var a0 in ct.StreetAddresses ?? Enumerable.Empty<AnalysisContactAddressInfo>())
                    {
                        List<StructContactKeys> keylist = new List<StructContactKeys>();
                        foreach (var key0 in a0.Keys)
                        {
                            keylist.Add(new StructContactKeys
                            {
                                keyName = key0.Key,
                                keyValue = key0.Value,
                            });
                        }

                        data.addresses.Add(new StructContactAddress()
                        {
                            label_name = a0.Title,
                            keys = keylist,
                            deleteStr = ""
                        });
                    }

                    list.Add(data);
                    DataSelectVM.Instance.Wrap_eventAnalysisContact(this, data);
                }
                catch (Exception excp)
                {
                    Logger.Info($"ICloud_ContactEvent exception: {excp.ToString()}");
                }
            }

            SaveToLocalCache("Contact", list);
        }

        private void ICloud_ChatEvent(object sender, ChatDataEventArgs e)
        {
            // Chat events can arrive for several app types, but only Note sessions are handled
            // here. Any other type is logged and ignored, and no Note cache file is written for
            // it.
            Logger.Info($"ICloud_ChatEvent: Type {e.AppType.ToString()}, Num {e.Data.Sessions.Count}");

            if (e.AppType != AppType.Note)
                return;
            List<StructNoteData> list = new List<StructNoteData>();
            foreach (var ss in e.Data.Sessions)
            {
                try
                {
                    // Each session becomes one note. Title, last time, id and lock flag map
                    // directly, and tag is "deleted" for deleted sessions.
                    StructNoteData data = new StructNoteData()
                    {
                        items = new List<StructNoteItem>(),
                        tag = ss.IsDelete ? "deleted" : "",
                        title = ss.Title ?? "",
                        datetime = ss.LastTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        ZIDENTIFIER = ss.Id ?? "",
                        is_lock = ss.IsLock ? 1 : 0
                    };
                    {
                        // Each message becomes one note item whose type code comes from
                        // ConvertDeviceProcessorChatContentType; a null message list yields a note
                        // with no items.
                        foreach (var sm in ss.Messages ?? Enumerable.Empty<AnalysisChatMessageInfo>())
                        {
                            StructNoteItem item = new StructNoteItem()
                            {
                                medias = new List<StructNoteMedia>(),
                                content_data = sm.Content ?? "",
                                file_size = sm.FileSize,
                                duration = sm.Duration,
                                type = ConvertDeviceProcessorChatContentType(sm.ContentType),
                                row_id = "",
                                tableStr = "",
                            };

                            // Only image and video messages get a media entry. Images fill the jpg
                            // fields and videos the video fields, each with the full backup path
                            // plus its bare file name, so C:\b\x.jpg gives x.jpg. Other content
                            // types keep an empty medias list.
                            StructNoteMedia media = new StructNoteMedia();
                            if (sm.ContentType == ChatContentType.Image)
                            {
                                media.backup_add_media_jpg = sm.MediaBackup;
                                media.media_add_path_jpg = Path.GetFileName(sm.MediaBackup);
                                item.medias.Add(media);
                            }
                            else if (sm.ContentType == ChatContentType.Video)
                            {
                                media.backup_video_media = sm.MediaBackup;
                                media.media_video_path = Path.GetFileName(sm.MediaBackup);
                                item.medias.Add(media);
                            }

                            data.items.Add(item);
                        }

                        // The note is forwarded only after all its items are built, so the view
                        // never gets a partial note. If any message throws, the catch below drops
                        // the whole session.
                        list.Add(data);
                        DataSelectVM.Instance.Wrap_eventAnalysisNote(this, data);
                    }
                }
                catch (Exception excp)
                {
                    Logger.Info($"ICloud_ChatEvent exception: {excp.ToString()}");
                }
            }

            SaveToLocalCache("Note", list);
        }

        /// <summary>
        /// Maps Image to "2", Video to "4" and every other content type to "1"; these string codes
        /// are stored in StructNoteItem.type.
        /// </summary>
        private string ConvertDeviceProcessorChatContentType(DeviceProcessor.Enums.Interlayers.ChatContentType cct)
        {
            if (cct == DeviceProcessor.Enums.Interlayers.ChatContentType.Image)
            {
                return "2";
            }
            else if (cct == DeviceProcessor.Enums.Interlayers.ChatContentType.Video)
            {
                return "4";
            }
            else
            {
                return "1";
            }
        }

        private void ICloud_MediaEvent(object sender, AnalysisMediaEventArgs e)
        {
            Logger.Info($"ICloud_MediaEvent: Data {e.Data.Count}, Images {e.Images.Count}, Audios {e.Audios.Count}, Videos {e.Videos.Count}, Documents {e.Documents.Count}");
            // Splits one media batch by owning app. Photo-app items become StructPhotoData with a
            // generated thumbnail. Every other item becomes StructMediaData, is forwarded one at a
            // time and is grouped into the note, calendar or reminder attachment list. Null items
            // and items without a BackupPath are dropped first.
            List<StructPhotoData> listPhoto = new List<StructPhotoData>();
            List<StructMediaData> listNote = new List<StructMediaData>();
            List<StructMediaData> listCalendar = new List<StructMediaData>();
            List<StructMediaData> listReminder = new List<StructMediaData>();
            foreach (var media in e.Data)
            {
                if (media == null || string.IsNullOrEmpty(media.BackupPath))
                    continue;

                // Photo-app items that are neither image nor video, such as audio, are skipped
                // entirely: they are neither forwarded nor cached.
                if (media.AppType == AppType.Photo)
                {
                    if (media.MediaType == MediaType.Image || media.MediaType == MediaType.Video)
                    {
                        try
                        {
                            // Videos are thumbnailed from their preview image (VideoImage) and
                            // images from the file itself. The thumbnail is written next to its
                            // source with ".mnt" appended, so a.heic gives a.heic.mnt, at size
                            // 122. The HEIC flag comes from MediaName's extension, compared
                            // case-insensitively. If the source path is blank or missing, no
                            // thumbnail is made and thumb_file_path stays empty.
                            string path = media.MediaType == MediaType.Video ? media.VideoImage : media.BackupPath;
                            string strSmallImage = string.Empty;
                            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                            {
                                string ext = Path.GetExtension(media.MediaName);
                                strSmallImage = $@"{path}.mnt";
                                ImageHelper.SaveThubmFile(path, strSmallImage, 122, ext.Equals(".heic", StringComparison.CurrentCultureIgnoreCase));
                            }

                            // is_video and is_deleted are 1/0 flags, tag is "deleted" for deleted
                            // items, and date is empty when CreateTime is null.
                            var sdata = new StructPhotoData()
                            {
                                date = media?.CreateTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                                duration = media.Duration,
                                filesize = media.FileSize,
                                has_adjustments = 0,
                                imageUrl = media.RelativePath ?? "",
                                is_deleted = media.IsDeleted ? 1 : 0,
                                is_video = media.MediaType == MediaType.Video ? 1 : 0,
                                mutation_backup_path = "",
                                mutation_device_path = "",
                                name = media.MediaName ?? "",
                                origin_file_id = "",
                                origin_file_path = media.BackupPath ?? "",
                                other_file_path = "",
                                path = "",
                                tag = media.IsDeleted ? "deleted" : "",
                                thumb_file_id = "",
                                thumb_file_path = strSmallImage ?? "",
                                thumbUrl = "",
                                type = 0,
                                uuid = ""
                            };

                            listPhoto.Add(sdata);
                        }
                        catch (Exception excp)
                        {
                            Logger.Info($"ICloud_MediaEvent exception1: {excp.ToString()}");
                        }
                    }
                }
                else
                {
                    try
                    {
                        var sndata = new StructMediaData()
                        {
                            file_size = (int)media.FileSize,
                            media_type = ConvertDeviceProcessorMediaType(media.MediaType),
                            relative_path = media?.BackupPath?.Replace(@"\", @"/") ?? "",
                            backup_path = media.BackupPath ?? "",// 备份的绝对路径
                        };

                        // App types other than Note, Calendar and Reminder keep
                        // EnumMediaApp.Unknown. They are still forwarded to DataSelectVM but go
                        // into none of the attachment cache lists.
                        EnumMediaApp eMediaType = EnumMediaApp.Unknown;
                        if (media.AppType == AppType.Note)
                        {
                            eMediaType = EnumMediaApp.Note;
                            listNote.Add(sndata);
                        }
                        else if (media.AppType == AppType.Calendar)
                        {
                            eMediaType = EnumMediaApp.Calendar;
                            listCalendar.Add(sndata);
                        }
                        else if (media.AppType == AppType.Reminder)
                        {
                            eMediaType = EnumMediaApp.Reminder;
                            listReminder.Add(sndata);
                        }

                        DataSelectVM.Instance.Wrap_eventAnalysisMedia(this, sndata, eMediaType);
                    }
                    catch (Exception excp)
                    {
                        Logger.Info($"ICloud_MediaEvent exception2: {excp.ToString()}");
                    }
                }
            }

            // Photos go to DataSelectVM as one list after the loop, whereas attachments were
            // forwarded item by item. Cache files are written only for non-empty groups, so a
            // batch without photos leaves no Photos file.
            if (listPhoto.Count > 0)
            {
                SaveToLocalCache("Photos", listPhoto);
                DataSelectVM.Instance.Wrap_eventAnalysisPhoto(this, listPhoto);
            }

            if (listNote.Count > 0)
                SaveToLocalCache("NoteAttach", listNote);
            if (listCalendar.Count > 0)
                SaveToLocalCache("CalendarAttach", listCalendar);
            if (listReminder.Count > 0)
                SaveToLocalCache("ReminderAttach", listReminder);
        }

        /// <summary>
        /// Image maps to 0, Video to 2, and Audio to 3. Any other value, including unknown types,
        /// maps to 4.
        /// </summary>
        private int ConvertDeviceProcessorMediaType(DeviceProcessor.Enums.Interlayers.MediaType mt)
        {
            int ret = -1;// Unkown;
            if (mt == DeviceProcessor.Enums.Interlayers.MediaType.Image)
            {
                ret = 0;//Image,
            }
            else if (mt == DeviceProcessor.Enums.Interlayers.MediaType.Video)
            {
                ret = 2;// Video,
            }
            else if (mt == DeviceProcessor.Enums.Interlayers.MediaType.Audio)
            {
                ret = 3;// Audio,
            }
            else
            {
                ret = 4;// Document,
            }

            return ret;
        }

        private void ICloud_DiskMediaEvent(object sender, iCloudDiskMediaEventArgs e)
        {
            Logger.Info($"ICloud_DiskMediaEvent: Data {e.Data.Count}, Images {e.Images.Count}, Audios {e.Audios.Count}, Videos {e.Videos.Count}, Documents {e.Documents.Count}");
            // Each iCloud Drive entry becomes an iCloudNode with NodeType 0 and an empty URL,
            // keeping its size, extension, download id, id and name. The list is cached before it
            // is forwarded, so the cache file is written whatever the receiver then does.
            List<iCloudNode> list = new List<iCloudNode>();
            foreach (var media in e.Data)
            {
                try
                {
                    var n = new iCloudNode()
                    {
                        NodeType = 0,
                        Size = media.Size,
                        Extension = media.Ext ?? "",
                        URL = "",
                        DownloadID = media.DownloadId ?? "",
                        ID = media.Id ?? "",
                        Name = media.Name ?? "",
                    };
                    list.Add(n);
                }
                catch (Exception excp)
                {
                    Logger.Info($"ICloud_DiskMediaEvent exception: {excp.ToString()}");
                }
            }

            SaveToLocalCache("iCloudDisk", list);
            DataSelectVM.Instance.Wrapper_eventQueryiCloudDisk(this, list);
        }

        /// <summary>
        /// Picks the first unused index for the type, writes the data as JSON into the current
        /// AnalysisPath, and records the file name under typeStr in _dicLocalCache. For example, if
        /// UICache_Note_1.json was already issued, the next Note call skips 1 and writes
        /// UICache_Note_2.json. The name is reserved in _listDuplicate before the write, so a
        /// failed write still uses up its index but never reaches _dicLocalCache. Errors are only
        /// logged, and the method returns 0 in every case.
        /// </summary>
        private int SaveToLocalCache(string typeStr, object objSaveData)
        {
            try
            {
                int index = 0;
                string filename = string.Empty;
                do
                {
                    ++index;
                    filename = $"UICache_{typeStr}_{index}.json";
                }
                while (_listDuplicate.Contains(filename));
                _listDuplicate.Add(filename);

                File.WriteAllText(Path.Combine(SignIniCloudVM.Instance.iCloud.InitInfo.AnalysisPath, filename), objSaveData.ToJson());

                if (_dicLocalCache.ContainsKey(typeStr.ToString()))
                {
                    _dicLocalCache[typeStr.ToString()].Add(filename);
                }
                else
                {
                    _dicLocalCache[typeStr.ToString()] = new List<string>() { filename };
                }
            }
            catch (Exception excp)
            {
                LogUtil.Info($"SaveToLocalCache ex: {excp.ToString()}");
            }

            return 0;
        }

        /// <summary>
        /// Replays a saved scan folder: it reads UICache_ALL.json, then feeds each listed cache
        /// file to DataSelectVM through the same calls the live event handlers use. Returns -1 when
        /// the index file is missing, -2 when it is blank, and 0 otherwise, including after a stop.
        /// Listed files that no longer exist are skipped without notice.
        /// </summary>
        public int LoadLocalCache(string path)
        {
            string strJsonFile = Path.Combine(path, "UICache_ALL.json");
            if (!File.Exists(strJsonFile))
            {
                return -1;
            }

            string strJson = File.ReadAllText(strJsonFile);
            if (string.IsNullOrWhiteSpace(strJson))
            {
                return -2;
            }

            // The progress timer starts only after both file checks pass, so the early returns
            // above leave it untouched.
            DataManageVM.Instance.InitTimer(2000, (96), 1, 0);

            // The index is read as iCloudLocalData, whose lists correspond to the type keys
            // SaveToLocalCache used. A key missing from the file leaves its list null, which the
            // Enumerable.Empty fallbacks below treat as empty.
            var json = strJson.ToObject<iCloudLocalData>();

            // Contact
            foreach (var s in json.Contact ?? Enumerable.Empty<string>())
            {
                // IsStopped is checked before each file and, where a file is replayed record by
                // record, before each record. The inner break ends only the current file; the next
                // outer check then ends that type, and every later type stops at its own first
                // check.
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructContactData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisContact(this, ddd);
                    }
                }
            }

            // iCloudDisk
            foreach (var s in json.iCloudDisk ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<iCloudNode>>();
                    // iCloud Drive nodes and photos are forwarded as whole lists, matching how the
                    // live handlers deliver them.
                    DataSelectVM.Instance.Wrapper_eventQueryiCloudDisk(this, oneJson);
                }
            }

            // Calendar附件，转为CalendarAttach，尽快出来
            foreach (var s in json.CalendarAttach ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructMediaData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisMedia(this, ddd, EnumMediaApp.Calendar);
                    }
                }
            }

            // Calendar
            foreach (var s in json.Calendar ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructCalendarData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisCalendar(this, ddd);
                    }
                }
            }

            // Reminder
            foreach (var s in json.Reminder ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructReminderData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisReminder(this, ddd);
                    }
                }
            }

            // Photos
            foreach (var s in json.Photos ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructPhotoData>>();
                    DataSelectVM.Instance.Wrap_eventAnalysisPhoto(this, oneJson);
                }
            }

            // Note
            foreach (var s in json.Note ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructNoteData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisNote(this, ddd);
                    }
                }
            }

            // NoteAttach
            foreach (var s in json.NoteAttach ?? Enumerable.Empty<string>())
            {
                if (IsStopped)
                    break;
                string jsonPath = Path.Combine(path, s);
                if (File.Exists(jsonPath))
                {
                    string stSourceData = File.ReadAllText(jsonPath);
                    var oneJson = stSourceData.ToObject<List<StructMediaData>>();
                    foreach (var ddd in oneJson)
                    {
                        if (IsStopped)
                            break;
                        DataSelectVM.Instance.Wrap_eventAnalysisMedia(this, ddd, EnumMediaApp.Note);
                    }
                }
            }

            // Ends the same way as ICloud_FinishEvent, marking every view complete and showing the
            // data even when the replay was stopped part way. Unlike that handler, it writes
            // nothing back to the folder.
            Logger.Info($"LoadLocalCache ok: path is {path}, stop is {IsStopped}");
            ResetDataCompleteState(true);
            GC.Collect();
            DataSelectVM.Instance.BeginShowDataView();
            return 0;
        }

        private void Wrapper_eventDownloadProgress(double dbProgress)
        {
        }

        /// <summary>
        /// Reports how the download ended and stamps the download folder. Exactly one end state is
        /// reported: network unavailable takes precedence over a stop, and a stop over success.
        /// Only the network-error path shows the data view from here.
        /// </summary>
        private void Wrapper_eventAllTypeFinish(object sender)
        {
            IsFinish = true;
            //判断网络是否连接
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.DownloadiCloudFinsh, "NetError");
                //提示网络错误
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke blocks the calling thread until the dialog code and
                    // BeginShowDataView have run on the UI thread.
                    OkMessageDialogCustom.ShowMessage(
                            Components.LanSer.GetString(
                                "iCloud_NetWorkError"),
                            "", Components.LanSer.GetString(
                                "btn_ok"), MessageBoxImage.Warning,
                            App.Current.MainWindow);

                    DataSelectVM.Instance.BeginShowDataView();
                }
                );
            }
            else if (IsStopped)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.DownloadiCloudFinsh, "Stop");
            }
            else
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.DownloadiCloudFinsh, "Finsh");
                //iCloud下载数据大小
                if (iCloudListVM.Instance.DownLoadItem != null &&
                    Directory.Exists(iCloudListVM.Instance.DownLoadItem.BackupPath))
                {
                    // The folder walk and its size report run on a worker task, so this method
                    // continues without waiting for them.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        var strDataSize = FileSizeHelper.GetFileSize(DiskHelper.GetFolderSize(iCloudListVM.Instance.DownLoadItem.BackupPath));
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.iCloudDataSize, strDataSize);
                    }
                    );
                }
            }

            //存储下载或扫描完成日期和时间
            if (!string.IsNullOrEmpty(iCloudListVM.Instance.DownLoadItem?.BackupPath))
            {
                // SaveTime.txt is written on every outcome, stop and network error included,
                // whenever a download item with a path exists. The folder is created first if
                // needed, and the text is the current local time formatted by TimeHelper.ToStr.
                if (!Directory.Exists(iCloudListVM.Instance.DownLoadItem?.BackupPath))
                    Directory.CreateDirectory(iCloudListVM.Instance.DownLoadItem?.BackupPath);
                var strSavePath = Path.Combine(iCloudListVM.Instance.DownLoadItem.BackupPath, "SaveTime.txt");
                File.WriteAllText(strSavePath, TimeHelper.ToStr(DateTime.Now));
            }
        }

        /// <summary>
        /// Always stops the progress timer. Any iSpaceNotEnough above zero shows a warning with
        /// that amount formatted by FileSizeHelper and the drive letter of the save path, where a
        /// root of "D:\" gives "D"; a value of zero or less does nothing more.
        /// </summary>
        private void Wrapper_eventAllQueryFinish(long iSpaceNotEnough)
        {
            DataManageVM.Instance.KillTimer();
            if (iSpaceNotEnough > 0)
            {
                string sSpace = FileSizeHelper.GetFileSize(iSpaceNotEnough);
                string stDisk = Path.GetPathRoot(ICR_DiskSpaceHelper.GetUltdataSavePath()).Substring(0, 1);
                string tip = string.Format(Components.LanSer.GetString("iCloud_ExactDiskSpaceNotEnougth"), sSpace, stDisk);
                Execute.OnUIThread(() =>
                {
                    OkMessageDialogCustom.ShowMessage(
                        tip,
                        "", Components.LanSer.GetString(
                            "btn_ok"), MessageBoxImage.Warning,
                        App.Current.MainWindow);
                });
                // BeginShowDataView is called here, outside the UI-thread block above.
                DataSelectVM.Instance.BeginShowDataView();
            }
        }

        public void BeginDownloadStage()
        {
            Task.Factory.StartNew(() =>
            {
            });
        }

        /// <summary>
        /// Records a finished online download in the saved-records list, and is skipped for
        /// local-file scans or when there is no download item. Date and size are set on a worker
        /// task. If the folder size cannot be read, the error is swallowed and HasCaculatedSize is
        /// not set, but the item is still added.
        /// </summary>
        private void ICloudDataSelectVM_SaveDownLoadDataAction()
        {
            if (iCloudListVM.Instance.DownLoadItem != null && !iCloudListVM.Instance.IsScanLocalFile)
            {
                Task.Run(() =>
                {
                    iCloudListVM.Instance.DownLoadItem.BackupDate = DateTime.Now;
                    try
                    {
                        iCloudListVM.Instance.DownLoadItem.BackupSize =
                            DiskHelper.GetFolderSize(iCloudListVM.Instance.DownLoadItem.BackupPath);
                        iCloudListVM.Instance.DownLoadItem.HasCaculatedSize = true;
                    }
                    catch (Exception)
                    {
                    }


                    // The list and its tip are changed on the UI thread. The tip is built from the
                    // item count after the add, so three records give SelectRecordTip formatted
                    // with 3.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        iCloudListVM.Instance.ItemsAdd(iCloudListVM.Instance.DownLoadItem);
                        iCloudListVM.Instance.Tip = string.Format(
                            Components.LanSer.GetString("SelectRecordTip"),
                            iCloudListVM.Instance.Items.Count);
                    }
                    );
                });
            }
        }

        /// <summary>
        /// Rebuilds DataManageVM's result tabs from the ticked DataTypes, in a fixed order: iCloud
        /// Drive, Photos plus the shared video entry, Contacts, Notes plus note attachments,
        /// Reminders, and Calendar plus calendar attachments. The iCloud and Contacts tabs reuse
        /// the selection entries themselves, while notes, reminders and calendar get new entries
        /// with ListView_Parameter_* titles. ThreePartDataTypeItems is emptied and not refilled
        /// here.
        /// </summary>
        private void InitDataManageDataTypes()
        {
            DataManageVM.Instance.DataTypeItems.Clear();
            DataManageVM.Instance.ThreePartDataTypeItems.Clear();
            // tmpList is a deferred query that each FirstOrDefault below runs again; taking only
            // the first match yields at most one tab per kind.
            IEnumerable<DataModel> tmpList = DataTypes.Where(x => x.IsSelected);
            DataModel setting = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.iCloud);
            if (setting != null)
                DataManageVM.Instance.DataTypeItems.Add(setting);
            DataModel photo = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.Photos);
            if (photo != null)
            {
                DataManageVM.Instance.DataTypeItems.Add(photo);
                DataManageVM.Instance.DataTypeItems.Add(video);
            }

            DataModel contact = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.Contacts);
            if (contact != null)
                DataManageVM.Instance.DataTypeItems.Add(contact);
            DataModel note = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.Notes);
            if (note != null)
            {
                DataManageVM.Instance.DataTypeItems.Add(new DataModel
                {
                    TypeName = Components.LanSer.GetString("ListView_Parameter_Notes"),
                    ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                    DataType = BackupOptionType.Notes,
                    SwitchType = DataManageType.Notes,
                    DataCategoryType = DataCategory.MemOther
                });
                DataManageVM.Instance.DataTypeItems.Add(new DataModel
                {
                    TypeName = Components.LanSer.GetString("ListView_Parameter_NoteAttachements"),
                    ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Notes.png",
                    SwitchType = DataManageType.NotesAttachment,
                    DataCategoryType = DataCategory.MemOther
                });
            }

            DataModel reminder = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.Reminders);
            if (reminder != null)
            {
                DataManageVM.Instance.DataTypeItems.Add(new DataModel
                {
                    TypeName = Components.LanSer.GetString("ListView_Parameter_Reminders"),
                    ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Reminders.png",
                    DataType = BackupOptionType.Reminders,
                    SwitchType = DataManageType.Reminders,
                    DataCategoryType = DataCategory.MemOther
                });
            }

            DataModel calendar = tmpList.FirstOrDefault(x => x.SwitchType == DataManageType.Calendars);
            if (calendar != null)
            {
                DataManageVM.Instance.DataTypeItems.Add(new DataModel
                {
                    TypeName = Components.LanSer.GetString("ListView_Parameter_Calendar"),
                    ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                    DataType = BackupOptionType.Calendar,
                    SwitchType = DataManageType.Calendars,
                    DataCategoryType = DataCategory.MemOther
                });
                DataManageVM.Instance.DataTypeItems.Add(new DataModel
                {
                    TypeName = Components.LanSer.GetString("ListView_Parameter_CalendarAttachements"),
                    ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/DataTypes/Calendar.png",
                    SwitchType = DataManageType.CalendarsAttachment,
                    DataCategoryType = DataCategory.MemOther
                });
            }
            // Every tab starts unselected. Because the iCloud and Contacts tabs are the same
            // objects as in DataTypes, their SelectedType changes there too.
            foreach (var item in DataManageVM.Instance.DataTypeItems)
            {
                item.SelectedType = DataSelectedType.UnSelect;
            }

            DataManageVM.Instance.SelectAllSelectType = DataSelectedType.UnSelect;
        }
        #endregion

        /// <summary>
        /// Ticks every entry and sets the tri-state straight to AllSelect, without the counting
        /// done in SelectDataType.
        /// </summary>
        public void InitAllTypeSelected()
        {
            DataTypes.ToList().ForEach(x => { x.IsSelected = true; });
            AllSelectedType = DataSelectedType.AllSelect;
        }

        /// <summary>
        /// IsStopped is set before StopAnalysis, so LoadLocalCache, QueryDownload and
        /// Wrapper_eventAllTypeFinish already see the stop while the analysis winds down. Always
        /// returns 0.
        /// </summary>
        public int Stop()
        {
            Logger.Info("iCloud stop...at " + DataManageVM.Instance.ScanPercent.ToString());
            IsStopped = true;
            SignIniCloudVM.Instance.iCloud.StopAnalysis();
            Logger.Info("iCloud stop ok");
            return 0;
        }

        /// <summary>
        /// Writes one completion flag to all six manager view models. QueryDownload calls it with
        /// the default false before a scan; ICloud_FinishEvent and LoadLocalCache call it with
        /// true.
        /// </summary>
        public void ResetDataCompleteState(bool status = false)
        {
            ContactsVM.Instance.IsAnalysisCompleted = status;
            CalendarVM.Instance.IsAnalysisCompleted = status;
            NoteVM.Instance.IsAnalysisCompleted = status;
            RemindersVM.Instance.IsAnalysisCompleted = status;
            PhotoManagerVM.Instance.IsAnalysisCompleted = status;
            PhotoVideoManageVM.Instance.IsAnalysisCompleted = status;
        }

        #region Property
        /// <summary>
        /// Starts true; DownLoadiCloudData sets it to false when a download starts and back to true
        /// only on its failure path.
        /// </summary>
        public bool IsDownloadOrScanComplete { get; set; } = true;

        private DataSelectedType _allSelectedType = DataSelectedType.AllSelect;

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            // Only a changed name triggers InitBackupList and the change notification; setting the
            // same value does nothing. The name also appears in the download folder name and as
            // the saved record's account.
            set
            {
                if (_userName == value)
                    return;
                _userName = value;
                iCloudListVM.Instance.InitBackupList();
                RaisePropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// 设置与账户是否显示
        /// </summary>
        private bool _isShowiCloudList;
        /// <summary>
        /// Raises the change notification on every set, even when the value is the same.
        /// </summary>
        public bool IsShowiCloudList
        {
            get { return _isShowiCloudList; }
            set
            {
                _isShowiCloudList = value;
                RaisePropertyChanged("IsShowiCloudList");
            }
        }

        private bool _canDownLoadiCloudData;

        /// <summary>
        /// Recomputed by Refresh once the counts are loaded; CanDownLoadiCloudDataCommand holds the
        /// rule.
        /// </summary>
        public bool CanDownLoadiCloudData
        {
            get { return _canDownLoadiCloudData; }
            set
            {
                _canDownLoadiCloudData = value;
                RaisePropertyChanged(nameof(CanDownLoadiCloudData));
            }
        }


        private bool _canRefresh;

        public bool CanRefresh
        {
            get { return _canRefresh; }
            set
            {
                _canRefresh = value;
                RaisePropertyChanged(nameof(CanRefresh));
            }
        }
        /// <summary>
        /// 应用数据类型集合
        /// </summary>
        private BindableCollection<DataModel> _dataTypes;

        /// <summary>
        /// Holds the six selection entries built by InitDataTypes. Most methods here query it
        /// without a null check, so it is expected to be set.
        /// </summary>
        public BindableCollection<DataModel> DataTypes
        {
            get { return _dataTypes; }
            set
            {
                _dataTypes = value;
                RaisePropertyChanged("DataTypes");
            }
        }

        public DataSelectedType AllSelectedType
        {
            get { return _allSelectedType; }
            set
            {
                _allSelectedType = value;
                RaisePropertyChanged(nameof(AllSelectedType));
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// Cleared at the start of DownLoadiCloudData and set by Stop or by a failed start;
        /// QueryDownload and the LoadLocalCache loops poll it.
        /// </summary>
        public bool IsStopped { get; set; }
        #region SelectAllCmd
        private RelayCommand _selectAllCommand;
        public RelayCommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand ??
                       (_selectAllCommand = new RelayCommand(SelectAllTypes));
            }
        }

        /// <summary>
        /// Toggles the tri-state. From AllSelect everything is cleared; from PartSelect or UnSelect
        /// everything is ticked, so 2 of 6 ticked becomes 6 of 6.
        /// </summary>
        private void SelectAllTypes(object para)
        {
            if (AllSelectedType == DataSelectedType.AllSelect)
            {
                AllSelectedType = DataSelectedType.UnSelect;
                DataTypes.ToList().ForEach(x => { x.IsSelected = false; });
            }
            else
            {
                AllSelectedType = DataSelectedType.AllSelect;
                DataTypes.ToList().ForEach(x => { x.IsSelected = true; });
            }
        }

        #endregion


        #region SelectType Cmd
        private RelayCommand _selectTypeCommand;
        public RelayCommand SelectTypeCommand
        {
            // CanExecute rejects a null parameter, so the command never calls SelectDataType with
            // null.
            get { return _selectTypeCommand ?? (_selectTypeCommand = new RelayCommand(SelectDataType, o => o != null)); }
        }

        void SelectDataType(object para)
        {
            var dModel = para as DataModel;
            // Flips the clicked entry, then derives the tri-state from the counts: with 6 entries,
            // 6 ticked gives AllSelect, 0 gives UnSelect, and 4 gives PartSelect.
            if (dModel.IsSelected)
                dModel.IsSelected = false;
            else
                dModel.IsSelected = true;
            //单项点击
            int selectedCount = DataTypes.Count(x => x.IsSelected);
            int totalCount = DataTypes.Count();
            if (selectedCount == totalCount)
                AllSelectedType = DataSelectedType.AllSelect;
            else if (selectedCount == 0)
                AllSelectedType = DataSelectedType.UnSelect;
            else
                AllSelectedType = DataSelectedType.PartSelect;
        }
        #endregion

        #region BackToHomeCmd

        private RelayCommand _backToHomeCommand;
        public RelayCommand BackToHomeCommand
        {
            get
            {
                return _backToHomeCommand ?? (_backToHomeCommand = new RelayCommand(BackToHome));
            }
        }

        private void BackToHome(object para)
        {
            // Any answer but Yes leaves the user signed in and on this view. On Yes, HasLogin is
            // cleared before LogOut, and then the function-select view is shown.
            if (YesNoMessageDialogCustom.ShowMessage(Components.LanSer.GetString("please_exit_appid"), "",
                    Components.LanSer.GetString("btn_yes"),
                    Components.LanSer.GetString("btn_no"), MessageBoxImage.Question, App.Current.MainWindow) !=
                TS.UI.Controls.MessageBoxResult.Yes)
                return;
            SignIniCloudVM.Instance.HasLogin = false;
            SignIniCloudVM.Instance.LogOut();
            MainViewModel.Instance.ShowICloudMainView(DevicePageToken.iCloudFunctionSelectView);
        }

        #endregion

        #region LogOutCmd

        private RelayCommand _logOutCommand;
        public RelayCommand LogOutCommand
        {
            get
            {
                return _logOutCommand ?? (_logOutCommand = new RelayCommand(LogOut));
            }
        }

        /// <summary>
        /// Clears the login flag and signs out, with no confirmation and no navigation, unlike
        /// BackToHome.
        /// </summary>
        private void LogOut(object para)
        {
            SignIniCloudVM.Instance.HasLogin = false;
            SignIniCloudVM.Instance.LogOut();
        }

        #endregion

        #region ViewSavedData Cmd

        private RelayCommand _viewSavedDataCommand;

        public RelayCommand ViewSavedDataCommand
        {
            get
            {
                return _viewSavedDataCommand ?? (_viewSavedDataCommand = new RelayCommand(ViewSavediCloudData));
            }
        }

        private void ViewSavediCloudData(object para)
        {
            // Reloads the saved-records list held by iCloudListVM.
            iCloudListVM.Instance.InitBackupList();
        }

        #endregion

        #region ConnectCmd

        private RelayCommand _downLoadiCloudDataCommand;
        /// <summary>
        /// iCloud开始下载
        /// </summary>
        public RelayCommand DownLoadiCloudDataCommand
        {
            get
            {
                return _downLoadiCloudDataCommand ??
                       (_downLoadiCloudDataCommand = new RelayCommand(DownLoadiCloudData));
            }
        }
        /// <summary>
        /// Starts an online scan of the ticked types. It sends analytics, resets the stop and
        /// completion state, prepares DataManageVM and switches to its view, then creates a
        /// timestamped folder and hands off to QueryDownload. With nothing ticked it only shows a
        /// warning and returns, before any state changes.
        /// </summary>
        private void DownLoadiCloudData(object para)
        {
            ICR_GAHelper.isLastList = false;
            var count = DataTypes.Count(x => x.IsSelected);
            // Builds names for analytics. The iCloud Drive entry (Protected plus iCloud) gives
            // "iCloudDrive", any other Protected entry gives its SwitchType, and the rest give
            // their DataType. Ticking iCloud Drive and Photos yields ["iCloudDrive", "Photos"].
            var typeNames = DataTypes.Where(x => x.IsSelected).Select(x =>
            {
                if (x.DataType == BackupOptionType.Protected &&
                    x.SwitchType == DataManageType.iCloud)
                    return "iCloudDrive";
                else if (x.DataType == BackupOptionType.Protected)
                    return x.SwitchType.ToString();
                return x.DataType.ToString();
            }).ToList();
            if (count == 0)
            {
                SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickDownload, "Null");
                OkMessageDialogCustom.ShowMessage(ICloudLanguageKeyHelper.GetString(Components.LanSer, "RecoverDevice_Tips_PleaseSelect"), "",
                    ICloudLanguageKeyHelper.GetString(Components.LanSer, "btn_ok"),
                    MessageBoxImage.Warning, App.Current.MainWindow);
                return;
            }
            foreach (var item in DataTypes)
            {
                if (!item.IsSelected) continue;
                var showType = ICR_DataTypeMapHelper.ToGAShowDataType(item.SwitchType);
                // Each ticked type is reported separately, using its SwitchType name when the
                // mapping yields None.
                if (item.SwitchType == DataManageType.Calculator)
                {
                    showType = GAShowDataType.Calculator;//计算器类型单独上报GA
                }

                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    CoreFunc.Device_iCloud, null,
                    0,
                    GACategory.DataRecover,
                    GAction.iCloudRecoveryLabel,
                    new Dictionary<string, string>()
                    {
                        {"Label1"    ,showType==GAShowDataType.None? item.SwitchType.ToString(): showType.ToString()}
                    });
            }
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.SelectData,
                GAction.iCloud, string.Join("、", typeNames));
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                CoreFunc.Device_iCloud, null,
                0,
                GACategory.DataRecover,
                GAction.ClickScan,
                new Dictionary<string, string>()
                {
                {"Label1"    , string.Join(";",typeNames)},
                { "Label2"   , iCloudListVM.Instance.IsScanLocalFileGA}
                });
            //打点
            var strSelectedItems = DataTypes.Where(x => x.IsSelected);
            StringBuilder selectString = new StringBuilder();
            foreach (var item in strSelectedItems)
            {
                // Builds a slash-separated label of the ticked kinds; iCloud Drive and the other
                // empty cases add nothing. Ticking Photos and Notes gives
                // "Photo/Notes&Attachments/", which the next line trims and rewrites as
                // "Photo/Notes#Attachments".
                switch (item.SwitchType)
                {
                    case DataManageType.Photos:
                        selectString.Append("Photo/");
                        break;
                    case DataManageType.PhotoVideo:
                        selectString.Append("PhotoVideo/");
                        break;
                    case DataManageType.Contacts:
                        selectString.Append("Contact/");
                        break;
                    case DataManageType.Notes:
                        selectString.Append("Notes&Attachments/");
                        break;
                    case DataManageType.Reminders:
                        selectString.Append("Reminder/");
                        break;
                    case DataManageType.Calendars:
                        selectString.Append("Calendar&Attachments/");
                        break;
                    case DataManageType.iCloud:
                        break;
                    case DataManageType.Videos:
                        break;
                    case DataManageType.Music:
                        break;
                    case DataManageType.NotesAttachment:
                        break;
                    case DataManageType.RemindersAttachment:
                        break;
                    default:
                        break;
                }
            }
            var downString = selectString.ToString().TrimEnd('/').Replace("&", "#");
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.ClickDownload, downString);

            // Both stop flags are cleared before QueryDownload checks them. IsScanLocalFile is
            // forced to false, so the title key below is always "Scanning" on this path and
            // ICloudDataSelectVM_SaveDownLoadDataAction will record the download.
            IsStopped = false;
            DataSelectVM.Instance.m_bStopped = false;
            IsDownloadOrScanComplete = false;
            iCloudListVM.Instance.IsScanLocalFile = false;

            // The result tabs are rebuilt from the current selection before DataManageView is
            // created and shown.
            InitDataManageDataTypes();
            DataRecoverVM.Instance.strDeviceName = UserName;
            DataManageVM.Instance.RecoverTypes.Clear();
            DataManageVM.Instance.ButtonsEnable = false;
            DataManageVM.Instance.ScanResult = ScanResultType.Scanning;
            DataManageVM.Instance.SetSacnTitleKey(iCloudListVM.Instance.IsScanLocalFile ? "LoadingRecord" : "Scanning");
            DataManageVM.Instance.StopAnalysisBtnEnable = true;
            DataManageVM.Instance.ScanDownDataTip = ICloudLanguageKeyHelper.GetString(Components.LanSer, "iCloud_IsDownloadingWaiting");
            DataSelectVM.Instance.UpdateStartTime();
            MainViewModel.Instance.MainView = new DataManageView { DataContext = DataManageVM.Instance };
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                CoreFunc.Device_iCloud, null,
                0,
                GACategory.DataRecover,
                GAction.TriggerScanBegin,
                new Dictionary<string, string>()
                {
                    {"Label1"    , string.Join(";",typeNames)},
                    { "Label2"   , iCloudListVM.Instance.IsScanLocalFileGA},
                    { "Label3"   , UserName}
                });
            SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RecoverFromiCloud, GAction.DownloadiCloud, "");
            DataManageVM.Instance.SelectedDataTypeView = new ICloudRecovery.Module.Views.Manager.ScanEmptyView();

            DataManageVM.Instance.ShowRecoverToDeviceBtn = Visibility.Hidden;

            string baseSavePath = ICR_DiskSpaceHelper.GetUltdataSavePath();
            // Downloads go under a fixed folder at the root of the drive that holds the configured
            // save path, not under the save path itself. That folder's attributes are set from
            // ICR_FilePathHelper.GetAttibuteByInt(2).
            string savePath = Path.Combine(Path.GetPathRoot(baseSavePath), "Peldabex UltData");
            try
            {
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
                File.SetAttributes(savePath, ICR_FilePathHelper.GetAttibuteByInt(2));
                // Each run gets its own folder iCloud\<user>_<yyyyMMdd_HHmmss>, with invalid
                // file-name characters in the user name replaced by "_", so the name a/b becomes
                // a_b followed by "_" and the timestamp.
                var strFolder =DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var strDownloadPath = Path.Combine(savePath, "iCloud",
                    FileUtil.RemoveInvalidChar(UserName, "_") + "_" +strFolder);

                Directory.CreateDirectory(strDownloadPath);
                DataManageVM.Instance.Title = UserName;
                // QueryDownload returns at once because the scan runs on a worker task, so
                // exceptions thrown there are not caught by this try block.
                this.QueryDownload(strDownloadPath);
            }
            catch (Exception excp)
            {
                Logger.Info($"DownLoadiCloudData exception: {excp.ToString()}");
                // Shown as stopped, so no scan is reported or marked as completed.
                IsStopped = true;
                IsDownloadOrScanComplete = true;
                OkMessageDialogCustom.ShowMessage(excp.Message, "",
                    Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning,
                    App.Current.MainWindow);
                DataSelectVM.Instance.BeginShowDataView();
            }
            
        }

        /// <summary>
        /// True only when no entry is still loading and at least one entry has a non-zero Count.
        /// Counts 0, 0, 5 with nothing loading give true; all zeros give false.
        /// </summary>
        private bool CanDownLoadiCloudDataCommand(object arg)
        {
            return !DataTypes.Any(x => x.IsLoading) && !DataTypes.All(x => x.Count == 0);
        }

        /// <summary>
        /// Runs on a worker task. It builds the scan list from the ticked entries in DataTypes
        /// order, resets the per-run cache bookkeeping, points the analysis output at
        /// strDownloadPath and calls Scan. If a stop came in before the task ran, it only shows the
        /// data view.
        /// </summary>
        private void QueryDownload(string strDownloadPath)
        {
            Task.Run(() =>
            {
                if (IsStopped)
                {
                    DataSelectVM.Instance.BeginShowDataView();
                    return;
                }

                iCloudDataType allType = iCloudDataType.None;
                if (DataTypes.Any(x => x.IsSelected && x.SwitchType == DataManageType.Photos))
                {
                    allType |= iCloudDataType.Photos;
                    allType |= iCloudDataType.PhotosThumb;
                }

                var checkedList = DataTypes.Where(x => x.IsSelected);
                List<DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType> v =
                    new List<DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType>();
                // Ticking iCloud Drive and Notes gives v = [iCloudDrive, Notes], because entries
                // are visited in DataTypes order. Ticked kinds without a case here add nothing.
                foreach (var v_dm in checkedList)
                {
                    switch (v_dm.SwitchType)
                    {
                        case DataManageType.Notes:
                            allType |= iCloudDataType.Notes;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Notes);
                            break;
                        case DataManageType.Reminders:
                            allType |= iCloudDataType.Reminders;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Reminders);
                            break;
                        case DataManageType.Calendars:
                            allType |= iCloudDataType.Calendars;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Calendars);
                            break;
                        case DataManageType.Contacts:
                            allType |= iCloudDataType.Contacts;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Contacts);
                            break;
                        // For iCloud Drive, DataSelectVM.ReadiCloudLocalData also receives the
                        // download folder, before Scan is called.
                        case DataManageType.iCloud:
                            allType |= iCloudDataType.Disk;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.iCloudDrive);
                            // 不用再次建文件夹，上面已建
                            DataSelectVM.Instance.ReadiCloudLocalData(strDownloadPath);
                            break;
                        case DataManageType.Photos:
                            allType |= iCloudDataType.Photos;
                            allType |= iCloudDataType.PhotosThumb;
                            v.Add(DeviceProcessor.iCloud.Enums.Interlayers.iCloudDataType.Photos);
                            break;
                    }
                }

                // Clearing here restarts file numbering at _1 and makes UICache_ALL.json list only
                // this run's files. The analysis path is set before Scan because SaveToLocalCache
                // and ICloud_FinishEvent write into it.
                _listDuplicate.Clear();
                _dicLocalCache.Clear();
                CommonVar.iColudSavePath = strDownloadPath;
                SignIniCloudVM.Instance.iCloud.InitInfo.AnalysisPath = strDownloadPath;
                // The completion flags go to false here and stay false until ICloud_FinishEvent
                // sets them to true.
                Instance.ResetDataCompleteState();
                SignIniCloudVM.Instance.iCloud.Scan(v);
                // DownLoadItem is assigned only after Scan returns. It is the record that
                // SaveDownLoadDataAction later saves and Wrapper_eventAllTypeFinish stamps.
                var iCloudBackModel = new iCloudBackModel();
                iCloudBackModel.BackupAccount = UserName;
                iCloudBackModel.BackupPath = strDownloadPath;
                iCloudListVM.Instance.DownLoadItem = iCloudBackModel;
            });
        }
        #endregion

        #region ShowiCloud副界面
        private RelayCommand _showiCloudListCmd;

        public RelayCommand ShowiCloudListCmd
        {
            get
            {
                return _showiCloudListCmd ?? (_showiCloudListCmd = new RelayCommand(ShowiCloudList));
            }
        }

        /// <summary>
        /// Opens the newest saved record, by BackupDate, through iCloudListVM's scan command; with
        /// no saved records the command receives null.
        /// </summary>
        private void ShowiCloudList(object obj)
        {
            ICR_GAHelper.isLastList = true;
            SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                CoreFunc.Device_iCloud, null,
                0,
                GACategory.iCloud,
                GAction.Click_Load,
                new Dictionary<string, string>());
            iCloudListVM.Instance.ScanDataCommand.Execute(iCloudListVM.Instance.Items
                .OrderByDescending(x => x.BackupDate).FirstOrDefault());
        }

        #endregion
        #region RefreshCmd
        private RelayCommand _refreshCmd;
        public RelayCommand RefreshCmd
        {
            get { return _refreshCmd ?? (_refreshCmd = new RelayCommand(Refresh)); }
        }

        private bool CanRefreshCmd(object arg)
        {
            return !DataTypes.Any(x => x.IsLoading);
        }

        /// <summary>
        /// Reloads per-type item counts from iCloud. With the parameter "Refresh", only ticked
        /// entries are reset and queried; any other value, null included, resets and queries all
        /// six. Both buttons stay disabled until the continuation recomputes them.
        /// </summary>
        private void Refresh(object obj)
        {
            SignIniCloudVM.Instance.iCloud.ResetStopFlag();
            string strCmd = obj == null ? null : obj.ToString();
            DataTypes.ToList().ForEach(x =>
            {
                if (Equals("Refresh", strCmd))
                {
                    if (!x.IsSelected) return;
                }
                x.IsLoading = true;
                x.Count = 0;
            });
            CanRefresh = false;
            CanDownLoadiCloudData = false;
            Task.Run(() =>
            {
                // needProcessItems is captured before the parallel loop clears IsLoading, so it
                // lists exactly the entries reset above.
                var needProcessItems = DataTypes.Where(x => x.IsLoading).ToList();
                Stopwatch sw = Stopwatch.StartNew();
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    CoreFunc.Device_iCloud, null,
                    0,
                    GACategory.iCloud,
                    GAction.TriggerRead,
                    new Dictionary<string, string>()
                    {
                        {"Label1"    , strCmd}
                    });
                List<string> results = new List<string>();
                // Types are queried in parallel; with "Refresh", unticked entries are skipped and
                // left as they were. A type found in _types gets GetItemSize, and a throw leaves
                // -1. A negative result is recorded as a failure such as "Photos(-1)", and Count
                // keeps its reset 0; a non-negative one becomes Count. IsLoading is cleared
                // whatever the outcome.
                Parallel.ForEach(DataTypes, o =>
                {
                    if (Equals("Refresh", strCmd) && !o.IsSelected) return;
                    if (_types.TryGetValue(o.DataType, out var dataType))
                    {
                        int nNumber = -1;
                        try
                        {
                            nNumber = SignIniCloudVM.Instance.iCloud.GetItemSize(o.iCloudType);
                        }
                        catch
                        {

                        }
                        if (nNumber < 0)
                        {
                            results.Add($"{o.SwitchType}({nNumber})");
                        }
                        else
                        {
                            o.Count = nNumber;
                        }
                    }
                    o.IsLoading = false;
                }
                );

                // Label2 is Fail if any type failed, and Label3 then lists every processed type
                // with (-1). Label4 gives the counts, such as "Photos(12),Notes(3)", and Label5
                // the parameter.
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
                    CoreFunc.Device_iCloud, null,
                    0,
                    GACategory.iCloud,
                    GAction.ResultRead,
                    new Dictionary<string, string>()
                    {
                        {"Label1"    , sw.Elapsed.Seconds.ToString()},
                        { "Label2"   , results.Any()? "Fail":"Success"},
                        { "Label3"   , results.Any()? string.Join(",",needProcessItems.Select(x=>$"{x.SwitchType}(-1)")):null},
                        { "Label4"   , string.Join(",",needProcessItems.Select(x=>$"{x.SwitchType}({x.Count})"))},
                        {"Label5"    , strCmd}
                    });
            }).ContinueWith(t =>
            {
                // ContinueWith runs whether the task completed or faulted, so the buttons are
                // re-enabled from the recomputed rules in either case.
                CanRefresh = CanRefreshCmd(null);
                CanDownLoadiCloudData = CanDownLoadiCloudDataCommand(null);
            });
        }
        #endregion


        #endregion command

        #region Value
        /// <summary>
        /// Every cache file name issued since the last QueryDownload; SaveToLocalCache checks it to
        /// pick the next free index.
        /// </summary>
        private List<string> _listDuplicate = new List<string>();

        /// <summary>
        /// Maps each type key to its cache file names, for example "Note" to [UICache_Note_1.json,
        /// UICache_Note_2.json]; ICloud_FinishEvent serializes it as UICache_ALL.json.
        /// </summary>
        private Dictionary<string, List<string>> _dicLocalCache = new Dictionary<string, List<string>>();
        /// <summary>
        /// Lists the DataType values Refresh queries counts for; Refresh uses only whether a key is
        /// present. Each entry built by InitDataTypes has its DataType in this map, so all six are
        /// queried.
        /// </summary>
        private ConcurrentDictionary<BackupOptionType, iCloudDataNumber>
            _types = new ConcurrentDictionary<BackupOptionType, iCloudDataNumber>
            {
                [BackupOptionType.Protected] = iCloudDataNumber.Disk,
                [BackupOptionType.Photos] = iCloudDataNumber.Photo,
                [BackupOptionType.Notes] = iCloudDataNumber.Note,
                [BackupOptionType.Contacts] = iCloudDataNumber.Contact,
                [BackupOptionType.Calendar] = iCloudDataNumber.Event,
                [BackupOptionType.Reminders] = iCloudDataNumber.Reminder,
            };

        /// <summary>
        /// A single video tab shared by every InitDataManageDataTypes call and added right after
        /// the Photos tab whenever Photos is ticked. Its title is read once, when this view model
        /// is constructed.
        /// </summary>
        private DataModel video = new DataModel
        {
            TypeName = Components.LanSer.GetString(@"RecoverDevice_DataSelect_PhotoVideo"),
            ImgPath = @"/ICloudRecovery.Module;component/Themes/Images/iCloud/PhotoVideo.png",
            DataType = BackupOptionType.PhotoVideo,
            SwitchType = DataManageType.PhotoVideo,
            DataCategoryType = DataCategory.VideoPhoto
        };
        #endregion
    }


}
