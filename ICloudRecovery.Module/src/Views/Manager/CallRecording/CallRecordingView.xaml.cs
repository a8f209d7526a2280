/*
 * Shows call recordings bound to the CallRecordingVM singleton and, once loaded, selects the first
 * recording through the view model's command. Double-clicking an entry runs a check chain keyed on
 * payment status, the registration-limit result for the selected backup UUID, and the recovery
 * mode. Unpaid users get purchase-prompt GA reports and the register-limit dialog. Accepted paid
 * users get an image preview built from the list's image items, or a tips message for type-4
 * items. The remaining cases show an iCloud purchase/contact prompt, a network-error message, or
 * send only an over-limit GA report.
 */
using AppService.Component;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.CallRecording;
using ICloudRecovery.Module.ViewModels.Manager.Note;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Themes.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYSAREX.Preview.Interfaces;
using TSCommon;

namespace ICloudRecovery.Module.Views.Manager.CallRecording
{
    /// <summary>
    /// CallRecordingView.xaml 的交互逻辑
    /// </summary>
    public partial class CallRecordingView : UserControl
    {
        ILanguageService LanService;

        public CallRecordingView()
        {
            InitializeComponent();
            this.DataContext = CallRecordingVM.Instance;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double (or later) click continues; a single click leaves the list's normal
            // selection untouched.
            if (e.ClickCount < 2)
                return;
            if (!iCloudMethodAction.IsPayUser)
            {
                // These labels are written to shared ICR_GAHelper fields before being copied into
                // both purchase-prompt reports.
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

                // The dialog request carries the preview-data limit, the main window as owner and
                // centring target, and double-click as the upgrade source.
                RegisterLimitDialogRequest request = new RegisterLimitDialogRequest();
                request.LimitValue = Enum.DataLimitValue.PreviewData.ToString();
                request.Owner = Application.Current.MainWindow;
                request.GetShowUpgradeSource = Enum.ShowUpgradeSource.DoubleClick;
                request.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The trial-box report is sent only in from-device mode; the limit dialog below
                // opens regardless.
                if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromDevice)
                {
                    Module.Manager.SendGAManager.GetInstance().SendGAReportAsyn(Module.Manager.GACategory.RecoverFormDevice, Module.Manager.GAction.TrialBox, "Null");
                }

                iCloudMethodAction.iCloudRegisterLimitDialog(request);
            }
            else
            {
                // A passing limit check for the current backup UUID is required before any preview
                // is offered.
                if (ICR_RegisterLimitHelper.isRegDeviceLimit(DataSelectVM.Instance.iTunesBackupUUID))
                {
                    var sendmodel = sender as FrameworkElement;
                    // Items in this list are handled as NoteItemModel, whose NoteType picks the
                    // branch: 2 for images, 4 for the tips message.
                    NoteItemModel note = sendmodel.DataContext as NoteItemModel;
                    if (note.NoteType == 2)//图片预览
                    {
                        // Every list item with NoteType 2 is gathered, so the preview window can
                        // move between all image items, not only the clicked one.
                        var ssds = ic_Messages.Items.Cast<NoteItemModel>().Where(x => object.Equals(2, x.NoteType)).ToList();
                        List<IPreview> lps = new List<IPreview>();
                        foreach (var item in ssds)
                        {
                            // When the content path has no extension, ".jpg" is appended to the
                            // displayed file name; for example "…/rec1" shows as "rec1.jpg".
                            // FileSize is converted to a 64-bit integer.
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
                        // The entry whose Path equals the clicked item's content becomes the
                        // starting item of the preview.
                        Views.Manager.Photo.PreviewWindow.Show(lps, lps.FirstOrDefault(x => x.Path == note.Content), false);
                        return;
                    }
                    else if (note.NoteType == 4)//视频预览
                    {
                        OkMessageDialogCustom.ShowMessage(Components.LanSer.GetString("ListView_filter_Tips"), "", Components.LanSer.GetString("btn_ok"), MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    }
                }
                else if (MainViewModel.Instance.DataRecoveryMode == Enum.DataRecoveryMode.FromiCloud)
                {
                    // The over-limit text is formatted with the app name. Choosing Yes buys,
                    // choosing No opens the contact link, and either way the handler returns.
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
                    // In non-iCloud modes, a network error from the limit check gets a message.
                    // Otherwise only the over-limit GA report is sent.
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

        private void Uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the selection command with the first item as soon as the control loads. When
            // Items is empty, FirstOrDefault passes null to the command.
            CallRecordingVM.Instance.SelectItemCommand.Execute(CallRecordingVM.Instance.Items.FirstOrDefault());
        }
    }
}
