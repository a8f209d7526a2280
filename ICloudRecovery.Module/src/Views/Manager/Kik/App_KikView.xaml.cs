/*
 * Displays Kik chats and messages bound to KikAccountVM.Instance. Choosing a chat clears its list.
 * A background task then reads the message count and the first page through SqliteDBHelper,
 * restores each tick from the Kik entry of the shared checked-state store, and assigns a new
 * collection. Wheeling up at the top of the list loads the next page, offset by the number of
 * messages already shown, and prepends it in send-time order. Wheel events on ic_Messages are
 * forwarded as MouseWheel events.
 */
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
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

namespace ICloudRecovery.Module.Views.Manager.Kik
{
    /// <summary>
    /// KikView.xaml 的交互逻辑
    /// </summary>
    public partial class KikView : UserControl
    {
		/// <summary>
		/// Holds the selected chat's total message count from the last non-empty load; paging stops
		/// when it is 20 or less.
		/// </summary>
		int currentChatMsgCount = 0;
		/// <summary>
		/// Keeps a reference to the most recent load task; a new selection overwrites it without
		/// waiting.
		/// </summary>
		Task _loadHisTask;
		public KikView()
        {
            InitializeComponent();
            this.DataContext = KikAccountVM.Instance;
			UseTheScrollViewerScrolling(ic_Messages);
		}

		public void UseTheScrollViewerScrolling(FrameworkElement fElement)
		{
			// The remove-then-add pair keeps a single handler even after repeated calls.
			fElement.PreviewMouseWheel -= new MouseWheelEventHandler(FElement_PreviewMouseWheel);
			fElement.PreviewMouseWheel += new MouseWheelEventHandler(FElement_PreviewMouseWheel);
		}

		private void FElement_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A new MouseWheel event with the same delta is raised on the sender, so its
			// MouseWheel handlers also see wheel input that arrives as the preview event.
			MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = MouseWheelEvent,
				Source = sender
			};
			(sender as FrameworkElement).RaiseEvent(wheelArgs);
		}

		private void Ic_Chats_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// While any database write is counted, selecting a chat loads nothing.
			if (ViewModels.Common.WritingDBCount > 0)
			{
				return;
			}
			ListBox listBox = sender as ListBox;
			ChatVM chat = listBox.SelectedItem as ChatVM;
			chat?.Messages?.Clear();
			// Loading runs on a pool thread; a thrown exception is caught and dropped, so the chat
			// stays cleared.
			_loadHisTask = Task.Run(delegate
			{
				try
				{
					if (chat != null)
					{
						int messageCount = SqliteDBHelper.Instance.GetMessageCountByChatId(chat.ChatId, typeof(KikMessageModel));
						// A chat with zero messages skips the load and leaves currentChatMsgCount
						// unchanged.
						if (messageCount > 0)
						{
							currentChatMsgCount = messageCount;
							List<MsgModel> listByCommandTextByPage = SqliteDBHelper.Instance.GetListByCommandTextByPage(chat.ChatId, typeof(KikMessageModel), 0);
							foreach (MsgModel item in listByCommandTextByPage)
							{
								// Restores each message's tick from the shared Kik state; a UniqId
								// past the end of the state list is left unticked.
								item.IsSelected = ViewModels.Common.IMMessageCheckedStateDic[IMType.Kik].Count > item.UniqId && ViewModels.Common.IMMessageCheckedStateDic[IMType.Kik][item.UniqId];
							}
							chat.Messages = new ObservableCollection<MsgModel>(listByCommandTextByPage);
							// The scroll to the end is scheduled about one second after the new
							// collection is set.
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
			// The delayed continuation is not on the UI thread, so the work is sent through the
			// dispatcher.
			App.Current.Dispatcher.Invoke((Action)delegate
			{
				ScrollViewer childObject = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
				if (childObject != null)
				{
					childObject.ScrollToBottom();
				}
			});
		}

		private void Sv_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer childObject = VisualTreeHelperEx.GetChildObject<ScrollViewer>(ic_Messages);
			if (childObject == null)
			{
				return;
			}
			// Only an upward wheel while the list sits at offset zero triggers loading older
			// messages.
			if (e.Delta > 0 && childObject.VerticalOffset == 0.0)
			{
				
				ChatVM chatVM = ic_Chats.SelectedItem as ChatVM;
				if (chatVM == null)
				{
					return;
				}
				int count = chatVM.Messages.Count;
				// Totals of 20 or fewer mean no further page is requested.
				if (currentChatMsgCount <= 20)
				{
					return;
				}
				// The number already displayed is passed as the offset, e.g. 40 after two pages of
				// 20.
				List<MsgModel> listByCommandTextByPage = SqliteDBHelper.Instance.GetListByCommandTextByPage(chatVM.ChatId, typeof(KikMessageModel), count);
				if (listByCommandTextByPage?.Count > 0)
				{
					// Descending order plus insertion at index 0 reverses the page: times 5, 6, 7
					// are inserted as 7, 6, 5 and end up as 5, 6, 7 at the top.
					foreach (MsgModel item in listByCommandTextByPage.OrderByDescending((MsgModel x) => x.SendTime))
					{
						// This uses the same bounds check as the first load, so a UniqId beyond
						// the state list gives an unticked message rather than an exception.
						item.IsSelected = ViewModels.Common.IMMessageCheckedStateDic[IMType.Kik].Count > item.UniqId && ViewModels.Common.IMMessageCheckedStateDic[IMType.Kik][item.UniqId];
						chatVM.Messages.Insert(0, item);
					}
				}
			}
		}
	}
}
