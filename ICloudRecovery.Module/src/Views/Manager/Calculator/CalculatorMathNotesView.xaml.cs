/*
 * Shows calculator math notes from the CalculatorMathNotesVM singleton and handles double-clicks
 * on its entries. For an unpaid user, a double-click sends purchase-prompt GA reports and opens
 * the register-limit dialog. A paid user whose backup UUID passes
 * ICR_RegisterLimitHelper.isRegDeviceLimit gets an image preview of every image note, or a tips
 * message for type-4 notes. Otherwise, iCloud mode offers purchase or contact, and other modes
 * show a network-error message or only send an over-limit GA report.
 */
using AppService.Component;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Themes.Controls;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYSAREX.Preview.Interfaces;
using TSCommon;

namespace ICloudRecovery.Module.Views.Manager.Calculator
{
    /// <summary>
    /// CalculatorMathNotesView.xaml 的交互逻辑
    /// </summary>
    public partial class CalculatorMathNotesView : UserControl
    {
        ILanguageService LanService;

        public CalculatorMathNotesView()
        {
            InitializeComponent();
            this.DataContext = CalculatorMathNotesVM.Instance;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks return here, so only the second and later clicks of a sequence run the
            // purchase or preview logic.
            if (e.ClickCount < 2)
                return;
            if (!iCloudMethodAction.IsPayUser)
            {
                // Both labels are kept in shared ICR_GAHelper fields and then read back into the
                // two report dictionaries below, so both reports carry the same values.
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = "Upgrade_Click_Content";

                Module.Manager.SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(ICR_GAHelper.GetAllCoreFuncSource(), null, 0, Module.Manager.GACategory.AllPurchase, Module.Manager.GAction.Show_Buy, new Dictionary<string, string>()
                    {
                        { "Label1", ICR_GAHelper.Click_Buy_Label1},
                        { "Label2", ICR_GAHelper.Click_Buy_Label2}
                    }, null);

                iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>
                    {
                        { "Label1",ICR_GAHelper.Click_Buy_Label1},
                        { "Label2", ICR_GAHelper.Click_Buy_Label2}
                    });

                // The request asks for the preview-data limit dialog, centred on the main window,
                // with double-click recorded as the upgrade source.
                RegisterLimitDialogRequest request = new RegisterLimitDialogRequest();
                request.LimitValue = Enum.DataLimitValue.PreviewData.ToString();
                request.Owner = Application.Current.MainWindow;
                request.GetShowUpgradeSource = Enum.ShowUpgradeSource.DoubleClick;
                request.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The additional trial-box report goes out only in from-device recovery mode; the
                // dialog opens in every mode.
                if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromDevice)
                {
                    Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(Module.Manager.GACategory.RecoverFormDevice, Module.Manager.GAction.TrialBox, "Null");
                }

                iCloudMethodAction.iCloudRegisterLimitDialog(request);
            }
            else
            {
                // A true result for the selected backup UUID is the only path that opens a preview
                // or the tips message.
                if (ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
                {
                    var sendmodel = sender as FrameworkElement;
                    NoteItemModel note = sendmodel.DataContext as NoteItemModel;
                    if (note.NoteType == 2)//图片预览
                    {
                        // The preview set holds every list item whose NoteType is 2, not just the
                        // clicked note, so the viewer can page through all images.
                        var ssds = ic_Messages.Items.Cast<NoteItemModel>().Where(x => object.Equals(2, x.NoteType)).ToList();
                        List<IPreview> lps = new List<IPreview>();
                        foreach (var item in ssds)
                        {
                            // A content path without an extension gets ".jpg" added to its file
                            // name, so "…/abc" becomes "abc.jpg" while "…/abc.png" stays
                            // "abc.png". The same path serves as both Path and PreviewImage.
                            Module.Base.PreviewBase pb = new Module.Base.PreviewBase()
                            {
                                Path = item.Content,
                                FileName = string.IsNullOrEmpty(System.IO.Path.GetExtension(item.Content)) ? System.IO.Path.GetFileName(item.Content) + ".jpg" : System.IO.Path.GetFileName(item.Content),
                                PreviewImage = item.Content,
                                FileSize = System.Convert.ToInt64(item.FileSize),
                                Type = CYSAREX.Preview.Enums.FileType.Image
                            };
                            lps.Add(pb);
                        }
                        // The clicked note's entry is found by matching its content path against
                        // Path and passed as the item to show first.
                        Views.Manager.Photo.PreviewWindow.Show(lps, lps.FirstOrDefault(x => x.Path == note.Content), false);
                        return;
                    }
                    else if (note.NoteType == 4)//视频预览
                    {
                        // Type-4 notes get only a tips message here instead of a preview.
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ListView_filter_Tips"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    }
                }
                else if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromiCloud)
                {
                    // The app name from AppConfig fills the placeholder in the over-limit text.
                    // Yes starts a purchase, No opens the contact link, and any other result just
                    // returns.
                    var result = YesNoMessageDialogCustom.ShowMessage(string.Format(Components.LanSer.GetString("iCloud_AppleIdOverLimit"), Components.AppConfig.Name), "",
                        Components.LanSer.GetString("menu_buy"),
                        Components.LanSer.GetString("btn_contact_us"),
                        MessageBoxImage.Exclamation, Application.Current.MainWindow);

                    if (result == TS.UI.Controls.MessageBoxResult.Yes)
                    {
                        //支付
                        Common.BuyProduct(Enum.ClickFunctionType.Public);

                        return;
                    }

                    if (result == TS.UI.Controls.MessageBoxResult.No)
                    {
                        new AgentSupportImpl().JumpLink(TSCommon.ProductLinkType.Contact_us, "");
                    }
                    return;
                }
                else
                {
                    // Outside iCloud mode, a network error from the limit check is shown to the
                    // user. Otherwise the over-limit case is recorded only as a GA report, with no
                    // dialog.
                    if (ICR_RegisterLimitHelper.GetIsNetworkError())
                    {
                        //网络错误
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("iCloud_NetWorkError"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                        return;
                    }

                    //达到上限
                    Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(Module.Manager.GACategory.RegisteredCode, Module.Manager.GAction.OverlimitiDevice, "");
                    return;
                }
            }
        }
    }
}
