/*
 * Acts as the process-wide entry point that hands out lazily created manager and converter
 * objects. GetInstance builds the single SystemContextImpl under a static Mutex. Each Get method
 * then creates its object on the first call, using double-checked locking with its own Mutex, and
 * returns the cached object afterwards. The constructor sets the native factory, context and
 * crash-callback pointers to zero. DispatchMessage forwards messages to the injected
 * IEventAggregator under the dispose lock, and only while m_bDisposed is 0; Dispose(true) calls
 * Free.
 */
using System;
using System.Runtime.InteropServices;
using libts.client;
using libts.service.ios;
using System.Threading;
using System.ComponentModel.Composition;
using TS.Foundation;
using System.IO;
using TS.Foundation.UtilityClasses;
using TS.Framework.Patterns.Events;

namespace CYSAREX.Implement
{
    [Export(typeof (ISystemContext))]
    public partial class SystemContextImpl : ISystemContext
    {
        private unsafe TSSystemFactory* m_pFactory;
        private unsafe TSSystemContext* m_pSystemContext;//系统对象
        private unsafe TSCrashCallback* m_pCrashCallback;//崩溃回调

        /// <summary>
        /// The constructor leaves this at its default value, for which IsAllocated is false.
        /// </summary>
        private GCHandle m_hDispatchMessageDelegateHandle;
        /// <summary>
        /// Holds the aggregator passed to GetInstance on first creation, and DispatchMessage
        /// publishes every accepted message to it.
        /// </summary>
        private IEventAggregator m_EventAggregator;
        private DispatchMessageDelegate m_pDispatchMessageDelegate;//消息分发代理

        /// <summary>
        /// Each manager field below is paired with its own Mutex. The getters here use that Mutex
        /// only to serialize first-time creation of their own field, so building one object never
        /// waits on another object's lock.
        /// </summary>
        private IDeviceManager m_pDeviceManager;//设备管理器接口指针
        private Mutex m_pDeviceManagerLock;//设备管理器锁
        private IPackageManager m_pPackageManager;//应用管理器接口指针
        private Mutex m_pPackageManagerLock;//应用管理器锁
        private IServiceManager m_pServiceManager;//服务管理器接口指针
        private Mutex m_pServiceManagerLock;//服务管理器锁
        private IDesktopManager m_pDesktopManager;//桌面管理器接口指针
        private Mutex m_pDesktopManagerLock;//桌面管理器锁
        private IToolBoxManager m_pToolBoxManager;//工具箱管理器接口指针
        private Mutex m_pToolBoxManagerLock;//工具箱管理器锁
        private IATHManager m_pATHManager;//AH服务管理器接口指针
        private Mutex m_pATHManagerLock;//AH服务管理器锁
        private IInfoManager m_pInfoManager;//信息管理器接口指针
        private Mutex m_pInfoManagerLock;//信息管理器锁
        private IFileManager m_pFileManager;//文件系统管理器接口指针
        private Mutex m_pFileManagerLock;//文件系统管理器锁
        private IAppManager m_pAppManager;//应用程序管理器接口指针
        private Mutex m_pAppManagerLock;//应用程序管理器锁
        private IBookManager m_pBookManager;//图书管理器接口指针
        private Mutex m_pBookManagerLock;//图书管理器锁
        private IBookmarkManager m_pBookmarkManager;//书签管理器接口指针
        private Mutex m_pBookmarkManagerLock;//书签管理器锁
        private ICalendarManager m_pCalendarManager;//日历管理器接口指针
        private Mutex m_pCalendarManagerLock;//日历管理器锁
        private IContactManager m_pContactManager;//联系人管理器接口指针
        private Mutex m_pContactManagerLock;//联系人管理器锁
        private IPhotoManager m_pPhotoManager;//照片管理器接口指针
        private Mutex m_pPhotoManagerLock;//照片管理器锁
        private IDeviceMediaManager m_pDeviceMediaManager;//设备媒体库管理器接口指针
        private Mutex m_pDeviceMediaManagerLock;//设备媒体库管理器锁
        private ILocalMediaManager m_pLocalMediaManager;//本地媒体库管理器接口指针
        private Mutex m_pLocalMediaManagerLock;//本地媒体库管理器锁
        private INoteManager m_pNoteManager;//备忘录管理器接口指针
        private Mutex m_pNoteManagerLock;//备忘录管理器锁
        private IMediaAnalysizer m_pMediaAnalysizer;//媒体文件分析器接口指针
        private Mutex m_pMediaAnalysizerLock;//媒体文件分析器锁
        private IMediaConverter m_pMediaConverter;//媒体文件格式转换器接口指针
        private Mutex m_pMediaConverterLock;//媒体文件格式转换器锁
        private IHeicConverter m_pHeicConverter;//Heic媒体文件格式转换器接口指针
        private Mutex m_pHeicConverterLock;//Heic媒体文件格式转换器锁
        private IBackupEditor m_pBackupEditorManager;//备份管理器接口指针
        private Mutex m_pBackupEditorManagerLock;//备份管理器锁
        /// <summary>
        /// This field and m_pAppdataBackupEditorExManager share the IBackupEditorEx type but are
        /// filled by different implementations under separate locks, so their getters return
        /// distinct instances.
        /// </summary>
        private IBackupEditorEx m_pBackupEditorExManager;//备份管理器接口指针
        private Mutex m_pBackupEditorExManagerLock;//备份管理器锁
        private IBackupEditorEx m_pAppdataBackupEditorExManager;//备份管理器接口指针
        private Mutex m_pAppdataBackupEditorExManagerLock;//备份管理器锁
        private iTunesBackupDecrypter m_iTunesBackupDecrypter;//本地备份解密管理器接口指针
        private Mutex m_iTunesDecrypterLock;//本地备份解密管理器锁
        private iTunesEnvManager m_iTunesEnvFitManager;//iTunes环境检查管理器接口指针
        private Mutex m_iTunesEnvFitManagerLock;//iTunes环境检查管理器锁
        /// <summary>
        /// Zero means not disposed. DispatchMessage reads it under m_pDisposeLock and publishes
        /// only while it is 0.
        /// </summary>
        private int m_bDisposed;//是否已经销毁
        private Mutex m_pDisposeLock;//销毁锁
        private IProfileManager m_pProfileManager;//苹果证书管理器接口指针
        private Mutex m_pProfileManagerLock;//苹果证书管理器锁
        
        /// <summary>
        /// Holds the single shared instance, which GetInstance writes while m_cInstanceLock is
        /// held.
        /// </summary>
        private static SystemContextImpl m_pInstance = null;
        /// <summary>
        /// Created when the type is initialized, before any GetInstance call can use it.
        /// </summary>
        private static Mutex m_cInstanceLock = new Mutex();
        /// <summary>
        /// Uses double-checked locking: the outer null test skips the Mutex once the instance
        /// exists, and the inner test stops two threads that both saw null from constructing two
        /// contexts. Only the call that constructs the context uses eventAggregator; later calls
        /// ignore their argument and return the existing instance.
        /// </summary>
        public static SystemContextImpl GetInstance(IEventAggregator eventAggregator)
        {
            if(null == m_pInstance)
            {
                // Mutex has thread affinity, so WaitOne and the ReleaseMutex in finally must run
                // on the same thread. The finally block also frees the lock if the constructor
                // throws, which leaves m_pInstance null so that a later call can retry.
                m_cInstanceLock.WaitOne();
                try
                {
                    if(null == m_pInstance)
                    {
                        m_pInstance = new SystemContextImpl(eventAggregator);
                    }
                }
                finally
                {
                    m_cInstanceLock.ReleaseMutex();
                }
            }
            return m_pInstance;
        }
        /// <summary>
        /// Creates the analyzer at most once under m_pMediaAnalysizerLock, and later calls return
        /// the same object without taking the lock.
        /// </summary>
        public virtual IMediaAnalysizer GetMediaAnalysizer()
        {
            if(null == m_pMediaAnalysizer)
            {
                m_pMediaAnalysizerLock.WaitOne();
                try
                {
                    if(null == m_pMediaAnalysizer)
                    {
                        m_pMediaAnalysizer = new MediaAnalysizerImpl();
                    }
                }
                finally
                {
                    m_pMediaAnalysizerLock.ReleaseMutex();
                }
            }
            return m_pMediaAnalysizer;
        }
        /// <summary>
        /// Unlike the other getters, caching here depends on Init: the converter is stored only
        /// when Init returns 0. On any other result the new object is dropped, null is returned and
        /// the next call tries again. For example, if Init returns -1, m_pMediaConverter stays null
        /// and the caller receives null.
        /// </summary>
        public virtual IMediaConverter GetMediaConverter()
        {
            MediaConverterImpl converter = null;
            if(null == m_pMediaConverter)
            {
                m_pMediaConverterLock.WaitOne();
                try
                {
                    if(null == m_pMediaConverter)
                    {
                        converter = new MediaConverterImpl();
                        // The path is built from AppDomain.CurrentDomain.BaseDirectory, so it
                        // resolves against the application's base folder rather than the current
                        // working directory.
                        var ffconverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffconver.exe");
                        if (0 == converter.Init(ffconverPath))
                        {
                            m_pMediaConverter = converter;
                        }
                    }
                }
                finally
                {
                    m_pMediaConverterLock.ReleaseMutex();
                }
            }
            return m_pMediaConverter;
        }
        /// <summary>
        /// Unlike GetMediaConverter, this getter caches the new HeicConverterImpl without any Init
        /// check.
        /// </summary>
        public virtual IHeicConverter GetHeicConverter()
        {
            if(null == m_pHeicConverter)
            {
                m_pHeicConverterLock.WaitOne();
                try
                {
                    if(null == m_pHeicConverter)
                    {
                        m_pHeicConverter = new HeicConverterImpl();
                    }
                }
                finally
                {
                    m_pHeicConverterLock.ReleaseMutex();
                }
            }
            return m_pHeicConverter;
        }
        /// <summary>
        /// The BackupEditorManagerImpl is created on the first call and then shared by every later
        /// caller, so all callers see the same object's state.
        /// </summary>
        public virtual IBackupEditor GetBackupEditor()
        {
            if(null == m_pBackupEditorManager)
            {
                m_pBackupEditorManagerLock.WaitOne();
                try
                {
                    if(null == m_pBackupEditorManager)
                    {
                        m_pBackupEditorManager = new BackupEditorManagerImpl();
                    }
                }
                finally
                {
                    m_pBackupEditorManagerLock.ReleaseMutex();
                }
            }
            return m_pBackupEditorManager;
        }
        public virtual IBackupEditorEx GetBackupEditorEx()
        {
            if(null == m_pBackupEditorExManager)
            {
                m_pBackupEditorExManagerLock.WaitOne();
                try
                {
                    if(null == m_pBackupEditorExManager)
                    {
                        m_pBackupEditorExManager = new BackupEditorExManagerImpl();
                    }
                }
                finally
                {
                    m_pBackupEditorExManagerLock.ReleaseMutex();
                }
            }
            return m_pBackupEditorExManager;
        }
        public virtual IBackupEditorEx GetAppdataBackupEditorEx()
        {
            if(null == m_pAppdataBackupEditorExManager)
            {
                m_pAppdataBackupEditorExManagerLock.WaitOne();
                try
                {
                    if(null == m_pAppdataBackupEditorExManager)
                    {
                        m_pAppdataBackupEditorExManager = new AppdataBackupEditorExManagerImpl();
                    }
                }
                finally
                {
                    m_pAppdataBackupEditorExManagerLock.ReleaseMutex();
                }
            }
            return m_pAppdataBackupEditorExManager;
        }
        /// <summary>
        /// Passes m_pfnDispatchMessageCallback, which the constructor sets to zero, into the
        /// decrypter. The value the field holds at the first successful call is the value the
        /// decrypter receives.
        /// </summary>
        public virtual unsafe iTunesBackupDecrypter GetBackupDecrypter()
        {
            if(null == m_iTunesBackupDecrypter)
            {
                m_iTunesDecrypterLock.WaitOne();
                try
                {
                    if(null == m_iTunesBackupDecrypter)
                    {
                        m_iTunesBackupDecrypter = new iTunesDecryptImpl(m_pfnDispatchMessageCallback);
                    }
                }
                finally
                {
                    m_iTunesDecrypterLock.ReleaseMutex();
                }
            }
            return m_iTunesBackupDecrypter;
        }
        /// <summary>
        /// Returns the one cached iTunesEnvManagerImpl. The finally block releases the lock even
        /// when construction throws, which leaves the field null so a later call can retry.
        /// </summary>
        public virtual iTunesEnvManager GetEnvFitManager()
        {
            if(null == m_iTunesEnvFitManager)
            {
                m_iTunesEnvFitManagerLock.WaitOne();
                try
                {
                    if(null == m_iTunesEnvFitManager)
                    {
                        m_iTunesEnvFitManager = new iTunesEnvManagerImpl();
                    }
                }
                finally
                {
                    m_iTunesEnvFitManagerLock.ReleaseMutex();
                }
            }
            return m_iTunesEnvFitManager;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="eventAggregator">事件聚合管理器。</param>
        private unsafe SystemContextImpl(IEventAggregator eventAggregator)
        {
            // The constructor is private, so outside code obtains the context through GetInstance.
            // Every native pointer starts at zero and every manager reference at null, each with a
            // new Mutex that no thread owns. eventAggregator is stored as given, so it must be
            // non-null for DispatchMessage to publish.
            m_pFactory = (TSSystemFactory*)(IntPtr)0;
            m_pSystemContext = (TSSystemContext*)(IntPtr)0;//系统对象
            m_pCrashCallback = (TSCrashCallback*)(IntPtr)0;//崩溃回调
            m_pfnDispatchMessageCallback = (IntPtr)0;
            m_EventAggregator = eventAggregator;
            m_pDispatchMessageDelegate = null;

            m_pDeviceManager = null;//设备管理器接口指针
            m_pDeviceManagerLock = new Mutex();//设备管理器锁
            m_pPackageManager = null;//应用管理器接口指针
            m_pPackageManagerLock = new Mutex();//应用管理器锁
            m_pServiceManager = null;//服务管理器接口指针
            m_pServiceManagerLock = new Mutex();//服务管理器锁
            m_pDesktopManager = null;//桌面管理器接口指针
            m_pDesktopManagerLock = new Mutex();//桌面管理器锁
            m_pToolBoxManager = null;//工具箱管理器接口指针
            m_pToolBoxManagerLock = new Mutex();//工具箱管理器锁
            m_pATHManager = null;//AH服务管理器接口指针
            m_pATHManagerLock = new Mutex();//AH服务管理器锁
            m_pInfoManager = null;//信息管理器接口指针
            m_pInfoManagerLock = new Mutex();//信息管理器锁
            m_pFileManager = null;//文件系统管理器接口指针
            m_pFileManagerLock = new Mutex();//文件系统管理器锁
            m_pAppManager = null;//应用程序管理器接口指针
            m_pAppManagerLock = new Mutex();//应用程序管理器锁
            m_pBookManager = null;//图书管理器接口指针
            m_pBookManagerLock = new Mutex();//图书管理器锁
            m_pBookmarkManager = null;//书签管理器接口指针
            m_pBookmarkManagerLock = new Mutex();//书签管理器锁
            m_pCalendarManager = null;//日历管理器接口指针
            m_pCalendarManagerLock = new Mutex();//日历管理器锁
            m_pContactManager = null;//联系人管理器接口指针
            m_pContactManagerLock = new Mutex();//联系人管理器锁
            m_pPhotoManager = null;//照片管理器接口指针
            m_pPhotoManagerLock = new Mutex();//照片管理器锁
            m_pDeviceMediaManager = null;//设备媒体库管理器接口指针
            m_pDeviceMediaManagerLock = new Mutex();//设备媒体库管理器锁
            m_pLocalMediaManager = null;//本地媒体库管理器接口指针
            m_pLocalMediaManagerLock = new Mutex();//本地媒体库管理器锁
            m_pNoteManager = null;//备忘录管理器接口指针
            m_pNoteManagerLock = new Mutex();//备忘录管理器锁
            m_pMediaAnalysizer = null;//媒体文件分析器接口指针
            m_pMediaAnalysizerLock = new Mutex();//媒体文件分析器锁
            m_pMediaConverter = null;//媒体文件格式转换器接口指针
            m_pMediaConverterLock = new Mutex();//媒体文件格式转换器锁
            m_pHeicConverter = null;//Heic媒体文件格式转换器接口指针
            m_pHeicConverterLock = new Mutex();//Heic媒体文件格式转换器锁
            m_pBackupEditorManager = null;//备份管理器接口指针
            m_pBackupEditorManagerLock = new Mutex();//备份管理器锁
            m_pBackupEditorExManager = null;//备份管理器接口指针
            m_pBackupEditorExManagerLock = new Mutex();//备份管理器锁
            m_pAppdataBackupEditorExManager = null;//备份管理器接口指针
            m_pAppdataBackupEditorExManagerLock = new Mutex();//备份管理器锁
            m_iTunesBackupDecrypter = null;//本地备份解密管理器接口指针
            m_iTunesDecrypterLock = new Mutex();//本地备份解密管理器锁
            m_iTunesEnvFitManager = null;//iTunes环境检查管理器接口指针
            m_iTunesEnvFitManagerLock = new Mutex();//iTunes环境检查管理器锁
            // Starting at 0 lets DispatchMessage publish until something marks the context
            // disposed.
            m_bDisposed = 0;//是否已经销毁
            m_pDisposeLock = new Mutex();//销毁锁
            m_pProfileManager = null;//苹果证书管理器接口指针
            m_pProfileManagerLock = new Mutex();
        }
        /// <summary>
        /// 消息分发。
        /// </summary>
        /// <param name="message">消息对象。</param>
        private void DispatchMessage(object message)
        {
            // A message that arrives while m_pDisposeLock is null is dropped without being
            // published.
            if(m_pDisposeLock == null)
            {
                return;
            }
            // Publish runs while the dispose lock is held, so any code that takes the same lock
            // waits for an in-flight publish to finish. A message checked after m_bDisposed
            // becomes nonzero is discarded.
            m_pDisposeLock.WaitOne();
            try
            {
                if(m_bDisposed == 0)
                {
                    m_EventAggregator.Publish(message);
                }
            }
            finally
            {
                m_pDisposeLock.ReleaseMutex();
            }
        }
        /// <summary>
        /// Only the disposing path calls Free, and with false nothing here is released.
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
            // SuppressFinalize stops the runtime from running a finalizer for this object after
            // cleanup has already run.
            System.GC.SuppressFinalize(this);
        }
    }
}
