/*
 * Maps an image's download status to a drawing-image resource, with separate images for not
 * downloaded, failed and expired. Any other status, including Downloading, and any non-status
 * value falls back to the not-downloaded image.
 */
using ICloudRecovery.Module.Enum;
using System;
using System.Windows;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class ImageDownloadStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // HeadImageDownloadStatusConverter falls back to the failed image, but the default
            // here is the not-downloaded image, the same one the NotDownload case returns.
            switch (value)
            {
                case DownloadFileStatus status when status == DownloadFileStatus.NotDownload:
                    return App.Current.FindResource("ICR_ImageNotDownloadDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.DownloadFailed:
                    return App.Current.FindResource("ICR_ImageDownloadFailedDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.FileExpired:
                    return App.Current.FindResource("ICR_ImageFileExpiredDrawingImage");
            }

            return App.Current.FindResource("ICR_ImageNotDownloadDrawingImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
