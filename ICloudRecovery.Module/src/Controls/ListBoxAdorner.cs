using System.Windows;
using System.Windows.Documents;

namespace ICloudRecovery.Module.Controls
{
    /// <summary>
    /// Adorner layer element over a list box.
    /// </summary>
    public class ListBoxAdorner : Adorner
    {
        public ListBoxAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }
    }
}
