namespace TSFoundationWrapper
{
    // Native callback objects the engine calls back through; their layout belongs to the native engine.
    internal struct CAppInstallCallbackImpl { }
    internal struct CBookmarkCallbackImpl { }
    internal struct CBookmarkImportCallbackImpl { }
    internal struct CBookmarkDeleteCallbackImpl { }
    internal struct CContactCallbackImpl { }
    internal struct DeviceBackupCallback { }
    internal struct PhotoManagerCallback { }
    internal struct ProfileQueryCallback { }

    internal partial class Module1
    {
        /// <summary>
        /// A device file is kept when the engine names it.
        /// </summary>
        private static unsafe bool MatchesDeviceFile(DeviceBackupCallback* callback, sbyte* deviceFileName)
        {
            return deviceFileName != null && *deviceFileName != 0;
        }

        private static unsafe bool MatchesLocalFile(DeviceBackupCallback* callback, sbyte* localFileName)
        {
            return localFileName != null && *localFileName != 0;
        }

        private static unsafe void DestroyStringVector(std.StringVector* vector)
        {
            libts.service.ios.Module1.delete(vector, (ulong)sizeof(std.StringVector));
        }
    }
}

namespace CYSAREX.Implement
{
    internal struct AppInstallCallback { }
    internal struct AppUninstallCallback { }
    internal struct CContactDeleteCallbackImpl { }
}
