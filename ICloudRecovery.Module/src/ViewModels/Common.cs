/*
 * Static helpers shared by the recovery view models keep the selection checkboxes consistent
 * across levels. Item checks roll up into a tri-state (all, part, none) on one data-type entry,
 * and all entries roll up into the global select-all state and the print button.
 * SetAttachmentsSelect and SetAppDataTypesSelect each update one entry and then call
 * SelectAllSelecteCtlType, which in turn calls UpdatePrintStatus. Per-message check flags live in
 * IMMessageCheckedStateDic, which InitMessageChecked creates and ClearMessageChecked drops;
 * GetFullChatContentFromDB reads them to rebuild a chat's selected messages from SQLite. Other
 * helpers scroll the active chat view to its end and report the install site and recovery mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;
using AppService.Component;
using DeviceProcessor.Enums.Interlayers;
using Newtonsoft.Json;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Views.Content;
using ICloudRecovery.Module.Views.Manager.Line;
using ICloudRecovery.Module.Views.Manager.Message;
using ICloudRecovery.Module.Views.Manager.Viber;
using ICloudRecovery.Module.Views.Manager.WeChat;
using ICloudRecovery.Module.Views.Manager.Whatsapp;
using log4net;
using ILog = log4net.ILog;


namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// Stateless apart from its static fields, so every caller in the module shares the same
    /// selection dictionary and flags.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Named logger used only by UpdatePrintStatus to record exceptions it swallows.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger("public_class_Common");

        /// <summary>
        /// Per IM type, a list of message check flags indexed by a message's UniqId (true =
        /// checked). It stays null until InitMessageChecked runs, and ClearMessageChecked sets it
        /// back to null.
        /// </summary>
        public static Dictionary<IMType, List<bool>> IMMessageCheckedStateDic = null;
        public static int WritingDBCount = 0;

        /// <summary>
        /// 全选
        /// </summary>
        public static void SelectAllSelecteCtlType()
        {
            // Only entries that actually hold data count here; an entry with TypeDataCount 0
            // affects none of the totals, whatever its SelectedType.
            int dataTotal = DataManageVM.Instance.DataTypeItems.Count(x => x.TypeDataCount > 0) + DataManageVM.Instance.ThreePartDataTypeItems.Count(x => x.TypeDataCount > 0);

            int partCheckCount = DataManageVM.Instance.DataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.PartSelect) +
                DataManageVM.Instance.ThreePartDataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.PartSelect);

            int selectAllCheckCount = DataManageVM.Instance.DataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.AllSelect) +
                DataManageVM.Instance.ThreePartDataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.AllSelect);

            int unCheckCount = DataManageVM.Instance.DataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.UnSelect) +
                DataManageVM.Instance.ThreePartDataTypeItems.Count(x => x.TypeDataCount > 0 && x.SelectedType == DataSelectedType.UnSelect);

            // Example: three entries with data, all AllSelect, gives AllSelect; two AllSelect and
            // one UnSelect gives PartSelect. When no entry has data, dataTotal and
            // selectAllCheckCount are both 0, so the first branch wins and the result is
            // AllSelect.
            if (dataTotal == selectAllCheckCount)
            {
                DataManageVM.Instance.SelectAllSelectType = DataSelectedType.AllSelect;
            }
            else if (dataTotal == unCheckCount)
            {
                DataManageVM.Instance.SelectAllSelectType = DataSelectedType.UnSelect;
            }
            else
            {
                DataManageVM.Instance.SelectAllSelectType = DataSelectedType.PartSelect;
            }

            // The print button follows the current entry's state, so it is refreshed after every
            // roll-up.
            UpdatePrintStatus();
        }

        /// <summary>
        /// Recomputes the tri-state of the attachment entry that matches the attachment list
        /// currently shown, then rolls the change up to the global select-all state. Each case
        /// follows the same pattern: count all, checked and unchecked items, then pick AllSelect,
        /// UnSelect or PartSelect.
        /// </summary>
        public static void SetAttachmentsSelect()
        {
            // The currently displayed attachment tab decides which single entry is recalculated;
            // other entries keep their state.
            SelectedAttachType selectedAttType = AttachmentsVM.Instance.SelectedAttType;

            switch (selectedAttType)
            {
                case SelectedAttachType.Whatsapp:
                    int whatsappTotalCount = AttachmentsVM.Instance.WhatsAppAttachItems.Count;
                    // Checked and unchecked items are counted separately rather than derived from
                    // each other, and each count is compared with the total on its own.
                    int whatsappSelectAllCount = AttachmentsVM.Instance.WhatsAppAttachItems.Count(x => true == x.IsChecked);
                    int whatsappUnSelectAllCount = AttachmentsVM.Instance.WhatsAppAttachItems.Count(x => false == x.IsChecked);

                    // FirstOrDefault yields null when the list has no WhatsApp attachment entry,
                    // so the assignments below require that entry to exist in
                    // ThreePartDataTypeItems.
                    DataModel WhatsappCurDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsAppAttachment);

                    // An empty item list makes both counts 0, which equals the total of 0, so the
                    // entry becomes AllSelect. Example: 5 items with 2 checked and 3 unchecked
                    // matches neither total and gives PartSelect.
                    if (whatsappSelectAllCount == whatsappTotalCount)
                    {
                        WhatsappCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (whatsappUnSelectAllCount == whatsappTotalCount)
                    {
                        WhatsappCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        WhatsappCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.KakaoTalk:
                    int kakaoTalkTotalCount = AttachmentsVM.Instance.KakaoTalkAttachItems.Count;
                    int kakaoTalkSelectAllCount = AttachmentsVM.Instance.KakaoTalkAttachItems.Count(x => true == x.IsChecked);
                    int kakaoTalkUnSelectAllCount = AttachmentsVM.Instance.KakaoTalkAttachItems.Count(x => false == x.IsChecked);

                    // KakaoTalk attachments, like the other third-party apps, are kept in
                    // ThreePartDataTypeItems.
                    DataModel kakaoTalkCurDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalkAttachment);

                    if (kakaoTalkSelectAllCount == kakaoTalkTotalCount)
                    {
                        kakaoTalkCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (kakaoTalkUnSelectAllCount == kakaoTalkTotalCount)
                    {
                        kakaoTalkCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        kakaoTalkCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Line:
                    int lineTotalCount = AttachmentsVM.Instance.LineAttachItems.Count;
                    int lineSelectAllCount = AttachmentsVM.Instance.LineAttachItems.Count(x => true == x.IsChecked);
                    int lineUnSelectAllCount = AttachmentsVM.Instance.LineAttachItems.Count(x => false == x.IsChecked);

                    DataModel lineCurDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.LineAttachment);

                    if (lineSelectAllCount == lineTotalCount)
                    {
                        lineCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (lineUnSelectAllCount == lineTotalCount)
                    {
                        lineCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        lineCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Wechat:
                    int wechatTotalCount = AttachmentsVM.Instance.WeChatAttachItems.Count;
                    int wechatSelectAllCount = AttachmentsVM.Instance.WeChatAttachItems.Count(x => true == x.IsChecked);
                    int wechatUnSelectAllCount = AttachmentsVM.Instance.WeChatAttachItems.Count(x => false == x.IsChecked);

                    // WeChat maps to the WeChatAttachment entry in the third-party list.
                    DataModel weChatCurDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChatAttachment);

                    if (wechatSelectAllCount == wechatTotalCount)
                    {
                        weChatCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (wechatUnSelectAllCount == wechatTotalCount)
                    {
                        weChatCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        weChatCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Viber:
                    int viberTotalCount = AttachmentsVM.Instance.ViberAttachItems.Count;
                    int viberSelectAllCount = AttachmentsVM.Instance.ViberAttachItems.Count(x => true == x.IsChecked);
                    int viberUnSelectAllCount = AttachmentsVM.Instance.ViberAttachItems.Count(x => false == x.IsChecked);

                    DataModel viberCurDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.ViberAttachment);

                    if (viberSelectAllCount == viberTotalCount)
                    {
                        viberCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (viberUnSelectAllCount == viberTotalCount)
                    {
                        viberCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        viberCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Message:
                    int messageTotalCount = AttachmentsVM.Instance.MessageAttachItems.Count;
                    int messageSelectAllCount = AttachmentsVM.Instance.MessageAttachItems.Count(x => true == x.IsChecked);
                    int messageUnSelectAllCount = AttachmentsVM.Instance.MessageAttachItems.Count(x => false == x.IsChecked);

                    // Messages, Notes, Reminders and Calendars are built-in data types, so their
                    // attachment entries are looked up in DataTypeItems instead of
                    // ThreePartDataTypeItems.
                    DataModel messageCurDataTypeModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.MessagesAttachment);

                    if (messageSelectAllCount == messageTotalCount)
                    {
                        messageCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (messageUnSelectAllCount == messageTotalCount)
                    {
                        messageCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        messageCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Note:
                    int noteTotalCount = AttachmentsVM.Instance.NotesAttachItems.Count;
                    int noteSelectAllCount = AttachmentsVM.Instance.NotesAttachItems.Count(x => true == x.IsChecked);
                    int noteUnSelectAllCount = AttachmentsVM.Instance.NotesAttachItems.Count(x => false == x.IsChecked);

                    // The Note tab reads NotesAttachItems and updates the NotesAttachment entry.
                    DataModel noteCurDataTypeModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.NotesAttachment);

                    if (noteSelectAllCount == noteTotalCount)
                    {
                        noteCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (noteUnSelectAllCount == noteTotalCount)
                    {
                        noteCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        noteCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Reminder:
                    int reminderTotalCount = AttachmentsVM.Instance.ReminderAttachItems.Count;
                    int reminderSelectAllCount = AttachmentsVM.Instance.ReminderAttachItems.Count(x => true == x.IsChecked);
                    int reminderUnSelectAllCount = AttachmentsVM.Instance.ReminderAttachItems.Count(x => false == x.IsChecked);

                    // The Reminder tab reads ReminderAttachItems and updates the
                    // RemindersAttachment entry.
                    DataModel reminderCurDataTypeModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.RemindersAttachment);

                    if (reminderSelectAllCount == reminderTotalCount)
                    {
                        reminderCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (reminderUnSelectAllCount == reminderTotalCount)
                    {
                        reminderCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        reminderCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.Calendar:
                    int calendarTotalCount = AttachmentsVM.Instance.CalendarAttachItems.Count;
                    int calendarSelectAllCount = AttachmentsVM.Instance.CalendarAttachItems.Count(x => true == x.IsChecked);
                    int calendarUnSelectAllCount = AttachmentsVM.Instance.CalendarAttachItems.Count(x => false == x.IsChecked);

                    // The Calendar tab reads CalendarAttachItems and updates the
                    // CalendarsAttachment entry.
                    DataModel calendarCurDataTypeModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.CalendarsAttachment);

                    if (calendarSelectAllCount == calendarTotalCount)
                    {
                        calendarCurDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (calendarUnSelectAllCount == calendarTotalCount)
                    {
                        calendarCurDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        calendarCurDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                // Any other tab, including the app media tabs handled by SetAppDataTypesSelect,
                // changes no entry here; the global state is still recomputed below.
                default:
                    break;
            }
            // Runs after the switch so the global checkbox and print button reflect the entry that
            // was just changed.
            SelectAllSelecteCtlType();
        }


        /// <summary>
        /// App media counterpart of SetAttachmentsSelect. It finds the AppMediaFilesVM for the
        /// displayed media kind, derives the tri-state from its items, writes it to the matching
        /// ThreePartDataTypeItems entry, then rolls up the global state.
        /// </summary>
        public static void SetAppDataTypesSelect()
        {
            SelectedAttachType selectedAttType = AttachmentsVM.Instance.SelectedAttType;

            switch (selectedAttType)
            {
                case SelectedAttachType.AppPhoto:
                    // Requires an AppDataItems entry for this media type; FirstOrDefault gives
                    // null otherwise, and the FilterList access below would then fail.
                    AppMediaFilesVM appPhotoMediaFileVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppPhoto);

                    // Counts run over FilterList, the filtered item list, so the tri-state
                    // describes only the items that list holds.
                    int appPhotoAllTotalCount = appPhotoMediaFileVM.FilterList.Count;
                    int appPhotoAllSelectAllCount = appPhotoMediaFileVM.FilterList.Count(x => true == x.IsChecked);
                    int appPhotoAllUnSelectAllCount = appPhotoMediaFileVM.FilterList.Count(x => false == x.IsChecked);

                    DataModel photoAppDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppPhotos);

                    // With an empty FilterList, all three counts are 0, so the entry becomes
                    // AllSelect, as it does for attachments.
                    if (appPhotoAllSelectAllCount == appPhotoAllTotalCount)
                    {
                        photoAppDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (appPhotoAllUnSelectAllCount == appPhotoAllTotalCount)
                    {
                        photoAppDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        photoAppDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.AppVideo:
                    // The video, audio and document cases repeat the photo logic against their own
                    // media type and entry.
                    AppMediaFilesVM appVideoMediaFileVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppVideo);

                    int appVideoAllTotalCount = appVideoMediaFileVM.FilterList.Count;
                    int appVideoAllSelectAllCount = appVideoMediaFileVM.FilterList.Count(x => true == x.IsChecked);
                    int appVideoAllUnSelectAllCount = appVideoMediaFileVM.FilterList.Count(x => false == x.IsChecked);

                    DataModel videoAppDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppVideos);

                    if (appVideoAllSelectAllCount == appVideoAllTotalCount)
                    {
                        videoAppDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (appVideoAllUnSelectAllCount == appVideoAllTotalCount)
                    {
                        videoAppDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        videoAppDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.AppAudio:
                    AppMediaFilesVM appAudioMediaFileVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppAudio);

                    int appAudioAllTotalCount = appAudioMediaFileVM.FilterList.Count;
                    int appAudioAllSelectAllCount = appAudioMediaFileVM.FilterList.Count(x => true == x.IsChecked);
                    int appAudioAllUnSelectAllCount = appAudioMediaFileVM.FilterList.Count(x => false == x.IsChecked);

                    DataModel audioAppDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppAudios);

                    if (appAudioAllSelectAllCount == appAudioAllTotalCount)
                    {
                        audioAppDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (appAudioAllUnSelectAllCount == appAudioAllTotalCount)
                    {
                        audioAppDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        audioAppDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                case SelectedAttachType.AppDocument:
                    AppMediaFilesVM appDocumentsMediaFileVM = AttachmentsVM.Instance.AppDataItems.FirstOrDefault(x => x.AppmediaType == FileMediaType.AppDocument);

                    int appDocumentsAllTotalCount = appDocumentsMediaFileVM.FilterList.Count;
                    int appDocumentsAllSelectAllCount = appDocumentsMediaFileVM.FilterList.Count(x => true == x.IsChecked);
                    int appDocumentsAllUnSelectAllCount = appDocumentsMediaFileVM.FilterList.Count(x => false == x.IsChecked);

                    DataModel appDocumentsAppDataTypeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.AppDocuments);

                    if (appDocumentsAllSelectAllCount == appDocumentsAllTotalCount)
                    {
                        appDocumentsAppDataTypeModel.SelectedType = DataSelectedType.AllSelect;
                    }
                    else if (appDocumentsAllUnSelectAllCount == appDocumentsAllTotalCount)
                    {
                        appDocumentsAppDataTypeModel.SelectedType = DataSelectedType.UnSelect;
                    }
                    else
                    {
                        appDocumentsAppDataTypeModel.SelectedType = DataSelectedType.PartSelect;
                    }
                    break;
                default:
                    break;
            }
            // Same roll-up as in SetAttachmentsSelect, run whatever tab is shown.
            SelectAllSelecteCtlType();
        }

        /// <summary>
        /// 滚动至会话末尾
        /// </summary>
        public static void ScrollToViewEnd()
        {
            // Scrolls the conversation in the currently selected data-type view to its bottom. The
            // view is tested against each chat view type in turn, and only a matching type has its
            // message list scrolled.
            WeChatView weChatView;
            LineView lineView;
            ViberView viberView;
            WhatsAppView whatsAppView;
            MessageView messageView;

            // The assignment inside the condition keeps the cast result for use in the block; a
            // view of any other type gives null and the block is skipped.
            if ((weChatView = (DataManageVM.Instance.SelectedDataTypeView as WeChatView)) != null)
            {
                // The ScrollViewer is looked up inside the message items control. A null result,
                // for example when none is found under ic_Messages, just skips the scroll.
                ScrollViewer scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(weChatView.ic_Messages);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
            }

            if ((lineView = (DataManageVM.Instance.SelectedDataTypeView as LineView)) != null)
            {
                ScrollViewer scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(lineView.ic_Messages);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
            }

            if ((viberView = (DataManageVM.Instance.SelectedDataTypeView as ViberView)) != null)
            {
                ScrollViewer scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(viberView.ic_Messages);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
            }

            if ((whatsAppView = (DataManageVM.Instance.SelectedDataTypeView as WhatsAppView)) != null)
            {
                ScrollViewer scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(whatsAppView.ic_Messages);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
            }

            if ((messageView = (DataManageVM.Instance.SelectedDataTypeView as MessageView)) != null)
            {
                // MessageView exposes its message list as list rather than ic_Messages, so its
                // ScrollViewer is searched under that control.
                ScrollViewer scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(messageView.list);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// Shared mouse position that starts at (0, 0) until a caller stores one.
        /// </summary>
        public static Point recordMousePosition { get; set; } = new Point(0, 0);

        /// <summary>
        /// 初始化消息选中状态
        /// </summary>
        public static void InitMessageChecked()
        {
            // Replaces any previous dictionary, so all earlier message check flags are discarded.
            // Each of the seven IM types starts with an empty list, which GetFullChatContentFromDB
            // treats as having no checked messages.
            IMMessageCheckedStateDic = new Dictionary<IMType, List<bool>>();
            IMMessageCheckedStateDic.Add(IMType.WeChat, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.WhatsApp, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.Line, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.Viber, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.Instagram, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.KakaoTalk, new List<bool>());
            IMMessageCheckedStateDic.Add(IMType.Kik, new List<bool>());
        }

        /// <summary>
        /// 判断是否是History模式 true表示是，false表示否
        /// </summary>
        public static bool isImHistoryMode { get; set; } = false;

        public static bool IsNeedExecuteSearch = false;
        public static bool IsTrustSuccess = false;
        public static bool IsBackupFailedByCloseApp = false;


        /// <summary>
        /// 购买产品入口
        /// </summary>
        /// <param name="clickFunctionType">表示点击位置为游客模块或者会员模块</param>
        /// <param name="coreFunc">核心功能名称</param>
        /// <param name="buyJump">直接跳转Page类型</param>
        /// <param name="buyIndirectJump">间接跳转Page类型，比如由备份完成界面跳转到选择页，然后选择页重新跳转回搜索页面</param>
        public static void BuyProduct(ClickFunctionType clickFunctionType = ClickFunctionType.Public, CoreFunc coreFunc = CoreFunc.None, BuyJumpType buyJump = BuyJumpType.None, BuyIndirectJumpType buyIndirectJump = BuyIndirectJumpType.None)
        {
            // Whatever the arguments, the purchase is handed straight to iCloudMethodAction.OnBuy.
            iCloudMethodAction.OnBuy();
        }

        public static void ClearMessageChecked()
        {
            // Afterwards GetFullChatContentFromDB cannot take its part-select path until
            // InitMessageChecked has run again, because that path reads this dictionary.
            IMMessageCheckedStateDic = null;
            // Requests a collection straight away so that the dropped per-message lists can be
            // reclaimed.
            FlushMemory();
        }

        /// <summary>
        /// 回收垃圾内存
        /// </summary>
        public static void FlushMemory()
        {
            // GC.Collect with no arguments forces a blocking collection of all generations, which
            // can pause the UI thread when called from it.
            System.GC.Collect();
        }

        /// <summary>
        /// 判断是否为 ts 站点安装使用
        /// </summary>
        public static bool IsTsSite
        {
            get
            {
                // Compares with the current culture and ignores case, so "TS" also matches. When
                // GetSite falls back to an empty string, this is false.
                return GetSite().Equals("ts", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// 判断是否为Fensania安装使用
        /// </summary>
        public static bool IsFensaniaSite
        {
            get
            {
                // Same case-insensitive check as IsTsSite, against the site value "galtanix".
                return GetSite().Equals("galtanix", StringComparison.CurrentCultureIgnoreCase);
            }
        }


        /// <summary>
        /// 商家站点
        /// </summary>
        public static string GetSite()
        {
            // Any exception thrown while reading the configured site is swallowed and turns into
            // an empty string, so callers get a string instead of an exception.
            try
            {
                return Components.AppConfig.Site;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 更新打印按钮显示状态
        /// </summary>
        public static void UpdatePrintStatus()
        {
            try
            {
                // Any failure here, such as a missing SelectedModel, is caught below and logged,
                // and the print button is left as it was.
                var curDataType = DataManageVM.Instance.SelectedModel.SwitchType;

                // The entry for the current type is searched in the built-in list first, then in
                // the third-party list.
                DataModel model = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == curDataType);
                if (model == null)
                {
                    model = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == curDataType);
                }

                // When neither list holds the current type, the button is left untouched.
                if (model == null) return;

                SearchContentView scv;

                // Only a SearchContentView filter panel has a print button to update; any other
                // panel is skipped.
                if ((scv = DataManageVM.Instance.DataFileterView as SearchContentView) != null)
                {
                    // Printing is enabled for AllSelect and PartSelect, and disabled only when
                    // nothing of the current type is selected.
                    scv.SetPrintButtonEnable(model.SelectedType != DataSelectedType.UnSelect);
                }
            }
            catch (Exception e)
            {
                _logger.Error("UpdatePrintStatus ex: " + e.ToString());
            }
        }

        /// <summary>
        /// 从数据库重新获取完整的会话信息
        /// </summary>
        public static List<MsgModel> GetFullChatContentFromDB(ChatVM cvm, out AppType appType)
        {
            // Maps the chat's IM type to the message model class used for the database query and
            // to the AppType returned through appType. An unlisted IM type leaves the model type
            // null and appType Unknown.
            Type msgModelType = null;
            appType = AppType.Unknown;

            switch (cvm.ImType)
            {
                case IMType.WeChat:
                    msgModelType = typeof(WeChatMessageModel);
                    appType = AppType.WeChat;
                    break;
                case IMType.WhatsApp:
                    msgModelType = typeof(WhatsAppMessageModel);
                    appType = AppType.WhatsApp;
                    break;
                case IMType.KakaoTalk:
                    msgModelType = typeof(KakaoTalkMessageModel);
                    appType = AppType.KakaoTalk;
                    break;
                case IMType.Viber:
                    msgModelType = typeof(ViberMessageModel);
                    appType = AppType.Viber;
                    break;
                case IMType.Line:
                    msgModelType = typeof(LineMessageModel);
                    appType = AppType.Line;
                    break;
                case IMType.Instagram:
                    msgModelType = typeof(InstagramMessageModel);
                    appType = AppType.Instagram;
                    break;
                case IMType.Kik:
                    msgModelType = typeof(KikMessageModel);
                    appType = AppType.Kik;
                    break;
                default:
                    break;
            }
            // All messages of the chat are loaded and sorted by SendTime, oldest first, before any
            // filtering, so the result keeps chronological order.
            List<MsgModel> msgs = SqliteDBHelper.Instance.GetMessageListByChatId(cvm.ChatId, msgModelType).OrderBy(x => x.SendTime).ToList();

            // A part-selected chat needs per-message flags; AllSelect and UnSelect chats are
            // handled in bulk in the else branch.
            if (DataSelectedType.PartSelect.Equals(cvm.SelectedType))
            {
                // Requires InitMessageChecked to have run, since the dictionary is null otherwise.
                // If the IM type has no list, the full message list is returned with IsSelected
                // left as loaded.
                if (IMMessageCheckedStateDic.ContainsKey(cvm.ImType))
                {
                    List<bool> curImMsgCheckedList = IMMessageCheckedStateDic[cvm.ImType];

                    List<MsgModel> checkedMsgs = new List<MsgModel>();
                    foreach (MsgModel msg in msgs)
                    {
                        // UniqId indexes the flag list, and messages whose UniqId lies beyond its
                        // end are dropped. Example: flags [true, false, true] with UniqIds 0, 1, 2
                        // and 5 keep messages 0 and 2; 1 is unchecked and 5 has no flag.
                        if (curImMsgCheckedList.Count > msg.UniqId)
                        {
                            // The flag is copied onto the message before filtering, so the
                            // messages returned carry IsSelected = true.
                            msg.IsSelected = curImMsgCheckedList[msg.UniqId];
                            if (msg.IsSelected)
                            {
                                checkedMsgs.Add(msg);
                            }
                        }
                    }

                    // Only the checked messages are returned, still in SendTime order.
                    msgs = checkedMsgs;
                }
            }
            else
            {
                // AllSelect marks every message selected. Any other state marks them all
                // unselected, but the full list is still returned.
                bool selectStatus = cvm.SelectedType == DataSelectedType.AllSelect;
                msgs.ForEach(x => x.IsSelected = selectStatus);
            }

            return msgs;
        }

        /// <summary>
        /// History mode always counts as a history backup. IMBackupRestore counts only when
        /// isImHistoryMode is set, and every other mode returns false.
        /// </summary>
        public static bool IsHistoryBackup()
        {
            bool bReturn = false;

            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.History)
            {
                bReturn = true;
            }
            else if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.IMBackupRestore)
            {
                bReturn = isImHistoryMode;
            }

            return bReturn;
        }
    }
}
