/*
 * Turns elapsed time and progress into an estimate of the remaining time, and formats millisecond
 * durations for display.
 */
using System;
using DeviceProcessor.Extends;
using System.Diagnostics;

namespace DeviceProcessor.Utils
{
    public class DateTimeUtil
    {
        #region 获取剩余时间 +double GetRemainingTime(Stopwatch sw, double addProgress, double remainingProgress)
        public static double GetRemainingTime(Stopwatch sw, double addProgress, double remainingProgress)
        {
            // Elapsed time since the last restart. Restarting the stopwatch makes each call
            // measure only the interval since the previous call.
            long milliseconds = sw.ElapsedMilliseconds;
            sw.Restart();
            // This projects the rate of the last interval: 2 progress units in 500 ms with 50
            // units left gives 12500 ms. An addProgress of 0 yields Infinity or NaN.
            return (remainingProgress / addProgress) * milliseconds;
        }
        #endregion

        #region 时长转化 +string GetTimeSpan(long time)
        /// <summary>
        /// 时长转化
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetTimeSpan(long time)
        {
            try
            {
                double milliseconds = time.ToDouble(-1);
                // Durations from 0 to 999 ms are shown as "Unknown", as are non-finite values.
                if (double.IsNaN(milliseconds) || double.IsInfinity(milliseconds) || double.IsNegativeInfinity(milliseconds) || double.IsPositiveInfinity(milliseconds) || (milliseconds >= 0 && milliseconds < 1000))
                {
                    return "Unknown";
                }
                var maxTimeSpan = TimeSpan.MaxValue;
                // Millisecond counts larger than TimeSpan can hold are clamped to
                // TimeSpan.MaxValue before conversion.
                if (maxTimeSpan.TotalMilliseconds < milliseconds)
                {
                    maxTimeSpan = TimeSpan.MaxValue;
                    milliseconds = maxTimeSpan.TotalMilliseconds;
                }
                var timeSpan = TimeSpan.FromMilliseconds(milliseconds);
                // Minutes and seconds are shown; hours, and days when present, are added for longer
                // spans, so 3725000 ms shows "01:02:05".
                string format = timeSpan.TotalHours >= 1 ? (timeSpan.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss") : @"mm\:ss";  //格式化（分钟:秒）
                return timeSpan.ToString(format);
            }
            catch
            {
                // Any exception from conversion or formatting also shows "Unknown".
                return "Unknown";
            }
        }
        #endregion
    }
}
