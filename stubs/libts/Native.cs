// Stand-in for the native device engine libraries wrapped by the CYSAREX assembly (libts.client,
// libts.service.ios, libts.service.ios.framework, libts.service.itunes, libts.common, the std string
// vectors, iosslc string helpers and the iTunes environment checker TunesEnvFit). The engine is not
// rebuilt: its objects are opaque structs that are never created, so every wrapper sees "not loaded".
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace libts.client
{
    public struct TSSystemFactory { }
    public struct TSSystemContext { }
    public struct TSCrashCallback { }
}

namespace libts.service.ios
{
    public struct TSToolboxManager { }
    public struct TSServiceManager { }
    public struct TSProfileManager { }
    public struct TSProfileQueryCallback { }
    public struct TSPhotoManager { }
    public struct TSPhotoSyncCallback { }

    public enum GetDBType
    {
        Database,
        Thumbnail,
    }

    public static class Module1
    {
        /// <summary>Releases a native object allocated with Marshal.AllocHGlobal.</summary>
        public static unsafe void delete(void* pObject, ulong size)
        {
            if (pObject != null)
            {
                Marshal.FreeHGlobal((IntPtr)pObject);
            }
        }
    }
}

namespace libts.service.ios.framework
{
    public struct TSNoteManager { }
    public struct _ProfileInfo { }
}

namespace libts.service.itunes
{
    public struct TSLocalMediaManager { }
    public struct TSPackageManager { }
    public struct TSPackageDownloadCallback { }
    public struct TSPackageInstallCallback { }
    public struct TSPackageUninstallCallback { }
}

namespace libts.common
{
    /// <summary>The video converter engine. It is not part of this build: it does not load and converts nothing.</summary>
    public static class Module1
    {
        public static int initconver(string converterPath)
        {
            return -1;
        }

        public static int hevc2h264(string sourcePath, string targetPath, long duration)
        {
            return -1;
        }

        public static int stopconver()
        {
            return 0;
        }

        public static int getcurprocess()
        {
            return 0;
        }
    }
}

namespace std
{
    public struct StringVector { }
    public struct WStringVector { }
}

namespace iosslc.falcon.@interface
{
    public static class SystemCodePageInfo
    {
        public const uint CP_UTF8 = 65001;
    }

    public static class StringConverter
    {
        /// <summary>Copies a NUL-terminated native string in the given code page; null stays null.</summary>
        public static unsafe string ToCSharpString(sbyte* value, uint codePage)
        {
            if (value == null)
            {
                return null;
            }
            int length = 0;
            while (value[length] != 0)
            {
                length++;
            }
            return new string(value, 0, length, codePage == SystemCodePageInfo.CP_UTF8 ? Encoding.UTF8 : Encoding.Default);
        }
    }
}

namespace TunesEnvFit
{
    public struct IiTunesEnvFitManager { }
    public struct iTunesEnvFitCallbackImpl { }

    public delegate void iTunesEnvFitStartedDelegate();
    public delegate void iTunesEnvFitEndedDelegate([MarshalAs(UnmanagedType.U1)] bool result);
    public unsafe delegate void iTunesEnvFitProcessDelegate(int iProgress, int iTotal, sbyte* pMsg, bool* bStop);
    public unsafe delegate void iTunesEnvFitErrorDelegate(int iErrorCode, sbyte* pMsg);
}
