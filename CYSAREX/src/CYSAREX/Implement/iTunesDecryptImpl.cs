using System;
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data.Device;
using System.ComponentModel.Composition;
namespace CYSAREX.Implement
{
    [Export(typeof (iTunesBackupDecrypter))]
    public partial class iTunesDecryptImpl : iTunesBackupDecrypter,IDisposable
    {
        /// <summary>
        /// Handle of the native decryption library; a null value means nothing is loaded.
        /// </summary>
        private unsafe void* m_hDll;//iTunes解密版本库
        private unsafe void* m_pHnd;//iTunes解密对象指针
        /// <summary>
        /// Native callback object handed to the decryption library; it must live until the native
        /// side stops calling back.
        /// </summary>
        private unsafe iTunesDecryptCallbackImpl* m_pCallbackImpl;//解密dll库回调接口对象回调指针
        //回调解密事件委托
        private iTunesDecryptStartedDelegate m_OnStarted;
        private iTunesDecryptEndedDelegate m_OnEnded;
        private iTunesDecryptProcessDelegate m_OnProcess;
        private iTunesDecryptErrorDelegate m_OnError;
        /// <summary>
        /// Managed state is released only when called from Dispose(); a finalizer pass (false) does
        /// nothing here.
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
            // Dispose(true) already released the native objects, so finalization is suppressed.
            System.GC.SuppressFinalize(this);
        }
    }
}
