/*
 * Data holders for one parsed contact: single fields plus labelled lists of values and addresses.
 * Only an address's Keys dictionary starts empty. Every list on the contact is null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace DeviceProcessor.Models.Converts
{
    /// <summary>
    /// 联系人解析结果
    /// </summary>
    public class AnalysisContactInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsDelete { get; set; }
        public string HeadImg { get; set; }
        public string NickName { get; set; }
        public string JobTitle { get; set; }
        public string CompanyName { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Birthday is text, not a DateTime, so its format is whatever the parser wrote.
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public List<AnalysisContactDetailInfo> Details { get; set; }
        /// <summary>
        /// The lists from Emails to Profiles reuse the label and value shape of Details.
        /// </summary>
        public List<AnalysisContactDetailInfo> Emails { get; set; }
        public List<AnalysisContactDetailInfo> Urls { get; set; }
        public List<AnalysisContactDetailInfo> Dates { get; set; }
        public List<AnalysisContactDetailInfo> RelatedNames { get; set; }
        public List<AnalysisContactDetailInfo> IMs { get; set; }
        public List<AnalysisContactDetailInfo> Profiles { get; set; }
        public List<AnalysisContactAddressInfo> StreetAddresses { get; set; }
    }

    /// <summary>
    /// 联系人的一项：标签和值
    /// </summary>
    public class AnalysisContactDetailInfo
    {
        public string Title { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// An item's IsDelete is separate from the contact's own IsDelete.
        /// </summary>
        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 联系人地址：标签和各地址字段
    /// </summary>
    public class AnalysisContactAddressInfo
    {
        public string Title { get; set; }
        /// <summary>
        /// Maps each address field name to its value.
        /// </summary>
        public Dictionary<string, string> Keys { get; set; } = new Dictionary<string, string>();
    }
}
