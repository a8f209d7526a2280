/*
 * Declares an internal class that holds no state and has only an empty constructor.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModel;

namespace ICloudRecovery.Module.Manager
{
    /// <summary>
    /// 功能分类管理
    /// </summary>
    class DataCategroyManager
    {
        public DataCategroyManager() { }
    }
}
