using System;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// Indicates the type of jobs information to retrieve using QueryInformationJobObject.
    /// </summary>
    [Flags]
    public enum JobObjectInfoClass : uint
    {
        /// <summary>
        /// Retrieves limit and accounting information. Use the JOBOBJECT_BASIC_ACCOUNTING_INFORMATION
        /// structure to retrieve the data you want.
        /// </summary>
        JobObjectBasicAccountingInformation         = 1,
        
        /// <summary>
        /// Retrieves limit information. Use the JOBOBJECT_BASIC_LIMIT_INFORMATION structor
        /// to retrieve the data you want.
        /// </summary>
        JobObjectBasicLimitInformation              = 2,

        /// <summary>
        /// These match Windows job object information class numbers and are passed unchanged.
        /// </summary>
        JobObjectBasicProcessIdList                 = 3,
        JobObjectBasicUIRestrictions                = 4,
        JobObjectSecurityLimitInformation           = 5,
        JobObjectEndOfJobTimeInformation            = 6,
        JobObjectAssociateCompletionPortInformation = 7,

        /// <summary>
        /// Retrieves accounting information for this job plus account information
        /// for all the processes that ever belonged to this job. Use the 
        /// JOBOBJECT_BASIC_AND_IO_ACCOUNTING_INFORMATION structure to retrieve the
        /// required data.
        /// </summary>
        JobObjectBasicAndIoAccountingInformation    = 8,

        /// <summary>
        /// Retreives limit information along with the relevant working set settings of
        /// each process associated with the job. Use the JOBOBJECT_EXTENDED_LIMIT_INFORMATION
        /// structure to retrieve the required data. This structure also contains values set
        /// or retrieved by the JobObjectBasicLimitInformation value.
        /// </summary>
        JobObjectExtendedLimitInformation           = 9,

        JobObjectJobSetInformation                  = 10,
        JobObjectGroupInformation                   = 11,
        JobObjectNotificationLimitInformation       = 12,
        JobObjectLimitViolationInformation          = 13,
        JobObjectGroupInformationEx                 = 14,

        /// <summary>
        /// Retrieves the rates with which the scheduler will assign CPU cycles
        /// to processes in the job. Use the JOBOBJECT_CPU_RATE_CONTROL_INFORMATION structure
        /// to get the data you want.
        /// </summary>
        JobObjectCpuRateControlInformation          = 15,

        JobObjectCompletionFilter                   = 16,
        JobObjectCompletionCounter                  = 17,
        /// <summary>
        /// Reserved slots keep the later class numbers in place. Removing any of them shifts every
        /// number after it.
        /// </summary>
        JobObjectReserved1Information               = 18,
        JobObjectReserved2Information               = 19,
        JobObjectReserved3Information               = 20,
        JobObjectReserved4Information               = 21,
        JobObjectReserved5Information               = 22,
        JobObjectReserved6Information               = 23,
        JobObjectReserved7Information               = 24,
        JobObjectReserved8Information               = 25,
        JobObjectReserved9Information               = 26,
        JobObjectReserved10Information              = 27,
        JobObjectReserved11Information              = 28,
        JobObjectReserved12Information              = 29,
        JobObjectReserved13Information              = 30,
        JobObjectReserved14Information              = 31,
        JobObjectNetRateControlInformation          = 32,
        JobObjectNotificationLimitInformation2      = 33,
        JobObjectLimitViolationInformation2         = 34,
        JobObjectCreateSilo                         = 35,
        JobObjectSiloBasicInformation               = 36,
        JobObjectReserved15Information              = 37,
        JobObjectReserved16Information              = 38,
        JobObjectReserved17Information              = 39,
        JobObjectReserved18Information              = 40,
        JobObjectReserved19Information              = 41,
        JobObjectReserved20Information              = 42,
        JobObjectReserved21Information              = 43,
        JobObjectReserved22Information              = 44,
        JobObjectReserved23Information              = 45,
        JobObjectReserved24Information              = 46,
        JobObjectReserved25Information              = 47,
        
        /// <summary>
        /// MaxJobObjectInfoClass is 48, one past the last class (47).
        /// </summary>
        MaxJobObjectInfoClass                       = 48,
    }
}
