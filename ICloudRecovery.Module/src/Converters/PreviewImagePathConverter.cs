/*
 * Picks the preview image path from two bound values, preferring the first and using the second
 * only when the first is empty.
 */
using System.Windows.Data;
using System.Drawing;
using ICloudRecovery.Module.Helper;
using System.Windows.Media.Imaging;
using System;
using System.IO;

namespace ICloudRecovery.Module.Converters
{
    /// <summary>
    /// Returns values[0] as the preview path, falling back to values[1] when values[0] is empty.
    /// </summary>
    public class PreviewImagePathConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToString throws on a null value, so both bindings must produce non-null values.
            string picpath = values[0].ToString();
            string androidPicPath = values[1].ToString();
            // The check here only catches an empty string, because a null value has already
            // thrown. For example, ("", "b.jpg") gives "b.jpg", and a whitespace-only first path
            // is returned unchanged.
            if(string.IsNullOrEmpty(picpath))
            {
                return androidPicPath;
            }
            return picpath;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Same logic as LoadImageHelper.Transform. Convert never calls it.
        /// </summary>
        private BitmapImage Transform(byte[] imageBytes, double maxWidth)
        {
            BitmapImage bitmapImage = null;

            MemoryStream ms = null;
            Bitmap bmp = null;
            try
            {
                ms = new MemoryStream(imageBytes);
                bmp = new Bitmap(ms);

                int width = bmp.Width;
                int height = bmp.Height;
                // A maxWidth of zero or less keeps the original size. For example, a 1200x800
                // image with maxWidth 300 gives a factor of 0.25 and a size of 300x200; the int
                // casts truncate any fractions.
                if (maxWidth > 0 && width > maxWidth)
                {
                    double temp = maxWidth / bmp.Width;

                    width = (int)(width * temp);
                    height = (int)(height * temp);
                }
                bitmapImage = ImageHelper.Convert(imageBytes, width, height);
            }
            catch (Exception ex)
            {

            }

            // Disposal sits after the catch, so it runs whether decoding succeeded or failed; on
            // failure the method returns null.
            if (bmp != null)
            {
                bmp.Dispose();
            }
            if (ms != null)
            {
                ms.Dispose();
            }
            return bitmapImage;
        }
    }
}
