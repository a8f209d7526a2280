using System;

namespace ICloudRecovery.Module.Enum
{
    public enum UniformType
    {
        /// <summary>
        /// Bit flags, so values can be combined. NULL is 0, meaning unknown. UNIFORM_TYPE_OTHER
        /// uses bit 28, well apart from the format bits. There is no Flags attribute, so ToString
        /// on a combined value prints a number.
        /// </summary>
        UNIFORM_TYPE_NULL = 0,   //未知类型(其他)
        UNIFORM_TYPE_JPG = 0x01,   //JPG
        UNIFORM_TYPE_PNG = 0x02,   //PNG
        UNIFORM_TYPE_GIF = 0x04,   //GIF
        UNIFORM_TYPE_MP4 = 0x08,   //MP4
        UNIFORM_TYPE_MOV = 0x10,   //MOV
        UNIFORM_TYPE_HEIC = 0x20,   //HEIC
        UNIFORM_TYPE_LIVE = 0x40,   //Live Photo
        UNIFORM_TYPE_PANO = 0x80,   //PANO      全景
        UNIFORM_TYPE_M4V = 0x0100, //m4v视频图片
        UNIFORM_TYPE_OTHER = 0x10000000,   //其他类型(暂未判断出类型)
    };
}
