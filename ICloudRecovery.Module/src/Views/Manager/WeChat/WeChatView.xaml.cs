/*
 * Shows WeChat chats and their messages for the shared WeChatAccountVM. Selecting a chat clears
 * its messages and loads the first page from SQLite on a background task. It applies the saved
 * checked states, then scrolls to the bottom after a delay. Scrolling the wheel up at the top of
 * the message list loads older pages and inserts them above. The two handlers share
 * currentChatMsgCount, the total message count of the last chat that had messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System.Threading.Tasks;
using log4net;
using ICloudRecovery.Module.ViewModels.Manager.IMBackRestore;

namespace ICloudRecovery.Module.Views.Manager.WeChat
{
    /// <summary>
    /// WeChatView.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatView : UserControl
    {
        #region 变量
        /// <summary>
        /// Written by the background load and read by Sv_MouseWheel. It is set only when a chat has
        /// messages, so after selecting an empty chat it still holds the previous chat's total.
        /// </summary>
        private int currentChatMsgCount = 0;
        private Task _loadHisTask;

        private ILog logger = LogManager.GetLogger("WeChatView");
        #endregion

        #region 构造函数
        public WeChatView()
        {
            InitializeComponent();
            this.DataContext = WeChatAccountVM.Instance;
            UseTheScrollViewerScrolling(ic_Messages);
        }
        #endregion

        #region 解决AltTab切换后鼠标滚轮无效的问题

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, however often this
        /// is called.
        /// </summary>
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {
            fElement.PreviewMouseWheel -= FElement_PreviewMouseWheel;
            fElement.PreviewMouseWheel += FElement_PreviewMouseWheel;
        }

        /// <summary>
        /// Re-raises the preview event as a MouseWheel event from the same element with the same
        /// delta. Handlers listening for MouseWheel on it or its ancestors then receive the wheel
        /// turn.
        /// </summary>
        private void FElement_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var arg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            arg.RoutedEvent = UIElement.MouseWheelEvent;
            arg.Source = sender;
            (sender as FrameworkElement).RaiseEvent(arg);
        }

        #endregion

        #region 查看一个联系人的聊天记录
        /// <summary>
        /// 查看一个联系人的聊天记录
        /// </summary>
        private void Ic_Chats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // While a database write is counted, the selection still changes but the chat's
            // messages are neither cleared nor loaded.
            if (ViewModels.Common.WritingDBCount > 0)
            {
                return; //解密时解析禁止登陆微信查看聊天记录
            }

            var listBox = sender as ListBox;

            var chat = listBox.SelectedItem as ChatVM;
            // Cleared on the UI thread first, so the old messages vanish at once while the new
            // page loads in the background.
            chat?.Messages?.Clear();
            _loadHisTask = Task.Run(() =>
            {
                try
                {
                    if (chat != null)
                    {
                        // Counting first means a chat with zero messages stays empty and leaves
                        // currentChatMsgCount unchanged.
                        var msgCount = SqliteDBHelper.Instance.GetMessageCountByChatId(chat.ChatId,
                            typeof(WeChatMessageModel));
                        if (msgCount > 0)
                        {
                            currentChatMsgCount = msgCount;
                            // Offset 0 fetches the newest page; Sv_MouseWheel later passes the
                            // number of messages already shown as the offset.
                            List<MsgModel> hisMsgs = SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId,
                                typeof(WeChatMessageModel), 0);

                            //添加选中状态
                            foreach (var msgModel in hisMsgs)
                            {
                                // A message past the end of the checked-state list keeps its
                                // current selection state.
                                if (Common.IMMessageCheckedStateDic[IMType.WeChat].Count > msgModel.UniqId)
                                    msgModel.IsSelected = Common.IMMessageCheckedStateDic[IMType.WeChat][msgModel.UniqId];
                            }

                            // Replaces the whole collection rather than adding to it. For example,
                            // with 10 saved states, UniqId 9 takes entry 9 and UniqId 10 is left
                            // unchanged.
                            chat.Messages =
                                new System.Collections.ObjectModel.ObservableCollection<MsgModel>(hisMsgs);

                            //滚动条滚到底部
                            Task.Delay(1000).ContinueWith(ScrollViewerToBottom);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Failures are logged at Info level and leave the chat with its messages
                    // cleared.
                    logger.Info("Ic_Chats_SelectionChanged ex: " + ex);
                }
            });

        }
        #endregion

        #region 滚动条滚到底部
        /// <summary>
        /// Takes a Task so it can serve as a continuation. It invokes onto the UI thread because it
        /// walks the visual tree, and does nothing if no ScrollViewer is found yet.
        /// </summary>
        private void ScrollViewerToBottom(Task t)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                //滚动条滚到底部
                var sv = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
                sv?.ScrollToBottom();
            });
        }
        #endregion

        #region 聊天内容滚动条加载历史消息
        private void Sv_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                var sv = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
                if (sv == null)
                    return;
                // A positive Delta is a wheel turn upward, and VerticalOffset 0 means the list is
                // already at its top.
                if (e.Delta > 0 && sv.VerticalOffset == 0)
                {
                    // With no chat selected, the next access throws; the catch below logs it.
                    var chat = ic_Chats.SelectedItem as ChatVM;
                    var currentMsgCount = chat.Messages.Count;
                    // Chats with 20 or fewer messages in total never load more. Above that, paging
                    // stops only when a query returns no rows.
                    if (currentChatMsgCount <= 20)
                    {
                        return;
                    }

                    // The count already shown is the offset, so with 20 messages loaded the next
                    // query starts at 20.
                    List<MsgModel> hisMsgs = SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId,
                        typeof(WeChatMessageModel), currentMsgCount);


                    if (hisMsgs?.Count > 0)
                    {
                        foreach (var msg in hisMsgs.OrderByDescending(x => x.SendTime))
                        {
                            //添加选中状态
                            if (Common.IMMessageCheckedStateDic[IMType.WeChat].Count > msg.UniqId)
                                msg.IsSelected = Common.IMMessageCheckedStateDic[IMType.WeChat][msg.UniqId];
                            // Inserting at index 0 in descending time order leaves the batch
                            // oldest-first at the top. Times 3, 2, 1 inserted this way read 1, 2,
                            // 3 above the existing messages.
                            chat.Messages.Insert(0, msg);
                        }
                    }
              
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves the messages inserted so far in place.
                logger.Info("Sv_MouseWheel ex: "+ex);
            }
          
        }
        #endregion
    }
}
