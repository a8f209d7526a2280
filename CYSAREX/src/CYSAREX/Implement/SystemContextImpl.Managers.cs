using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TS.Foundation;

namespace CYSAREX.Implement
{
    /// <summary>
    /// Hands every engine message to the event aggregator.
    /// </summary>
    public delegate void DispatchMessageDelegate(object message);

    public partial class SystemContextImpl
    {
        /// <summary>
        /// Native pointer of the dispatch delegate, handed to the native managers.
        /// </summary>
        private IntPtr m_pfnDispatchMessageCallback;

        /// <summary>
        /// Wires the message dispatch and starts the native system: the factory creates the system
        /// context, which posts its messages through the dispatch callback. Returns 0 when the native
        /// system runs, -1 otherwise.
        /// </summary>
        public virtual unsafe int SimplestToolInitializer()
        {
            if (m_pDispatchMessageDelegate == null)
            {
                m_pDispatchMessageDelegate = new DispatchMessageDelegate(DispatchMessage);
                m_hDispatchMessageDelegateHandle = GCHandle.Alloc(m_pDispatchMessageDelegate);
                m_pfnDispatchMessageCallback = Marshal.GetFunctionPointerForDelegate(m_pDispatchMessageDelegate);
            }
            if (m_pSystemContext == null)
            {
                if (m_pFactory == null)
                {
                    m_pFactory = libts.client.Module1.create_system_factory();
                }
                if (m_pFactory != null)
                {
                    m_pSystemContext = libts.client.Module1.create_system_context(m_pFactory, m_pfnDispatchMessageCallback);
                }
            }
            return m_pSystemContext == null ? -1 : 0;
        }

        public virtual void WriteLog(string message)
        {
            Trace.WriteLine(message);
        }

        // The managers below come from the native system context; without it they are null.
        public virtual IDeviceManager GetDeviceManager()
        {
            return m_pDeviceManager;
        }

        public virtual IFileManager GetFileManager()
        {
            return m_pFileManager;
        }

        public virtual IAppManager GetAppManager()
        {
            return m_pAppManager;
        }

        public virtual IBookmarkManager GetBookmarkManager()
        {
            return m_pBookmarkManager;
        }

        public virtual IContactManager GetContactManager()
        {
            return m_pContactManager;
        }

        public virtual IDeviceMediaManager GetDeviceMediaManager()
        {
            return m_pDeviceMediaManager;
        }

        /// <summary>
        /// The photo manager wraps the native one of the system context; before the native system
        /// runs it has none.
        /// </summary>
        public virtual unsafe IPhotoManager GetPhotoManager()
        {
            if (null == m_pPhotoManager)
            {
                m_pPhotoManagerLock.WaitOne();
                try
                {
                    if (null == m_pPhotoManager)
                    {
                        m_pPhotoManager = new PhotoManagerImpl(DispatchMessage, m_pSystemContext == null ? null : libts.client.Module1.get_photo_manager(m_pSystemContext));
                    }
                }
                finally
                {
                    m_pPhotoManagerLock.ReleaseMutex();
                }
            }
            return m_pPhotoManager;
        }

        public virtual ILocalMediaManager GetLocalMediaManager()
        {
            if (null == m_pLocalMediaManager)
            {
                m_pLocalMediaManagerLock.WaitOne();
                try
                {
                    if (null == m_pLocalMediaManager)
                    {
                        m_pLocalMediaManager = new LocalMediaManagerImpl();
                    }
                }
                finally
                {
                    m_pLocalMediaManagerLock.ReleaseMutex();
                }
            }
            return m_pLocalMediaManager;
        }

        public virtual IPackageManager GetPackageManager()
        {
            if (null == m_pPackageManager)
            {
                m_pPackageManagerLock.WaitOne();
                try
                {
                    if (null == m_pPackageManager)
                    {
                        m_pPackageManager = new PackageManagerImpl();
                    }
                }
                finally
                {
                    m_pPackageManagerLock.ReleaseMutex();
                }
            }
            return m_pPackageManager;
        }

        /// <summary>
        /// Stops the message dispatch and releases the pinned dispatch delegate.
        /// </summary>
        private unsafe void Free()
        {
            m_pDisposeLock.WaitOne();
            try
            {
                m_bDisposed = 1;
            }
            finally
            {
                m_pDisposeLock.ReleaseMutex();
            }
            if (m_hDispatchMessageDelegateHandle.IsAllocated)
            {
                m_hDispatchMessageDelegateHandle.Free();
            }
            if (m_pSystemContext != null)
            {
                libts.client.Module1.release_system_context(m_pFactory, m_pSystemContext);
                m_pSystemContext = null;
            }
            m_pfnDispatchMessageCallback = IntPtr.Zero;
        }
    }
}
