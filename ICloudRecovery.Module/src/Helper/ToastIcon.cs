/*
 * Toast icon states; TI_Execute is 0 and is the default value.
 */
namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Toast图标
    /// </summary>
    public enum ToastIcon
    {
        TI_Execute,
        TI_Success,
        TI_Fail
    }
}
