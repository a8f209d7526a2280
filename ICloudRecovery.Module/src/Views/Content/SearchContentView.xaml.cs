/*
 * Code-behind for a shared search and filter bar that sits above several data-category lists;
 * which category it serves is decided at run time by testing the type of its DataContext. On load,
 * and whenever the language service reports a change, it rewrites the display text of the items in
 * the two filter combo boxes from localized resources. Clearing the search box re-applies the
 * selected filter through the current view model's filter command. The print button first gates
 * non-paying users behind an upgrade dialog. Otherwise it gathers the selected chats and messages
 * into print sessions and hands them to DataManageVM for printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using ICloudRecovery.Module.Model;
using TS.UI.Presentations;
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using ICloudRecovery.Module.ViewModels.Manager.Message;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.Manager.Call;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Videos;
using ICloudRecovery.Module.ViewModels.Manager.Music;
using ICloudRecovery.Module.ViewModels.Manager.Voice;
using ICloudRecovery.Module.ViewModels.Manager.Safari;
using ICloudRecovery.Module.ViewModels.Manager.Reminders;
using ICloudRecovery.Module.ViewModels;
using DeviceProcessor.Enums.Interlayers;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;

namespace ICloudRecovery.Module.Views.Content
{
    /// <summary>
    /// SearchContentView.xaml 的交互逻辑
    /// </summary>
    public partial class SearchContentView : UserControl
    {
        public ClearUpSearchedDataEvent clearUpSearchedDataEventHandler;
        public SearchContentView()
        {
            // Named parts used below (cb_change, cb_NumberFilter, btn_print) come from the XAML
            // and exist only after InitializeComponent has run.
            this.InitializeComponent();
            // Removing each handler before adding it keeps exactly one subscription, even if this
            // code runs more than once for the same instance.
            this.Loaded -= SearchContentView_Loaded;
            this.Loaded += SearchContentView_Loaded;
            this.Unloaded -= SearchContentView_Unloaded;
            this.Unloaded += SearchContentView_Unloaded;
        }
        private void SearchContentView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= SearchContentView_Unloaded;
            this.Unloaded -= SearchContentView_Unloaded;
            // Stops the language service from calling back into a view that is no longer in the
            // visual tree. It uses the _languageSer reference that was stored when the view was
            // loaded.
            _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        /// <summary>
        /// Language service resolved from the IoC container on every Loaded event. It is kept in a
        /// field so that Unloaded can detach from the same instance it attached to.
        /// </summary>
        AppService.Component.ILanguageService _languageSer;
        /// <summary>
        /// Attaches to language changes and then localizes the filter items at once, so their text
        /// matches the current language even if the language changed while the view was unloaded.
        /// The body does the same work as LanguageChangedEventHandler, so any change to one must be
        /// copied to the other.
        /// </summary>
        private void SearchContentView_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolved again on each load rather than in the constructor; a null result skips the
            // subscription but still lets the filter text be refreshed below.
            _languageSer = IoC.Get<ILanguageService>();
            if (_languageSer != null)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
            // The null-conditional count check skips the block when no items exist. Every item in
            // ItemsSource is then treated as a FilterModel.
            if (cb_change.Items?.Count > 0)
            {
                foreach (var item in cb_change.ItemsSource)
                {
                    var filterModel = item as FilterModel;
                    // FilterType is a string code: "0" means show all, "1" means deleted only and
                    // "2" means existing only. Any other code keeps its current FilterName.
                    switch (filterModel.FilterType)
                    {
                        case "0":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowAll");
                            break;
                        case "1":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowDeleted");
                            break;
                        case "2":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowExisted");
                            break;
                        default:
                            break;
                    }
                }
            }
            if (cb_NumberFilter.Items?.Count > 0)
            {
                // Message, call and FaceTime lists use a single "all numbers" entry, while WeChat
                // and Line lists use one "all" entry per account; other view models leave the
                // number filter text as it is.
                if (this.DataContext is MessageVM || this.DataContext is CallVM
                    || this.DataContext is FaceTimeVM)
                {
                    foreach (var item in cb_NumberFilter.ItemsSource)
                    {
                        var filterModel = item as NumberFilterModel;
                        

                        // Only the first item is ever looked at. If it is not the type "0" entry
                        // the loop stops, and if it is, the loop stops after it is renamed.
                        if (filterModel.FiterType != "0")
                        {
                            break;
                        }

                        // Keeps any count suffix that starts at the first '('. For example, "Tous
                        // (12)" becomes the localized "all phones" text followed by "(12)".
                        // Everything before the parenthesis, including a separating space, is
                        // replaced.
                        if (filterModel.FiterStr.Contains("("))
                        {
                            filterModel.FiterStr = Components.LanSer.GetString("ListView_filter_AllPhone") + filterModel.FiterStr.Substring(filterModel.FiterStr.IndexOf('('));
                        }
                        else
                        {
                            filterModel.FiterStr = Components.LanSer.GetString("ListView_filter_AllPhone");
                        }                        
                        break;
                    }
                }
                else if (this.DataContext is WeChatAccountVM || this.DataContext is LineAccountVM)
                {
                    // Unlike the branch above, this loop visits every item, because each account
                    // contributes its own type "0" entry.
                    foreach (var item in cb_NumberFilter.ItemsSource)
                    {
                        var filterModel = item as NumberFilterModel;

                        if (filterModel.FiterType.Equals("0"))
                        {
                            // The localized resource is used as a composite format string, and the
                            // entry's AccountIndex fills the {0} slot. For example, a pattern of
                            // "Account {0}" with index 2 gives "Account 2".
                            filterModel.FiterStr = string.Format(Components.LanSer.GetString("ListView_filter_Account"), filterModel.AccountIndex);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Raised by the language service after it has been attached in SearchContentView_Loaded.
        /// It re-runs the same renaming so open filter lists switch language without reloading the
        /// view.
        /// </summary>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if (cb_change.Items?.Count > 0)
            {
                foreach (var item in cb_change.ItemsSource)
                {
                    var filterModel = item as FilterModel;
                    // Same code mapping as on load: "0", "1" and "2" get their localized names,
                    // and other codes are left untouched.
                    switch (filterModel.FilterType)
                    {
                        case "0":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowAll");
                            break;
                        case "1":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowDeleted");
                            break;
                        case "2":
                            filterModel.FilterName = Components.LanSer.GetString("ListView_filter_ShowExisted");
                            break;
                        default:
                            break;
                    }
                }
            }
            if (cb_NumberFilter.Items?.Count > 0)
            {
                if (this.DataContext is MessageVM || this.DataContext is CallVM
                    || this.DataContext is FaceTimeVM)
                {
                    foreach (var item in cb_NumberFilter.ItemsSource)
                    {
                        var filterModel = item as NumberFilterModel;


                        // As on load, only the first number-filter item is renamed, and only when
                        // it is the type "0" entry.
                        if (filterModel.FiterType != "0")
                        {
                            break;
                        }

                        // Any "(n)" suffix is carried over behind the new localized prefix, so the
                        // shown count survives the language switch.
                        if (filterModel.FiterStr.Contains("("))
                        {
                            filterModel.FiterStr = Components.LanSer.GetString("ListView_filter_AllPhone") + filterModel.FiterStr.Substring(filterModel.FiterStr.IndexOf('('));
                        }
                        else
                        {
                            filterModel.FiterStr = Components.LanSer.GetString("ListView_filter_AllPhone");
                        }
                        break;
                    }
                }
                else if (this.DataContext is WeChatAccountVM || this.DataContext is LineAccountVM)
                {
                    foreach (var item in cb_NumberFilter.ItemsSource)
                    {
                        var filterModel = item as NumberFilterModel;

                        // Each account's type "0" entry is rebuilt from the localized pattern and
                        // its AccountIndex.
                        if (filterModel.FiterType.Equals("0"))
                        {
                            filterModel.FiterStr = string.Format(Components.LanSer.GetString("ListView_filter_Account"), filterModel.AccountIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 搜索框改变后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tb_searchKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts only when the box becomes empty, meaning it was cleared. Typing non-empty text
            // does nothing in this handler.
            var tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Text))
            {
                // Each supported view model exposes its own TextChangeFilterCommand, so the type
                // test picks which one runs. The first matching type wins, and a DataContext of
                // any other type is ignored.
                if (tb.DataContext is PhotoVideoManageVM v1)
                {
                    // The combo box selection is passed so the list returns to the active
                    // show-all, deleted or existing filter with no search text applied.
                    v1.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is PhotoManagerVM v2)
                {
                    v2.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is CalendarVM v3)
                {
                    v3.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is RemindersVM v4)
                {
                    v4.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is CallVM v5)
                {
                    v5.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is FaceTimeVM v6)
                {
                    v6.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is ViberCallVM v7)
                {
                    v7.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is ContactsVM v8)
                {
                    v8.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is MessageVM v9)
                {
                    v9.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is NoteVM v10)
                {
                    v10.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is SafariBookmarkVM v11)
                {
                    v11.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is SafariHistoryVM v12)
                {
                    v12.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is VoiceMailVM v13)
                {
                    v13.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is VoiceMemoVM v14)
                {
                    v14.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is WeChatAccountVM v15)
                {
                    v15.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is LineAccountVM v16)
                {
                    v16.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is ViberAccountVM v17)
                {
                    v17.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is WhatsAppAccountVM v18)
                {
                    v18.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is KakaoTalkVM v19)
                {
                    v19.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is MessengerVM v20)
                {
                    v20.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is CalculatorVM v21)
                {
                    v21.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is VideoManagerVM v22)
                {
                    v22.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
                else if (tb.DataContext is MusicManagerVM v23)
                {
                    v23.TextChangeFilterCommand.Execute(cb_change.SelectedItem);
                }
            }
        }

        private void DownBtn_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Btn_print_Click(object sender, RoutedEventArgs e)
        {
            // Sends a click-print analytics event whose label is the SwitchType of the currently
            // selected model. This happens before the payment check, so both paying and non-paying
            // users are counted.
            SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(Module.Manager.GACategory.Print, Module.Manager.GAction.Click_Print,
                   new Dictionary<string, string>() { { "Label1", (DataManageVM.Instance.SelectedModel.SwitchType).ToString() } });

            // Non-paying users get the purchase analytics events and the upgrade dialog, and the
            // handler returns without building or printing anything.
            if (!iCloudMethodAction.IsPayUser)
            {
                // These static labels are set before the dialog opens, so ICR_GAHelper holds the
                // source of the upgrade prompt for any later purchase reporting.
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Print";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, Module.Manager.GACategory.AllPurchase, Module.Manager.GAction.Show_Buy, new Dictionary<string, string>() { { "Label1", "Upgrade" }, { "Label2", "Upgrade_Print" } });
                iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>() { { "Label1", "Upgrade" }, { "Label2", "Upgrade_Print" } });
                // The dialog is centered on the main window and opened with the "DataPrint" limit.
                iCloudMethodAction.iCloudRegisterLimitDialog(new RegisterLimitDialogRequest() { Owner = App.Current.MainWindow, StartupLocation = WindowStartupLocation.CenterOwner, LimitValue = "DataPrint", GetShowUpgradeSource = Enum.ShowUpgradeSource.ClickRecover });
                return;
            }
            // Collects one PrintOneSession per selected chat. Each session has an empty title, the
            // chat's display name, and only the messages whose IsSelected flag is set.
            var datas = new List<PrintOneSession>();
            Button btn = sender as Button;
            if (btn != null)
            {
                // The message list is read from the MessageVM singleton, not from the pattern
                // variable. Chats whose SelectedType is anything other than UnSelect are taken.
                if (btn.DataContext is MessageVM mm)
                {
                    var items = MessageVM.Instance.ChatsFileterList.Where(y => y.SelectedType != Enum.DataSelectedType.UnSelect);
                    foreach (var chat in items)
                    {
                        if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                        {
                            var session = new PrintOneSession();
                            session.session_type = Enum.DataManageType.Messages;
                            session.session_title = "";
                            session.session_name = chat.DisplayName;
                            session.session_messages = new List<PrintOneMessage>();
                            // Messages come straight from chat.Messages here, while the chat-app
                            // branches below load the full conversation from the database.
                            foreach (var mmmm in chat.Messages)
                            {
                                if (mmmm.IsSelected)
                                {
                                    var oneMessage = new PrintOneMessage();
                                    // IsMine decides the direction: own messages print as sent and
                                    // others as received.
                                    oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                    // Images and videos print as localized placeholder words, and
                                    // every other message type prints its Content text.
                                    switch (mmmm.MsgType)
                                    {
                                        case Enum.MessageContentType.Image:
                                            {
                                                oneMessage.msg_content = Components.LanSer.GetString("text1030_print_picture");
                                                break;
                                            }
                                        case Enum.MessageContentType.Video:
                                            {
                                                oneMessage.msg_content = Components.LanSer.GetString("text1030_print_video");
                                                break;
                                            }
                                        default:
                                            {
                                                oneMessage.msg_content = mmmm.Content;
                                                break;
                                            }
                                    }
                                    // SendTime is copied as it is, whereas the chat-app branches
                                    // format it with TimeHelper.
                                    oneMessage.msg_time = mmmm.SendTime;
                                    session.session_messages.Add(oneMessage);
                                }
                            }
                            datas.Add(session);
                        }
                    }
                }
                // This is a separate if, not part of the else-if chain that starts here, so the
                // WeChat test runs regardless of the MessageVM result.
                if (btn.DataContext is WeChatAccountVM x)
                {
                    // Walks every account's filtered chat list, so selected chats from all WeChat
                    // accounts go into one print job.
                    foreach (var listVM in WeChatAccountVM.Instance.AccountFileterList)
                    {
                        foreach (var chat in listVM.FilterItems)
                        {
                            if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                            {
                                var session = new PrintOneSession();
                                session.session_type = Enum.DataManageType.WeChat;
                                session.session_title = "";
                                session.session_name = chat.DisplayName;
                                session.session_messages = new List<PrintOneMessage>();
                                // Loads the complete conversation for the chat from the database,
                                // so selected messages outside what the list currently holds can
                                // also be printed.
                                var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                                foreach (var mmmm in zzzz)
                                {
                                    // A chat that is marked selected but has no selected messages
                                    // still adds a session, with an empty message list.
                                    if (mmmm.IsSelected)
                                    {
                                        var oneMessage = new PrintOneMessage();
                                        oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                        oneMessage.msg_content = GetPrintText(mmmm);
                                        // The pattern uses hyphens in the time part; for example,
                                        // 14:05:09 on 3 March 2021 prints as "2021-03-03
                                        // 14-05-09".
                                        oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                        session.session_messages.Add(oneMessage);
                                    }

                                }
                                datas.Add(session);
                            }
                        }
                    }
                }
                else if (btn.DataContext is LineAccountVM z)
                {
                    // Line chats follow the WeChat path: all accounts are covered, the full
                    // history is loaded from the database, and GetPrintText supplies the text.
                    foreach (var listVM in LineAccountVM.Instance.AccountFileterList)
                    {
                        foreach (var chat in listVM.FilterItems)
                        {
                            if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                            {
                                var session = new PrintOneSession();
                                session.session_type = Enum.DataManageType.Line;
                                session.session_title = "";
                                session.session_name = chat.DisplayName;
                                session.session_messages = new List<PrintOneMessage>();
                                var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                                foreach (var mmmm in zzzz)
                                {
                                    if (mmmm.IsSelected)
                                    {
                                        var oneMessage = new PrintOneMessage();
                                        oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                        oneMessage.msg_content = GetPrintText(mmmm);
                                        oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                        session.session_messages.Add(oneMessage);
                                    }

                                }
                                datas.Add(session);
                            }
                        }
                    }
                }
                else if (btn.DataContext is ViberAccountVM vbm)
                {
                    // Viber reads only the chat list of the currently selected account, not every
                    // account.
                    foreach (var chat in ViberAccountVM.Instance.SelectedChatListVM.FilterItems)
                    {
                        if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                        {
                            var session = new PrintOneSession();
                            session.session_type = Enum.DataManageType.Viber;
                            session.session_title = "";
                            session.session_name = chat.DisplayName;
                            session.session_messages = new List<PrintOneMessage>();
                            var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                            foreach (var mmmm in zzzz)
                            {
                                if (mmmm.IsSelected)
                                {
                                    var oneMessage = new PrintOneMessage();
                                    oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                    oneMessage.msg_content = GetPrintText(mmmm);
                                    oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                    session.session_messages.Add(oneMessage);
                                }

                            }
                            datas.Add(session);
                        }
                    }
                }

                else if (btn.DataContext is WhatsAppAccountVM wavm)
                {
                    // Like Viber, only the chat list of the selected WhatsApp account is read.
                    foreach (var chat in WhatsAppAccountVM.Instance.SelectedChatListVM.FilterItems)
                    {
                        if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                        {
                            var session = new PrintOneSession();
                            session.session_type = Enum.DataManageType.WhatsApp;
                            session.session_title = "";
                            session.session_name = chat.DisplayName;
                            session.session_messages = new List<PrintOneMessage>();
                            var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                            foreach (var mmmm in zzzz)
                            {
                                if (mmmm.IsSelected)
                                {
                                    var oneMessage = new PrintOneMessage();
                                    oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                    oneMessage.msg_content = GetPrintText(mmmm);
                                    oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                    session.session_messages.Add(oneMessage);
                                }

                            }
                            datas.Add(session);
                        }
                    }
                }

                else if (btn.DataContext is KakaoTalkVM kvm)
                {
                    // Only the chat list of the selected KakaoTalk account is read.
                    foreach (var chat in KakaoTalkVM.Instance.SelectedChatListVM.FilterItems)
                    {
                        if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                        {
                            var session = new PrintOneSession();
                            session.session_type = Enum.DataManageType.KakaoTalk;
                            session.session_title = "";
                            session.session_name = chat.DisplayName;
                            session.session_messages = new List<PrintOneMessage>();
                            var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                            foreach (var mmmm in zzzz)
                            {
                                if (mmmm.IsSelected)
                                {
                                    var oneMessage = new PrintOneMessage();
                                    oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                    oneMessage.msg_content = GetPrintText(mmmm);
                                    oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                    session.session_messages.Add(oneMessage);
                                }

                            }
                            datas.Add(session);
                        }
                    }
                }

                else if (btn.DataContext is InstagramAccountVM ivm)
                {
                    // Only the chat list of the selected Instagram account is read.
                    foreach (var chat in InstagramAccountVM.Instance.SelectedChatListVM.FilterItems)
                    {
                        if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                        {
                            var session = new PrintOneSession();
                            session.session_type = Enum.DataManageType.Instagram;
                            session.session_title = "";
                            session.session_name = chat.DisplayName;
                            session.session_messages = new List<PrintOneMessage>();
                            var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                            foreach (var mmmm in zzzz)
                            {
                                if (mmmm.IsSelected)
                                {
                                    var oneMessage = new PrintOneMessage();
                                    oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                    oneMessage.msg_content = GetPrintText(mmmm);
                                    oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                    session.session_messages.Add(oneMessage);
                                }

                            }
                            datas.Add(session);
                        }
                    }
                }
                // This starts a new if chain, so the Kik test runs whatever the outcome of the
                // chain above. Like WeChat and Line, it walks every account's chat list.
                if (btn.DataContext is KikAccountVM kk)
                {
                    foreach (var listVM in KikAccountVM.Instance.AccountFileterList)
                    {
                        foreach (var chat in listVM.FilterItems)
                        {
                            if (!chat.SelectedType.Equals(Enum.DataSelectedType.UnSelect))
                            {
                                var session = new PrintOneSession();
                                session.session_type = Enum.DataManageType.Kik;
                                session.session_title = "";
                                session.session_name = chat.DisplayName;
                                session.session_messages = new List<PrintOneMessage>();
                                var zzzz = ViewModels.Common.GetFullChatContentFromDB(chat, out var appType);
                                foreach (var mmmm in zzzz)
                                {
                                    if (mmmm.IsSelected)
                                    {
                                        var oneMessage = new PrintOneMessage();
                                        oneMessage.msg_state = mmmm.IsMine ? Enum.MessageState.Sended : Enum.MessageState.Recved;
                                        oneMessage.msg_content = GetPrintText(mmmm);
                                        oneMessage.msg_time = TimeHelper.ToStr(mmmm.SendTime, "yyyy-MM-dd HH-mm-ss");
                                        session.session_messages.Add(oneMessage);
                                    }

                                }
                                datas.Add(session);
                            }
                        }
                    }
                }

            }
            // Nothing is printed when no session was gathered, for example when no chat is
            // selected or the DataContext matches no branch. The first session's type is passed as
            // the category of the whole batch.
            if (datas.Count > 0)
            {
                DataManageVM.Instance.ExecutePrint(datas.First().session_type, datas);
            }
        }
        /// <summary>
        /// Turns one chat-app message into printable text. Text, URL, notify and group-event
        /// messages keep their own Content, while media, call, payment and other rich types become
        /// a localized placeholder word. MsgType.None and any unlisted type yield an empty string.
        /// </summary>
        private string GetPrintText(ViewModels.Manager.WeChat.MsgModel mm)
        {
            string printContent = "";
            switch (mm.MessageType)
            {
                case Enum.MsgType.Text:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Image:
                    printContent = Components.LanSer.GetString("text1030_print_picture");
                    break;
                case Enum.MsgType.Audio:
                    printContent = Components.LanSer.GetString("text1030_print_audio");
                    break;
                case Enum.MsgType.Video:
                    printContent = Components.LanSer.GetString("text1030_print_video");
                    break;
                case Enum.MsgType.File:
                    printContent = Components.LanSer.GetString("text1030_print_file");
                    break;
                // Instant videos share the video placeholder, and both audio and video calls share
                // one call placeholder.
                case Enum.MsgType.Instant_Video:
                    printContent = Components.LanSer.GetString("text1030_print_video");
                    break;
                case Enum.MsgType.Sticker:
                    printContent = Components.LanSer.GetString("text1030_print_emoji");
                    break;
                case Enum.MsgType.Location:
                    printContent = Components.LanSer.GetString("text1030_print_location");
                    break;
                case Enum.MsgType.Contact_Card:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                case Enum.MsgType.Audio_Call:
                    printContent = Components.LanSer.GetString("text1030_print_call");
                    break;
                case Enum.MsgType.Video_Call:
                    printContent = Components.LanSer.GetString("text1030_print_call");
                    break;
                // Red packets and money transfers both print as the same payment placeholder.
                case Enum.MsgType.Red_Packet:
                    printContent = Components.LanSer.GetString("text1030_print_pay");
                    break;
                case Enum.MsgType.Money_Transfer:
                    printContent = Components.LanSer.GetString("text1030_print_pay");
                    break;
                case Enum.MsgType.System_Message:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                case Enum.MsgType.Image_Text:
                    printContent = Components.LanSer.GetString("text1030_print_picture");
                    break;
                case Enum.MsgType.Video_Text:
                    printContent = Components.LanSer.GetString("text1030_print_video");
                    break;
                case Enum.MsgType.Coupons_Card:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                case Enum.MsgType.Emoji:
                    printContent = Components.LanSer.GetString("text1030_print_emoji");
                    break;
                case Enum.MsgType.SmallApp:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                case Enum.MsgType.SubscribeNews:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                // Group events such as renames, joins, leaves and removals print their stored
                // Content text.
                case Enum.MsgType.Group_ChangeGroupName:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_Add:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_OneToOneAdd:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_Left:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_CreateGroupNotice:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_CreateGroup:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_SelfAdd:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Subscription:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                case Enum.MsgType.Group_ChangeDescription:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_ChangeProfile:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Url:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Notify:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.Group_RemoveMember:
                    printContent = mm.Content;
                    break;
                case Enum.MsgType.BuiltImage:
                    printContent = Components.LanSer.GetString("text1030_print_other");
                    break;
                // No content is set, so the message prints as an empty string.
                case Enum.MsgType.None:
                    break;
                default:
                    break;
            }

            return printContent;
        }

        /// <summary>
        /// Event payload whose text field starts as string.Empty rather than null.
        /// </summary>
        public class ClearUpSearchedDataEventArgs : EventArgs
        {
            public string text = string.Empty;
        }
        /// <summary>
        /// Signature that handlers must match to be stored in the public
        /// clearUpSearchedDataEventHandler field.
        /// </summary>
        public delegate void ClearUpSearchedDataEvent(object sender, ClearUpSearchedDataEventArgs args);

        /// <summary>
        /// Can be called from any thread: the change to IsEnabled is sent to the UI thread through
        /// Execute.OnUIThread. It returns 0 on every call.
        /// </summary>
        public int SetPrintButtonEnable(bool isEnable)
        {
            Execute.OnUIThread(() =>
            {
                btn_print.IsEnabled = isEnable;
            });
            return 0;
        }
    }

}
