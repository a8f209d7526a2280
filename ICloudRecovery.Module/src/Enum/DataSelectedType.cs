/*
 * Explicit values keep each selection state's number fixed whatever the member order.
 */
namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 选择数据样式枚举：部分勾选，全选，全不选
    /// </summary>
    public enum DataSelectedType
    {
        PartSelect = 0,
        AllSelect = 1,
        UnSelect = 2,
    }
}
