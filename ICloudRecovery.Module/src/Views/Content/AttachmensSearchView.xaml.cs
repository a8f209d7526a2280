/*
 * Code-behind for a search box view: when the search text is cleared, it runs the text-change
 * filter command of whichever of three view model types is the current DataContext.
 */
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System.Windows;
using System.Windows.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.Content
{
    /// <summary>
    /// AttachmensSearchView.xaml 的交互逻辑
    /// </summary>
    public partial class AttachmensSearchView : UserControl
    {
        public AttachmensSearchView()
        {
            InitializeComponent();
        }


        private void Tb_searchKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tbSearchKey = sender as TextBox;
            // Only empty or null text triggers anything here; non-empty text leaves this handler
            // without effect.
            if (string.IsNullOrEmpty(tbSearchKey.Text))
            {
                if (this.DataContext is AppMediaFilesVM vm)
                {
                    // The media files view model gets null as the command parameter, while the
                    // other two pass themselves.
                    vm.TextChangeFilterCommand.Execute(null);
                }
                else if (this.DataContext is AppDataVM vm2)
                {
                    vm2.TextChangeFilterCommand.Execute(vm2);
                }
                else if (this.DataContext is AttachmentsModelVM vm3)
                {
                    vm3.TextChangeFilterCommand.Execute(vm3);
                }
            }
        }
    }
}
