/*
 * Extension methods that convert values between numeric, boolean, Base64, DateTime and enum forms,
 * and that map raw codes to domain enums. The To* numeric methods go through System.Convert and
 * throw on bad input, while TryDouble and TryLong return 0 instead. ToTimestamp and
 * ToDateTime(Int64) measure from the same UTC epoch, so they reverse each other at the chosen
 * unit. The code lookups fall back to a default enum member when a value is not found.
 * AddOrReplace provides an upsert for concurrent dictionaries.
 */
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.Models.Constants;
using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace DeviceProcessor.Extends
{
    public static class TypeConvertExtend
    {
        /// <summary>
        /// 强制转换为 <see cref="T:System.Double"/>。
        /// </summary>
        /// <param name="value">要转换的object对象</param>
        /// <param name="digits">保留小数位，-1不处理</param>
        public static Double ToDouble<T>(this T value, Int32 digits = -1)
        {
            Double result = Convert.ToDouble(value);
            // Math.Round rounds half to even: with digits 0, 2.5 gives 2 and 3.5 gives 4. A digits
            // value above 15 throws ArgumentOutOfRangeException.
            if (digits >= 0) result = Math.Round(result, digits);
            return result;
        }

        /// <summary>
        /// 把字符串从Double
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Double TryDouble(this String value)
        {
            Double result;
            // The success flag is discarded, so null, empty or non-numeric text (parsed with the
            // current culture) returns 0, the same as a real "0".
            Double.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// 强制转换为 <see cref="T:System.Int32"/>。
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Int32 ToInt<T>(this T value) { return Convert.ToInt32(value); }

        /// <summary>
        /// 强制转换为 <see cref="T:System.Int64"/>。
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Int64 ToLong<T>(this T value) { return Convert.ToInt64(value); }

        /// <summary>
        /// 把字符串从Long
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Int64 TryLong(this String value)
        {
            Int64 result;
            // As with TryDouble, a failed parse or an out-of-range number yields 0.
            Int64.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// 强制转换为 <see cref="T:System.Decimal"/>。
        /// </summary>
        /// <param name="value">要转换的object对象</param>
        /// <param name="digits">保留小数位，-1不处理</param>
        public static Decimal ToDecimal<T>(this T value, Int32 digits = -1)
        {
            Decimal result = Convert.ToDecimal(value);
            // Decimal rounding is also half to even, and digits may not exceed 28.
            if (digits >= 0) result = Math.Round(result, digits);
            return result;
        }

        /// <summary>
        /// 强制转换为 <see cref="T:System.Byte"/>。
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Byte ToByte<T>(this T value) { return Convert.ToByte(value); }

        /// <summary>
        /// 强制转换为 <see cref="T:System.Boolean"/>。
        /// </summary>
        /// <param name="value">要转换的对象</param>
        public static Boolean ToBool<T>(this T value) { return Convert.ToBoolean(value); }

        #region Base64

        /// <summary>
        /// 转为Base64字符串
        /// </summary>
        /// <param name="value">要转换的字符串值</param>
        public static String ToBase64String(this Byte[] value)
        {
            return Convert.ToBase64String(value);
        }

        /// <summary>
        /// base64字符串转Byte数组
        /// </summary>
        public static Byte[] FromBase64String(this String value)
        {
            // Null or empty input gives null rather than an empty array. Other invalid text throws
            // FormatException.
            if (String.IsNullOrEmpty(value)) return null;
            return Convert.FromBase64String(value);
        }

        #endregion Base64

        #region 时间戳

        /// <summary>
        /// 时间戳转换
        /// </summary>
        public static Int64 ToTimestamp(this DateTime dateTime, TimestampEnum type = TimestampEnum.TotalMilliseconds)
        {
            // The value is converted to UTC and measured from the UTC epoch. A DateTime of
            // unspecified kind is treated as local time.
            var startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dateTime = dateTime.ToUniversalTime();
            // The span is cast to Int64, which truncates toward zero. For example, 36 hours after
            // the epoch with TotalDays gives 1, and moments before the epoch give negative values.
            switch (type)
            {
                case TimestampEnum.TotalMilliseconds:
                    return (Int64)(dateTime - startDate).TotalMilliseconds;

                case TimestampEnum.TotalSeconds:
                    return (Int64)(dateTime - startDate).TotalSeconds;

                case TimestampEnum.TotalHours:
                    return (Int64)(dateTime - startDate).TotalHours;

                case TimestampEnum.TotalDays:
                    return (Int64)(dateTime - startDate).TotalDays;

                default:
                    // Reached for any TimestampEnum value not handled by the cases above.
                    throw new Exception("时间戳类型异常");
            }
        }

        /// <summary>
        /// 时间戳转换
        /// </summary>
        public static Int64 ToTimestamp(this String timeStr, TimestampEnum type = TimestampEnum.TotalMilliseconds)
        {
            // TryParse uses the current culture. Text without zone information is then treated as
            // local time by the DateTime overload.
            if (!DateTime.TryParse(timeStr, out var time))
            {
                throw new ArgumentException("时间格式不正确");
            }
            return time.ToTimestamp(type);
        }

        /// <summary>
        /// 时间戳转本地时间
        /// </summary>
        public static DateTime ToDateTime(this Int64 timeStamp, TimestampEnum type = TimestampEnum.TotalMilliseconds)
        {
            // This uses the same UTC epoch as ToTimestamp, so a value written by ToTimestamp
            // converts back to the same local time.
            var startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            switch (type)
            {
                case TimestampEnum.TotalMilliseconds:
                    // For example, 86400000 milliseconds is one day after the epoch in UTC. It is
                    // returned converted to the machine's local zone with kind Local.
                    return startDate.AddMilliseconds(timeStamp).ToLocalTime();

                case TimestampEnum.TotalSeconds:
                    return startDate.AddSeconds(timeStamp).ToLocalTime();

                case TimestampEnum.TotalHours:
                    return startDate.AddHours(timeStamp).ToLocalTime();

                case TimestampEnum.TotalDays:
                    return startDate.AddDays(timeStamp).ToLocalTime();

                default:
                    throw new Exception("时间戳类型异常");
            }
        }

        /// <summary>
        /// 日期转换
        /// </summary>
        public static DateTime ToDateTime(this String timeStr)
        {
            try
            {
                // Convert.ToDateTime parses with the current culture, and a null string returns
                // DateTime.MinValue instead of throwing.
                return Convert.ToDateTime(timeStr);
            }
            catch (Exception)
            {
                // Fallback for month-first text with dashes and 24-hour time, parsed with the
                // invariant culture.
                if (DateTime.TryParseExact(timeStr, "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                {
                    return time;
                }
                // If the fallback format also fails, the original exception from
                // Convert.ToDateTime is rethrown with its stack trace.
                throw;
            }
        }

        #endregion 时间戳

        /// <summary>
        /// 把字符串转换成枚举类型
        /// </summary>
        /// <typeparam name="T">默认枚举类型</typeparam>
        /// <param name="str">要转换的字符串</param>
        public static T ToEnum<T>(this String str)
        {
            // Enum.Parse is case-sensitive and accepts member names or numeric text. A number with
            // no matching member still converts, while an unknown name, null, or a non-enum T
            // throws.
            return (T)Enum.Parse(typeof(T), str);
        }

        /// <summary>
        /// 把object转换成枚举类型
        /// </summary>
        /// <typeparam name="T">默认枚举类型</typeparam>
        /// <param name="obj">要转换的对象</param>
        public static T ToEnum<T>(this Object obj)
        {
            // Works through the string form of obj, so an enum value, its name or a boxed number
            // all convert. A null obj throws NullReferenceException, since the extension still
            // runs and calls ToString.
            return obj.ToString().ToEnum<T>();
        }

        /// <summary>
        /// 是否有效的
        /// </summary>
        /// <param name="value">Value.</param>
        public static Boolean IsCanUse(this Double value)
        {
            // Returns true only for finite values.
            return !(Double.IsNaN(value) || Double.IsInfinity(value) || Double.IsNegativeInfinity(value) || Double.IsPositiveInfinity(value));
        }

        /// <summary>
        /// 转换为聊天信息类型
        /// </summary>
        /// <param name="value">Value.</param>
        public static ChatContentType ToChatContentType(this String value)
        {
            // Null or non-numeric text, and codes missing from AnalysisConstants.ContentTypes, all
            // map to ChatContentType.None.
            if (Int32.TryParse(value, out var type)
                && AnalysisConstants.ContentTypes.ContainsKey(type))
            { return AnalysisConstants.ContentTypes.TryGetValue(type, out var contentType) ? contentType : ChatContentType.None; }
            return ChatContentType.None;
        }

        /// <summary>
        /// 转换为聊天信息类型
        /// </summary>
        /// <param name="value">Value.</param>
        public static ChatContentType ToChatContentType(this Int32 value)
        {
            // Same lookup for an already numeric code, also falling back to None.
            if (AnalysisConstants.ContentTypes.ContainsKey(value))
            { return AnalysisConstants.ContentTypes.TryGetValue(value, out var contentType) ? contentType : ChatContentType.None; }
            return ChatContentType.None;
        }

        /// <summary>
        /// 转换为会话信息类型
        /// </summary>
        /// <param name="value">Value.</param>
        public static SessionType ToSessionType(this Int32 value)
        {
            // Codes not found in AnalysisConstants.SessionTypes default to SessionType.Normal.
            return AnalysisConstants.SessionTypes.TryGetValue(value, out var contentType) ? contentType : SessionType.Normal;
        }

        /// <summary>
        /// Converts to manufacturertype.
        /// </summary>
        /// <returns>The to manufacturertype.</returns>
        /// <param name="manufacturer">Manufacturer.</param>
        public static ManufacturerType ToManufacturerType(this string manufacturer)
        {
            if (manufacturer is null) return ManufacturerType.Unknown;
            // Lower-cased with the current culture before the lookup, so input in capitals or
            // mixed case matches a lower-case key in DeviceConstant.ManufacturerTypes.
            manufacturer = manufacturer.ToLower();
            return DeviceConstant.ManufacturerTypes.TryGetValue(manufacturer, out var type) ? type : ManufacturerType.Unknown;
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        public static void AddOrReplace<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dic, TKey key, TValue value)
        {
            // An existing key is overwritten through the indexer, and a missing key is added with
            // TryAdd.
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
                return;
            }
            dic.TryAdd(key, value);
        }
    }
}
