/*
 * A multi-binding converter that loads the image file at the path in values[0] and returns a
 * BitmapImage. The image is scaled down to the width in values[1] when that width is positive and
 * smaller than the image. LoadImageHelper.Transform does the decoding and resizing. An empty path,
 * a missing or empty file, a width that does not parse, or a read failure returns null. The
 * private Transform method repeats the helper's logic, and Convert calls the helper's version.
 */
using System.Windows.Data;
using System.Drawing;
using ICloudRecovery.Module.Helper;
using System.Windows.Media.Imaging;
using System;
using System.IO;

namespace ICloudRecovery.Module.Converters
{
    public class PathToImageSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because values[0] is read with as, a non-string path gives null rather than an
            // exception.
            string fileName = values[0] as string;
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            if (!File.Exists(fileName))
            {
                return null;
            }

            BitmapImage bitmapImage = null;
            try
            {
                byte[] imageBytes = File.ReadAllBytes(fileName);

                if (imageBytes != null && imageBytes.Length != 0)
                {
                    double maxWidth = 0;
                    // E.g. "250" scales a 1000-wide image to 250 wide, while "0" or a negative
                    // width keeps the original size. Unparsable text returns null, and a null
                    // values[1] throws inside the try, so it also returns null.
                    if (double.TryParse(values[1].ToString(), out maxWidth))
                    {
                        bitmapImage = LoadImageHelper.Transform(imageBytes, maxWidth);
                    }

                }
            }
            catch
            {
                bitmapImage = null;
            }
            
            return bitmapImage;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Decodes the bytes to learn their size, applies the same proportional width cap as
        /// LoadImageHelper.Transform, and builds the result through ImageHelper.Convert. An
        /// exception leaves null, and the bitmap and stream are disposed afterwards.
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
