using AppService.VVM;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
    /// <summary>
    /// 代表数据管理面板的视图模型。
    /// </summary>
    public partial class DataManageVM : ViewModelBase
    {
    }
}
