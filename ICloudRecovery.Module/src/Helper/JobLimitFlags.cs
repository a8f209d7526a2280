using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// A set of flags used with the JobObjectBasicLimitInformation information
    /// class that describe which portions of BasicLimitInformation are valid.
    /// </summary>
    [Flags]
    public enum JobLimitFlags : uint
    {
        /// <summary>
        /// Causes all processes associated with the job to use the same minimum
        /// and maximum working set sizes. The MinimumWorkingSetSize and 
        /// MaximumWorkingSetSize members contain additional information.
        /// </summary>
        JOB_OBJECT_LIMIT_WORKINGSET             = 0x00000001,

        /// <summary>
        /// Causes all processes associated with the job to use the same per-process
        /// user-mode execution time limit.
        /// </summary>
        JOB_OBJECT_LIMIT_PROCESS_TIME           = 0x00000002,

        /// <summary>
        /// Establishes a user-mode execution time limit for the job as a whole.
        /// </summary>
        JOB_OBJECT_LIMIT_JOB_TIME               = 0x00000004,

        /// <summary>
        /// Causes all processes associated with the job to limit their active
        /// process count as well as their total process count.
        /// </summary>
        JOB_OBJECT_LIMIT_ACTIVE_PROCESS         = 0x00000008,

        /// <summary>
        /// Causes all processes associated with the job to use the same processor 
        /// affinity. The Affinity member contains additional information.
        /// </summary>
        JOB_OBJECT_LIMIT_AFFINITY               = 0x00000010,

        /// <summary>
        /// Causes all processes associated with the job to use the same priority class.
        /// Use the NORMAL_PRIORITY_CLASS, IDLE_PRIORITY_CLASS, HIGH_PRIORITY_CLASS, 
        /// REALTIME_PRIORITY_CLASS and ABOVE_NORMAL_PRIORITY_CLASS constants to
        /// define the priority class.
        /// </summary>
        JOB_OBJECT_LIMIT_PRIORITY_CLASS         = 0x00000020,

        /// <summary>
        /// Preserves any job time limits you previously set. As long as you never 
        /// set a job time limit, you don't need to use this flag.
        /// </summary>
        JOB_OBJECT_LIMIT_PRESERVE_JOB_TIME      = 0x00000040,

        /// <summary>
        /// Causes all processes in the job to use the same scheduling class.
        /// </summary>
        JOB_OBJECT_LIMIT_SCHEDULING_CLASS       = 0x00000080,

        /// <summary>
        /// Causes all processes in the job to use the same memory limits. The 
        /// ProcessMemoryLimit member contains additional information.
        /// </summary>
        JOB_OBJECT_LIMIT_PROCESS_MEMORY         = 0x00000100,

        /// <summary>
        /// Causes all processes in the job to use the same memory limits. The 
        /// JobMemoryLimit member contains additional information.
        /// </summary>
        JOB_OBJECT_LIMIT_JOB_MEMORY             = 0x00000200,

        /// <summary>
        /// Suppresses the error dialog box for processes in the job that terminate
        /// due to an unhandled exception.
        /// </summary>
        JOB_OBJECT_LIMIT_DIE_ON_UNHANDLED_EXCEPTION = 0x00000400,

        /// <summary>
        /// Windows Vista and later: Allows any process associated with the job to
        /// create child processes that are not associated with the job.
        /// </summary>
        JOB_OBJECT_LIMIT_BREAKAWAY_OK           = 0x00000800,

        /// <summary>
        /// Allows any process associated with the job to create child processes
        /// that are not associated with the job, without having to request it
        /// with CREATE_BREAKAWAY_FROM_JOB.
        /// </summary>
        JOB_OBJECT_LIMIT_SILENT_BREAKAWAY_OK    = 0x00001000,

        /// <summary>
        /// Causes all processes associated with the job to terminate when the 
        /// last handle to the job is closed.
        /// </summary>
        JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE      = 0x00002000,

        /// <summary>
        /// Specifies that the affinity of all processes associated
        /// with the job is reduced to a subset of the affinity set by JOB_OBJECT_LIMIT_AFFINITY.
        /// </summary>
        JOB_OBJECT_LIMIT_SUBSET_AFFINITY        = 0x00004000,

        /// <summary>
        /// Causes all processes associated with the job to use a minimum
        /// memory limit for the job.
        /// </summary>
        JOB_OBJECT_LIMIT_JOB_MEMORY_LOW         = 0x00008000
    }
}
