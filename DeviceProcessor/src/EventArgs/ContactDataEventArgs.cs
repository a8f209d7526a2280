using DeviceProcessor.Bases;
using DeviceProcessor.Models.Converts;
using System.Collections.Generic;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 联系人信息解析完成委托
    /// </summary>
    public class ContactDataEventArgs : DataEventArgsBase<List<AnalysisContactInfo>>
    {
    }
}
