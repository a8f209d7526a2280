namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 通话记录解析结果 (no member of it is read in this tree)
    /// </summary>
    public class AnalysisCallHistoryInfo
    {
    }
}
