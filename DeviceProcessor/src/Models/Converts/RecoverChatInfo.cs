/*
 * Shapes of the JSON files an exported web page reads: one session list, and for each session a
 * message page with a head and body items. Times, sizes, types and positions are strings, so they
 * carry whatever text the writer formatted. No list here is initialised.
 */
using System.Collections.Generic;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 导出网页的会话列表 (chatContent.json)
    /// </summary>
    public class RecoverChatInfo
    {
        public List<RecoverSessionInfo> List { get; set; }
    }

    public class RecoverSessionInfo
    {
        /// <summary>
        /// Id is an int here, unlike the string ids of the analysis models.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public string Time { get; set; }
        public string Msg { get; set; }
        public string Type { get; set; }
        public int Total { get; set; }
        public bool Delete { get; set; }
    }

    /// <summary>
    /// 导出网页的一页消息 (Json/{id}.json)
    /// </summary>
    public class RecoverMessageInfo
    {
        public RecoverMessageHeadInfo Head { get; set; }
        /// <summary>
        /// Body is null until assigned, so a page built in code needs it set before it is written
        /// out.
        /// </summary>
        public List<RecoverMessageBodyInfo> Body { get; set; }
    }

    public class RecoverMessageHeadInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Member is also null until assigned.
        /// </summary>
        public List<string> Member { get; set; }
    }

    public class RecoverMessageBodyInfo
    {
        public string Type { get; set; }
        public string Avatar { get; set; }
        public string SendName { get; set; }
        /// <summary>
        /// Position is free text, not a flag like IsMe.
        /// </summary>
        public string Position { get; set; }
        public string Time { get; set; }
        public string MediaTime { get; set; }
        public string MediaSize { get; set; }
        public string MediaName { get; set; }
        public string LocalPath { get; set; }
        public string ThumbPath { get; set; }
        public bool Delete { get; set; }
        public string Identifier { get; set; }
        public string Msg { get; set; }
    }
}
