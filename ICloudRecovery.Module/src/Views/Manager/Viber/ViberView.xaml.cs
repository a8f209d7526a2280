/*
 * Code-behind for the Viber chat view, bound to the shared ViberAccountVM. Selecting a chat clears
 * its messages and loads the first page from SQLite on a background task, restores each message's
 * checked state, and scrolls to the bottom after a delay. Scrolling up at the top of the message
 * list fetches older pages and prepends them. The loader writes currentChatMsgCount and the wheel
 * handler reads it to decide whether more pages are worth fetching.
 */
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ICloudRecovery.Module.Views.Manager.Viber
{
    /// <summary>
    /// ViberView.xaml 的交互逻辑
    /// </summary>
    public partial class ViberView : UserControl
    {
        /// <summary>
        /// Total message count of the selected chat, set by the background load and read by
        /// Sv_MouseWheel.
        /// </summary>
        private int currentChatMsgCount = 0;
        private Task _loadHisTask=null;
        public ViberView()
        {
            InitializeComponent();
            this.DataContext = ViberAccountVM.Instance;
            UseTheScrollViewerScrolling(ic_Messages);
        }

        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            // Removing the handler before adding it keeps repeated calls from attaching it twice.
            fElement.PreviewMouseWheel -= FElement_PreviewMouseWheel;
            fElement.PreviewMouseWheel += FElement_PreviewMouseWheel;
        }
        private void FElement_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each preview wheel event is re-raised as a MouseWheel event with the same delta from
            // the element itself. The original event is not marked handled, so normal scrolling
            // still occurs.
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            (sender as FrameworkElement).RaiseEvent(eventArg);
        }

        private void Ic_Chats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored while database writes are in progress.
            if (ViewModels.Common.WritingDBCount > 0) return;

            var ic = sender as ListBox;

            var chat = ic.SelectedItem as ChatVM;
            // The old messages are cleared before the background load starts; a null chat loads
            // nothing.
            chat?.Messages?.Clear();
            _loadHisTask = Task.Run(() =>
            {
                try
                {
                    if (chat != null)
                    {
                        // Counting first lets chats with no messages skip the page query entirely.
                        var totalCount = Helper.SqliteDBHelper.Instance.GetMessageCountByChatId(chat.ChatId, typeof(ViberMessageModel));
                        if (totalCount > 0)
                        {
                            currentChatMsgCount = totalCount;
                            //加载消息
                            var list = Helper.SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId, typeof(ViberMessageModel));
                            foreach (var t in list)
                            {
                                // A message past the end of the checked-state list keeps its
                                // current selection state.
                                if (ViewModels.Common.IMMessageCheckedStateDic[Module.Enum.IMType.Viber].Count > t.UniqId)
                                    t.IsSelected = ViewModels.Common.IMMessageCheckedStateDic[Module.Enum.IMType.Viber][t.UniqId];
                            }
                            chat.Messages = new System.Collections.ObjectModel.ObservableCollection<MsgModel>(list);
                            // Scrolling waits one second, and ScrollViewerToBottom then marshals
                            // onto the UI dispatcher.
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
        /// Runs on a continuation thread, so the visual tree lookup is dispatched to the UI thread;
        /// it does nothing if no ScrollViewer is found.
        /// </summary>
        private void ScrollViewerToBottom(Task t)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                var svChat = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
                svChat?.ScrollToBottom();
            });
        }

        private void Sv_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sv = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
            if (sv is null) return;
            //鼠标向上滚动，且当前滚动视图在顶部
            if (e.Delta > 0 && sv.VerticalOffset == 0)
            {
                var chat = this.ic_Chats.SelectedItem as ChatVM;
                if (chat?.Messages == null) return;
                // The offset is the number of messages already loaded, so with 20 shown the next
                // query starts after those 20.
                var offset = chat.Messages.Count;

                // Chats whose total count is 20 or fewer never fetch further pages.
                if (currentChatMsgCount <= 20) return;

                var list = Helper.SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId, typeof(ViberMessageModel), offset);
                if (list?.Count > 0)
                {
                    //倒序插入到当前列表前面
                    foreach (var m in list.OrderByDescending(x => x.SendTime))
                    {
                        // Inserting at index 0 in descending send-time order leaves the batch
                        // ascending: times 3, 2, 1 become 1, 2, 3 ahead of the existing messages.
                        if (ViewModels.Common.IMMessageCheckedStateDic[Module.Enum.IMType.Viber].Count > m.UniqId)
                            m.IsSelected = ViewModels.Common.IMMessageCheckedStateDic[Module.Enum.IMType.Viber][m.UniqId];
                        chat.Messages.Insert(0, m);
                    }
                }

            }
        }
    }
}
