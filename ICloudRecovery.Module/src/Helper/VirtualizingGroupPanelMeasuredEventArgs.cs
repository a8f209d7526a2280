/*
 * Event data for one measurement pass of a virtualizing group panel: whether items were cleared,
 * and which elements were arranged.
 */
using System.Collections.Generic;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    public class VirtualizingGroupPanelMeasuredEventArgs
    {
        //
        // 摘要:
        //     被清理了那些，活着的没被清理
        public bool Cleared { get; set; }
        //
        // 摘要:
        //     被安排了那些（可能是上次OnMeasured到目前之间重绘、测量的 Item，不包括Cleared的）
        public List<UIElement> Arranged { get; set; }
    }
}
