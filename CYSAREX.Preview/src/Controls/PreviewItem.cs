using System.Windows.Controls;

namespace CYSAREX.Preview.Controls
{
    /// <summary>文件预览项</summary>
    public class PreviewItem : ListBoxItem
    {
    }
}
