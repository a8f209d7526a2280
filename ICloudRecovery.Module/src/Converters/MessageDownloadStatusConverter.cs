/*
 * Chooses the drawing-image resource for a message attachment from its download status, with
 * separate images for not downloaded, failed and expired. Every other status or value falls back
 * to the not-downloaded image. The failed and expired keys match HeadImageDownloadStatusConverter,
 * but the default differs.
 */
using ICloudRecovery.Module.Enum;
using System;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class MessageDownloadStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DownloadFileStatus status when status == DownloadFileStatus.NotDownload:
                    // FindResource throws if a key is not found; it does not return null.
                    return App.Current.FindResource("ICR_MessageNotDownloadDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.DownloadFailed:
                    return App.Current.FindResource("ICR_MessageDownloadFailedDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.FileExpired:
                    return App.Current.FindResource("ICR_MessageFileExpiredDrawingImage");
            }

            return App.Current.FindResource("ICR_MessageNotDownloadDrawingImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
