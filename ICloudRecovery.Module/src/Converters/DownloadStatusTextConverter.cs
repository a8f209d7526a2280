/*
 * Maps a DownloadFileStatus to text taken from application resources by key through FindResource,
 * which throws when a key is absent. Unlike the LanSer-based DownloadFileStatusConverter,
 * FileExpired gets its own key here. NetworkError and LackOfSpace match no case and fall through
 * to the waiting text, as do null and unrelated values.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System;
using System.Windows.Data;

namespace ICloudRecovery.Module.Converters
{
    public class DownloadStatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case DownloadFileStatus.NotDownload:

                    return App.Current.FindResource("ICR_WaitDownload");

                case DownloadFileStatus.Downloading:

                    return App.Current.FindResource("ICR_Downloading");

                case DownloadFileStatus.DownloadSuccess:

                    return App.Current.FindResource("ICR_DownloadFinish");

                case DownloadFileStatus.DownloadFailed:
                    {
                        return App.Current.FindResource("ICR_DownloadFailed");
                    }

                case DownloadFileStatus.FileExpired:
                    {
                        return App.Current.FindResource("ICR_FileExpired");
                    }
            }
            // This fallback covers every value not listed above; e.g.
            // DownloadFileStatus.NetworkError returns the "ICR_WaitDownload" resource.
            return App.Current.FindResource("ICR_WaitDownload");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
