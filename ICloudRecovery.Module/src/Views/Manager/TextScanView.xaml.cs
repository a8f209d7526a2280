/*
 * When the rich text document loads, its content is replaced with one paragraph holding the Tag
 * text of the bound MsgModel.
 */
using ICloudRecovery.Module.ViewModels.Manager.WeChat;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ICloudRecovery.Module.Views.Manager
{
    /// <summary>
    /// TextScanView.xaml 的交互逻辑
    /// </summary>
    public partial class TextScanView : UserControl
    {
        public TextScanView()
        {
            InitializeComponent();
        }

        private void OnDocumentLoaded(object sender, RoutedEventArgs e)
        {
            // With any other DataContext, including null, the document is left as it is.
            if (!(this.DataContext is MsgModel msg))
            {
                return;
            }
            // Zero margin and zero orphan and widow limits keep the single paragraph free of extra
            // spacing and line-keeping rules.
            Paragraph tempParagraph = new Paragraph
            {
                Margin = new Thickness(0),
                MinOrphanLines = 0,
                MinWidowLines = 0
            };
            tempParagraph.Inlines.Clear();
            tempParagraph.Inlines.Add(new Run(msg.Tag));
            this.showInfo.Document.Blocks.Clear();
            this.showInfo.Document.Blocks.Add(tempParagraph);
        }

    }
}
