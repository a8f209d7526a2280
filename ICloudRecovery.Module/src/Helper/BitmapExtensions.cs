/*
 * Decides from file extensions whether an image can be previewed, turns image files or byte
 * buffers into frozen WPF BitmapSource objects, and writes images back to disk. SVG files are
 * checked for a size, rasterized by the Svg library into a GDI bitmap, and brought into WPF
 * through an HBITMAP that is deleted afterwards. Other files are decoded by BitmapImage or, in the
 * size-limited overloads, by NamedPipeFileImage.Instance on a background task that gets 30 seconds
 * before that shared instance is disposed. iCloud thumbnails go through
 * NamedPipeiCloudScan.Instance.StartRecovery first, then the same decoding. Most loaders swallow
 * exceptions and return null or Size.Empty.
 */
using Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Xml.XPath;
using ICloudRecovery.Module.Model.iCloud;
using DrawingImage = System.Windows.Media.DrawingImage;

namespace ICloudRecovery.Module.Helper
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// JPEG quality on the 1–100 scale that Save uses for BitmapFormat.Jpg.
        /// </summary>
        public const int QualityLevel = 70;

        //系统支持图片格式
        private static readonly Dictionary<string, byte> _sysImageDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
        {
            {".jpg",0},
            {".jpeg",0},
            {".png",0},
            {".bmp",0},
            {".tif",0},
            {".tiff",0},
            {".gif",0},
            {".svg",0},
            {".ico",0},
            {".wdp",0}
        };
        //免费解码库支持格式
        private static readonly Dictionary<string, byte> _freeImageDic = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
        {
            {".arw",0},
            {".cr2",0},
            {".cr3",0},
            {".erf",0},
            {".nef",0},
            {".pef",0},
            {".orf",0},
            {".raw",0},
            {".srw",0},
            {".crw",0},
            {".raf",0},
            {".dng",0},
            {".mos",0},
            {".kdc",0},
            {".dcr",0},
            {".webp",0},
            {".psd",0},
            {".psb",0},
            {".heic",0},
            {".heif",0}

        };

        /// <summary>
        /// Matches the extension returned by ICR_PathHelper.GetExtension against both extension
        /// sets. The sets compare with OrdinalIgnoreCase, so letter case does not matter.
        /// </summary>
        public static bool IsSupportImagePreview(this string filePath)
        {
            var extension = ICR_PathHelper.GetExtension(filePath);
            return _sysImageDic.ContainsKey(extension) || _freeImageDic.ContainsKey(extension);
        }

        /// <summary>
        /// Expects the extension with its leading dot: ".PNG" matches, "png" does not.
        /// </summary>
        public static bool IsSupportImageExtension(this string extension)
        {
            return _sysImageDic.ContainsKey(extension) || _freeImageDic.ContainsKey(extension);
        }


        /// <summary>
        /// Full-size load. The attributes let the catch blocks receive corrupted-state exceptions
        /// such as access violations on .NET Framework, so a bad file yields null instead of ending
        /// the process.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static BitmapSource ToBitmap(this string filePath)
        {
            // A blank path or a missing file returns null before any decoding.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return null;

            try
            {
                // For an SVG, an Empty size from ImageHelper.IsSvg stops the method. Otherwise the
                // document is drawn at its own size by Draw().
                if (ImageHelper.IsSvg(filePath, out var size))
                {
                    if (size == Size.Empty) return null;
                    var svgDocument = SvgDocument.Open<SvgDocument>(filePath);
                    if (svgDocument == null || svgDocument.Bounds.Height <= 0 || svgDocument.Bounds.Width <= 0)
                        return null;
                    using (var bitmap = svgDocument.Draw())
                    {
                        if (bitmap == null) return null;
                        // GetHbitmap creates a GDI object the garbage collector does not free. The
                        // finally block deletes it with DeleteObject after the BitmapSource has
                        // been created, whether or not creation succeeded.
                        var hBitmap = bitmap.GetHbitmap();
                        try
                        {
                            var img = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
                                BitmapSizeOptions.FromEmptyOptions());
                            // Freezing makes the image read-only, so it can be handed to other
                            // threads such as the UI thread.
                            img.Freeze();
                            return img;
                        }
                        finally
                        {
                            try
                            {
                                if (hBitmap != IntPtr.Zero)
                                    ICR_Win32Helper.DeleteObject(hBitmap);
                                bitmap.Dispose();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }
                }
                // Non-SVG path. CacheOption.OnLoad makes EndInit decode the whole image, so the
                // using block can close the file right after. IgnoreColorProfile skips embedded
                // color profiles.
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = fs;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bi.CacheOption =BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    bi.Freeze();
                    return bi;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // Reached after any swallowed exception, so callers see null rather than an error.
            return null;
        }

        /// <summary>
        /// A null buffer returns null. On success the MemoryStream stays attached as StreamSource,
        /// and ImageSourceDispose can release it later. It is disposed here only when decoding
        /// fails.
        /// </summary>
        public static BitmapSource ToBitmap(this byte[] buffer)
        {
            if (buffer == null) return null;

            var ms = new MemoryStream(buffer);
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = ms;
                bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
            catch
            {
                ms.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Size-limited load that also reports transparency. SVGs are drawn with width 0 and height
        /// maxPixelSize. Other formats go to the named-pipe decoder with maxPixelSize.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static BitmapSource ToBitmap(this string filePath, int maxPixelSize, out bool hasAlpha)
        {
            // hasAlpha starts as true, so early returns and the SVG path always report true.
            hasAlpha = true;
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return null;

            try
            {
                if (ImageHelper.IsSvg(filePath, out var size))
                {
                    if (size == Size.Empty) return null;
                    var svgDocument = SvgDocument.Open<SvgDocument>(filePath);
                    if (svgDocument == null || svgDocument.Bounds.Height <= 0 || svgDocument.Bounds.Width <= 0)
                        return null;
                    using (var bitmap = svgDocument.Draw(0, maxPixelSize))
                    {
                        if (bitmap == null) return null;
                        var hBitmap = bitmap.GetHbitmap();
                        try
                        {
                            var img = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
                            BitmapSizeOptions.FromEmptyOptions());
                            img.Freeze();
                            return img;
                        }
                        finally
                        {
                            try
                            {
                                if (hBitmap != IntPtr.Zero)
                                    ICR_Win32Helper.DeleteObject(hBitmap);
                                bitmap.Dispose();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }
                }
                // An out parameter cannot be used inside a lambda, so the decoder writes
                // tempHasAlpha, which is copied to hasAlpha afterwards.
                bool tempHasAlpha = true;
                var task = Task.Factory.StartNew(() => { return NamedPipeFileImage.Instance.DecodeImage(filePath, maxPixelSize, out tempHasAlpha); }, TaskCreationOptions.PreferFairness);
                // If decoding takes longer than 30 seconds, the shared NamedPipeFileImage instance
                // is disposed. task.Result then still waits for the task. Any exception arrives
                // wrapped in an AggregateException and is swallowed below.
                if (!task.Wait(TimeSpan.FromSeconds(30)))
                {
                    NamedPipeFileImage.Instance.Dispose();
                }
                hasAlpha = tempHasAlpha;
                return task.Result;
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Same as the overload above, but the SVG test uses the caller's extension through this
        /// file's IsSvg(extension, out size). A ".svg" file whose XML cannot be read gets
        /// Size.Empty and returns null; it never falls through to the pipe decoder.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static BitmapSource ToBitmap(this string filePath, string extenson, int maxPixelSize, out bool hasAlpha)
        {
            hasAlpha = true;
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return null;

            try
            {
                if (filePath.IsSvg(extenson, out var size))
                {
                    if (size == Size.Empty) return null;
                    var svgDocument = SvgDocument.Open<SvgDocument>(filePath);
                    if (svgDocument == null || svgDocument.Bounds.Height <= 0 || svgDocument.Bounds.Width <= 0)
                        return null;
                    using (var bitmap = svgDocument.Draw(0, maxPixelSize))
                    {
                        if (bitmap == null) return null;
                        var hBitmap = bitmap.GetHbitmap();
                        try
                        {
                            var img = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
                            BitmapSizeOptions.FromEmptyOptions());
                            img.Freeze();
                            return img;
                        }
                        finally
                        {
                            try
                            {
                                if (hBitmap != IntPtr.Zero)
                                    ICR_Win32Helper.DeleteObject(hBitmap);
                                bitmap.Dispose();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }
                }
                bool tempHasAlpha = true;
                var task = Task.Factory.StartNew(() => { return NamedPipeFileImage.Instance.DecodeImage(filePath, maxPixelSize, out tempHasAlpha); }, TaskCreationOptions.PreferFairness);
                if (!task.Wait(TimeSpan.FromSeconds(30)))
                {
                    NamedPipeFileImage.Instance.Dispose();
                }
                hasAlpha = tempHasAlpha;
                return task.Result;
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Calls StartRecovery with the file's ThumbnailUrl and path, and treats any non-zero
        /// result as failure. On zero it reads the file at path. The SVG test uses the original
        /// FileName, not path. This overload gives no transparency output, and returns null after a
        /// 30-second timeout instead of waiting for the task.
        /// </summary>
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [HandleProcessCorruptedStateExceptions]
        public static BitmapSource GetiCloudPhotoFileThumb(this DiskFile file, string path, int maxPixelSize)
        {
            try
            {
                var res = NamedPipeiCloudScan.Instance.StartRecovery(file.ThumbnailUrl, path);
                if (res != 0)
                    return null;

                if (IsSvg(file.FileName))
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        // GetSvgSize reads the stream to its end, so the Seek back to 0 is needed
                        // before SvgDocument.Open can read the same stream.
                        if (fs.GetSvgSize() == Size.Empty)
                            return null;
                        fs.Seek(0, SeekOrigin.Begin);
                        var svgDocument = SvgDocument.Open<SvgDocument>(fs);
                        if (svgDocument == null || svgDocument.Bounds.Height <= 0 || svgDocument.Bounds.Width <= 0)
                            return null;
                        // Unlike the file overloads, the thumbnail is drawn with width
                        // maxPixelSize and height 0.
                        using (var bitmap = svgDocument.Draw(maxPixelSize, 0))
                        {
                            if (bitmap == null) return null;
                            var hBitmap = bitmap.GetHbitmap();
                            try
                            {
                                var img = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
                                BitmapSizeOptions.FromEmptyOptions());
                                img.Freeze();
                                return img;
                            }
                            finally
                            {
                                try
                                {
                                    if (hBitmap != IntPtr.Zero)
                                        ICR_Win32Helper.DeleteObject(hBitmap);
                                    bitmap.Dispose();
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                            }
                        }
                    }
                }
                bool tempHasAlpha = true;
                var task = Task.Factory.StartNew(() => { return NamedPipeFileImage.Instance.DecodeImage(path, maxPixelSize, out tempHasAlpha); }, TaskCreationOptions.PreferFairness);
                if (task.Wait(TimeSpan.FromSeconds(30)))
                {
                    return task.Result;
                }
                // Only reached on timeout: the shared decoder is disposed and null is returned
                // without reading task.Result.
                NamedPipeFileImage.Instance.Dispose();
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Checks only the extension; the file content is never read.
        /// </summary>
        public static bool IsSvg(this string filePath)
        {
            return ICR_PathHelper.GetExtension(filePath).Equals(".svg", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true for every ".svg" extension, even when the XML fails to load or the root is
        /// not &lt;svg&gt;. In those cases result stays Size.Empty, which callers treat as "SVG but
        /// unusable". Only a non-".svg" extension returns false.
        /// </summary>
        public static bool IsSvg(this string filePath, string extension, out Size result)
        {
            result = Size.Empty;
            if (!extension.Equals(".svg", StringComparison.OrdinalIgnoreCase))
                return false;

            try
            {
                var doc = XDocument.Load(filePath);
                if (doc?.Root == null || doc.Root.IsEmpty || !doc.Root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
                    return true;
                double w = 0, h = 0;
                // Both width and height must parse after removing "px". Example: width="120px"
                // height="80" gives 120×80. Values such as "100%" or "10cm" fail and fall back to
                // the viewBox.
                if (double.TryParse(doc.Root.Attributes("width").FirstOrDefault()?.Value?.Replace("px", ""), out w) &&
                    double.TryParse(doc.Root.Attributes("height").FirstOrDefault()?.Value?.Replace("px", ""), out h))
                {
                    result = new Size(w, h);
                    return true;
                }
                var viewBoxs = doc.Root.Attributes("viewBox").FirstOrDefault()?.Value
                    ?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                // The viewBox needs exactly four numbers split on spaces or commas. The third and
                // fourth are width and height, so "0 0 300 150" gives 300×150.
                if (viewBoxs?.Length == 4 && double.TryParse(viewBoxs[2], out w) && double.TryParse(viewBoxs[3], out h))
                {
                    result = new Size(w, h);
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return true;
        }

        /// <summary>
        /// Reads the whole file into memory and decodes it with DecodePixelWidth only, so WPF
        /// scales the height to keep the aspect ratio. Errors while opening the file are not caught
        /// here. Decode errors give null. The MemoryStream stays attached as StreamSource.
        /// </summary>
        public static BitmapImage ToBitmap(this string filePath, int pixelWidth)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return null;
            BitmapImage cachedBitmap = null;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var br = new BinaryReader(stream))
                {
                    try
                    {
                        var finfo = new FileInfo(filePath);
                        byte[] bReader = br.ReadBytes((int)finfo.Length);
                        cachedBitmap = new BitmapImage();
                        cachedBitmap.CacheOption = BitmapCacheOption.OnLoad;
                        cachedBitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        cachedBitmap.BeginInit();
                        cachedBitmap.StreamSource = new MemoryStream(bReader);
                        cachedBitmap.DecodePixelWidth = pixelWidth;
                        cachedBitmap.EndInit();
                        cachedBitmap.Freeze();
                    }
                    catch
                    {
                        cachedBitmap = null;
                    }
                    finally
                    {
                        br.Close();
                    }
                }
            }
            return cachedBitmap;
        }

        /// <summary>
        /// Renders the DrawingImage's Drawing into a PNG file, replacing any existing file. The
        /// pixel size is the image's Width and Height truncated to int, with 100 used for a
        /// dimension that is not positive. Example: 64.7×0 becomes a 64×100 bitmap.
        /// </summary>
        public static void SaveToFile(this DrawingImage drawingImage, string filePath, int dpi = 96)
        {
            var desWidth = drawingImage.Width > 0 ? drawingImage.Width : 100;
            var desHeight = drawingImage.Height > 0 ? drawingImage.Height : 100;

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawDrawing(drawingImage.Drawing);
            }
            var renderTargetBitmap = new RenderTargetBitmap((int)desWidth, (int)desHeight, dpi, dpi, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);

            var pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                pngBitmapEncoder.Save(stream);
            }
        }

        /// <summary>
        /// 获取位图尺寸
        /// </summary>
        public static Size GetDecodeImageSize(this string filePath)
        {
            // Fully decodes the image just to read Width and Height. These are WPF
            // device-independent units, not pixels, so a 300-pixel-wide image stored at 192 dpi
            // reports 150. Any failure, including a missing file, returns Size.Empty.
            try
            {
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bi.StreamSource = fs;
                    bi.EndInit();
                    bi.Freeze();
                    return new Size(bi.Width, bi.Height);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return Size.Empty;
        }

        /// <summary>
        /// 获取svg尺寸
        /// </summary>
        public static Size GetSvgSize(this Stream stream)
        {
            // Uses the same width/height-then-viewBox rules as IsSvg. Here a missing or non-svg
            // root returns Size.Empty, while IsSvg returns true. The stream is left positioned at
            // its end.
            try
            {
                var doc = XDocument.Load(stream);
                if (doc?.Root == null || doc.Root.IsEmpty || !doc.Root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
                    return Size.Empty;
                double w = 0, h = 0;
                if (double.TryParse(doc.Root.Attributes("width").FirstOrDefault()?.Value?.Replace("px", ""), out w) &&
                    double.TryParse(doc.Root.Attributes("height").FirstOrDefault()?.Value?.Replace("px", ""), out h))
                {
                    return new Size(w, h);
                }
                var viewBoxs = doc.Root.Attributes("viewBox").FirstOrDefault()?.Value
                    ?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (viewBoxs?.Length == 4 && double.TryParse(viewBoxs[2], out w) && double.TryParse(viewBoxs[3], out h))
                {
                    return new Size(w, h);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return Size.Empty;
        }

        /// <summary>
        /// 保存压缩图片
        /// </summary>
        public static bool Save(this BitmapSource bitmap, string filePath, BitmapFormat format = BitmapFormat.Jpg)
        {
            // Returns false for a null bitmap or a blank path, and false after any caught encoding
            // or file error.
            if (bitmap == null || string.IsNullOrWhiteSpace(filePath))
                return false;
            try
            {
                BitmapEncoder encoder = null;
                // Each format wraps the bitmap in a single frame. Only Jpg applies QualityLevel
                // 70.
                switch (format)
                {
                    case BitmapFormat.Png:
                        encoder = new PngBitmapEncoder
                        {
                            Frames = { BitmapFrame.Create(bitmap) }
                        };
                        break;
                    case BitmapFormat.Jpg:
                        encoder = new JpegBitmapEncoder
                        {
                            Frames = { BitmapFrame.Create(bitmap) },
                            QualityLevel = QualityLevel
                        };
                        break;
                    case BitmapFormat.Bmp:
                        encoder = new BmpBitmapEncoder
                        {
                            Frames = { BitmapFrame.Create(bitmap) }
                        };
                        break;
                }
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    encoder?.Save(stream);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception)
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// Releases the StreamSource of a BitmapImage, such as the MemoryStream kept by
        /// ToBitmap(byte[]) or ToBitmap(filePath, pixelWidth). Other ImageSource types, and null,
        /// are left untouched.
        /// </summary>
        public static void ImageSourceDispose(this ImageSource source)
        {
            if (source == null)
                return;
            try
            {
                if (source is BitmapImage img)
                {
                    img.StreamSource?.Dispose();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
