/*
 * Generic modal frame that hosts any content passed in, with a title, an optional bottom button
 * bar and up to two configurable buttons. ShowDialogBox builds the window, shows it modally, then
 * returns the WindowDialogResult recorded by the button and mouse handlers. Buttons are told apart
 * by their Uid: CANCEL, SURE and CLOSE. Only one instance is tracked at a time, in a static field.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ICloudRecovery.Module.Enum;
using System;
using System.Windows.Controls.Primitives;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// SingleChildWindow.xaml 的交互逻辑
    /// 所有子窗体调用改类，以把窗体内容作为参数形式传入
    /// </summary>
    public partial class SingleChildWindow : BaseWindow
    {
        /// <summary>
        /// Stays Cancel unless a handler records another outcome, so closing by any other route
        /// reports Cancel.
        /// </summary>
        WindowDialogResult result = WindowDialogResult.Cancel;
        static SingleChildWindow dialog;

        public SingleChildWindow()
        {
            this.InitializeComponent();
            
            // Detaching before attaching keeps the handler attached once, and Unloaded removes it
            // again.
            this.border.MouseLeftButtonDown -= Border_PreviewMouseLeftButtonDown;
            this.border.MouseLeftButtonDown += Border_PreviewMouseLeftButtonDown;

            this.Unloaded -= this.SingleChildWindow_Unloaded;
            this.Unloaded += this.SingleChildWindow_Unloaded;
        }

        private void SingleChildWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= this.SingleChildWindow_Unloaded;
            this.border.MouseLeftButtonDown -= Border_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// A click on a button inside the border closes the window: the CLOSE button reports Cancel
        /// and any other button reports True. A click anywhere else in the border starts a window
        /// drag.
        /// </summary>
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button button;
            if ((button = (e.Source as Button)) != null)
            {
                if (button.Uid != null && button.Uid.Equals("CLOSE"))
                    this.result = WindowDialogResult.Cancel;
                else
                    this.result = WindowDialogResult.True;
                this.Close();
            }
            else
            {
                this.DragMove();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// 提供给页面以对话框形式打开的方法
        /// </summary>
        /// <returns></returns>
        public static WindowDialogResult ShowDialogBox(object content,string title,bool isShowBottomMenu,
                                        System.Tuple<string,bool> btnCancel,System.Tuple<string, bool> btnOk,Window owner)
        {
            //备份完成之后点击浏览备份数据弹出的提示再次点击会出现异常，不清楚会不会影响其他提示窗口，所以先close上一窗口
            if (dialog != null)
            {
                dialog.Close();
                dialog = null;
            }

            dialog = new SingleChildWindow();
            dialog.Owner = owner;
            dialog.cc.Content = content;
            dialog.Title = title;
            dialog.sp.Visibility = isShowBottomMenu ? Visibility.Visible : Visibility.Collapsed;
            // Each tuple gives the button text and whether the button is visible. A null tuple
            // hides that button.
            if (btnCancel != null)
            {
                dialog.btnCancel.Content = btnCancel.Item1;
                dialog.btnCancel.Visibility = btnCancel.Item2 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
                dialog.btnCancel.Visibility = Visibility.Collapsed;

            if (btnOk != null)
            {
                dialog.btnSure.Content = btnOk.Item1;
                dialog.btnSure.Visibility = btnOk.Item2 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
                dialog.btnSure.Visibility = Visibility.Collapsed;
            // Blocks until the window closes, so the returned result reflects whichever handler
            // ran last.
            dialog.ShowDialog();
            
            return dialog.result;
        }

        /// <summary>
        /// Setting DialogResult on a window shown modally also closes it. A button whose Uid
        /// matches none of the three cases still closes with Cancel, and a button with a null Uid
        /// is ignored.
        /// </summary>
        private void LayoutRoot_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase buttonBase = e.Source as Button;
            if ((buttonBase != null) && (buttonBase.Uid != null))
            {
                string sUid = buttonBase.Uid;
                switch (sUid)
                {
                    case "CANCEL":
                        result = WindowDialogResult.False;
                        this.DialogResult = new bool?(false);
                        return;
                    case "SURE":
                        result = WindowDialogResult.True;
                        this.DialogResult = new bool?(true);
                        return;
                    case "CLOSE":
                        result = WindowDialogResult.Cancel;
                        this.DialogResult = new bool?(false);
                        return;
                }

                result = WindowDialogResult.Cancel;
                this.DialogResult = new bool?(false);
            }

        }

    }
}
