/*
 * Loads a thumbnail for an image path. Packed-resource paths become a BitmapImage built from their
 * URI, and existing files are decoded fully into a frozen BitmapImage. Null, a missing file or a
 * decode failure gives null, so the target shows nothing.
 */
using log4net;
using log4net.Config;
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;

namespace ICloudRecovery.Module.Converters
{
    public class SmallPictureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string imagePath = value.ToString();

            // 如果是程序集资源路径，直接返回
            if (imagePath.StartsWith("pack:") || imagePath.Contains("UltData;component"))
            {
                // Uses the same packed-path test as the image-path branch of
                // FormatConvertConverter.
                return new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            }

            // 检查文件是否存在
            if (!File.Exists(imagePath))
            {
                return null;
            }

            try
            {
                using (FileStream stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the using block can close
                    // the file and release its lock while the bitmap stays usable.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only and usable from other threads.
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
