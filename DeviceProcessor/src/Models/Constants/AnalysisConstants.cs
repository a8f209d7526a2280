/*
 * Holds the fixed lookup tables used when analysing device data, built once when the type
 * initializes. Integer codes map to message, media, chat-content and session enums, and app enums
 * map to platform-specific integer codes. Other members build file paths under the application
 * base directory, and one set lists content types. The tables are static readonly, which fixes the
 * reference but not the contents, so ConcurrentDictionary entries can still be added or removed at
 * runtime. Several codes share one enum value, such as message codes 2 and 11 both giving Video,
 * so none of the tables can be inverted without losing keys.
 */
using System;
using System.Collections.Concurrent;
using DeviceProcessor.Enums.Interlayers;
using System.Collections.Generic;
using System.IO;

namespace DeviceProcessor.Models.Constants
{
    /// <summary>
    /// Android and iOS codes for the same app differ, so a caller must choose the table by platform
    /// before looking up, for example WhatsApp is 0 in AndroidAnalysisAppTypes and 14 in
    /// IOSAnalysisAppTypes. A key absent from a table has no mapping: the ConcurrentDictionary
    /// indexer throws KeyNotFoundException for it, while TryGetValue returns false.
    /// </summary>
    public class AnalysisConstants
    {
        /// <summary>
        /// 表情包地址
        /// </summary>
        private static string _stickerPath;
        /// <summary>
        /// Read-only path to the sticker folder, computed on the first read and then cached, so
        /// every later read in the process returns the same string.
        /// </summary>
        public static  string StickerPath
        {
            get
            {
                // Routes each read through the lazy initializer, so no caller sees the backing
                // field before it is set.
                return GetStickerPath();
            }
        }

        /// <summary>
        /// Uses null as the marker for "not yet computed"; once the field is assigned it is never
        /// reset, so the path is built at most once per successful first call.
        /// </summary>
        private static string GetStickerPath()
        {
            if (_stickerPath == null)
            {
                // Path.Combine adds a separator only when the base lacks one, so a base directory
                // of C:\App\ gives C:\App\Stickers without a doubled backslash.
                _stickerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Stickers");
            }
            // Later calls skip the Combine and return the stored string.
            return _stickerPath;
        }
        /// <summary>
        /// 消息类型
        /// </summary>
        public static readonly ConcurrentDictionary<int, ChatMessageType> MessageTypes =
            new ConcurrentDictionary<int, ChatMessageType>
            {
                [0] = ChatMessageType.Message,
                [1] = ChatMessageType.Image,
                [2] = ChatMessageType.Video,
                [3] = ChatMessageType.Audio,
                [5] = ChatMessageType.Location,
                [6] = ChatMessageType.System,
                [8] = ChatMessageType.File,
                [11] = ChatMessageType.Video,

                [15] = ChatMessageType.Image
            };

        /// <summary>
        /// 应用资源类型
        /// </summary>
        public static readonly ConcurrentDictionary<int, MediaType> MediaTypes =
            new ConcurrentDictionary<int, MediaType>
            {
                [0] = MediaType.Image,
                [1] = MediaType.Audio,
                [2] = MediaType.Video,
                [3] = MediaType.Document
            };

        /// <summary>
        /// 应用社交内容类型
        /// </summary>
        public static readonly ConcurrentDictionary<int, ChatContentType> ContentTypes =
            new ConcurrentDictionary<int, ChatContentType>
            {
                [-1]= ChatContentType.None,
                [0] = ChatContentType.Text,
                [1] = ChatContentType.Image,
                [2] = ChatContentType.Audio,
                [3] = ChatContentType.Video,
                [4] = ChatContentType.File,
                [5] = ChatContentType.InstantVideo,
                [6] = ChatContentType.Sticker,
                [7] = ChatContentType.Location,
                [8] = ChatContentType.ContactCard,
                [9] = ChatContentType.AudioCall,
                [10] = ChatContentType.VideoCall,
                [11] = ChatContentType.RedPacket,
                [12] = ChatContentType.MoneyTransfer,
                [13] = ChatContentType.SystemMessage,
                [14] = ChatContentType.ImageText,
                [15] = ChatContentType.VideoText,
                [16] = ChatContentType.CouponsCard,
                [17] = ChatContentType.Emoji,
                [18] = ChatContentType.SmallApp,
                [19] = ChatContentType.SubscribeNews,
                [20] = ChatContentType.GroupChangeGroupName,
                [21] = ChatContentType.GroupAdd,
                [22] = ChatContentType.GroupOneToOneAdd,
                [23] = ChatContentType.GroupLeft,
                [24] = ChatContentType.GroupCreateGroupNotice,
                [25] = ChatContentType.GroupCreateGroup,
                [26] = ChatContentType.GroupSelfAdd,
                [27] = ChatContentType.Subscription,
                [28] = ChatContentType.GroupChangeDescription,
                [29] = ChatContentType.GroupChangeProfile,
                [30] = ChatContentType.Url,
                [31] = ChatContentType.MessageDeleted,
                [32] = ChatContentType.GroupRemoveMember,
                [33] = ChatContentType.ShareLocation,
                [34] = ChatContentType.GroupBecomeAdmin,
                [35] = ChatContentType.GroupRemoveAdmin,
                [36] = ChatContentType.GroupAddByLink,
                [37] = ChatContentType.ChangeNum,
                [38] = ChatContentType.GroupChangeNum,
                [39] = ChatContentType.OfficialCount,
                [40] = ChatContentType.EndToEndEncrypted,
                [41] = ChatContentType.BusinessAccount,
                [42] = ChatContentType.WaitMessage,
                [43] = ChatContentType.GroupEditOnlyAdmin,
                [44] = ChatContentType.GroupEditAllowAll,
                [45] = ChatContentType.GroupSendOnlyAdmin,
                [46] = ChatContentType.GroupSendAllowAll,
                [47] = ChatContentType.EphemeralOn,
                [48] = ChatContentType.EphemeralOff,
                [49] = ChatContentType.Count,
                [50] = ChatContentType.Unsend,
                [51] = ChatContentType.InviteContact,
                [52] = ChatContentType.ChangeGroupName,
                [53] = ChatContentType.DeleteContact,
                [54] = ChatContentType.NotAutoInvite,
                [55] = ChatContentType.DisableUrlInvite,
                [56] = ChatContentType.EnableUrlInvite,
                [57] = ChatContentType.ContactLeave,
                [58] = ChatContentType.Poll,
                [59] = ChatContentType.Schedule,
                [60] = ChatContentType.Climb,
                [61] = ChatContentType.Vote,
                [62] = ChatContentType.CancelInvite,
                [63] = ChatContentType.AlreadyJoin,
                [64] = ChatContentType.PicOnceView,
                [65] = ChatContentType.VideoOnceView,
                [66] = ChatContentType.OnceViewOpened,
                [67] = ChatContentType.AddGroup,
                [68] = ChatContentType.BecomeCommunityAdmin,
                [69] = ChatContentType.DeactivatedCommunity,
                [70] = ChatContentType.AddGroupAndAddCommunity,
                [71] = ChatContentType.GroupParticiPantsChanged,
                [72] = ChatContentType.GroupByMessagingGroupAdmins,
                [73] = ChatContentType.GroupParticipantsJoinCommunity,
                [74] = ChatContentType.RemoveGroupFromCommunity,
                [75] = ChatContentType.RemoveGroup,
                [76] = ChatContentType.NyoneCanJoinGroup,
                [77] = ChatContentType.ShareEvent,
                [78] = ChatContentType.JoinChatRoom,
                [79] = ChatContentType.LiveTalk,
                [80] = ChatContentType.SpeechRoom,
                [81] = ChatContentType.Circulars,
                [82] = ChatContentType.BuiltImage,
                
            };

        /// <summary>
        /// 安卓应用类型
        /// </summary>
        public static readonly ConcurrentDictionary<AppType, int> AndroidAnalysisAppTypes =
            new ConcurrentDictionary<AppType, int>
            {

                [AppType.WhatsApp] = 0,
                [AppType.Contact] = 2,
                [AppType.CallHistory] = 3,
                [AppType.Sms] = 4,
                [AppType.WhatsAppBusiness] = 25,
                [AppType.Line] = 30
            };
        /// <summary>
        /// IOS应用类型
        /// </summary>
        public static readonly ConcurrentDictionary<AppType, int> IOSAnalysisAppTypes =
            new ConcurrentDictionary<AppType, int>
            {
                [AppType.Safari] = 5,
                [AppType.SafariHis] = 6,
                [AppType.Calendar] = 7,
                [AppType.Reminder] = 8,
                [AppType.Note] = 9,
                [AppType.Contact] = 11,
                [AppType.Sms] = 12,
                [AppType.Call] = 13,
                [AppType.WhatsApp] = 14,
                [AppType.Line] = 15,
                [AppType.Photo] = 16,
                [AppType.Kik] = 17,
                [AppType.Viber] = 18,
                [AppType.WeChat] = 19,
                [AppType.VoiceMail] = 20,
                [AppType.VoiceMemos] = 21,
                [AppType.Ibook] = 22,
                [AppType.Messenger] = 23,
                [AppType.WhatsAppBusiness] = 24,
                [AppType.Music] = 26,
                [AppType.AppVideo] = 27,
                [AppType.TsPhoto] = 28,
                [AppType.MusicAudio] = 29
            };

        /// <summary>
        /// 池中对话类型每个APP类型都不一样
        /// </summary>
        public static readonly ConcurrentDictionary<int, SessionType> SessionTypes = new ConcurrentDictionary<int, SessionType>
        {
            [0] = SessionType.Normal,
            [1] = SessionType.Normal,
            [2] = SessionType.Broadcast,
            [3] = SessionType.Group
        };

        /// <summary>
        /// Lists the chat content types placed in this group, 34 entries in all. Membership follows
        /// this list and not the enum names: SystemMessage, Unsend, ContactLeave and Circulars are
        /// included, while GroupOneToOneAdd and GroupChangeNum are not. A Contains check walks the
        /// list in order, so a lookup costs up to 34 comparisons.
        /// </summary>
        public static readonly List<ChatContentType> Groups = new List<ChatContentType>
           {
               ChatContentType.GroupChangeGroupName,
               ChatContentType.GroupAdd,
               ChatContentType.GroupLeft,
               ChatContentType.GroupCreateGroupNotice,
               ChatContentType.GroupCreateGroup,
               ChatContentType.GroupChangeDescription,
               ChatContentType.GroupChangeProfile,
               ChatContentType.GroupRemoveMember,
               ChatContentType.AlreadyJoin,
               ChatContentType.AddGroup,
               ChatContentType.BecomeCommunityAdmin,
               ChatContentType.DeactivatedCommunity,
               ChatContentType.AddGroupAndAddCommunity,
               ChatContentType.GroupParticiPantsChanged,
               ChatContentType.GroupByMessagingGroupAdmins,
               ChatContentType.GroupParticipantsJoinCommunity,
               ChatContentType.RemoveGroupFromCommunity,
               ChatContentType.RemoveGroup,
               ChatContentType.NyoneCanJoinGroup,
               ChatContentType.SystemMessage,
               ChatContentType.ChangeGroupName,
               ChatContentType.ContactLeave,
               ChatContentType.DeleteContact,
               ChatContentType.InviteContact,
               ChatContentType.GroupBecomeAdmin,
               ChatContentType.GroupRemoveAdmin,
               ChatContentType.GroupSelfAdd,
               ChatContentType.GroupAddByLink,
               ChatContentType.GroupSendAllowAll,
               ChatContentType.GroupSendOnlyAdmin,
               ChatContentType.GroupEditAllowAll,
               ChatContentType.GroupEditOnlyAdmin,
               ChatContentType.Unsend,
               ChatContentType.Circulars
           };

        /// <summary>
        /// Gives a default avatar image path per session type, and Normal and Broadcast share
        /// User.png. Its keys cover all three values that SessionTypes can produce, so a session
        /// type obtained from that table always has an entry here. The paths are joined by plain
        /// concatenation with a backslash literal under the Resource folder, and they are fixed
        /// when the type initializes.
        /// </summary>
        public static readonly ConcurrentDictionary<SessionType, string> SessionImages = new ConcurrentDictionary<SessionType, string>
        {
            [SessionType.Normal] = AppDomain.CurrentDomain.BaseDirectory + "\\Resource\\User.png",
            [SessionType.Group] = AppDomain.CurrentDomain.BaseDirectory + "\\Resource\\Group.png",
            [SessionType.Broadcast] = AppDomain.CurrentDomain.BaseDirectory + "\\Resource\\User.png"
        };

        /// <summary>
        /// Concatenated once at type initialization under Resources\Htmls\images. Unlike
        /// StickerPath it is not computed lazily, so it holds the base directory as it was when the
        /// class was first used.
        /// </summary>
        public static readonly string LocationImage = AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\Htmls\\images\\Location.png";
        /// <summary>
        /// Built the same way as LocationImage, as a fixed string under the same images folder.
        /// </summary>
        public static readonly string HeartImage = AppDomain.CurrentDomain.BaseDirectory + "\\Resources\\Htmls\\images\\heart.png";
    }
}
