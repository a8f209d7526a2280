using System.Reflection;
using DeviceProcessor.Enums.Interlayers;

namespace DeviceProcessor.Models.Variables
{
    /// <summary>
    /// 各设备类型的实现所在的程序集
    /// </summary>
    public static class AssemblyVariable
    {
        /// <summary>
        /// Every DeviceProcessor.* type is built into this one assembly, so each device type's
        /// handlers are looked up here.
        /// </summary>
        public static Assembly ToAssembly(DeviceType deviceType)
        {
            return typeof(AssemblyVariable).Assembly;
        }
    }
}
