/*
 * Builds a 122×122 thumbnail BitmapImage for a bound file path. Only the base file name is used:
 * the image is looked up as "<name>.jpg" in a CutPhotos folder under the save path from
 * ICR_DiskSpaceHelper, and that folder is created if it is missing. Bytes from
 * ImageHelper.GetThumImagebBytes are decoded with System.Drawing, resized, re-encoded as JPEG and
 * wrapped in a WPF BitmapImage. A null value, missing bytes or any decoding failure gives null.
 */
using ICloudRecovery.Module.Helper;
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;

namespace ICloudRecovery.Module.Converters
{
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                if (value == null)
                    return null;

                // E.g. value "a\b\IMG_01.HEIC" looks up "IMG_01.jpg", so sources that differ only
                // in folder or extension share one thumbnail.
                string photoName = Path.GetFileNameWithoutExtension(value.ToString());
                // The directory setup sits outside the try, so an exception here reaches the
                // binding instead of turning into null.
                string savePath = Path.Combine(ICR_DiskSpaceHelper.GetUltdataSavePath(), "Peldabex", "CutPhotos");

                if (!Directory.Exists(savePath))
                    Directory.CreateDirectory(savePath);

                var path = Path.Combine(savePath, $"{photoName}.jpg");

            try
            {
                var imagebytes = ImageHelper.GetThumImagebBytes(path);
                if (imagebytes != null)
                {
                    using (MemoryStream stream_big = new MemoryStream(imagebytes))
                    using (Bitmap bitmap_bit = new Bitmap(stream_big))
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The Bitmap constructor with a size stretches the image to the 122×122
                        // square whatever its aspect ratio.
                        Bitmap img_cut = new Bitmap(bitmap_bit, 122, 122);
                        img_cut.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        var bytes = stream.GetBuffer();
                        var image_bd = new BitmapImage();
                        image_bd.BeginInit();
                        image_bd.DecodePixelWidth = 122;
                        image_bd.StreamSource = new MemoryStream(bytes);
                        // OnLoad reads the stream fully during EndInit, so the returned image does
                        // not depend on the streams disposed by the using blocks.
                        image_bd.CacheOption = BitmapCacheOption.OnLoad;
                        image_bd.EndInit();
                        return image_bd;
                    }
                }

                return null;
            }
            catch (Exception)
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
