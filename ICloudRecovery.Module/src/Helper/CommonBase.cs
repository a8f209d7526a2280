/*
 * Static WPF helpers shared across the module: swapping an application resource under a key, and
 * building, converting and lightening colors. Colors are parsed either through ColorConverter or
 * by manual hex parsing. Each method catches its own exceptions and returns a fallback color,
 * brush or string instead of throwing. ResetResource and GetStrColor report caught errors through
 * LogProt when it has been assigned, while the other color methods fail silently.
 * GetLightTintBrush wraps GetLightTintColor, which parses its input with HexToColor.
 */
using System;
using System.Windows;
using System.Windows.Media;
using TS.Base;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 公共Base
    /// </summary>
    internal class CommonBase
    {
        #region 属性
        /// <summary>
        /// Logger used by the catch blocks. Callers reach it through ?., so when it is unassigned,
        /// caught errors are dropped without logging.
        /// </summary>
        internal static ILogBase LogProt { get; set; }
        internal static IGABase GABasePort { get; set; }

        #endregion

        #region 重置资源字典
        /// <summary>
        /// 重置资源字典
        /// </summary>
        /// <param name="resourceKey">name</param>
        /// <param name="resourceValue">object</param>
        internal static void ResetResource(string resourceKey, object resourceValue)
        {
            try
            {
                var dic = Application.Current.Resources;

                // BeginInit and EndInit bracket the remove-and-add so the dictionary treats them
                // as one batched update.
                dic.BeginInit();

                // 移除键值为resourceKey的资源
                if (dic.Contains(resourceKey))
                    dic.Remove(resourceKey);
                // The indexer adds the key when it is absent, so the value is stored whether or
                // not the key existed before.
                dic[resourceKey] = resourceValue;

                dic.EndInit();
            }
            catch (Exception ex)
            {
                LogProt?.Error(nameof(ResetResource), ex);
            }
        }
        #endregion

        #region 用颜色值创建颜色对象
        /// <summary>
        /// 用颜色值创建颜色对象
        /// </summary>
        /// <returns></returns>
        internal static Color GetStrColor(string color)
        {
            // Fixed fallback color, returned when the input string cannot be parsed.
            Color _color = (Color)ColorConverter.ConvertFromString("#1895F7");
            try
            {
                _color = (Color)ColorConverter.ConvertFromString(color);
            }
            catch (Exception ex)
            {
                LogProt?.Error(nameof(GetStrColor), ex);
            }
            return _color;
        }

        /// <summary>
        /// Adds or replaces the alpha channel, where value is a two-digit hex alpha placed in front
        /// of the RGB digits. For a 9-character string such as #FF1895F7 with value 80, the built
        /// string is #801895F7. If that string fails to parse, the exception is swallowed and the
        /// input color is returned unchanged.
        /// </summary>
        public static System.Windows.Media.Color ColorAddTransparency(System.Windows.Media.Color color, string value)
        {
            System.Windows.Media.Color result = color;
            try
            {
                string colorValue = "";

                //如果此颜色值里没有透明色则添加
                if (color.ToString().Length == 7)
                {
                    colorValue = "#" + value + color.ToString().Substring(1, 6);
                }
                //如果此颜色值里有透明色则替换
                if (color.ToString().Length == 9)
                {
                    colorValue = "#" + value + color.ToString().Substring(3, 6);
                }


                if (!string.IsNullOrEmpty(colorValue))
                {

                    result = (System.Windows.Media.Color)ColorConverter.ConvertFromString(colorValue);
                }
            }
            catch
            {

            }

            return result;
        }


        #endregion

        public static System.Windows.Media.Color HexToColor(string hex)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(hex)) return System.Windows.Media.Colors.Transparent;

                hex = hex.TrimStart('#').Trim();
                // Only 6 or 8 digits are accepted. Any other length, such as a 3-digit short form,
                // yields Transparent.
                if (hex.Length != 6 && hex.Length != 8) return System.Windows.Media.Colors.Transparent;

                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);

                // An 8-digit string is read as RRGGBBAA, with alpha last: FF000080 gives red with
                // alpha 0x80. This order differs from ColorConverter's #AARRGGBB.
                if (hex.Length == 8)
                {
                    byte a = Convert.ToByte(hex.Substring(6, 2), 16);
                    return System.Windows.Media.Color.FromArgb(a, r, g, b);
                }
                return System.Windows.Media.Color.FromRgb(r, g, b);
            }
            catch
            {
                return System.Windows.Media.Colors.Transparent;
            }
        }


        /// <summary>
        /// 将深色 Hex 按比例混合为近白的浅色；factor=0.88 表示更白。
        /// </summary>
        public static System.Windows.Media.Color GetLightTintColor(string hexDark, double factor = 0.88)
        {
            try
            {
                var baseColor = HexToColor(hexDark);

                // 限定范围，避免过度偏离
                if (factor < 0.7) factor = 0.7;
                // The factor is clamped to 0.7–0.95, so every channel keeps some of its base value
                // unless it is already 255.
                if (factor > 0.95) factor = 0.95;

                // Each channel moves toward 255 by factor times its remaining distance. For
                // example, R=0x18 (24) at 0.88 gives 24+231×0.88=227.28, which rounds to 227. The
                // base alpha is dropped and the result is opaque. Unparseable input becomes
                // Transparent (0,0,0), which yields gray 224,224,224 at 0.88.
                byte r = (byte)System.Math.Round(baseColor.R + (255 - baseColor.R) * factor);
                byte g = (byte)System.Math.Round(baseColor.G + (255 - baseColor.G) * factor);
                byte b = (byte)System.Math.Round(baseColor.B + (255 - baseColor.B) * factor);

                return System.Windows.Media.Color.FromRgb(r, g, b);
            }
            catch
            {
                return System.Windows.Media.Colors.LightGray;
            }
        }


        /// <summary>
        /// 将颜色转换为形如 "#RRGGBB" 的十六进制字符串。
        /// </summary>
        public static string ColorToHex(System.Windows.Media.Color color)
        {
            try
            {
                // Alpha is omitted, so a semi-transparent color comes back as an opaque hex
                // string.
                return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
            }
            catch
            {
                return "#FFFFFF";
            }
        }


        /// <summary>
        /// 直接返回 SolidColorBrush 便于按钮 Background 使用
        /// </summary>
        public static System.Windows.Media.SolidColorBrush GetLightTintBrush(string hexDark, double factor = 0.88)
        {
            try
            {
                return new System.Windows.Media.SolidColorBrush(GetLightTintColor(hexDark, factor));
            }
            catch
            {
                return System.Windows.Media.Brushes.LightGray;
            }
        }

    }
}
