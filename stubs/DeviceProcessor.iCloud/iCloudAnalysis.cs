// Stand-in for the iCloud analysis of the DeviceProcessor.iCloud assembly, which DeviceProcessor's factories load for DeviceType.iCloud,
// and for the iCloud sign-in and iCloud data engine it wraps (Apple sign-in,
// iCloud Drive/Photos/Contacts/Notes/Reminders/Calendars download). The engine and Apple's servers
// are not part of the project: sign-in is refused as "no network" and nothing is found, through the
// analysis's own events and result codes.
using System;
using System.Collections.Generic;
using DeviceProcessor.Bases;
using DeviceProcessor.Enums.Interlayers;
using DeviceProcessor.iCloud.Enums.Interlayers;

namespace DeviceProcessor.iCloud.Analyses
{
    /// <summary>
    /// Signs in to iCloud and reads the chosen iCloud data, reporting it through the analysis events.
    /// </summary>
    public class iCloudAnalysis : AnalysisBase
    {
        /// <summary>
        /// Result of a call the engine could not carry out.
        /// </summary>
        public const int NetworkErrorCode = -3;

        public override DeviceType DeviceType => DeviceType.iCloud;

        public event EventHandler<iCloudLoginStepEventArgs> LoginStepChanged;

        /// <summary>
        /// iCloud Drive files found by a scan.
        /// </summary>
        public event EventHandler<DeviceProcessor.EventArgs.iCloudDiskMediaEventArgs> DiskMediaEvent;

        /// <summary>
        /// Sign-in needs no folders; the scan gets its download folder through InitInfo.AnalysisPath.
        /// </summary>
        public override void Init()
        {
            StartTime = DateTime.Now;
        }

        public void Login(string account, string password)
        {
            LoginStepChanged?.Invoke(this, new iCloudLoginStepEventArgs
            {
                InnerCurrentStep = iCloudLoginStepType.Error,
                InnerError = iCloudLoginErrorType.NetworkError
            });
        }

        public int SendCodeMessage(int phoneId)
        {
            return NetworkErrorCode;
        }

        public int SendCodeDevice()
        {
            return NetworkErrorCode;
        }

        public int LoginVerify(string code, iCloudLoginCodeType codeType, int phoneId)
        {
            return NetworkErrorCode;
        }

        /// <summary>
        /// Download address of an iCloud Drive file, or null when there is none.
        /// </summary>
        public string DownloadDiskFile(string downloadId, string name)
        {
            return null;
        }

        /// <summary>
        /// Number of items of the type in the account, or -1 when it cannot be read.
        /// </summary>
        public int GetItemSize(iCloudDataType type)
        {
            return -1;
        }

        /// <summary>
        /// Reads the types into InitInfo.AnalysisPath; ends at once with the network error.
        /// </summary>
        public void Scan(List<iCloudDataType> types)
        {
            ResetAll();
            OnAnalysisError(new AnalysisFinishEventArgsBase { Code = NetworkErrorCode, Message = "iCloud is not reachable" });
        }

        /// <summary>
        /// Signs out; there is no session to end.
        /// </summary>
        public void LoginOut()
        {
        }

        public void ResetStopFlag()
        {
            IsStop = false;
        }
    }
}
