using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Views;
using System;
using System.Reflection;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_ShowWindowHelper
    {
        /// <summary>
        /// 显示统一样式Dialog的窗口 只有两个按钮
        /// </summary>
        /// <param name="content">需要展示的界面 可以是String 或 UserControl</param>
        /// <param name="title">Title内容</param>
        /// <param name="isShowBottomMenu">是否显示底部按钮</param>
        /// <param name="btnCancel">是否显示第一个按钮Tuple:第一个Name,第二表示是否显示(可变</param>
        /// <param name="btnOk">是否显示第二个按钮,第一个Name,第二表示是否显示(可变</param>
        /// <param name="owner">显示的窗口(为null时默认起用实例 不为null时需传入显示的窗体</param>
        /// <returns></returns>
        public static WindowDialogResult ShowDialogWin(object content, string title, bool isShowBottomMenu, Tuple<string, bool> btnCancel, Tuple<string, bool> btnOk, Window owner = null)
        {
            // Passes every argument unchanged to SingleChildWindow.ShowDialogBox and returns its
            // result as is.
            return SingleChildWindow.ShowDialogBox(content, title, isShowBottomMenu, btnCancel, btnOk, owner);
        }

        /// <summary>
        /// 调用购买链接
        /// </summary>
        /// <param name="clickBuyType">购买平台类型</param>
        /// <param name="buyJumpType">购买跳转类型</param>
        /// <param name="buyIndirectJump">间接跳转购买附加跳转类型type</param>
        public static void JumpBuyLink(ClickBuyType clickBuyType, BuyJumpType buyJumpType = BuyJumpType.Direct, BuyIndirectJumpType buyIndirectJump = BuyIndirectJumpType.ClickBuy_Coupon)
        {
            // The core function is always Manager.CoreFunc.None. Called with only the platform
            // type, this gives a direct jump with the coupon type as the indirect-jump setting.
            MenuCommands.JumpLinkBuy(clickBuyType, buyJumpType, buyIndirectJump, Manager.CoreFunc.None);
        }
    }
}
