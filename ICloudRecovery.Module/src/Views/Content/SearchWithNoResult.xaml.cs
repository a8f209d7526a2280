/*
 * Code-behind for the search-with-no-result view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Content
{
    /// <summary>
    /// SearchWithNoResult.xaml 的交互逻辑
    /// </summary>
    public partial class SearchWithNoResult : UserControl
    {
        public SearchWithNoResult()
        {
            InitializeComponent();
        }
    }
}
