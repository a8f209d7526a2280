/*
 * Decodes an image byte array into a frozen BitmapImage, optionally scaled at decode time. Empty
 * input and any decoding failure both return null.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ICloudRecovery.Module.Helper
{
    public static class ExImageHelper
    {
        internal static BitmapImage Convert(byte[] imageBytes, int dstWidth = 0, int dstHeight = 0)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                return null;
            }

            BitmapImage bitMapImage = null;

            MemoryStream memStream = null;
            try
            {
                memStream = new MemoryStream(imageBytes);

                var bitMap = new BitmapImage();
                bitMap.BeginInit();

                // A value of zero leaves that dimension at its natural size. Setting only one
                // dimension keeps the aspect ratio.
                bitMap.DecodePixelWidth = dstWidth;
                bitMap.DecodePixelHeight = dstHeight;

                bitMap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // OnLoad reads the whole stream during EndInit, which lets the stream be disposed
                // afterwards. Freeze then makes the image usable from other threads.
                bitMap.CacheOption = BitmapCacheOption.OnLoad;
                bitMap.StreamSource = memStream;
                bitMap.EndInit();
                bitMap.Freeze();

                bitMapImage = bitMap;
            }
            catch (Exception)
            {
            }

            if (memStream != null)
            {
                memStream.Dispose();
            }

            return bitMapImage;
        }
    }
}
