using System;
using TS.Foundation;
using System.Runtime.InteropServices;
using TunesEnvFit;
using TS.Foundation.UtilityClasses;
using System.ComponentModel.Composition;
using iosslc.falcon.@interface;
using TS.Foundation.Data.BatteryLife;
namespace CYSAREX.Implement
{
    [Export(typeof (iTunesEnvManager))]
    public partial class iTunesEnvManagerImpl : iTunesEnvManager, IDisposable
    {
        /// <summary>
        /// Handle of the environment-check library; the constructor sets it to null until loading
        /// succeeds.
        /// </summary>
        private unsafe void* m_hDll;//环境检查库句柄
        private unsafe IiTunesEnvFitManager* m_pManager;//环境检查管理对象指针
        private unsafe iTunesEnvFitCallbackImpl* m_pCallbackImpl;//回调对象指针
        //回调事件委托
        private iTunesEnvFitStartedDelegate m_OnStarted;
        private iTunesEnvFitEndedDelegate m_OnEnded;
        private iTunesEnvFitProcessDelegate m_OnProcess;
        private iTunesEnvFitErrorDelegate m_OnError;
        /// <summary>
        /// 开始回调函数
        /// </summary>
        public virtual event iTunesEnvManagerStartedEventHandler OnStartedEvent;
        /// <summary>
        /// The handler is copied to a local first so that a subscriber removed on another thread
        /// between the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void raise_OnStartedEvent()
        {
            iTunesEnvManagerStartedEventHandler handler = null;
            handler = OnStartedEvent;
            if(handler != null)
            {
                handler();
            }
        }
        /// <summary>
        /// 结束回调函数
        /// </summary>
        public virtual event iTunesEnvManagerEndedEventHandler OnEndedEvent;
        /// <summary>
        /// The bool is marshalled as a single byte to match the native one-byte bool.
        /// </summary>
        protected virtual void raise_OnEndedEvent([MarshalAs(UnmanagedType.U1)] bool result)
        {
            iTunesEnvManagerEndedEventHandler handler = null;
            handler = OnEndedEvent;
            if(handler != null)
            {
                handler(result);
            }
        }
        /// <summary>
        /// 进度回调函数
        /// </summary>
        public virtual event iTunesEnvManagerProcessEventHandler OnProcessEvent;
        /// <summary>
        /// progress is the current step, total the number of steps and message the text; for
        /// example 3, 10 and text means step 3 of 10.
        /// </summary>
        protected virtual void raise_OnProcessEvent(int progress, int total, string message)
        {
            iTunesEnvManagerProcessEventHandler handler = null;
            handler = OnProcessEvent;
            if(handler != null)
            {
                handler(progress, total, message );
            }
        }
        /// <summary>
        /// 失败回调函数
        /// </summary>
        public virtual event iTunesEnvManagerErrorEventHandler OnErrorEvent;
        protected virtual void raise_OnErrorEvent(int errorCode, string message)
        {
            iTunesEnvManagerErrorEventHandler handler = null;
            handler = OnErrorEvent;
            if(handler != null)
            {
                handler(errorCode, message );
            }
        }
        
        /// <summary>
        /// Called from the native callback object; it forwards to subscribers on the thread the
        /// native side uses.
        /// </summary>
        public void OnStarted()
        {
            raise_OnStartedEvent();
        }
        /// <summary>
        /// pMsg is a UTF-8 C string owned by the caller; it is copied into a managed string before
        /// the event is raised. bStop is not written here, so subscribers cannot cancel through
        /// this path.
        /// </summary>
        public unsafe void OnProcess(int iProgress,int iTotal,sbyte* pMsg,bool* bStop)
        {
            //传递到客户端UI
            var message = StringConverter.ToCSharpString(pMsg,SystemCodePageInfo.CP_UTF8);
            raise_OnProcessEvent(iProgress,iTotal,message);
        }
        /// <summary>
        /// The error text is copied out as UTF-8 before raising, since the native buffer may not
        /// outlive the call.
        /// </summary>
        public unsafe void OnError(int iErrorCode,sbyte* pMsg)
        {
            //传递到客户端UI
            var message = StringConverter.ToCSharpString(pMsg,SystemCodePageInfo.CP_UTF8);
            raise_OnErrorEvent(iErrorCode,message);
        }
        /// <summary>
        /// Every pointer starts at null so that Free can tell which native objects were actually
        /// created.
        /// </summary>
        public unsafe iTunesEnvManagerImpl()
        {
            m_hDll = (byte*)0;
            m_lpfnConstructor = (byte*)0;
            m_lpfnDestructor = (byte*)0;//定义库中实现的回调类的析构函数指针
            m_pManager = (IiTunesEnvFitManager*)0;
            m_pCallbackImpl = (iTunesEnvFitCallbackImpl*)0;//定义库中实现的回调类对象
            //回调事件委托
            m_OnStarted = null;
            m_OnEnded = null;
            m_OnProcess = null;
            m_OnError = null;
        }
        /// <summary>
        /// Only the explicit Dispose path releases native resources.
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
