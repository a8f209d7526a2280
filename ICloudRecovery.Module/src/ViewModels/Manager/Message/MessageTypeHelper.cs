/*
 * Maps message media descriptors to MessageContentType, either from a MIME-style "type/subtype"
 * string or from an integer media code. The string overload switches on the lower-cased part
 * before the first slash and looks at the subtype only for "text". The integer overload is what
 * ChatModel uses when building attachment entries. Both overloads fall back to Text for anything
 * they do not recognise.
 */
using ICloudRecovery.Module.Enum;
using System;
using System.Linq;


namespace ICloudRecovery.Module.ViewModels.Manager.Message
{
    class MessageTypeHelper
    {
        public static MessageContentType GetMessageType(string typeStr)
        {
            // Takes the segment before the first slash, lower-cased. For example, "Image/JPEG"
            // gives "image" and therefore Image.
            string firstStr = typeStr.Split('/').FirstOrDefault().ToLower();
            switch (firstStr)
            {
                case "image":
                    return MessageContentType.Image;
                case "audio":
                    return MessageContentType.Audio;
                case "video":
                    return MessageContentType.Video;
                case "text":
                    // "text/x-vlocation" maps to Location and every other "text/..." subtype to
                    // PersonCard; a bare "text" with no slash throws IndexOutOfRangeException.
                    if (typeStr.Split('/')[1].ToLower().Equals("vcard"))
                    {
                        return MessageContentType.PersonCard;
                    }
                    else if(typeStr.Split('/')[1].ToLower().Equals("x-vlocation"))
                    {
                        return MessageContentType.Location;
                    }
                    else
                    {
                        return MessageContentType.PersonCard;
                    }
                // Any "application/..." type, whatever its subtype, is treated as a file.
                case "application":
                    return MessageContentType.File;
                default:
                    return MessageContentType.Text;//预留default ,可能有涉及到不是tag　mime 会出现新的类型,暂时定可能会只是type字段需要被使用
            }
        }
        
        /// <summary>
        /// Code -1 maps to None, which ChatModel treats as a generic attachment. Codes 5, 6, 9 and
        /// 10 are not listed and fall to Text.
        /// </summary>
        public static MessageContentType GetMessageType(int type)
        {
            switch (type)
            {
                case -1:
                    return MessageContentType.None;
                case 0:
                    return MessageContentType.Text;
                case 1:
                    return MessageContentType.Image;
                case 2:
                    return MessageContentType.Audio;
                case 3:
                    return MessageContentType.Video;
                case 4:
                    return MessageContentType.File;
                case 7:
                    return MessageContentType.Location;
                case 8:
                    return MessageContentType.PersonCard;
                default:
                    return MessageContentType.Text;//预留,可能以为是Text类型
            }
        }
    }
}
