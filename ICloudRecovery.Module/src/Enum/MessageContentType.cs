/*
 * Kinds of message content. None is -1, so an unset field holds 0, which is Text and not None.
 * Values 0 to 15 are explicit and do not depend on member order.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    public enum MessageContentType
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        None = -1,
        //type:0-文本内容；1-图片缩略图；2-视频；3-音频；4-pdf；5-word；6-ppt；7-excel；8-声音cell；9-视频cell；
        Text = 0,
        Image = 1,
        Video = 2,
        Audio = 3,
        PDF = 4,
        Word = 5,
        PPT = 6,
        Excel = 7,
        AudioCall = 8,
        VideoCall = 9,
        File = 10,
        PersonCard = 11,
        Location = 12,
        Notify = 13,
        Subject = 14,
        Others = 15
    }
}
