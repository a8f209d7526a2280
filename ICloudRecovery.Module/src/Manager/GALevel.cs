namespace ICloudRecovery.Module.Manager
{
    /// <summary>
    /// Step depth of a GA event, passed as the stepNum of SendMultiCoreFuncLabelGAReportAsyn (0 = the first step).
    /// </summary>
    public enum GALevel
    {
        Depth_0 = 0
    }
}
