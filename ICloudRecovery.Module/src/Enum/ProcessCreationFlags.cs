/*
 * Bit flags that are combined with OR to say how a process is created; the values follow the
 * Windows process creation flag constants. Because the enum has Flags, ToString lists each set
 * name, and None at 0 means no flag is set. For example, CREATE_SUSPENDED | CREATE_NO_WINDOW is 4
 * + 134217728 = 134217732. Windows takes one priority class per process, so the priority members
 * are alternatives rather than flags to combine.
 */
using System;

namespace ICloudRecovery.Module.Enum
{
    /// <summary>
    /// 进程创建方式
    /// </summary>
    [Flags]
    public enum ProcessCreationFlags
    {
        None = 0,
        DEBUG_PROCESS = 1,
        DEBUG_ONLY_THIS_PROCESS = 2,
        /// <summary>
        /// 创建挂起进程
        /// </summary>
        CREATE_SUSPENDED = 4,
        DETACHED_PROCESS = 8,
        CREATE_NEW_CONSOLE = 16,
        /// <summary>
        /// 进程类具有普通优先级，默认值
        /// </summary>
        NORMAL_PRIORITY_CLASS = 32,
        /// <summary>
        /// 进程类具有空闲优先级，当其线程处于活动状态时，该优先级类不会中断其他进程中的线程
        /// </summary>
        IDLE_PRIORITY_CLASS = 64,
        /// <summary>
        /// 进程类具有高优先级，当其线程处于活动状态时，该优先级类将中断其他优先级中的线程
        /// </summary>
        HIGH_PRIORITY_CLASS = 128,
        /// <summary>
        /// 进程类具有实时优先级，为最高优先级，当其线程处于活动状态时，即使在系统正在处理诸如磁盘高速缓存在内的关键操作，该优先级类也中断其他进程中的线程
        /// </summary>
        REALTIME_PRIORITY_CLASS = 256,
        CREATE_NEW_PROCESS_GROUP = 512,
        CREATE_UNICODE_ENVIRONMENT = 1024,
        CREATE_SEPARATE_WOW_VDM = 2048,
        CREATE_SHARED_WOW_VDM = 4096,
        CREATE_FORCEDOS = 8192,
        /// <summary>
        /// BELOW_NORMAL_PRIORITY_CLASS and ABOVE_NORMAL_PRIORITY_CLASS sit at 16384 and 32768,
        /// apart from the other priority classes at 32 to 256. A test for the priority class
        /// therefore has to check all six bits.
        /// </summary>
        BELOW_NORMAL_PRIORITY_CLASS = 16384,
        /// <summary>
        /// 进程类在普通类线程组和高线程组之间具有优先级
        /// </summary>
        ABOVE_NORMAL_PRIORITY_CLASS = 32768,
        /// <summary>
        /// 子进程从父代继承相关性
        /// </summary>
        INHERIT_PARENT_AFFINITY = 65536,

        INHERIT_CALLER_PRIORITY = 131072,
        CREATE_PROTECTED_PROCESS = 262144,
        EXTENDED_STARTUPINFO_PRESENT = 524288,
        PROCESS_MODE_BACKGROUND_BEGIN = 1048576,
        PROCESS_MODE_BACKGROUND_END = 2097152,
        CREATE_SECURE_PROCESS = 4194304,
        CREATE_BREAKAWAY_FROM_JOB = 16777216,
        CREATE_PRESERVE_CODE_AUTHZ_LEVEL = 33554432,
        CREATE_DEFAULT_ERROR_MODE = 67108864,
        CREATE_NO_WINDOW = 134217728,
        PROFILE_USER = 268435456,
        PROFILE_KERNEL = 536870912,
        PROFILE_SERVER = 1073741824,
    }
}
