using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Svg;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Image loading, thumbnails and SVG detection.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Writes a JPEG thumbnail of the image, scaled to the given width. HEIC images are decoded
        /// through the system's image codecs like any other format.
        /// </summary>
        public static void SaveThubmFile(string sourceFile, string thumbFile, int width, bool isHeic)
        {
            var image = new BitmapImage();
            using (var stream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = isHeic ? BitmapCreateOptions.IgnoreColorProfile : BitmapCreateOptions.None;
                image.DecodePixelWidth = width;
                image.StreamSource = stream;
                image.EndInit();
            }
            var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var output = new FileStream(thumbFile, FileMode.Create, FileAccess.Write))
            {
                encoder.Save(output);
            }
        }

        /// <summary>
        /// Decodes the image bytes at the given size (0 keeps the image's own size on that side).
        /// </summary>
        public static BitmapImage Convert(byte[] imageBytes, int width, int height)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(imageBytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (width > 0)
                {
                    image.DecodePixelWidth = width;
                }
                if (height > 0)
                {
                    image.DecodePixelHeight = height;
                }
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Bytes of the thumbnail file, or null when it is not there.
        /// </summary>
        public static byte[] GetThumImagebBytes(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Saves the image as PNG.
        /// </summary>
        public static void SaveImageToFile(BitmapSource source, string path)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                encoder.Save(output);
            }
        }

        /// <summary>
        /// True when the file is an SVG document; size is its drawing size, or Size.Empty when it
        /// has none.
        /// </summary>
        public static bool IsSvg(string path, out System.Windows.Size size)
        {
            size = System.Windows.Size.Empty;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            bool isSvg = string.Equals(Path.GetExtension(path), ".svg", StringComparison.OrdinalIgnoreCase);
            if (!isSvg)
            {
                var head = new byte[512];
                int read;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    read = stream.Read(head, 0, head.Length);
                }
                isSvg = Encoding.UTF8.GetString(head, 0, read).IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            if (!isSvg)
            {
                return false;
            }
            try
            {
                var document = SvgDocument.Open<SvgDocument>(path);
                var bounds = document.GetDimensions();
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    size = new System.Windows.Size(bounds.Width, bounds.Height);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
