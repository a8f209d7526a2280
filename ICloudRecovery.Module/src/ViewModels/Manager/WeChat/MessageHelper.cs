/*
 * Converts the string codes that identify a chat message's kind into MsgType values. Codes 0
 * through 32 each map to one member, 82 maps to BuiltImage, and every other string gives
 * MsgType.None.
 */
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.ViewModels.Manager.WeChat;

internal class MessageHelper
{
    /// <summary>
    /// The switch compares the whole string exactly, so formatting matters: "14" gives Image_Text,
    /// but "014", " 14" or "14.0" fall to None. A null type also reaches the default branch,
    /// because a switch on a null string matches no case label.
    /// </summary>
    public static MsgType GetMessageType(string type)
    {
        switch (type)
        {
            case "0":
                return MsgType.Text;
            case "1":
                return MsgType.Image;
            case "2":
                return MsgType.Audio;
            case "3":
                return MsgType.Video;
            case "4":
                return MsgType.File;
            case "5":
                return MsgType.Instant_Video;
            case "6":
                return MsgType.Sticker;
            case "7":
                return MsgType.Location;
            case "8":
                return MsgType.Contact_Card;
            case "9":
                return MsgType.Audio_Call;
            case "10":
                return MsgType.Video_Call;
            case "11":
                return MsgType.Red_Packet;
            case "12":
                return MsgType.Money_Transfer;
            case "13":
                return MsgType.System_Message;
            case "14":
                return MsgType.Image_Text;
            case "15":
                return MsgType.Video_Text;
            case "16":
                return MsgType.Coupons_Card;
            case "17":
                return MsgType.Emoji;
            case "18":
                return MsgType.SmallApp;
            case "19":
                return MsgType.SubscribeNews;
            case "20":
                return MsgType.Group_ChangeGroupName;
            case "21":
                return MsgType.Group_Add;
            case "22":
                return MsgType.Group_OneToOneAdd;
            case "23":
                return MsgType.Group_Left;
            case "24":
                return MsgType.Group_CreateGroupNotice;
            case "25":
                return MsgType.Group_CreateGroup;
            case "26":
                return MsgType.Group_SelfAdd;
            case "27":
                return MsgType.Subscription;
            case "28":
                return MsgType.Group_ChangeDescription;
            case "29":
                return MsgType.Group_ChangeProfile;
            case "30":
                return MsgType.Url;
            case "31":
                return MsgType.Notify;
            case "32":
                return MsgType.Group_RemoveMember;
            // This is the only code outside the run 0–32, so any input from 33 to 81 gives None.
            case "82":
                return MsgType.BuiltImage;
            // Callers get None rather than an exception for unknown codes, so an unrecognized
            // message still yields a value they can store.
            default:
                return MsgType.None;
        }
    }
}
