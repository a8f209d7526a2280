namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 转换过程中的状态,进度条整合一体，该状态无用
    /// </summary>
    public enum ConvertProcedureType
    {
        /// <summary>
        /// 未转换准备状态
        /// </summary>
        Ready,
        /// <summary>
        /// 排队中
        /// </summary>
        QueueWaiting,
        /// <summary>
        /// 正在转换中
        /// </summary>
        Converting,
        /// <summary>
        /// 转换成功
        /// </summary>
        ConvertSuccess,
        /// <summary>
        /// 转换失败
        /// </summary>
        ConvertFail
    }
}
