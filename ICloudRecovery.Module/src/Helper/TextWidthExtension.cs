/*
 * Shortens a string so that, rendered in a given typeface, brush and size, it fits a pixel width,
 * and appends "..." when it cuts. Text that already fits is returned whole unless it is longer
 * than 430 characters. Otherwise a binary search over prefix lengths finds a prefix whose measured
 * width lies within one ellipsis width of the limit. It then steps the prefix down until prefix
 * plus ellipsis fits. Any exception is logged and yields an empty string.
 */
using DeviceProcessor.Utils;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    public static class TextWidthExtension
    {
        /// <summary>
        /// These are shared defaults that callers can pass as face and foreground.
        /// </summary>
        public static readonly Typeface DefaultFace = new(new FontFamily("Microsoft YaHei UI"), FontStyles.Normal,
           FontWeights.Normal, FontStretches.Normal);
        public static readonly Brush DefaultForeground = new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString("#FF333333"));

        public static string GetMaxWidthString(this string text, Typeface face, Brush foreground, int maxWidth = 2890,
           double fontSize = 13)
        {
            try
            {
                // Blank text and non-positive widths give an empty string rather than an ellipsis.
                if (string.IsNullOrWhiteSpace(text) || maxWidth <= 0)
                {
                    return string.Empty;
                }

                var formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face, fontSize, foreground);
                if (formattedText.WidthIncludingTrailingWhitespace <= maxWidth)
                {
                    // The character cap applies even when the pixel width fits.
                    if (text.Length > 430)
                    {
                        return text.Substring(0, 430) + "...";
                    }
                    return text;
                }

                // The ellipsis width is measured once and reused in every comparison below.
                var dotsWidth = new FormattedText("...", CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    face, fontSize, foreground).WidthIncludingTrailingWhitespace;
                var start = 0;
                var end = text.Length - 1;
                var middle = 0;
                var result = string.Empty;

                while (start <= end)
                {
                    // middle is a prefix length, and each probe measures text.Substring(0,
                    // middle).
                    middle = (start + end) / 2;
                    var midWidth =
                        new FormattedText(text.Substring(0, middle), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                            face, fontSize, foreground).WidthIncludingTrailingWhitespace;
                    // A probe is accepted once its width is within dotsWidth of maxWidth on either
                    // side. A probe exactly at maxWidth always lands here, so the search cannot
                    // stall on equality.
                    if (midWidth - dotsWidth <= maxWidth && midWidth + dotsWidth >= maxWidth)
                    {
                        // From the accepted length, the loop walks down until the prefix plus
                        // ellipsis fits.
                        for (var i = middle; i >= 0; i--)
                        {
                            midWidth =
                                new FormattedText(text.Substring(0, i), CultureInfo.InvariantCulture,
                                    FlowDirection.LeftToRight, face, fontSize, foreground).WidthIncludingTrailingWhitespace;
                            if (midWidth + dotsWidth <= maxWidth)
                            {
                                result = text.Substring(0, i) + "...";
                                break;
                            }
                        }

                        break;
                    }
                    if (midWidth > maxWidth)
                    {
                        end = middle - 1;
                    }
                    else if (midWidth < maxWidth)
                    {
                        start = middle + 1;
                    }
                }

                // If the search ends without an accepted probe, result is still empty.
                return result;
            }
            catch (Exception ex)
            {
                LogUtil.Error(
                    $"GetMaxWidthString函数内部异常，参数：GetMaxWidthString({text},{face},{foreground},{maxWidth},{fontSize})", ex);
                return string.Empty;
            }
        }
    }
}
