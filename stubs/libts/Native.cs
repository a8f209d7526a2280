// Stand-in for the native device engine libraries wrapped by the CYSAREX assembly (libts.client,
// libts.service.ios, libts.service.ios.framework, libts.service.itunes with the iTunes backup
// decrypter, libts.common with the video and HEIC converters, the std string vectors, iosslc string
// helpers and the iTunes environment checker TunesEnvFit). The engine is not rebuilt: it behaves as an
// engine with no device and no libraries installed. Its objects are opaque structs that are never
// created, so the create calls return null handles and the work calls return error codes.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace libts.client
{
    public struct TSSystemFactory { }
    public struct TSSystemContext { }
    public struct TSCrashCallback { }

    public static class Module1
    {
        /// <summary>Creates the native system factory; null, the engine is not installed.</summary>
        public static unsafe TSSystemFactory* create_system_factory()
        {
            return null;
        }

        /// <summary>Creates the system context that posts engine messages through the dispatch callback.</summary>
        public static unsafe TSSystemContext* create_system_context(TSSystemFactory* pFactory, IntPtr pfnDispatchMessageCallback)
        {
            return null;
        }

        public static unsafe void release_system_context(TSSystemFactory* pFactory, TSSystemContext* pSystemContext)
        {
        }

        /// <summary>The photo manager of the system context; null while no device is connected.</summary>
        public static unsafe libts.service.ios.TSPhotoManager* get_photo_manager(TSSystemContext* pSystemContext)
        {
            return null;
        }
    }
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

        /// <summary>Copies device photos to local paths; 0 means success. No device is connected.</summary>
        public static unsafe int export_photos(TSPhotoManager* pManager, string deviceId, string[] localPaths, string[] devicePaths, int count)
        {
            return -1;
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

    /// <summary>The iTunes backup decryption library. It is not installed: it does not load.</summary>
    public static class Module1
    {
        public static unsafe void* load_decrypter()
        {
            return null;
        }

        /// <summary>Creates a decrypter that posts its messages through the dispatch callback.</summary>
        public static unsafe void* create_decrypter(void* hDll, IntPtr pfnDispatchMessageCallback)
        {
            return null;
        }

        /// <summary>Starts decrypting a backup; 0 means started.</summary>
        public static unsafe int start_decrypt(void* pHnd, string backupPath, string savePath, string password)
        {
            return -1;
        }

        public static unsafe void stop_decrypt(void* pHnd)
        {
        }

        public static unsafe void release_decrypter(void* hDll, void* pHnd)
        {
        }
    }
}

namespace libts.common
{
    /// <summary>The video and HEIC converter engine. It is not installed: it does not load and converts nothing.</summary>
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

        /// <summary>Converts a HEIC image to JPEG; 0 means success.</summary>
        public static int heic2jpg(string heicPath, string jpgPath, int quality)
        {
            return -1;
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
