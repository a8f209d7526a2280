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
        /// The iCloud handlers are in the DeviceProcessor.iCloud assembly; every other device
        /// type's handlers are looked up in this one.
        /// </summary>
        public static Assembly ToAssembly(DeviceType deviceType)
        {
            return deviceType == DeviceType.iCloud ? Assembly.Load("DeviceProcessor.iCloud") : typeof(AssemblyVariable).Assembly;
        }
    }
}
