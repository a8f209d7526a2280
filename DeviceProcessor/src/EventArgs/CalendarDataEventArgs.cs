using DeviceProcessor.Bases;
using DeviceProcessor.Models.Converts;
using System.Collections.Generic;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 日历信息解析完成委托
    /// </summary>
    public class CalendarDataEventArgs : DataEventArgsBase<List<AnalysisCalendarInfo>>
    {
    }
}
