/*
 * ListView whose container prepare and clear overrides only call the base implementations, so it
 * behaves like a plain ListView.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Controls
{
    public class SelectionListView : ListView
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }
    }
}
