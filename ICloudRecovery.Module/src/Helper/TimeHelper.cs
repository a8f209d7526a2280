using System;
using System.Globalization;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Formatting of dates, Unix timestamps and durations for display and file names.
    /// </summary>
    public static class TimeHelper
    {
        private const string DefaultFormat = "yyyy-MM-dd HH:mm:ss";

        public static string ToStr(this DateTime time, string format = null)
        {
            return time.ToString(string.IsNullOrEmpty(format) ? DefaultFormat : format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Seconds to "HH:mm:ss".
        /// </summary>
        public static string NumberToDuration(int seconds)
        {
            var span = TimeSpan.FromSeconds(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }

        /// <summary>
        /// A number of seconds given as text; text that is not a number is returned as it is.
        /// </summary>
        public static string NumberToDuration(string seconds)
        {
            double value;
            if (!double.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return seconds;
            }
            return NumberToDuration((int)Math.Round(value));
        }

        /// <summary>
        /// Unix timestamp (seconds) to local time text.
        /// </summary>
        public static string TimeStampToDatetimeStr(string timeStamp)
        {
            double seconds = double.Parse(timeStamp, CultureInfo.InvariantCulture);
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
            return ToStr(time);
        }
    }
}
