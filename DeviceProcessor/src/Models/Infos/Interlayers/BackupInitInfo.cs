namespace DeviceProcessor.Models.Infos.Interlayers
{
    /// <summary>
    /// 备份初始化信息
    /// </summary>
    public class BackupInitInfo
    {
        public string DeviceId { get; set; }
        /// <summary>
        /// 设置后优先于 DeviceId 查找设备
        /// </summary>
        public string DeviceKey { get; set; }
    }
}
