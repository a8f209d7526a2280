using System.Net.NetworkInformation;

namespace ICloudRecovery.Module.Helper
{
    public static class NetworkStatus
    {
        /// <summary>
        /// True when any network connection is up.
        /// </summary>
        public static bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();
    }
}
