using DeviceProcessor.Bases;
using DeviceProcessor.Models.Converts;
using System.Collections.Generic;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 通讯记录信息解析完成委托
    /// </summary>
    public class CallHistoryDataEventArgs : DataEventArgsBase<List<AnalysisCallHistoryInfo>>
    {
    }
}
