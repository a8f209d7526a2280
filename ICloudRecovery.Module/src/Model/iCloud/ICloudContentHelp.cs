using System.Collections.Generic;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// Plain holder for calendar event details; all fields are optional strings.
    /// </summary>
    public class CalendarContent
    {
        /// <summary>
        /// Location (会议室、室外等地址信息)
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Organizer (组织者邮箱)
        /// </summary>
        public string Organizer { get; set; }
        /// <summary>
        /// Description (事件描述、提醒邮件描述)
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Attachs (附件信息)
        /// </summary>
        public string Attachs { get; set; }
    }

    /// <summary>
    /// Generic label and value pair used for contact phone numbers and emails.
    /// </summary>
    public class LabelField
    {
        /// <summary>
        /// 电话号码或邮箱
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// 对应的手机号或邮箱
        /// </summary>
        public string Field { get; set; }
    }

    /// <summary>
    /// Adds an attachment id so a note entry can point at its attachment.
    /// </summary>
    public class NoteLabelField : LabelField
    {
        /// <summary>
        /// 附件ID
        /// </summary>
        public string AttachmentId { get; set; }
    }

    public class LabelUser
    {
        /// <summary>
        /// 关系
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public string User { get; set; }
    }

    /// <summary>
    /// One label can hold several IM services and accounts, hence the list.
    /// </summary>
    public class IMLabelField
    {
        /// <summary>
        /// 类型 home 或 work
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// IM 和 账号
        /// </summary>
        public List<IMItem> Field { get; set; }
    }

    public class IMItem
    {
        public string IMService { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// One address label holds a list of street entries.
    /// </summary>
    public class StreetLabelField
    {
        /// <summary>
        /// 地址 label 可能包含 home 或 work
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// 所有地址信息
        /// </summary>
        public List<StreetItem> Field { get; set; }
    }
}
