/*
 * Builds a printable preview of chat sessions and the right-click menu for recovered items.
 * ExecutePrint lays the messages out in a FlowDocument, writes it to a temporary XPS file and
 * shows it in a modal DocumentViewer window. JudgeAndShowMenu looks at the clicked item's type to
 * get its extension, name and path, then picks which menu entries to add. Each entry calls one of
 * the RightMenu_ handlers. Every handler first reports a click event through NotifyGa before doing
 * its work. The OCR and convert handlers show an upgrade dialog to users who are not paying,
 * instead of running.
 */
using AppService.Component;
using static AppService.Component.Components;
using AppService.Core;
using AppService.VVM;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Utils;
using ICloudRecovery.Module;
using ICloudRecovery.Module.Dialogs;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Manager;
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.ViewModels.Manager;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Themes.Controls;
using Microsoft.Win32;
using Svg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using CYSAREX.Preview.Interfaces;
using TS.UI.Controls;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using BrushConverter = System.Windows.Media.BrushConverter;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = TS.UI.Controls.MessageBoxResult;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;
using static ICloudRecovery.Module.ViewModels.Common;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice;

public partial class DataManageVM: ViewModelBase
{
    private static readonly object _objLock = new object();

    #region 打印功能

    /// <summary>
    /// Lays out a title, then for each session a header line, and for each message a centred
    /// timestamp followed by the message text. The result is paginated into XPS and shown modally.
    /// Nothing returns until the preview window closes, and the result is always 0. A null
    /// needToPrint throws at the foreach.
    /// </summary>
    public int ExecutePrint(DataManageType dataType, List<PrintOneSession> needToPrint)
    {
        FlowDocument flowDocument = new FlowDocument();
        // 添加标题
        var paragraph = new Paragraph(new Run(dataType.ToString()));
        paragraph.TextAlignment = TextAlignment.Center;
        paragraph.FontWeight = FontWeights.Bold;
        paragraph.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei");
        flowDocument.Blocks.Add(paragraph);
        
        // /8.5*11英寸
        flowDocument.PageHeight = 11.0 * 96;       // 1056
        flowDocument.PageWidth = 8.5 * 96;         // 816
        flowDocument.PagePadding = new Thickness(50);
        flowDocument.ColumnGap = 0;
        // A single column spans the page minus both paddings, 816 − 50 − 50 = 716, so text is not
        // split into side-by-side columns.
        flowDocument.ColumnWidth = flowDocument.PageWidth - flowDocument.PagePadding.Left - flowDocument.PagePadding.Right;

        var lrGap = 200;
        // 816 − 100 − 200 = 516. This margin is applied to one side of each message paragraph to
        // push it to the left or the right.
        var msgMaxWidth = flowDocument.PageWidth - 100 - lrGap; 

        // 创建并添加标题和段落
        BrushConverter bc = new BrushConverter();

        foreach (var one in needToPrint)
        {
            Paragraph nickName = new Paragraph(new Run(LanSer.GetString("ICR_ListView_Messages_To") + " " +one.session_name));
            nickName.Margin = new Thickness(0, 0, 0, 0);
            nickName.TextAlignment = TextAlignment.Left;
            nickName.FontWeight = FontWeights.SemiBold;
            nickName.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei");
            flowDocument.Blocks.Add(nickName);
            
            foreach (var eachMsg in one.session_messages)
            {
                Paragraph timeSent = new Paragraph(new Run(eachMsg.msg_time));
                timeSent.TextAlignment = TextAlignment.Center;
                timeSent.Foreground = (Brush)bc.ConvertFromString("#CCCCCC");
                timeSent.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei");
                flowDocument.Blocks.Add(timeSent);
                
                Paragraph textP = new Paragraph(new Run(eachMsg.msg_content));
                // Inside the 716-wide column, a 516 margin leaves a 200-wide band. A msg_state of
                // 0 puts the margin on the right, so the text sits at the left edge. Any other
                // state puts the margin on the left, so the text sits at the right edge, like the
                // two sides of a chat.
                textP.Margin = eachMsg.msg_state == 0 ? new Thickness(0, 0, msgMaxWidth, 0) : new Thickness(msgMaxWidth, 0, 0, 0);
                textP.Foreground = (Brush)bc.ConvertFromString("#333333");
                textP.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei");
                flowDocument.Blocks.Add(textP);
            }
            // Three empty paragraphs add vertical space before the next session's header.
            flowDocument.Blocks.Add(new Paragraph(new Run("")));
            flowDocument.Blocks.Add(new Paragraph(new Run("")));
            flowDocument.Blocks.Add(new Paragraph(new Run("")));
        }

        // 保存XPS到临时文件
        string tempFilePath = Path.GetTempFileName();
        // GetTempFileName creates a zero-length file. Deleting it lets the XpsDocument constructor
        // create a new package at that path rather than open an empty file.
        File.Delete(tempFilePath);

        try
        {
            // The package must stay open while the viewer reads pages from it. For that reason the
            // preview window is shown modally inside this using block.
            using (XpsDocument xpsDoc = new XpsDocument(tempFilePath, FileAccess.ReadWrite))
            {
                XpsDocumentWriter xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                // Paginates the flow document into fixed pages using the page size and padding set
                // above.
                xpsWriter.Write(((IDocumentPaginatorSource)flowDocument).DocumentPaginator);

                Window previewWindow = new Window()
                {
                    Title = LanSer.GetString("ICR_text1030_print_button"),
                    Width = 800,
                    Height = 600
                };

                DocumentViewer documentViewer = new DocumentViewer();
                documentViewer.Document = xpsDoc.GetFixedDocumentSequence();
                int pageCount = documentViewer.PageCount;  // 表示总共有n页
                // With docScale at 0 the else branch runs and the viewer becomes the window
                // content directly. A nonzero value would wrap it in the navigation bar built by
                // AddNavigationButtons.
                int docScale = 0;
                
                if (docScale != 0)
                {
                    AddNavigationButtons(previewWindow, documentViewer);
                }
                else
                {
                    previewWindow.Content = documentViewer;
                }
                previewWindow.ShowInTaskbar = false;
                // Owning the preview by the main window keeps it above that window while
                // ShowDialog blocks.
                previewWindow.Owner = Application.Current.MainWindow;
                previewWindow.ShowDialog();
            }
        }
        finally
        {
            // Cleanup runs even if writing or showing fails. A delete error is swallowed so it
            // does not replace an exception thrown inside the try.
            if (File.Exists(tempFilePath))
            {
                try { File.Delete(tempFilePath); }
                catch { }
            }
        }

        return 0;
    }

    // 添加翻页按钮的方法
    private void AddNavigationButtons(Window window, DocumentViewer viewer)
    {
        // 创建DockPanel容器
        DockPanel dockPanel = new DockPanel();
    
        // 上方按钮面板
        StackPanel buttonPanel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal
        };

        // 创建按钮并添加到面板
        Button previousButton = new Button { Content = "<<" };
        // The buttons call the viewer directly, so they act on whatever document the viewer holds
        // when clicked.
        previousButton.Click += (s, e) => viewer.PreviousPage();
        buttonPanel.Children.Add(previousButton);

        Button nextButton = new Button { Content = ">>" };
        nextButton.Click += (s, e) => viewer.NextPage();
        buttonPanel.Children.Add(nextButton);

        TextBox pageBox = new TextBox { Width = 50, Margin = new Thickness(5) };
        Button goToButton = new Button { Content = "->" };
        goToButton.Click += (s, e) =>
        {
            int page;
            // Only whole numbers from 1 to PageCount are accepted. For example, with 3 pages, "5",
            // "0" or "abc" do nothing, while "2" jumps to page 2.
            if (int.TryParse(pageBox.Text, out page) && page > 0 && page <= viewer.PageCount)
            {
                viewer.GoToPage(page);
            }
        };
        // The page box is added before its go button, so the top bar reads: previous, next, page
        // box, go.
        buttonPanel.Children.Add(pageBox);
        buttonPanel.Children.Add(goToButton);

        // 将按钮面板定位到顶部
        DockPanel.SetDock(buttonPanel, System.Windows.Controls.Dock.Top);
    
        // 将按钮面板添加到DockPanel
        dockPanel.Children.Add(buttonPanel);
    
        // 将DocumentViewer添加到DockPanel
        dockPanel.Children.Add(viewer);

        // 将DockPanel设置为窗口的主要内容
        window.Content = dockPanel;
    }
    #endregion

    #region 右击菜单
    
    /// <summary>
    /// Returns −1 without showing a menu when a non-iCloud item has no existing local file;
    /// otherwise it opens the menu and returns 0. Each menu handler receives the values captured
    /// here, not a fresh read of the item.
    /// </summary>
    public int JudgeAndShowMenu(object para, string icloudFileType = "")
    {
        bool isShowPreviewIcon = false;
        bool isShowRecoverIcon = true;
        bool isShowOCR = false;
        bool isShowConvert = false;
        bool isHeic = false;
        bool icloud = false;
        string fileExt = string.Empty, fileName = string.Empty, filePath = string.Empty;
        IPreview ipObj = null;
        iCloudFileModel icloudModel = null;
        
        // An argument matching none of the cases leaves filePath empty and icloud false, so the
        // method returns −1 below.
        switch (para)
        {
            case PhotoModel photo:
                // Path.GetExtension keeps the dot and the original case. For example, "IMG_1.JPG"
                // gives ".JPG", which the comparisons below match without regard to case.
                fileExt = Path.GetExtension(photo?.FileName) ?? string.Empty;
                fileName = photo?.FileName ?? string.Empty;
                filePath = File.Exists(photo?.Path) ? photo.Path : string.Empty;
                ipObj = photo;
                break;
            case AttachPhotoModel attachPhoto:
                // The chain falls through only on null. Path.GetExtension returns an empty string,
                // not null, for a name without an extension, so "scan" stops the chain at ""
                // rather than trying ImgSource.
                fileExt = attachPhoto?.FileExtention ?? Path.GetExtension(attachPhoto?.FileName) ?? Path.GetExtension(attachPhoto?.ImgSource) ?? string.Empty;
                fileName = attachPhoto?.FileName ?? string.Empty;
                // An existing ImgSource file is preferred over Path. If neither exists, the path
                // is empty and the method returns −1.
                filePath = File.Exists(attachPhoto?.ImgSource) ? attachPhoto.ImgSource 
                    : File.Exists(attachPhoto?.Path) ? attachPhoto.Path : string.Empty;
                ipObj = attachPhoto;
                break;
            case AttachVideoModel attachVideo:
                fileExt = attachVideo?.FileExtention ?? Path.GetExtension(attachVideo?.FileName) ?? string.Empty;
                fileName = attachVideo?.FileName ?? string.Empty;
                filePath = File.Exists(attachVideo?.Path) ? attachVideo.Path : string.Empty;
                ipObj = attachVideo;
                break;
            case AttachAudioModel attachAudio:
                fileExt = attachAudio?.FileExtention ?? Path.GetExtension(attachAudio?.FileName) ?? string.Empty;
                fileName = attachAudio?.FileName ?? string.Empty;
                filePath = File.Exists(attachAudio?.Path) ? attachAudio.Path : string.Empty;
                ipObj = attachAudio;
                break;
            case AttachDocumentModel attachDocument:
                fileExt = attachDocument?.FileExtention ?? Path.GetExtension(attachDocument?.FileName) ?? string.Empty;
                fileName = attachDocument?.FileName ?? string.Empty;
                filePath = File.Exists(attachDocument?.Path) ? attachDocument.Path : string.Empty;
                ipObj = attachDocument;
                break;
            case AttachOtherDocModel attachOtherDoc:
                fileExt = attachOtherDoc?.FileExtention ?? Path.GetExtension(attachOtherDoc?.FileName) ?? string.Empty;
                fileName = attachOtherDoc?.FileName ?? string.Empty;
                filePath = File.Exists(attachOtherDoc?.Path) ? attachOtherDoc.Path : string.Empty;
                ipObj = attachOtherDoc;
                break;
            // Node.Extension is joined with a dot, so a name "report" with extension "pdf" becomes
            // "report.pdf". The icloud flag skips every existence and type check below. ipObj is
            // left null, so iCloud items get only the Recover entry.
            case iCloudFileModel icloudFile:
                icloud = true;
                fileExt = icloudFile?.Node?.Extension ?? string.Empty;
                fileName = icloudFile?.Node?.Name ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(fileExt))
                    fileName = $"{fileName}.{fileExt}";
                
                filePath = icloudFile?.Path ?? string.Empty;
                ipObj = null;
                icloudModel = icloudFile;
                break;
        }

        if (!icloud)
        {
            // Null, blank or vanished paths end here, before any menu is built.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return -1;
            }
            
            // The media category decides Preview, while the exact extension decides OCR and
            // conversion.
            MediaType mediaTypeEnum = FileUtil.GteFileTypeByExtension(fileExt);
            if (mediaTypeEnum == MediaType.Image || mediaTypeEnum == MediaType.Video
                                                 || mediaTypeEnum == MediaType.Document || mediaTypeEnum == 
                                                 MediaType.Audio)
            {
                isShowPreviewIcon = true;
            }

            // OCR is offered only for jpg, png and jpeg images.
            if (mediaTypeEnum == MediaType.Image && 
                (fileExt.ToLower().Equals(".jpg", StringComparison.CurrentCultureIgnoreCase) 
                 || fileExt.ToLower().Equals(".png", StringComparison.CurrentCultureIgnoreCase)
                 || fileExt.ToLower().Equals(".jpeg", StringComparison.CurrentCultureIgnoreCase)
                ))
            {
                isShowOCR = true;
            }

            // HEIC images get a conversion entry; isHeic later selects the JPG label and HeicToJpg
            // type.
            if (mediaTypeEnum == MediaType.Image && 
                (fileExt.ToLower().Equals(".heic", StringComparison.CurrentCultureIgnoreCase)))
            {
                isShowConvert = true;
                isHeic = true;
            }
            
            // EPUB documents also get a conversion entry, which becomes EPUB to PDF because isHeic
            // stays false.
            if (mediaTypeEnum == MediaType.Document && 
                (fileExt.ToLower().Equals(".epub", StringComparison.CurrentCultureIgnoreCase)))
            {
                isShowConvert = true;
            }
        }

        ContextMenu contextMenu = new ContextMenu();
        // Preview needs a preview object, so it is never added for iCloud items, whose ipObj is
        // null.
        if (isShowPreviewIcon && ipObj is not null)
        {
            var menuItem_Preview = new MenuItem { Header = LanSer.GetString("ICR_text1030_menu_preview") };
            menuItem_Preview.Click += (s, args) => Instance.RightMenu_Preview(ipObj);
            contextMenu.Items.Add(menuItem_Preview);    
        }

        // isShowRecoverIcon starts true and is never cleared, so every item that reaches this
        // point gets Recover.
        if (isShowRecoverIcon)
        {
            var menuItem_Recover = new MenuItem { Header = LanSer.GetString("ICR_text1030_menu_recover") };
            // For local items icloudModel is null; for iCloud items filePath is whatever the model
            // held, unchecked.
            menuItem_Recover.Click += (s, args) => Instance.RightMenu_Recover(filePath, fileName, icloudModel);
            contextMenu.Items.Add(menuItem_Recover);    
        }

        // The separator is added only when OCR or conversion entries follow it. FindResource
        // throws if the "sep_style" key cannot be found.
        if (isShowOCR || isShowConvert)
        {
            Separator separator = new Separator();
            var s_object = App.Current.FindResource("sep_style");
            if (s_object != null)
            {
                if (s_object is Style style)
                {
                    separator.Style = style;
                }
            }
            
            contextMenu.Items.Add(separator);
        }

        if (isShowOCR)
        {
            var menuItem_OCR = new MenuItem { Header = LanSer.GetString("ICR_text1030_menu_ocr") };
            menuItem_OCR.Click += (s, args) => Instance.RightMenu_OCR(filePath, fileExt);
            contextMenu.Items.Add(menuItem_OCR);    
        }
        
        if (isShowConvert)
        {
            var menuItem_Convert = new MenuItem { Header = LanSer.GetString(isHeic ? "ICR_text1030_menu_tojpg" : "ICR_text1030_menu_topdf") };
            menuItem_Convert.Click += (s, args) => Instance.RightMenu_Convert(filePath, fileName, isHeic ? ConvertFunctionType.HeicToJpg : ConvertFunctionType.EpubToPdf);
            contextMenu.Items.Add(menuItem_Convert);    
        }
        
        // With no placement target set, the menu opens at the mouse pointer.
        contextMenu.IsOpen = true;
        //鼠标位置给全局，右击菜单预览get
        Common.recordMousePosition = ICR_MouseHelper.GetMouseScreenPosition();
        return 0;
    }

    /// <summary>
    /// Reports the click, then simulates a double-click at the position recorded when the menu
    /// opened. The list's own double-click handling then opens the preview. This depends on the
    /// item still being under that point. Always returns 0.
    /// </summary>
    public int RightMenu_Preview(IPreview previewObj)
    {
        // 需要双击才能打开，右击无法拿到原生窗口
        var currentType = SelectedModel.SwitchType.ToString();
        iCloudMethodAction.SetICloudRecoverSource("Preview");
        var gaCategory = GACategory.RightClick.ToString();
        var action = GAction.Click_RightClick.ToString();
        var func = ICR_GAHelper.GetAllCoreFuncSource().ToString();
        var label = new Dictionary<string, string>()
        {
            ["Label1"] = currentType,
            ["Label2"] = Path.GetExtension(previewObj?.FileName)?.TrimStart('.')?.ToUpper(),
            ["Label3"] = "Preview",
        };
        iCloudMethodAction.NotifyGa(gaCategory, action, func, label);
        ICR_MouseHelper.SimulateDoubleClick(recordMousePosition, true);
        return 0;
    }

    /// <summary>
    /// Sends the right-click event plus two data-recover events, then hands off to
    /// JudgeRegisterAndRecover. Returns 0 whatever the recovery outcome.
    /// </summary>
    public int RightMenu_Recover(string originFilePath, string originFileName, iCloudFileModel icloudModel)
    {
        // 右击没有浏览/恢复窗口（Home_SearchResultView）
        iCloudMethodAction.SetICloudRecoverSource("RightClick");
        var currentType = SelectedModel.SwitchType.ToString();
        
        // Recover_Source - function
        var gaCategory = GACategory.RightClick.ToString();
        var action = GAction.Click_RightClick.ToString();
        var func = ICR_GAHelper.GetAllCoreFuncSource().ToString();
        var label = new Dictionary<string, string>()
        {
            ["Label1"] = currentType,
            ["Label2"] = Path.GetExtension(originFileName)?.TrimStart('.')?.ToUpper(),
            ["Label3"] = "Recover",
        };
        iCloudMethodAction.NotifyGa(gaCategory, action, func, label);

        // iCloud统一恢复
        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Click_iCloudRecover", 
            iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
            {
                ["Label1"] = iCloudMethodAction.GetICloudScanCategoryLabel(),
                ["Label2"] = "RightClick" // 恢复来源：右键菜单
            });

        // 新增埋点(按照恢复数据类型查看总量)
        iCloudMethodAction.NotifyGa("iCloudV1_DataRecover", "Info_ClickRecover", 
            iCloudMethodAction.ResolveFuncName(true), new Dictionary<string, string>()
            {
                ["Label1"] = iCloudMethodAction.GetICloudScanCategoryLabel(),
                ["Label2"] = currentType
            });

        // 右击恢复
        iCloudMethodAction.SetICloudRecoverSource("RightClick");
        // A null icloudModel marks a local file; otherwise the iCloud model travels with the path
        // and name.
        JudgeRegisterAndRecover(originFilePath, originFileName, icloudModel);
        return 0;
    }

    /// <summary>
    /// Users who are not paying get a limited number of trials. Once the count reaches the limit,
    /// the upgrade dialog is shown and −1 is returned. Otherwise the OCR dialog runs modally, and
    /// its failure code is both handled here and returned: 0 for success, −1 with no network, −2
    /// when the service is unavailable, other values for a general failure.
    /// </summary>
    public int RightMenu_OCR(string originFilePath, string fileExt)
    {
        var currentType = SelectedModel.SwitchType.ToString();
        var gaCategory = GACategory.RightClick.ToString();
        var action = GAction.Click_RightClick.ToString();
        var func = ICR_GAHelper.GetAllCoreFuncSource().ToString();
        var label = new Dictionary<string, string>()
        {
            ["Label1"] = currentType,
            ["Label2"] = fileExt?.TrimStart('.')?.ToUpper(),
            ["Label3"] = "OCR",
        };
        iCloudMethodAction.NotifyGa(gaCategory, action, func, label);
        
        if (!iCloudMethodAction.IsPayUser)
        {
            int canUseTrialNum = 5;
            int ocrTrialNum = ICR_RegisterLimitHelper.GetOcrTrialNum(canUseTrialNum);
            Logger.Info($"RightMenu_OCR, get trial num: {ocrTrialNum}/{canUseTrialNum}");
            // With the limit of 5, a count of 4 still runs OCR while a count of 5 or more opens
            // the upgrade dialog.
            if (ocrTrialNum >=  canUseTrialNum)
            {
                // These static labels are set before the dialog opens, so they are in place when
                // any purchase click is reported.
                ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
                ICR_GAHelper.Click_Buy_Label2 = $"Upgrade_Right_OCR";
                
                iCloudMethodAction.NotifyGa("AllPurchase", "Show_Buy", "Device_iCloud", new Dictionary<string, string>()
                {
                    ["Label1"] = "Upgrade",
                    ["Label2"] = $"Upgrade_Right_OCR",
                });
            
                var request = new RegisterLimitDialogRequest();
                request.Owner = App.Current.MainWindow;
                request.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                request.LimitValue = "OCR";
                request.GetShowUpgradeSource = ShowUpgradeSource.ClickRecover;
            
                if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
                {
                    SendGAManager.GetInstance()
                        .SendGAReportAsyn(GACategory.RecoverFormDevice,GAction.TrialBox,"Null");
                }
                iCloudMethodAction.iCloudRegisterLimitDialog(request);
                
                return -1;
            }
        }
        
        GACategory gaCategory2 = GACategory.OCR;
        GAction gaAction = GAction.Trigger_OCR;
        var tagCount = new Dictionary<string, string>()
        {
            ["Label1"] = fileExt?.TrimStart('.')?.ToUpper()
        };
        SendGAManager.GetInstance().SendMultiLabelGAReportAsyn(gaCategory2, gaAction, tagCount);

        // The fail reason is read only after ShowDialog returns, once the dialog has finished its
        // work.
        var imageOcr = new PhotoOcrDialog();
        imageOcr.SetPhotoPath(originFilePath, fileExt);
        imageOcr.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        imageOcr.Owner = Application.Current.MainWindow;
        imageOcr.ShowDialog();
        
        var failReason = imageOcr.GetFailReason();
        if (failReason != 0)
        {
            if (failReason == -1) // 无网
            {
                var retry = OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_text1030_networkerror"), "", LanSer.GetString("ICR_text1030_reconnectnet"),
                    MessageBoxImage.Warning, Application.Current.MainWindow);
                if (retry == MessageBoxResult.OK) // 重试
                {
                    // The retry is queued to the UI thread, so this call returns −1 first and the
                    // new attempt starts afterwards. The retry repeats the trial check and event
                    // reporting, and its own result is not passed back to this caller.
                    Task.Run(() => { 
                            Execute.UIThreadBeginInvoke(() =>
                            {
                                RightMenu_OCR(originFilePath, fileExt);
                            }); 
                        }
                    );
                }
            }
            else if (failReason == -2) // 不在服务器时间
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_text1030_curservicefail"), "", LanSer.GetString("ICR_text1030_ocr_ok"),
                    MessageBoxImage.Warning, Application.Current.MainWindow);
            }
            else // 失败
            {
                OkMessageDialogCustom.ShowMessage(LanSer.GetString("ICR_text1030_ocr_failed_retry_replace"), "", LanSer.GetString("ICR_text1030_ocr_ok"),
                    MessageBoxImage.Warning, Application.Current.MainWindow);
            }
        }

        return failReason;
    }

    /// <summary>
    /// Unlike OCR, conversion has no trial count: users who are not paying always get the upgrade
    /// dialog and −1. Paying users get the conversion dialog, and the result is 0 however that
    /// dialog ends.
    /// </summary>
    public int RightMenu_Convert(string originFilePath, string originFileName, ConvertFunctionType cft)
    {
        var currentType = SelectedModel.SwitchType.ToString();
        var gaCategory = GACategory.RightClick.ToString();
        var action = GAction.Click_RightClick.ToString();
        var func = ICR_GAHelper.GetAllCoreFuncSource().ToString();
        var label = new Dictionary<string, string>()
        {
            ["Label1"] = currentType,
            ["Label2"] = Path.GetExtension(originFileName)?.TrimStart('.')?.ToUpper(),
            ["Label3"] = cft == ConvertFunctionType.HeicToJpg ? "HeicToJpg" : "EpubToPdf",
        };
        iCloudMethodAction.NotifyGa(gaCategory, action, func, label);

        // The core-function type is chosen here but used only on the paying path, when the
        // conversion trigger is reported.
        CoreFunc convertGaCoreType = cft == ConvertFunctionType.HeicToJpg 
            ? CoreFunc.Tools_Convert_Heic : CoreFunc.Tools_Convert_Epub;
        if (!iCloudMethodAction.IsPayUser)
        {
            ICR_GAHelper.Click_Buy_Label1 = "Upgrade";
            ICR_GAHelper.Click_Buy_Label2 = cft == ConvertFunctionType.HeicToJpg
                ? "Upgrade_Right_HeicConvert" : "Upgrade_Right_EpubConvert";
            // The click-event variables are reused to send a separate purchase-prompt event
            // carrying the upgrade labels set just above.
            gaCategory = GACategory.AllPurchase.ToString();
            action = GAction.Show_Buy.ToString();
            func = ICR_GAHelper.GetAllCoreFuncSource().ToString();
            label = new Dictionary<string, string>()
            {
                ["Label1"] = ICR_GAHelper.Click_Buy_Label1,
                ["Label2"] = ICR_GAHelper.Click_Buy_Label2
            };
            iCloudMethodAction.NotifyGa(gaCategory, action, func, label);
            
            var request = new RegisterLimitDialogRequest();
            request.Owner = App.Current.MainWindow;
            request.StartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            request.LimitValue = "FormatConvert";
            request.GetShowUpgradeSource = ShowUpgradeSource.ClickRecover;
            if (MainViewModel.Instance.DataRecoveryMode == DataRecoveryMode.FromDevice)
            {
                SendGAManager.GetInstance()
                    .SendGAReportAsyn(GACategory.RecoverFormDevice,GAction.TrialBox,"Null");
            }
            iCloudMethodAction.iCloudRegisterLimitDialog(request);
            
            return -1;
        }

        // Reports the source file's size and the current data type before the conversion dialog
        // opens.
        SendGAManager.GetInstance().SendMultiCoreFuncLabelGAReportAsyn(
            convertGaCoreType, null, 0, 
            GACategory.FormatConversion_Right,
            GAction.Trigger_Conversion,
            new Dictionary<string, string>()
            {
                ["Label1"] = FileSizeHelper.GetFileSize(originFilePath),
                ["Label2"] = currentType
            });
        
        var formatConvertSave = new FormatConvertSaveDialog();
        // The dialog is given the original path and name plus the conversion direction chosen when
        // the menu was built.
        formatConvertSave.SetSingleConvert(originFilePath, originFileName, cft);
        formatConvertSave.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        formatConvertSave.Owner = Application.Current.MainWindow;
        formatConvertSave.ShowDialog();
        
        return 0;
    }
    #endregion
}
