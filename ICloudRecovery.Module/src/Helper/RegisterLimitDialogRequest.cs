/*
 * Groups the values passed to a dialog: a count, two source values, a recover flag, display text,
 * and window settings. These cover the owner, modality (true by default) and an optional startup
 * location.
 */
using ICloudRecovery.Module.Enum;

namespace ICloudRecovery.Module.Helper
{
    public sealed class RegisterLimitDialogRequest
    {
        public int DataCount { get; set; }
        public ShowUpgradeSource GetShowUpgradeSource { get; set; }
        public ShowUpgradePageSource GetShowPageSource { get; set; }
        public bool IsClickRecover { get; set; }  
        public string LimitValue { get; set; } = string.Empty;         // 传给弹窗用的文本

        public System.Windows.Window Owner { get; set; }               // 父窗口
        public bool IsModal { get; set; } = true;                      // 默认模态弹窗
        public System.Windows.WindowStartupLocation? StartupLocation { get; set; } // 可选
    }
}
