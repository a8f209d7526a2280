/*
 * Three dialog outcomes. True is 0, so a result that is never assigned reads as True.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 自定义弹窗返回值枚举【接取按钮：true,取消按钮：cancel,关闭弹窗按钮：false。】
    /// </summary>
    public enum WindowDialogResult
    {
        True,
        Cancel,
        False
    }
}
