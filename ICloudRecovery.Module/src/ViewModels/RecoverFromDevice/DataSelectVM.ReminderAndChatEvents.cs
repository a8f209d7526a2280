/*
 * Turns analysis callbacks for reminders and several chat apps into view-model entries, one record
 * per call. Each handler runs its work through a synchronous Dispatcher.Invoke at Background
 * priority, so the bound collections are changed on the UI thread. Each handler then bumps a
 * running counter, appends the new model to the lists of the matching singleton VM, updates the
 * matching bottom count in DataManageVM, and finally calls UpdateMainCheckStatus for that data
 * type. Viber, WhatsApp and KakaoTalk deliver one chat session per call. Kik and Line deliver a
 * whole account with its sessions and also keep an account filter list. A failing record is logged
 * as JSON and the exception is rethrown.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using AppService.VVM;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Service.Core;
using TS.Foundation;
using TS.Foundation.Message.iTunesDecrypt;
using DeviceProcessor.Utils;
using UltDataLibs;
using DataAnalysis = UltDataLibs.DataAnalysis;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    public partial class DataSelectVM : ViewModelBase, IProgressor, 
                                     IHandle<iTunesBackupDecryptBeginMessage>, IHandle<iTunesBackupDecryptEndMessage>, IHandle<iTunesBackupDecryptProgressMessage>, IHandle<iTunesBackupDecryptErrorMessage>
    {
        #region 提醒事件
        /// <summary>
        /// Called once per reminder record. The reminder is counted and shown whether or not it is
        /// marked deleted.
        /// </summary>
        public void Wrap_eventAnalysisReminder(object sender, DataAnalysis.StructReminderData data)
        {
            // Invoke blocks the calling thread until the delegate has run on the UI thread, so
            // records are added in the order they arrive.
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                try
                {
                    // The counter rises before the model is built, so the bottom count and the "0"
                    // filter include the current reminder.
                    countReminders++;
                    var model = new RemindersModel(data);
                    RemindersVM.Instance.Items.Add(model);
                    RemindersVM.Instance.ReminderFilterList.Add(model);

                    //底部计数
                    var data2 = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.DataType == TS.Foundation.Data.Backup.BackupOptionType.Reminders);
                    // If DataManageVM has no Reminders entry, the bottom count is skipped and the
                    // filter counts below are still updated.
                    if (data2 != null)
                    {
                        data2.TypeDataCount = countReminders;
                    }
                    // Filter "0" shows all reminders, "1" the deleted ones and "2" the rest. The
                    // last two are recounted over the whole Items list on every record. For
                    // example, 4 reminders with 1 deleted give 4, 1 and 3.
                    RemindersVM.Instance.FiltersItems.FirstOrDefault(x => "0".Equals(x.FilterType)).FilterCount = countReminders;
                    RemindersVM.Instance.FiltersItems.FirstOrDefault(x => "1".Equals(x.FilterType)).FilterCount = RemindersVM.Instance.Items.Count(x=>x.IsDeleted);
                    RemindersVM.Instance.FiltersItems.FirstOrDefault(x => "2".Equals(x.FilterType)).FilterCount = RemindersVM.Instance.Items.Count(x=>!x.IsDeleted);

                    // Runs only after the lists and counts above have been brought up to date for
                    // this record.
                    UpdateMainCheckStatus(DataManageType.Reminders);
                }
                catch (Exception ex)
                {
                    // The raw record is written as JSON before the error, so the input that failed
                    // can be read back from the log.
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisReminder), ex);
                    throw ex;
                }
            }));
        }
        #endregion

        #region viber事件
        /// <summary>
        /// Called once per Viber chat session; each non-empty session becomes one ChatVM.
        /// </summary>
        public void Wrap_eventAnalysisViberMsg(object sender, DataAnalysis.StructWechatSession data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                try
                {
                    // A session with no messages is dropped before the counter rises, so empty
                    // sessions never reach the list or the count.
                    if (data.messages.Count == 0)
                        return;
                    // countViberMsg counts sessions, not messages, so the bottom count shows how
                    // many Viber chats were added.
                    countViberMsg++;
                    var model = new ChatVM(data, IMType.Viber);
                    ViberAccountVM.Instance.SelectedChatListVM.Items.Add(model);
                    ViberAccountVM.Instance.SelectedChatListVM.FilterItems.Add(model);

                    //底部计数
                    var data2 = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Viber);
                    if (data2 != null)
                    {
                        data2.TypeDataCount = countViberMsg;
                    }
                    
                    UpdateMainCheckStatus(DataManageType.Viber);
                }
                catch (Exception ex)
                {
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisViberMsg), ex);
                    throw ex;
                }
            }));
        }
        #endregion

        #region whatsapp事件
        /// <summary>
        /// Same flow as Viber, but for WhatsApp, with its own counter and account VM.
        /// </summary>
        public void Wrap_eventAnalysisWhatsapp(object sender, DataAnalysis.StructWechatSession data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                // This empty-session check comes before the try block, so an empty session returns
                // without any logging.
                if (data.messages.Count == 0)
                    return;
                try
                {
                    var model = new ChatVM(data, IMType.WhatsApp);
                    WhatsAppAccountVM.Instance.SelectedChatListVM.Items.Add(model);
                    WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems.Add(model);

                    // Here the counter rises after the model is added to both lists, but before
                    // the bottom count reads it, so the shown number still includes this session.
                    countWhatsapp++;

                    //底部计数
                    var data2 = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.WhatsApp);
                    if (data2 != null)
                    {
                        data2.TypeDataCount = countWhatsapp;
                    }
                    
                    UpdateMainCheckStatus(DataManageType.WhatsApp);
                }
                catch (Exception ex)
                {
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisWhatsapp), ex);
                    throw ex;
                }
            }));
        }
        #endregion

        #region KakaoTalk事件
        /// <summary>
        /// Same flow as Viber, but for KakaoTalk sessions, which go into KakaoTalkVM.
        /// </summary>
        public void Wrap_eventAnalysisKakaoTalk(object sender, DataAnalysis.StructWechatSession data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                try
                {
                    // Empty sessions are skipped before counting.
                    if (data.messages.Count == 0)
                        return;
                    countKakaoTalk++;
                    var model = new ChatVM(data, IMType.KakaoTalk);
                    KakaoTalkVM.Instance.SelectedChatListVM.Items.Add(model);
                    KakaoTalkVM.Instance.SelectedChatListVM.FilterItems.Add(model);

                    //底部计数
                    var data2 = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.KakaoTalk);
                    if (data2 != null)
                    {
                        data2.TypeDataCount = countKakaoTalk;
                    }
                        
                    UpdateMainCheckStatus(DataManageType.KakaoTalk);
                }
                catch (Exception ex)
                {
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisKakaoTalk), ex);
                    throw ex;
                }
            }));
        }
        #endregion

        #region Kik事件
        /// <summary>
        /// Called once per Kik account. A single call can bring many sessions, which are all held
        /// in one ChatListVM.
        /// </summary>
        public void Wrap_eventAnalysisKik(object sender, DataAnalysis.StructWechatData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                try
                {
                    // An account with no sessions is skipped and does not use up an account index.
                    if (data.sessions.Count == 0)
                        return;
                    countKik++;
                    var model = new ChatListVM(data, IMType.Kik);
                    // The filter label is wx_name if it has text, else phone, else the localized
                    // account text filled with the running index. For example, a third account
                    // with neither value gets its label from countKik = 3.
                    string filterNumber = !String.IsNullOrEmpty(data.wx_name) ? data.wx_name
                                            : !String.IsNullOrEmpty(data.phone) ? data.phone
                                            : string.Format(AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_Account"), countKik.ToString());
                    // The same user_md5 value is stored on the account model and, below, as
                    // SearchCode on its filter entry.
                    string md5 = data.user_md5; //账户md5
                    model.UniqueIdentifyCode = md5; //账户md5

                    //有相同账户，即回复账户号 为""空号码的情况下会有多个账户
                    if (!KikAccountVM.Instance.NumberFiltersItems.Any(x => x.FiterStr.Equals(filterNumber)))
                    {
                        var filterType = string.Empty;
                        // FiterType "0" marks a label made from the index. Accounts with a name or
                        // phone keep an empty type.
                        if (string.IsNullOrEmpty(data.wx_name) && string.IsNullOrEmpty(data.phone))
                        {
                            filterType = "0";//未截取到wx_name情况下 账户适配
                        }
                        KikAccountVM.Instance.NumberFiltersItems.Add(new NumberFilterModel
                        {
                            FiterType = filterType,
                            FiterStr = filterNumber,
                            AccountIndex = countKik.ToString(),
                            SearchCode = md5
                        });
                    }

                    // Each account is appended, even if its label already had a filter entry.
                    KikAccountVM.Instance.AccountItems.Add(model);
                    KikAccountVM.Instance.AccountFileterList.Add(model);
                    // The selection is reset to the first account on every call, so the counts
                    // below always describe the first account and not the one just added.
                    KikAccountVM.Instance.SelectedChatListVM = KikAccountVM.Instance.AccountItems.FirstOrDefault();
                    //底部计数
                    var data2 = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Kik);
                    if (data2 != null)
                    {
                        // The bottom count is the number of items in the selected account, not the
                        // number of accounts. For example, if the first account has 5 items, the
                        // count stays 5 while later accounts arrive.
                        data2.TypeDataCount = KikAccountVM.Instance.SelectedChatListVM.Items.Count;
                    }

                    // The same all, deleted and not-deleted split as for reminders, taken over the
                    // selected account's items. For example, 5 items with 2 deleted give 5, 2 and
                    // 3.
                    KikAccountVM.Instance.FiltersItems.FirstOrDefault(x => "0".Equals(x.FilterType)).FilterCount = KikAccountVM.Instance.SelectedChatListVM.Items.Count;
                    KikAccountVM.Instance.FiltersItems.FirstOrDefault(x => "1".Equals(x.FilterType)).FilterCount = KikAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted);
                    KikAccountVM.Instance.FiltersItems.FirstOrDefault(x => "2".Equals(x.FilterType)).FilterCount = KikAccountVM.Instance.SelectedChatListVM.Items.Count(x => !x.IsDeleted);
                    // First() runs after the entry may have been added above, so the list holds at
                    // least one entry at this point, and the first filter is reselected each time.
                    KikAccountVM.Instance.NumberSelectedFilter = KikAccountVM.Instance.NumberFiltersItems.First();

                    UpdateMainCheckStatus(DataManageType.Kik);
                }
                catch (Exception ex)
                {
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisKik), ex);
                    throw ex;
                }
            }));
        }
        #endregion

        #region Line事件
        /// <summary>
        /// Line accounts follow exactly the Kik flow, using countLine and LineAccountVM.
        /// </summary>
        public void Wrap_eventAnalysisLine(object sender, DataAnalysis.StructWechatData data)
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                try
                {
                    // Accounts without sessions are skipped before the counter and index change.
                    if (data.sessions.Count == 0)
                        return;
                    countLine++;
                    var model = new ChatListVM(data, IMType.Line);
                    // The label is chosen as wx_name, then phone, then the localized text with
                    // this account's running index.
                    string filterNumber = !String.IsNullOrEmpty(data.wx_name) ? data.wx_name
                                            : !String.IsNullOrEmpty(data.phone) ? data.phone
                                            : string.Format(AppService.Component.Components.LanSer.GetString("ICR_ListView_filter_Account"), countLine.ToString());
                    string md5 = data.user_md5; //账户md5
                    model.UniqueIdentifyCode = md5; //账户md5

                    //有相同账户，即回复账户号 为""空号码的情况下会有多个账户
                    if (!LineAccountVM.Instance.NumberFiltersItems.Any(x => x.FiterStr.Equals(filterNumber)))
                    {
                        var filterType = string.Empty;
                        if (string.IsNullOrEmpty(data.wx_name) && string.IsNullOrEmpty(data.phone))
                        {
                            filterType = "0"; //未截取到wx_name情况下 账户适配
                        }
                        LineAccountVM.Instance.NumberFiltersItems.Add(new NumberFilterModel
                        {
                            FiterType = filterType,
                            FiterStr = filterNumber,
                            AccountIndex = countLine.ToString(),
                            SearchCode = md5
                        });
                    }

                    LineAccountVM.Instance.AccountItems.Add(model);
                    LineAccountVM.Instance.AccountFileterList.Add(model);
                    // Reselecting the first account keeps the counts below tied to it as more
                    // accounts are appended.
                    LineAccountVM.Instance.SelectedChatListVM = LineAccountVM.Instance.AccountItems.FirstOrDefault();

                    //底部计数
                    var data2 = DataManageVM.Instance.ThreePartDataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.Line);
                    if (data2 != null)
                    {
                        // Counts the items of the selected first account, not the number of Line
                        // accounts.
                        data2.TypeDataCount = LineAccountVM.Instance.SelectedChatListVM.Items.Count;
                    }
                        
                    // Filters "0", "1" and "2" get the total, deleted and not-deleted counts of
                    // the selected account's items.
                    LineAccountVM.Instance.FiltersItems.FirstOrDefault(x => "0".Equals(x.FilterType)).FilterCount = LineAccountVM.Instance.SelectedChatListVM.Items.Count;
                    LineAccountVM.Instance.FiltersItems.FirstOrDefault(x => "1".Equals(x.FilterType)).FilterCount = LineAccountVM.Instance.SelectedChatListVM.Items.Count(x => x.IsDeleted);
                    LineAccountVM.Instance.FiltersItems.FirstOrDefault(x => "2".Equals(x.FilterType)).FilterCount = LineAccountVM.Instance.SelectedChatListVM.Items.Count(x => !x.IsDeleted);
                    // The first number filter is selected again after every account is added.
                    LineAccountVM.Instance.NumberSelectedFilter = LineAccountVM.Instance.NumberFiltersItems.First();

                    UpdateMainCheckStatus(DataManageType.Line);
                }
                catch (Exception ex)
                {
                    // Logs the whole account record, sessions included, before the error is logged
                    // and the exception rethrown.
                    Logger.Info(JsonUtil.ToJson(data));
                    Logger.Error(nameof(this.Wrap_eventAnalysisLine), ex);
                    throw ex;
                }
            }));
        }
        #endregion
    }
}
