/*
 * Data holders for one parsed calendar event and its attachments; no logic runs here.
 */
using System;
using System.Collections.Generic;
using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 日历解析结果
    /// </summary>
    public class AnalysisCalendarInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Calendar { get; set; }
        /// <summary>
        /// Unset times stay at DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Invitees and Files are not initialised, so they are null until a parser assigns them.
        /// </summary>
        public List<string> Invitees { get; set; }
        public List<AnalysisCalendarFileInfo> Files { get; set; }
    }

    /// <summary>
    /// 日历附件
    /// </summary>
    public class AnalysisCalendarFileInfo
    {
        public string FilePath { get; set; }
        /// <summary>
        /// MediaType tells consumers how to treat the file at FilePath.
        /// </summary>
        public MediaType MediaType { get; set; }
    }
}
