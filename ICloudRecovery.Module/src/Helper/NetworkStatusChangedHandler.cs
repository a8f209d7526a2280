namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 网络状态变更委托
    /// </summary>
    /// <param name="sender">触发者</param>
    /// <param name="e">事件参数</param>
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
