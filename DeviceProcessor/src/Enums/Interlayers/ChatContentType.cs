using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeviceProcessor.Enums.Interlayers
{
    /// <summary>
    /// 聊天内容类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChatContentType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = -1,
        /// <summary>
        /// 文本
        /// </summary>
        Text = 0,
        /// <summary>
        /// 图片
        /// </summary>
        Image = 1,
        /// <summary>
        /// 音频
        /// </summary>
        Audio = 2,
        /// <summary>
        /// 视频
        /// </summary>
        Video = 3,
        /// <summary>
        /// 文件
        /// </summary>
        File = 4,
        /// <summary>
        /// 小视频(阅后即焚)
        /// </summary>
        InstantVideo = 5,
        /// <summary>
        /// 表情包
        /// </summary>
        Sticker = 6,
        /// <summary>
        /// 位置共享
        /// </summary>
        Location = 7,
        /// <summary>
        /// 名片
        /// </summary>
        ContactCard = 8,
        /// <summary>
        /// 语音通话
        /// </summary>
        AudioCall = 9,
        /// <summary>
        /// 视频通话
        /// </summary>
        VideoCall = 10,
        /// <summary>
        /// 红包
        /// </summary>
        RedPacket = 11,
        /// <summary>
        /// 转账
        /// </summary>
        MoneyTransfer = 12,
        /// <summary>
        /// 系统
        /// </summary>
        SystemMessage = 13,
        /// <summary>
        /// 图片_文本
        /// </summary>
        ImageText = 14,
        /// <summary>
        /// 视频_文本
        /// </summary>
        VideoText = 15,
        /// <summary>
        /// 优惠卷类型
        /// </summary>
        CouponsCard = 16,
        /// <summary>
        /// 表情
        /// </summary>
        Emoji = 17,
        /// <summary>
        /// 小程序
        /// </summary>
        SmallApp = 18,
        /// <summary>
        /// 订阅号
        /// </summary>
        SubscribeNews = 19,
        /// <summary>
        /// 群聊_改群名
        /// </summary>
        GroupChangeGroupName = 20,
        /// <summary>
        /// 群聊_添加成员
        /// </summary>
        GroupAdd = 21,
        /// <summary>
        /// 群聊_一对一添加
        /// </summary>
        GroupOneToOneAdd = 22,
        /// <summary>
        /// 群聊_移除成员
        /// </summary>
        GroupLeft = 23,
        /// <summary>
        ///  群聊_群公告
        /// </summary>
        GroupCreateGroupNotice = 24,
        /// <summary>
        /// 群聊_创建群
        /// </summary>
        GroupCreateGroup = 25,
        /// <summary>
        /// 群聊_自己加入
        /// </summary>
        GroupSelfAdd = 26,
        /// <summary>
        /// 订阅
        /// </summary>
        Subscription = 27,
        /// <summary>
        /// 群聊_群描述
        /// </summary>
        GroupChangeDescription = 28,
        /// <summary>
        /// 群聊_群头像
        /// </summary>
        GroupChangeProfile = 29,
        /// <summary>
        /// 网页型
        /// </summary>
        Url = 30,
        /// <summary>
        /// 通知类型
        /// </summary>
        Notify = 31,
        /// <summary>
        /// 群聊_移除成员
        /// </summary>
        GroupRemoveMember = 32,
        /// <summary>
        /// 群聊_某个成员换号
        /// </summary>
        GroupMemberPhoneNumberChanged = 33,
        /// <summary>
        /// 群聊_退出群聊
        /// </summary>
        GroupMembersLeave = 34,
        /// <summary>
        /// 通讯录_推荐通讯录
        /// </summary>
        MoreContact = 35,
        /// <summary>
        /// 通讯录_通话
        /// </summary>
        ContactCall = 36,
        /// <summary>
        /// 通讯录_换号
        /// </summary>
        ContactPhoneNumberChanged = 37,
        /// <summary>
        /// Facebook邀请
        /// </summary>
        FacebookNotice = 38,
        /// <summary>
        /// 消息撤回
        /// </summary>
        MessageDeleted = 39,
        /// <summary>
        /// 共享实时定位
        /// </summary>
        ShareLocation = 40,
        /// <summary>
        /// 群聊-成为管理员
        /// </summary>
        GroupBecomeAdmin = 41,
        /// <summary>
        /// 群聊-解除管理员
        /// </summary>
        GroupRemoveAdmin = 42,
        /// <summary>
        /// 群聊-通过链接加入群聊
        /// </summary>
        GroupAddByLink = 43,
        /// <summary>
        /// 对方手机号变了
        /// </summary>
        ChangeNum = 44,
        /// <summary>
        /// Group-chat counterpart of ChangeNum; with StringEnumConverter this serializes as its
        /// name, so renaming any member changes the JSON text while reordering changes only the
        /// number.
        /// </summary>
        GroupChangeNum = 45,
        /// <summary>
        /// 官方认证
        /// </summary>
        OfficialCount = 46,
        /// <summary>
        /// 端到端加密
        /// </summary>
        EndToEndEncrypted = 47,
        /// <summary>
        /// 商务账号
        /// </summary>
        BusinessAccount = 48,
        /// <summary>
        /// 等待接收消息
        /// </summary>
        WaitMessage = 49,
        /// <summary>
        /// 群聊-仅管理员允许编辑
        /// </summary>
        GroupEditOnlyAdmin = 50,
        /// <summary>
        /// 群聊-允许所有人编辑
        /// </summary>
        GroupEditAllowAll = 51,
        /// <summary>
        /// 群聊-仅管理员发言
        /// </summary>
        GroupSendOnlyAdmin = 52,
        /// <summary>
        /// 群聊-允许所有人发言
        /// </summary>
        GroupSendAllowAll = 53,
        /// <summary>
        /// 阅后即焚-打开
        /// </summary>
        EphemeralOn = 54,
        /// <summary>
        /// 阅后即焚-关闭
        /// </summary>
        EphemeralOff = 55,
        /// <summary>
        /// 未知
        /// </summary>
        Count = 56,
        /// <summary>
        /// 撤回
        /// </summary>
        Unsend = 57,
        /// <summary>
        /// 群聊-邀请联系人
        /// </summary>
        InviteContact = 58,
        /// <summary>
        /// Distinct from GroupChangeGroupName (20); both names serialize separately, so a reader
        /// must accept either.
        /// </summary>
        ChangeGroupName = 59,
        /// <summary>
        /// Serialized by name like every member here; the explicit numbers keep casts from stored
        /// integers stable when members are added.
        /// </summary>
        DeleteContact = 60,
        /// <summary>
        /// 通讯录-邀请
        /// </summary>
        NotAutoInvite = 61,
        /// <summary>
        /// Paired with EnableUrlInvite (63) as the off state of link joining.
        /// </summary>
        DisableUrlInvite = 62,
        /// <summary>
        /// 群聊-启动链接加入
        /// </summary>
        EnableUrlInvite = 63,
        /// <summary>
        /// 群聊-成员离开
        /// </summary>
        ContactLeave = 64,
        /// <summary>
        /// 投票
        /// </summary>
        Poll = 65,
        /// <summary>
        /// 日程
        /// </summary>
        Schedule = 66,
        /// <summary>
        /// 跳转
        /// </summary>
        Climb = 67,
        /// <summary>
        /// 投票-投了
        /// </summary>
        Vote = 68,
        /// <summary>
        /// 取消邀请
        /// </summary>
        CancelInvite = 69,
        /// <summary>
        /// 你已经加入了
        /// </summary>
        AlreadyJoin = 70,
        /// <summary>
        /// 阅后即看-图片
        /// </summary>
        PicOnceView = 71,
        /// <summary>
        /// 阅后即看-视频
        /// </summary>
        VideoOnceView = 72,
        /// <summary>
        /// 阅后即看-已查看
        /// </summary>
        OnceViewOpened = 73,
        /// <summary>
        /// 社区-添加群聊
        /// </summary>
        AddGroup = 74,
        /// <summary>
        /// Community counterpart of GroupBecomeAdmin (41).
        /// </summary>
        BecomeCommunityAdmin = 75,
        /// <summary>
        /// 社区-关闭了
        /// </summary>
        DeactivatedCommunity = 76,
        /// <summary>
        /// Values 77 to 83 are explicit and contiguous; new members go after the last value so
        /// existing numbers stay unchanged.
        /// </summary>
        AddGroupAndAddCommunity = 77,
        GroupParticiPantsChanged = 78,
        GroupByMessagingGroupAdmins = 79,
        GroupParticipantsJoinCommunity = 80,
        RemoveGroupFromCommunity = 81,
        RemoveGroup = 82,
        NyoneCanJoinGroup = 83,
        /// <summary>
        /// 群发图文
        /// </summary>
        Circulars = 84,
        /// <summary>
        /// Values are explicit, so inserting a member here needs its own number and must not reuse
        /// one already taken.
        /// </summary>
        BuiltImage = 85,
        /// <summary>
        /// Explicit value 86; keep it unique, since a duplicate would make two names share one
        /// number and only one name would round-trip.
        /// </summary>
        ShareEvent = 86,
        /// <summary>
        /// 分享直播间
        /// </summary>
        JoinChatRoom = 87,
        /// <summary>
        /// 直播消息
        /// </summary>
        LiveTalk = 88,
        /// <summary>
        /// 多人语音,语音房
        /// </summary>
        SpeechRoom = 89,
        WhatsAppGroupEvent = 90,
        ShareLike = 91
    }
}
