namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 删除数据类型
    /// </summary>
    public enum ICloudDataType
    {
        /// <summary>
        /// 设备信息
        /// </summary>
        PhoneInfo = 0,
        /// <summary>
        /// 手机容量
        /// </summary>
        DiskNumber = 1,
        /// <summary>
        /// 照片
        /// </summary>
        PhotoNumber = 2,
        /// <summary>
        /// 联系人
        /// </summary>
        ContactNumber = 3,
        /// <summary>
        /// 记事本
        /// </summary>
        NoteNumber = 4,
        /// <summary>
        /// 提醒备忘录
        /// </summary>
        ReminderNumber = 5,
        /// <summary>
        /// 日历
        /// </summary>
        CalendarNumber = 6,

        /// <summary>
        /// Values 0 to 6 are counts and info. 7 to 9 carry scan data, progress and result.
        /// </summary>
        ScanData = 7,
        ScanProgress = 8,
        ScanResult = 9
    }
}
