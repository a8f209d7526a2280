/*
 * Shows KakaoTalk chats and their messages through the KakaoTalkVM singleton. The selected chat's
 * first page is loaded from the SQLite helper on a background task. Older pages are prepended when
 * the user wheels up at the top of the message list. The chat's total message count, saved during
 * selection, decides whether that paging happens. Ticks are restored from the KakaoTalk entry of
 * the shared checked-state store, and a delayed dispatcher call scrolls the list to its end after
 * each load.
 */
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ICloudRecovery.Module.Views.Manager.KakaoTalk
{
    /// <summary>
    /// KakaoTalkView.xaml 的交互逻辑
    /// </summary>
    public partial class KakaoTalkView : UserControl
    {
		/// <summary>
		/// Set when a chat loads; Sv_MouseWheel compares it with 20 to decide whether to page.
		/// </summary>
		int currentChatMsgCount = 0;
		Task _loadHisTask;
		public KakaoTalkView()
        {
            InitializeComponent();
            this.DataContext = KakaoTalkVM.Instance;
			UseTheScrollViewerScrolling(ic_Messages);
		}

		public void UseTheScrollViewerScrolling(FrameworkElement fElement)
		{
			// Unsubscribing first means repeated calls never stack duplicate handlers.
			fElement.PreviewMouseWheel -= new MouseWheelEventHandler(FElement_PreviewMouseWheel);
			fElement.PreviewMouseWheel += new MouseWheelEventHandler(FElement_PreviewMouseWheel);
		}

		private void FElement_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// The copy keeps the original device, timestamp and delta, but it is raised as
			// MouseWheel with the sender as its source.
			MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = MouseWheelEvent,
				Source = sender
			};
			(sender as FrameworkElement).RaiseEvent(wheelArgs);
		}

		private void Ic_Chats_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection changes are ignored while WritingDBCount shows a database write in
			// progress.
			if (ViewModels.Common.WritingDBCount > 0)
			{
				return;
			}
			ListBox listBox = sender as ListBox;
			ChatVM chat = listBox.SelectedItem as ChatVM;
			// Clearing happens on the UI thread, before the background load replaces the
			// collection.
			chat?.Messages?.Clear();
			_loadHisTask = Task.Run(delegate
			{
				try
				{
					if (chat != null)
					{
						int messageCount = Helper.SqliteDBHelper.Instance.GetMessageCountByChatId(chat.ChatId, typeof(KakaoTalkMessageModel));
						if (messageCount > 0)
						{
							// Only a chat with at least one message updates the cached count; an
							// empty chat leaves the previous value in place.
							currentChatMsgCount = messageCount;
							List<MsgModel> listByCommandTextByPage = Helper.SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId, typeof(KakaoTalkMessageModel), 0);
							// An exception from any lookup ends the loop, so the remaining
							// messages keep their default tick.
							try
							{
								foreach (MsgModel item in listByCommandTextByPage)
								{
									item.IsSelected =  (ViewModels.Common.IMMessageCheckedStateDic[Enum.IMType.KakaoTalk][item.UniqId]);
								}
							}
							catch (Exception)
							{
							}
							
							chat.Messages = new ObservableCollection<MsgModel>(listByCommandTextByPage);
							// About one second later, ScrollViewerToBottom runs as a continuation.
							Task.Delay(1000).ContinueWith(new Action<Task>(this.ScrollViewerToBottom));
						}
					}
				}
				catch (Exception)
				{
				}
			});

		}

		private void ScrollViewerToBottom(Task t)
		{
			// Dispatcher.Invoke moves the visual-tree search and the scroll onto the UI thread.
			App.Current.Dispatcher.Invoke((Action)delegate
			{
				ScrollViewer childObject = Helper.VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
				if (childObject != null)
				{
					childObject.ScrollToBottom();
				}
			});
		}

		private void Sv_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer childObject = Helper.VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
			if (childObject == null)
			{
				return;
			}
			// Paging starts only when the wheel moves up and the scroll offset is exactly zero.
			if (e.Delta > 0 && childObject.VerticalOffset == 0.0)
			{
				ChatVM chatVM = ic_Chats.SelectedItem as ChatVM;
				if (chatVM == null)
				{
					return;
				}
				int count = chatVM.Messages.Count;
				// With a total of 20 or fewer messages, nothing more is fetched.
				if (currentChatMsgCount <= 20)
				{
					return;
				}
				// The current count of shown messages is the offset, so each upward wheel at the
				// top asks for the next older page.
				List<MsgModel> listByCommandTextByPage = Helper.SqliteDBHelper.Instance.GetListByCommandTextByPage(chatVM.ChatId, typeof(KakaoTalkMessageModel), count);
				if (listByCommandTextByPage?.Count > 0)
				{
					// Example: a page with send times 1, 2, 3 is walked as 3, 2, 1, and each
					// message is inserted at index 0, ending as 1, 2, 3 above the existing
					// messages.
					foreach (MsgModel item in listByCommandTextByPage.OrderByDescending((MsgModel x) => x.SendTime))
					{
						try
						{
							item.IsSelected = (ViewModels.Common.IMMessageCheckedStateDic[Enum.IMType.KakaoTalk][item.UniqId]);
						}
						catch (Exception)
						{
						}
						chatVM.Messages.Insert(0, item);
					}
				}
			}
		}
	}
}
