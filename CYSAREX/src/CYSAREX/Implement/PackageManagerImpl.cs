/*
 * Holds native pointers for a package manager, a download handle and three callback objects, and
 * deletes the callbacks on disposal. Dispose() calls Dispose(true), which calls Free; Free deletes
 * each non-null callback in the order uninstall, install, download, and sets each pointer to null.
 */
using System;
using TS.Foundation;
using System.Runtime.InteropServices;
using TS.Foundation.UtilityClasses;
using libts.common;
using System.ComponentModel.Composition;
using libts.service.itunes;
using TS.Framework.Patterns.Events;
namespace CYSAREX.Implement
{
    public class PackageManagerImpl : IPackageManager,IDisposable
    {
        /// <summary>
        /// Native download handle; Free does not release it.
        /// </summary>
        private unsafe void* m_pDownloadHandle;//下载接口对象
        /// <summary>
        /// Free neither deletes nor clears this pointer.
        /// </summary>
        private unsafe TSPackageManager* m_pPackageManager;//应用程序管理对象
        //设备接口类对象、下载、安装和卸载回调类对象
        private unsafe TSPackageDownloadCallback* m_pDownloadCallback;
        private unsafe TSPackageInstallCallback* m_pInstallCallback;
        private unsafe TSPackageUninstallCallback* m_pUninstallCallback;
        /// <summary>
        /// 销毁回调对象。
        /// </summary>
        private unsafe void Free()
        {
            // Each callback is checked on its own, so any mix of created and never-created
            // callbacks can be freed.
            if (m_pUninstallCallback != null)
            {
                libts.service.ios.Module1.delete(m_pUninstallCallback, 8);
                // Clearing the pointer after delete means a second Dispose skips this callback
                // instead of deleting it twice.
                m_pUninstallCallback = (TSPackageUninstallCallback*)(IntPtr)0;
            }
            if(m_pInstallCallback != null)
            {
                libts.service.ios.Module1.delete(m_pInstallCallback, 8);
                m_pInstallCallback = (TSPackageInstallCallback*)(IntPtr)0;
            }
            if(m_pDownloadCallback != null)
            {
                libts.service.ios.Module1.delete(m_pDownloadCallback, 8);
                m_pDownloadCallback = (TSPackageDownloadCallback*)(IntPtr)0;
            }
        }
        /// <summary>
        /// Free runs only when disposing explicitly, never from a finalizer.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Free();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
