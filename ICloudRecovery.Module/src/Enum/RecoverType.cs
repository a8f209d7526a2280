/*
 * Values run 0 to 3, with PC and Device placed before the Save members.
 */
namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 数据恢复类型：恢复至电脑，恢复至设备
    /// </summary>
    public enum RecoverType
    {
        PC,
        Device,
        SavePC,
        SaveDevice
    }
}
