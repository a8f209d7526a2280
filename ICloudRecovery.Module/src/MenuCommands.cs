/*
 * Holds the module's static title-bar commands and one bindable flag. Each command property builds
 * a RelayCommand that sends analytics reports. The buy command also records where the click came
 * from, broadcasts a buy-click message and starts the purchase flow. A static Visibility property
 * with its own static change event lets listeners track a flag that starts collapsed.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using System.Collections.Generic;
using System.Windows;
using TS.UI.Presentations;

namespace ICloudRecovery.Module
{
    public static class MenuCommands
    {
        /// <summary>
        /// This is a static event, so it is not the INotifyPropertyChanged instance event.
        /// Listeners must subscribe to MenuCommands.PropertyChanged directly.
        /// </summary>
        public static event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public static void JumpLinkBuy(ClickBuyType clikType = ClickBuyType.ClickBuy_Menu,BuyJumpType buyJumpType=BuyJumpType.Direct,BuyIndirectJumpType buyIndirectJump= BuyIndirectJumpType.ClickBuy_Coupon, CoreFunc coreFuncType= CoreFunc.None)
        {

        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand, so every binding gets its own
        /// instance. The lambda ignores its parameter.
        /// </summary>
        public static RelayCommand ShowDiscountDialogCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Titlebar, GAction.Click_Coupon, "null");
                });
            }
        }

        public static RelayCommand HomeBuyCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // The click source is written first, before the message and the reports go
                    // out.
                    ICR_WriteReadDataHelper.WriteBuyOrRegisterInfo("ShopCartiCon", "BuyInfo");
                    // Sends true under the "BtnBuyClickMessage" token. Only recipients registered
                    // for bool with that token receive it.
                    TS.MvvmLight.Messaging.Messenger.Default.Send(true, "BtnBuyClickMessage");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.BuyFrom, GAction.FromShopCartiCon, "");
                    SendGAManager.GetInstance().SendGAReportAsyn(GACategory.Titlebar, GAction.Click_Buy, "null");
                    // This report tags the purchase as a Direct jump from the titlebar. It is sent
                    // in addition to the two single-category reports above.
                    SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(CoreFunc.Others, null, 0, GACategory.AllPurchase, GAction.Click_Buy,
                                                                                   dicLabels: new Dictionary<string, string>()
                                                                                                {
                                                                                                    { "Label1", "Direct"},
                                                                                                    { "Label2", "Direct_Titlebar"}
                                                                                                });

                    // CoreFuncType is set just before BuyProduct runs and matches the Titlebar
                    // value passed to it.
                    ICR_GAHelper.CoreFuncType = CoreFunc.Titlebar;
                    ViewModels.Common.BuyProduct(ClickFunctionType.Public, CoreFunc.Titlebar, BuyJumpType.Direct, BuyIndirectJumpType.None);
                });
            }
        }

        public static RelayCommand MenuRegisterCommand
        {
            get
            {
                return new RelayCommand(p =>
                {

                });
            }
        }

        static bool isFlagsGA = true;
        private static Visibility myProperty = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// The event fires on every set, even when the value has not changed. Listeners receive the
        /// new Visibility value as the sender and "MyProperty" as the property name.
        /// </summary>
        public static Visibility MyProperty
        {
            get { return myProperty; }
            set { myProperty = value;
                if (PropertyChanged != null)
                    PropertyChanged(MyProperty, new System.ComponentModel.PropertyChangedEventArgs("MyProperty"));
                 }
        }
    }
}
