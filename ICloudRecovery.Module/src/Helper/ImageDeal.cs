/*
 * Holds shared WPF image sources for message and attachment icons. Each one is a BitmapImage read
 * from a pack URI under Themes/Images/Message inside the ICloudRecovery.Module assembly. The
 * fields are static readonly, so every caller shares one instance per field. They are all built
 * together in the type initializer, so the first read of any one field loads every image listed
 * here.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 图片
    /// </summary>
    public class ImageDeal
    {
        /// <summary>
        /// Created once when the class is first used; a missing pack resource makes that type
        /// initializer throw on first access.
        /// </summary>
        public static readonly ImageSource File_excel = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/excel.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// Document-type icons; pdf, ppt and word follow the same pack URI pattern as File_excel
        /// and differ only in the file name at the end.
        /// </summary>
        public static readonly ImageSource File_pdf = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/pdf.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource File_ppt = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/ppt.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource File_word = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/word.png", UriKind.RelativeOrAbsolute));



        /// <summary>
        /// Icons for special message kinds (red packet, location, contact card); RelativeOrAbsolute
        /// still yields an absolute URI because each string starts with the pack scheme.
        /// </summary>
        public static readonly ImageSource RedPacket = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/redPacket.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource Location = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/location.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource PersonCard = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/personCard.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// Audio, File_excel1 and File_exe0 all load the same pdf.png as File_pdf.
        /// </summary>
        public static readonly ImageSource Audio = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/pdf.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource File_excel1 = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/pdf.png", UriKind.RelativeOrAbsolute));
        public static readonly ImageSource File_exe0 = new BitmapImage(new Uri("pack://application:,,,/ICloudRecovery.Module;component/Themes/Images/Message/pdf.png", UriKind.RelativeOrAbsolute));
    }
}
