/*
 * Shows a chat list and the messages of the selected chat, reading them page by page from SQLite.
 * Selecting a chat clears its messages. A background task then counts the chat's messages, loads
 * the first page, copies stored check states onto it and scrolls to the bottom after a delay.
 * Turning the wheel up while the message list is at its top fetches the next page and inserts it
 * above the loaded messages. The total in currentChatMsgCount is set by the selection handler and
 * read by the wheel handler.
 */
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using System.Threading.Tasks;
using System;
using ICloudRecovery.Module.ViewModels;

namespace ICloudRecovery.Module.Views.Manager.Line
{
    /// <summary>
    /// LineView.xaml 的交互逻辑
    /// </summary>
    public partial class LineView
    {
        /// <summary>
        /// 当前聊天记录条数
        /// </summary>
        private int currentChatMsgCount = 0;
        /// <summary>
        /// 加载历史记录的任务
        /// </summary>
        private Task _loadHisTask;
        public LineView()
        {
            InitializeComponent();
            this.DataContext = LineAccountVM.Instance;
            // Mouse wheel previews on ic_Messages are raised again as MouseWheel events from the
            // same element.
            UseTheScrollViewerScrolling(ic_Messages);
        }
        #region 鼠标滚动

        /// <summary>  
        /// 记得调用此方法传送一个FrameWorkElement对象来打开滚动：  
        /// 如有一个ScrollViewer控件  
        /// svForPlat.PreviewMouseWheel += new MouseWheelEventHandler(OnSvScrolling)  
        /// </summary>  
        /// <param name="fElement"></param>  
        /// <returns></returns>  
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            // Removing the handler before adding it keeps exactly one subscription, however often
            // this is called for the same element.
            fElement.PreviewMouseWheel -= FElement_PreviewMouseWheel;
            fElement.PreviewMouseWheel += FElement_PreviewMouseWheel;
        }

        private void FElement_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // PreviewMouseWheel is the tunneling event, so its device, timestamp and delta are
            // copied into a new args object and raised as the bubbling MouseWheel event. The
            // original event is not marked handled, so it continues as well.
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            var frameworkElement = sender as FrameworkElement;
            frameworkElement.RaiseEvent(eventArg);
        }

        #endregion

        private void Ic_Chats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While Common.WritingDBCount is above zero the selection change is ignored, so the
            // chat's messages are neither cleared nor loaded.
            if (Common.WritingDBCount > 0) return;
            var ic = sender as ListBox;
            var chat = ic.SelectedItem as ChatVM;
            // The clear runs on the UI thread before the load starts. If the chat has no messages,
            // the list stays empty.
            chat?.Messages?.Clear();
            // Any exception thrown in the load is caught and dropped, which ends the load and
            // leaves the cleared message list as it is.
            _loadHisTask = Task.Run(() =>
            {
                try
                {
                    if (chat != null)
                    {
                        var msgCount = SqliteDBHelper.Instance.GetMessageCountByChatId(chat.ChatId, typeof(LineMessageModel));
                        if (msgCount > 0)
                        {
                            // The chat's total, not the page size, is stored here. Sv_MouseWheel
                            // compares it with 20 to decide whether older pages exist.
                            currentChatMsgCount = msgCount;
                            // Offset 0 returns the first page. Sv_MouseWheel passes the number of
                            // messages already loaded as the offset for the pages after it.
                            var messages = SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId, typeof(LineMessageModel), 0);
                            foreach (var message in messages)
                            {
                                // Checked state is read from the shared list; a message id past
                                // its end keeps its current selection state.
                                if (Common.IMMessageCheckedStateDic[IMType.Line].Count > message.UniqId)
                                    message.IsSelected = Common.IMMessageCheckedStateDic[IMType.Line][message.UniqId];
                            }
                            // The collection is replaced as a whole rather than refilled, which
                            // hands the view a new ObservableCollection.
                            chat.Messages = new System.Collections.ObjectModel.ObservableCollection<MsgModel>(messages);
                            // The one-second delay gives the new items time to render before the
                            // ScrollViewer is looked up and scrolled.
                            Task.Delay(1000).ContinueWith(ScrollViewerToBottom);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// ScrollViewer已经加载完成
        /// 进行滚动
        /// </summary>
        /// <param name="t"></param>
        private void ScrollViewerToBottom(Task t)
        {
            // ContinueWith runs on a thread-pool thread, so the scroll is sent to the UI thread
            // through the dispatcher.
            App.Current.Dispatcher.Invoke(() =>
            {
                var scrollView = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
                scrollView?.ScrollToBottom();
            });
        }

        private void Sv_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollView = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
            if (scrollView == null)
            {
                return;
            }
            // This only acts when the wheel turns upward (positive Delta) and the list is already
            // scrolled to its top.
            if (e.Delta > 0 && scrollView.VerticalOffset == 0)
            {
                var chatVm = ic_Chats.SelectedItem as ChatVM;
                if (chatVm == null)
                {
                    return;
                }
                //当前已经加载了多少条数据
                var currentDataGridRowCount = chatVm.Messages.Count;
                //如果当前聊天总消息数量不超过20条的话无需进行加载
                if (currentChatMsgCount <= 20)
                {
                    return;
                }
                // The offset is the number of messages already loaded. For example, with 20 loaded
                // the query starts at row 20.
                var msgs = SqliteDBHelper.Instance.GetListByCommandTextByPage(chatVm.ChatId, typeof(LineMessageModel), currentDataGridRowCount);
                if (msgs?.Count > 0)
                {
                    // Each message is inserted at index 0 in descending SendTime order, so the
                    // page ends up in ascending order above the existing messages. For example,
                    // times 3, 2, 1 inserted one at a time give 1, 2, 3.
                    foreach (var msg in msgs.OrderByDescending(x => x.SendTime))
                    {
                        if (Common.IMMessageCheckedStateDic[IMType.Line].Count > msg.UniqId)
                            msg.IsSelected = Common.IMMessageCheckedStateDic[IMType.Line][msg.UniqId];
                        chatVm.Messages.Insert(0, msg);
                    }
                }
            }
        }
    }
}
