/*
 * Photo album domains, each a single bit, so several can be combined with bitwise OR and tested
 * with AND; kUnKnown at 0 means no bit is set. The enum has no Flags attribute, so ToString on a
 * combination prints a number rather than names. For example, kCameraRollDomain | kVideosDomain is
 * 1 + 32 = 33 and prints as "33".
 */
using System;
namespace ICloudRecovery.Module.Enum
{
    public enum PhotoAlbumType
    {
        kUnKnown = 0,                                       //在结构体中表示未初始化
        kCameraRollDomain = 1 << 0,                         //相机
        kPhotoLibrary = 1 << 1,                             //照片库domian，导出的文件结构中没有此domain的分类
        kBurstsDomain = 1 << 2,                             //连拍
        kRecentlyDeleted = 1 << 3 ,                          //最近删除
        kCustomizAlbum = 1 << 4,                            //自定义相册
        kVideosDomain = 1 << 5,                             //视频
        kSelfiesDomain = 1 << 6,                            //自拍
        kPanoramasDomain = 1 << 7,                          //全景
        kScreenshotsDomain = 1 << 8,                        //屏幕截图
        kLivePhotoDomain = 1 << 9,                          //实况照片
        kSloMoDomain = 1 << 10,                             //慢动作
        kPeopleDomain = 1 << 11,                            //人物
        kPlacesDomain = 1 << 12,                            //地点
        kPortraitDomain = 1 << 13,                          //人像
        kTimeLapse = 1 << 14,                               //延时摄影
        kFavoritesDomain = 1 << 15,                         //收藏
        kPhotoCloudSharing = 1 << 16,                       //共享相册
        kAnimatedDomain = 1 << 17,                          //动图
        /// <summary>
        /// kPhotoLibraryDomain is bit 18, 262144, a separate bit from kPhotoLibrary at bit 1.
        /// </summary>
        kPhotoLibraryDomain = 1 << 18,                      //照片库domain，导出的文件夹结构中没有此domain的分类
    }
}
