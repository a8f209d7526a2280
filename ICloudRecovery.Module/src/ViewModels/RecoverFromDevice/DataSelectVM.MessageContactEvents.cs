/*
 * Takes per-item analysis callbacks for WeChat accounts, SMS conversations, calendar entries,
 * messenger contacts and contacts, and moves each onto the WPF UI thread with a synchronous
 * Dispatcher.Invoke at Background priority. Each handler builds a model from the incoming struct,
 * appends it to the matching singleton view model's item list and filter list, and bumps a running
 * counter kept in this partial class's fields. It then pushes that count to the DataManageVM type
 * entry and to the filter entries "0" (all), "1" (deleted) and "2" (not deleted), and calls
 * UpdateMainCheckStatus. On failure a handler logs the data as JSON and the exception, then
 * rethrows, so the caller of Invoke sees the error.
 */
#region

using System;
using System.Linq;
using AppService.Component;
using AppService.VVM;
using DeviceProcessor;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Service.Core;
using TS.ControlLibV2.Extends;
using TS.Foundation;
using TS.Foundation.Data.Backup;
using TS.Foundation.Message.iTunesDecrypt;
using UltDataLibs.DataAnalysis;
using System.Data;
using ICloudRecovery.Themes;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

#endregion

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase,
        IProgressor, //耗时操作进度反馈显示
                     //解密模块
        IHandle<iTunesBackupDecryptBeginMessage>,
        IHandle<iTunesBackupDecryptEndMessage>,
        IHandle<iTunesBackupDecryptProgressMessage>,
        IHandle<iTunesBackupDecryptErrorMessage>

    {
        /// <summary>
        /// 刷新附件文件夹下的文件类型项目
        /// </summary>
        /// <param name="attModelVm"></param>
        private void UpdateFolderCheckStatus(AttachmentsModelVM attModelVm)
        {
            // Only a fully checked folder changes: true becomes null, the partly checked state.
            // False and null are left as they are.
            if (attModelVm.IsChecked == true)
            {
                attModelVm.IsChecked = null;
            }
        }
        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has run this at Background
        /// priority, so accounts are added one at a time in arrival order.
        /// </summary>
        public void Wrap_eventAnalysisWechat(object sender, StructWechatData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // An account with no sessions is skipped entirely: it gets no index, list
                    // entry or filter.
                    if (data.sessions.Count == 0)
                    {
                        return;
                    }
                    // The counter is bumped before the label is built, so the first unnamed
                    // account is shown with index "1".
                    ++countWeChatAccount;
                    ChatListVM chatListVM = new ChatListVM(data, IMType.WeChat);
                    // Label precedence is wx_name, then phone, then the localized account text
                    // with the index. For example, a third account with empty wx_name and phone
                    // gets that text formatted with "3".
                    var filterNumber = string.IsNullOrEmpty(data.wx_name) ? (string.IsNullOrEmpty(data.phone) ? string.Format(Components.LanSer.GetString("ICR_ListView_filter_Account"), countWeChatAccount.ToString()) : data.phone) : data.wx_name;
                    var searchCode = data.user_md5;
                    chatListVM.UniqueIdentifyCode = searchCode;
                    // Filters are deduplicated by label. Two accounts that share a phone number
                    // get one filter entry, but both are still added to AccountItems below.
                    if (!WeChatAccountVM.Instance.NumberFiltersItems.Any(x => x.FiterStr.Equals(filterNumber)))
                    {
                        var FilterType = "";
                        // FilterType "0" marks a filter built from the generic account text; named
                        // or phone-labelled filters get an empty type.
                        if (string.IsNullOrEmpty(data.wx_name) && string.IsNullOrEmpty(data.phone))
                        {
                            FilterType = "0";
                        }
                        WeChatAccountVM.Instance.NumberFiltersItems.Add(new Manager.Message.NumberFilterModel
                        {
                            FiterType = FilterType,
                            FiterStr = filterNumber,
                            AccountIndex = countWeChatAccount.ToString(),
                            SearchCode = searchCode
                        });
                    }

                    // The account is added to both the full list and the list used for filtering,
                    // whatever the dedup result above.
                    WeChatAccountVM.Instance.AccountItems.Add(chatListVM);
                    WeChatAccountVM.Instance.AccountFileterList.Add(chatListVM);

                    // Selection is reset to the first account on every callback, so the counts
                    // below always describe the first account rather than the one just added.
                    WeChatAccountVM.Instance.SelectedChatListVM = WeChatAccountVM.Instance.AccountItems.FirstOrDefault();
                    var typeModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WeChat);
                    if (typeModel != null)
                    {
                        // The WeChat entry is found by SwitchType, not DataType as in the other
                        // handlers.
                        typeModel.TypeDataCount = WeChatAccountVM.Instance.SelectedChatListVM.Items.Count;
                    }
                    // Filter "0" counts all chats; "1" counts IsDeleted == true; "2" counts false
                    // and null alike, so "1" + "2" equals "0".
                    WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.Items.Count;
                    WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted == true);
                    WeChatAccountVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = WeChatAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted != true);
                    // The first number filter becomes the selection after each added account.
                    WeChatAccountVM.Instance.NumberSelectedFilter = WeChatAccountVM.Instance.NumberFiltersItems.First();
                    UpdateMainCheckStatus(DataManageType.WeChat);
                }
                catch (Exception exception)
                {
                    // The raw data is logged before the error so the failing record can be
                    // inspected.
                    Logger.Info(DeviceProcessor.Utils.JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisWechat", exception);
                    throw exception;
                }

            }));
        }
        /// <summary>
        /// One callback is one conversation. Each belong_number may feed several number filters,
        /// but only one ChatModel is created.
        /// </summary>
        public void Wrap_eventAnalysisSMS(object sender, StructSMSData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // A conversation with no messages adds nothing and leaves every count
                    // unchanged.
                    if (data.messages.Count == 0)
                    {
                        return;
                    }
                    foreach (var child in data.messages)
                    {
                        // belong_number can hold several numbers joined by "$#@!", and empty
                        // pieces are dropped. For example, "A$#@!$#@!B" gives ["A", "B"].
                        var list = child.belong_number.Split(new string[] { "$#@!" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < list.Length; i++)
                        {
                            string belong_number = list[i];
                            // Only numbers not yet listed create a filter, so countSMSPhoneNumber
                            // counts distinct numbers across all conversations.
                            if (!MessageVM.Instance.NumberFiltersItems.Any(x => x.FiterStr.Equals(belong_number)) && !string.IsNullOrEmpty(belong_number))
                            {
                                ++countSMSPhoneNumber;
                                MessageVM.Instance.NumberFiltersItems.Add(new Manager.Message.NumberFilterModel
                                {
                                    FiterType = "1",
                                    FiterStr = belong_number,
                                });
                                // The "all phones" entry, with FiterType "0", is relabelled with
                                // the distinct-number total. After three new numbers its text ends
                                // with "(3)".
                                var allPhones = MessageVM.Instance.NumberFiltersItems.FirstOrDefault(x => x.FiterType == "0");
                                if (allPhones != null)
                                {
                                    allPhones.FiterStr = Components.LanSer.GetString("ICR_ListView_filter_AllPhone") + $"({countSMSPhoneNumber})";
                                }
                            }
                        }
                    }


                    var chatModel = new ChatModel(data);
                    MessageVM.Instance.Items.Add(chatModel);
                    MessageVM.Instance.ChatsFileterList.Add(chatModel); // 过滤时使用
                    // smsCount counts conversations, not individual messages.
                    ++smsCount;
                    var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.Message);
                    if (dataModel != null)
                    {
                        dataModel.TypeDataCount = smsCount;
                    }
                    // The total comes from the running counter, while the deleted and not-deleted
                    // counts are recomputed by scanning Items.
                    MessageVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = smsCount;
                    MessageVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = MessageVM.Instance.Items.Count(x => x.IsDeleted == true);
                    MessageVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = MessageVM.Instance.Items.Count(x => x.IsDeleted != true);
                    UpdateMainCheckStatus(DataManageType.Messages);
                }
                catch (Exception exception)
                {
                    Logger.Info(DeviceProcessor.Utils.JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisSMS", exception);
                    throw exception;
                }
            }));
        }
        /// <summary>
        /// Unlike the SMS and WeChat handlers, there is no empty-data check here: every callback
        /// adds one entry.
        /// </summary>
        public void Wrap_eventAnalysisCalendar(object sender, StructCalendarData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    ++countCalendar;
                    // Attachment totals accumulate in fields across calls. This method only
                    // updates them and does not read them back.
                    countCalAttach += data.attachNum;
                    countCalAttachInvalid += data.attachInvalidNum;
                    countCalAttachNoPath += data.attachNoPathNum;
                    var calendarModel = new CalendarModel(data);
                    CalendarVM.Instance.Items.Add(calendarModel);
                    CalendarVM.Instance.CalendarFilterList.Add(calendarModel);
                    // Calendar counts go to the standard data types, matched by
                    // BackupOptionType.Calendar.
                    var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.Calendar);
                    if (dataModel != null)
                    {
                        dataModel.TypeDataCount = countCalendar;
                    }
                    CalendarVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = countCalendar;
                    CalendarVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = CalendarVM.Instance.Items.Count(x => x.IsDeleted == true);
                    CalendarVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = CalendarVM.Instance.Items.Count(x => x.IsDeleted != true);
                    UpdateMainCheckStatus(DataManageType.Calendars);
                }
                catch (Exception exception)
                {
                    Logger.Info(DeviceProcessor.Utils.JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisCalendar", exception);
                    throw exception;
                }
            }));
        }
        /// <summary>
        /// Messenger contacts reuse ContactModel with true as the second argument, and contacts in
        /// the next handler pass false.
        /// </summary>
        public void Wrap_eventAnalysisMessenger(object sender, StructContactData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    ++countMessenger;
                    var contactModel = new ContactModel(data, true);
                    MessengerVM.Instance.Items.Add(contactModel);
                    MessengerVM.Instance.ContactsFileterList.Add(contactModel);
                    // Messenger is listed among ThreePartDataTypeItems, matched by DataType rather
                    // than by SwitchType as WeChat is.
                    var dataModel = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.Messager);
                    if (dataModel != null)
                    {
                        dataModel.TypeDataCount = countMessenger;
                    }
                    // Each call recounts deleted and not-deleted items over the whole list, so the
                    // work grows with the number of items already added.
                    MessengerVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = countMessenger;
                    MessengerVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = MessengerVM.Instance.Items.Count(x => x.IsDeleted == true);
                    MessengerVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = MessengerVM.Instance.Items.Count(x => x.IsDeleted != true);
                    UpdateMainCheckStatus(DataManageType.Messenger);
                }
                catch (Exception exception)
                {
                    Logger.Info(DeviceProcessor.Utils.JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisMessenger", exception);
                    throw exception;
                }
            }));
        }
        /// <summary>
        /// Every callback adds exactly one contact; there is no deduplication of repeated records.
        /// </summary>
        public void Wrap_eventAnalysisContact(object sender, StructContactData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    ++contactCount;
                    var contactModel = new ContactModel(data, false);
                    ContactsVM.Instance.Items.Add(contactModel);
                    ContactsVM.Instance.ContactsFileterList.Add(contactModel);
                    // Contacts are counted in DataTypeItems under BackupOptionType.Contact.
                    var dataModel = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == BackupOptionType.Contact);
                    if (dataModel != null)
                    {
                        dataModel.TypeDataCount = contactCount;
                    }
                    ContactsVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "0").FilterCount = contactCount;
                    ContactsVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "1").FilterCount = ContactsVM.Instance.Items.Count(x => x.IsDeleted == true);
                    ContactsVM.Instance.FiltersItems.FirstOrDefault(x => x.FilterType == "2").FilterCount = ContactsVM.Instance.Items.Count(x => x.IsDeleted != true);
                    // Runs after the counts are set, so the main check state reflects the contact
                    // just added.
                    UpdateMainCheckStatus(DataManageType.Contacts);
                }
                catch (Exception exception)
                {
                    Logger.Info(DeviceProcessor.Utils.JsonUtil.ToJson(data));
                    Logger.Error("Wrap_eventAnalysisContact", exception);
                    throw exception;
                }
            }));
        }
    }
}
