using DeviceProcessor.Bases;
using DeviceProcessor.Models.Converts;
using System.Collections.Generic;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 提示事项信息解析完成委托
    /// </summary>
    public class ReminderDataEventArgs : DataEventArgsBase<List<AnalysisReminderInfo>>
    {
    }
}
