/*
 * Code-behind for the notes view, bound to NoteVM.Instance. When the view loads, the first note in
 * NoteFilterList is selected through SelectItemCommand. A double click on a note item passes two
 * gates before anything is shown. Non-paying users get analytics reports and an upgrade dialog. A
 * failed registered-device check leads to a purchase, network-error or analytics path, depending
 * on the recovery mode. After both gates, image items open a preview of all image items in
 * ic_Messages, and type-4 items show a tip dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Manager;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using ICloudRecovery.Module.Helper;
using System.IO;
using LangService = AppService.Component.ILanguageService;
using CYSAREX.Preview;
using CYSAREX.Preview.Interfaces;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.Views.Manager.Photo;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Base;

namespace ICloudRecovery.Module.Views.Manager.Note
{
    /// <summary>
    /// 备忘录
    /// </summary>
    public partial class NoteView
    {
        private LangService LanService;
        public NoteView()
        {
            InitializeComponent();
            this.DataContext = NoteVM.Instance;
        }

        #region 双击预览图片
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double click continues.
            if (e.ClickCount < 2)
            {
                return;
            }

            // Non-paying users get the GA purchase labels set, two analytics reports sent and the
            // register-limit dialog for "PreviewData" centred on the main window. After that the
            // handler stops.
            if (!iCloudMethodAction.IsPayUser)
            {
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Click_Content";
                SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, GACategory.AllPurchase, GAction.Show_Buy, new System.Collections.Generic.Dictionary<string, string>() { { "Label1", "Upgrade" }, { "Label2", "Upgrade_Click_Content" } });
                iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new System.Collections.Generic.Dictionary<string, string>() { { "Label1", "Upgrade" }, { "Label2", "Upgrade_Click_Content" } });
                iCloudMethodAction.iCloudRegisterLimitDialog(new Helper.RegisterLimitDialogRequest()
                {
                    LimitValue = "PreviewData",
                    Owner = Application.Current.MainWindow,
                    GetShowUpgradeSource = ShowUpgradeSource.DoubleClick,
                    StartupLocation = WindowStartupLocation.CenterOwner
                });
                return;
            }

            // If the device check fails for the current backup UUID, every branch below ends at
            // the return, so no preview opens.
            if (!ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
            {
                // In iCloud mode a Yes/No dialog offers buying (Yes) or the contact-support link
                // (No). Any other result does nothing.
                if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromiCloud)
                {
                    TS.UI.Controls.MessageBoxResult res = Themes.Controls.YesNoMessageDialogCustom.ShowMessage(string.Format(AppService.Component.Components.LanSer.GetString("iCloud_AppleIdOverLimit"), AppService.Component.Components.AppConfig.Name),
                        "", 
                        AppService.Component.Components.LanSer.GetString("menu_buy"),
                        AppService.Component.Components.LanSer.GetString("btn_contact_us"),
                        MessageBoxImage.Warning, Application.Current.MainWindow);
                    if (res == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        Common.BuyProduct(ClickFunctionType.Public, CoreFunc.None, BuyJumpType.None, BuyIndirectJumpType.None);
                    }
                    else if (res == TS.UI.Controls.MessageBoxResult.No)
                    {
                        new TSCommon.AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.ContactSupport_Label4, "");
                    }
                }
                else
                {
                    // In other modes a network error shows an OK dialog. Otherwise only an
                    // over-limit device analytics event is sent, with no dialog.
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        Themes.Controls.OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("iCloud_NetWorkError"),
                            "", AppService.Component.Components.LanSer.GetString("btn_ok"),
                            MessageBoxImage.Warning, Application.Current.MainWindow);
                    }
                    else
                    {
                        SendGAManager.GetInstance().SendGAReportAsyn(GACategory.RegisteredCode, GAction.OverlimitiDevice, "");
                    }
                }
                return;
            }

            var dc = (sender as FrameworkElement).DataContext as NoteItemModel;
            // Type 2 items are previewed as images and type 4 shows the filter tip. Other types do
            // nothing.
            if (dc.NoteType == 2)
            {
                // Every type-2 item in ic_Messages is gathered in list order, so the preview
                // window can page through all of them.
                var imgs = ic_Messages.Items.Cast<NoteItemModel>().Where(x => Equals(2, x.NoteType)).ToList();
                List<IPreview> previews = new List<IPreview>();
                foreach (var img in imgs)
                {
                    PreviewBase imgPreview = new PreviewBase()
                    {
                        Path = img.Content,
                        FileName = string.IsNullOrEmpty(Path.GetExtension(img.Content)) ? Path.GetFileName(img.Content) + ".jpg" : Path.GetFileName(img.Content),
                        PreviewImage = img.Content,
                        FileSize = Convert.ToInt64(img.FileSize),
                        Type = CYSAREX.Preview.Enums.FileType.Image
                    };
                    previews.Add(imgPreview);
                }
                // The start item is the preview whose Path equals the clicked note's Content, the
                // same value used as Path above.
                PreviewWindow.Show(previews, previews.FirstOrDefault(x => x.Path == dc.Content), false);
            }
            else if (dc.NoteType == 4)
            {
                Themes.Controls.OkMessageDialogCustom.ShowMessage(AppService.Component.Components.LanSer.GetString("ListView_filter_Tips"), "", AppService.Component.Components.LanSer.GetString("btn_ok"), MessageBoxImage.Warning, Application.Current.MainWindow);
            }
        }
        #endregion

        private void Uc_Loaded(object sender, RoutedEventArgs e)
        {
            // If the filtered list is empty, nothing is selected on load.
            NoteModel noteModel = NoteVM.Instance.NoteFilterList.FirstOrDefault();
            if (noteModel == null)
                return;
            NoteVM.Instance.SelectItemCommand.Execute(noteModel);
        }
    }
}
