/*
 * Data holders for one parsed reminder. The list name, notes, status, priority and media sit in a
 * separate detail object, and the media reuse AnalysisMediaInfo.
 */
using System;
using System.Collections.Generic;
using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 提醒事项解析结果
    /// </summary>
    public class AnalysisReminderInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ReminderTime { get; set; }
        /// <summary>
        /// Details is not created here, so it is null until a parser sets it.
        /// </summary>
        public AnalysisReminderDetailInfo Details { get; set; }
    }

    /// <summary>
    /// 提醒事项详情
    /// </summary>
    public class AnalysisReminderDetailInfo
    {
        public string List { get; set; }
        public string Remark { get; set; }
        public string Url { get; set; }
        public string Address { get; set; }
        public ReminderStatus Status { get; set; }
        public ReminderPriority Priority { get; set; }
        /// <summary>
        /// Medias is null until assigned.
        /// </summary>
        public List<AnalysisMediaInfo> Medias { get; set; }
    }
}
