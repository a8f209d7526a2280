using DeviceProcessor.Bases;
using DeviceProcessor.Models.Converts;

namespace DeviceProcessor.EventArgs
{
    /// <summary>
    /// 聊天信息解析完成委托
    /// </summary>
    public class ChatDataEventArgs : DataEventArgsBase<AnalysisChatInfo>
    {
    }
}
