namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// IsDownLoading is 0 and is the default. Values follow declaration order.
    /// </summary>
    public enum iTunesSetUpState
    {
        /// <summary>
        /// 正在下载
        /// </summary>
        IsDownLoading,
        NetworkError,
        /// <summary>
        /// 安装中
        /// </summary>
        SetUp,
        /// <summary>
        /// 安装失败
        /// </summary>
        SetUpFailed,
        /// <summary>
        /// 安装成功
        /// </summary>
        SetUpSuccess,
        VersionTooLower,
        /// <summary>
        /// 服务启动失败
        /// </summary>
        ServiceStartFailed
    }
}
