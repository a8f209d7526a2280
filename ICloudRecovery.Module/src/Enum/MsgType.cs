using ServiceStack.DataAnnotations;
namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// EnumAsInt makes ServiceStack store and serialize this enum as its integer value rather than
    /// its name. Renumbering a member therefore breaks data already saved.
    /// </summary>
    [EnumAsInt]
    public enum MsgType
    {
        /// <summary>
        /// -1 marks no type. Zero is a real type, Text.
        /// </summary>
        None = -1,
        Text = 0,        //【0】文字消息
        Image = 1,       //【1】图片消息
        Audio = 2,       //【2】语音消息
        Video = 3,       //【3】视频消息
        File = 4,       //【4】文件消息
        Instant_Video = 5,       //【5】小视频文件消息
        Sticker = 6,       //【6】表情文件消息
        Location = 7,       //【7】位置消息
        Contact_Card = 8,       //【8】名片消息
        Audio_Call = 9,       //【9】音频通话消息
        Video_Call = 10,      //【10】视频通话消息
        Red_Packet = 11,      //【11】红包消息
        Money_Transfer = 12,      //【12】转账消息
        System_Message = 13,      //【13】系统消息
        Image_Text = 14,      //【14】图文消息
        Video_Text = 15,      //【15】视频图文消息
        Coupons_Card = 16,      //【16】优惠券消息
        Emoji = 17,      //【Emoji】
        SmallApp = 18,	 //【18】Link:小程序消息
        SubscribeNews = 19,	 //【19】Link:资讯推荐公众号
        Group_ChangeGroupName = 20, //【20】Group:修改群名称消息
        Group_Add = 21, //【21】Group:他人或自己加入消息
        Group_OneToOneAdd = 22, //【22】Group:表情他人或自己加入消息
        Group_Left = 23,  //【23】Group:离开消息
        Group_CreateGroupNotice = 24,  //【24】Group:建群公告
        Group_CreateGroup = 25,  //【25】Group:创建群消息
        Group_SelfAdd = 26,  //【26】Group:扫码进入群消息
        Subscription = 27,  //【27】Contact:关注订阅公众号消息
        Group_ChangeDescription = 28,  //【28】Group:编辑群描述消息
        Group_ChangeProfile = 29,  //【29】Group:修改群公告消息
        Url = 30,  //【30】链接消息
        Notify = 31, //【31】通知消息
        Group_RemoveMember = 32,   //【32】Group:移出群聊消息
        /// <summary>
        /// Count, BuiltImage and iCloudExpired come after Group_RemoveMember, so new members must
        /// keep their numbers unchanged.
        /// </summary>
        Count = 33, //【33】
        BuiltImage = 34, //【34】
        iCloudExpired = 35, //【35】iCloud已过期
    }
}
