namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 通话记录解析结果
    /// </summary>
    public class AnalysisCallHistoryInfo
    {
    }
}
