/*
 * Loads a chat image path into a frozen Bgra32 bitmap for display. If decoding fails it falls back
 * to the path string, and if the file is missing it falls back to a default drawing resource.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;

namespace ICloudRecovery.Module.Converters
{
    public class ChatImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value == null ? null : value.ToString();
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // Only the first frame is decoded, and it is converted to Bgra32 so every
                    // image reaches the view in one pixel format.
                    var bitmap = new FormatConvertedBitmap(BitmapDecoder.Create(new Uri(path, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames[0], System.Windows.Media.PixelFormats.Bgra32, null, 0);
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch
            {
            }
            // This is reached after a decode failure or a missing file. File.Exists is false for a
            // null path, so that case also gets the default image.
            if (File.Exists(path))
            {
                return path;
            }
            return App.Current.FindResource("ICR_ChatDefaultImageDrawingImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
