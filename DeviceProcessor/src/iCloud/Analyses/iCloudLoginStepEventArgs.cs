using System.Collections.Generic;
using DeviceProcessor.iCloud.Enums.Interlayers;

namespace DeviceProcessor.iCloud.Analyses
{
    /// <summary>
    /// A phone that can receive the verification code.
    /// </summary>
    public class PhoneNumberInfo
    {
        public int Id { get; set; }

        public string NumberWithDialCode { get; set; }
    }

    /// <summary>
    /// The sign-in moved to another step.
    /// </summary>
    public class iCloudLoginStepEventArgs : System.EventArgs
    {
        public iCloudLoginStepType InnerCurrentStep { get; set; }

        public iCloudLoginErrorType InnerError { get; set; }

        /// <summary>
        /// The phones the code can be sent to (with NeedVerificationCode).
        /// </summary>
        public List<PhoneNumberInfo> PhoneNumbers { get; set; } = new List<PhoneNumberInfo>();
    }
}
