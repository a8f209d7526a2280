using AppService.VVM;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.ViewModels.Manager.Message
{
    /// <summary>
    /// One display entry: either a single attachment or the text part of a message, with Data
    /// holding the media or message it came from.
    /// </summary>
    public class MessageModel : ViewModelBase
    {
        private bool _isSelected;

        /// <summary>
        /// Data is kept as object because it can be either a media record or a message record.
        /// </summary>
        public MessageModel(object data)
        {
            Data = data;
        }
        /// <summary>
        /// 数据
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// 是否已勾选
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        public MessageContentType MsgType { get; set; }
        /// <summary>
        /// 消息ID
        /// </summary>
        public string MsgId { get; set; }
        /// <summary>
        /// 是否是iMessage
        /// </summary>
        public bool IsiMessage { get; set; }
        /// <summary>
        /// 发送或收到是否成功
        /// </summary>
        public bool IsSendOrRecSuccess { get; set; }
        /// <summary>
        /// 小标题
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 文本消息内容
        /// </summary>
        public string Content { get; set; } = string.Empty;
        /// <summary>
        /// 图片标题
        /// </summary>
        public string TitleContent { get; set; }
        /// <summary>
        /// 消息是否是自己发送
        /// </summary>
        public bool IsMine { get; set; }
        /// <summary>
        /// 消息发送时间
        /// </summary>
        public string SendTime { get; set; }
        /// <summary>
        /// 消息原发送时间
        /// </summary>
        public string OriginTime { get; set; }
        /// <summary>
        /// 是否显示消息时间
        /// </summary>
        public bool IsShowTime { get; set; }
        /// <summary>
        /// 消息是否已删除
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 消息发送人名称
        /// </summary>
        public string SenderDisplayName { get; set; }
    }
}
