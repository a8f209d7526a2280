namespace DeviceProcessor.Bases
{
    /// <summary>
    /// 备份完成一个文件委托：已落地的本地文件
    /// </summary>
    public class BackupFinishOneFileEventArgsBase : System.EventArgs
    {
        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string LocalFileName { get; set; }
    }
}
