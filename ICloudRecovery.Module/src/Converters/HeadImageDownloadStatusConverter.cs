/*
 * Picks the drawing-image resource for a head image's download status, with its own image for not
 * downloaded, failed and expired. Any other status, and null or any non-status value, falls back
 * to the same download-failed image that the failed case uses.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Converters
{
    public class HeadImageDownloadStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DownloadFileStatus status when status == DownloadFileStatus.NotDownload:
                    // FindResource throws when a key cannot be resolved, so each key used here
                    // must exist in the resources it searches.
                    return App.Current.FindResource("ICR_HeadshotNotDownloadDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.DownloadFailed:
                    return App.Current.FindResource("ICR_MessageDownloadFailedDrawingImage");
                case DownloadFileStatus status when status == DownloadFileStatus.FileExpired:
                    return App.Current.FindResource("ICR_MessageFileExpiredDrawingImage");
            }

            return App.Current.FindResource("ICR_MessageDownloadFailedDrawingImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
