/*
 * Extends the image control so that, when the base reports the Loading state, the source is
 * replaced by a temporary PNG and loaded again. SVG files are rasterised with the Svg library.
 * Other files are decoded through NamedPipeFileImage.DecodeBuffer, and when that returns nothing
 * the IPreview data context's PreviewImage is used instead. Each substitution is stored in a
 * static map from the original source to the replacement path. OnLoaded and GetSourceImage read
 * that map, so later loads go straight to the replacement. _isRetry limits the conversion to one
 * attempt per OnLoaded call.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ICloudRecovery.Module.Helper;
using Svg;
using TS.ControlLibV2.Controls;
using TS.ControlLibV2.Enums;
using CYSAREX.Preview.Interfaces;
using PxImage = ICloudRecovery.Module.Controls.Image;

namespace ICloudRecovery.Module.Controls
{
    public class FileImage: PxImage
    {
        /// <summary>
        /// Shared by every instance. The key is the original source and the value is the
        /// replacement path. TryAdd keeps the first entry for a key and does not overwrite it.
        /// </summary>
        private static ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Set on the first Loading state and cleared only in OnLoaded, so each load gets at most
        /// one conversion attempt.
        /// </summary>
        private bool _isRetry;
        /// <summary>
        /// 预览图
        /// </summary>
        private bool _isPreviewImage;

        /// <summary>
        /// Example: if "a.svg" was earlier rasterised to a temp "x.png", loading "a.svg" again
        /// passes "x.png" straight to the base. The null/empty check comes first because
        /// ConcurrentDictionary throws on a null key.
        /// </summary>
        protected override void OnLoaded(string sourceImage, int width = 0, int height = 0)
        {
            _isRetry = false;
            _isPreviewImage = false;
            if (!string.IsNullOrEmpty(sourceImage) && _cache.TryGetValue(sourceImage, out string cached))
            {
                base.OnLoaded(cached, width, height);
                return;
            }

            base.OnLoaded(sourceImage, width, height);
        }

        protected override void ImageStateChanged(ImageState e)
        {
            base.ImageStateChanged(e);

            // The base has already seen this state. Any state other than Loading, or any state
            // after the first attempt, needs no further work.
            if (e != ImageState.Loading || _isRetry)
            {
                // 重请求标志
                return;
            }

            _isRetry = true;
            string image = this.SourceImage;
            // Passed as the height to Draw, with width 0, and as the size argument to
            // DecodeBuffer.
            int pixels = 620;
            int width = 0, height = 0;

            // Width and height stay 0 unless both layout sizes are positive. An unset Width is
            // NaN, which fails the > 0 test. Example: Width 100 with BitmapMultiplier 2 gives 200.
            if (base.Width > 0 && base.Height > 0)
            {
                width = Convert.ToInt32(base.Width * base.BitmapMultiplier);
                height = Convert.ToInt32(base.Height * base.BitmapMultiplier);
            }

            if (ImageHelper.IsSvg(image, out System.Windows.Size svgSize))
            {
                try
                {
                    if (svgSize == System.Windows.Size.Empty)
                    {
                        return;
                    }

                    var document = SvgDocument.Open<SvgDocument>(image);

                    if (document == null || document.Bounds.Height <= 0 || document.Bounds.Width <= 0)
                    {
                        return;
                    }

                    using (Bitmap bitmap = document.Draw(0, pixels))
                    {
                        if (bitmap == null)
                        {
                            return;
                        }

                        // GetHbitmap creates a GDI handle that the garbage collector does not
                        // free, so the finally block releases it with DeleteObject.
                        IntPtr hBitmap = bitmap.GetHbitmap();

                        try
                        {
                            var bSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                                new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
                                BitmapSizeOptions.FromEmptyOptions());

                            // A new GUID name keeps conversions running at the same time from
                            // overwriting each other's files.
                            var tempSvgPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid().ToString()}.png");

                            ImageHelper.SaveImageToFile(bSource, tempSvgPath);
                            // Caching before reloading lets GetSourceImage map the original path
                            // to the PNG on this and later loads.
                            _cache.TryAdd(image, tempSvgPath);

                            _requestedSource = tempSvgPath;
                            base.OnLoaded(tempSvgPath, width, height);
                        }
                        finally
                        {
                            try
                            {
                                if (hBitmap != IntPtr.Zero)
                                {
                                    ICR_Win32Helper.DeleteObject(hBitmap);
                                }

                                bitmap.Dispose();
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                catch
                {

                }

                // An SVG source returns here whether or not the conversion succeeded; it is never
                // sent to the pipe decoder.
                return;
            }

            var buffer = NamedPipeFileImage.Instance.DecodeBuffer(image, pixels, out bool isPreview);

            if (buffer == null)
            {
                // The preview is tried only once per load, only when it differs from the file's
                // own path, and only when IsImage accepts it.
                if (!_isPreviewImage && this.DataContext is IPreview preview
                       && preview.Path != preview.PreviewImage
                       && this.IsImage(preview.PreviewImage))
                {
                    // TryAdd would throw on a null key.
                    if (image != null)
                    {
                        _cache.TryAdd(image, preview.PreviewImage);
                    }
                    _isPreviewImage = true;
                    _requestedSource = preview.PreviewImage;
                    base.OnLoaded(preview.PreviewImage, width, height);
                    return;
                }
                //重置原先标志
                base.ImageStateChanged(e);
                return;
            }

            var tempPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid().ToString()}.png");
            // The decoded bytes are written to a uniquely named .png file that the base can then
            // load by path.
            File.WriteAllBytes(tempPath, buffer);
            _cache.TryAdd(image, tempPath);
            // The substitute file becomes the awaited source, so its bitmap is not dropped as stale.
            _requestedSource = tempPath;
            base.OnLoaded(tempPath, width, height);
        }

        protected override BitmapCacheOption GetCacheOption()
        {
            return BitmapCacheOption.Default;
        }

        /// <summary>
        /// Null or empty is returned unchanged, which also avoids the null-key exception. A cached
        /// original maps to its replacement; anything else goes to the base.
        /// </summary>
        protected override string GetSourceImage(string sourceImage)
        {
            if (string.IsNullOrEmpty(sourceImage))
            {
                return sourceImage;
            }

            if (_cache.TryGetValue(sourceImage, out string image))
            {
                return image;
            }

            return base.GetSourceImage(sourceImage);
        }
    }
}
