/*
 * Decodes image bytes with System.Drawing to read their pixel size, and scales that size down to a
 * maximum width when one is given, keeping the aspect ratio. The bytes and target size then go to
 * ImageHelper.Convert to build the WPF BitmapImage. Any exception leaves the result null, and the
 * bitmap and stream are disposed afterwards when they were created.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using ICloudRecovery.Module.Helper;

namespace ICloudRecovery.Module.Converters
{
    class LoadImageHelper
    {
        internal static BitmapImage Transform(byte[] imageBytes, double maxWidth)
        {
            BitmapImage bitmapImage = null;

            MemoryStream ms = null;
            System.Drawing.Bitmap bmp = null;
            try
            {
                ms = new MemoryStream(imageBytes);
                bmp = new System.Drawing.Bitmap(ms);

                int width = bmp.Width;
                int height = bmp.Height;
                // E.g. maxWidth 200 on a 1000×600 image gives the factor 0.2 and a size of
                // 200×120. A maxWidth of 0, or an image already narrower than the limit, keeps
                // 1000×600. The int casts round down.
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

            bmp?.Dispose();
            ms?.Dispose();

            return bitmapImage;
        }
    }
}
