using System;

namespace CYSAREX.Implement
{
    public partial class iTunesDecryptImpl
    {
        /// <summary>
        /// Dispatch callback of the system context, handed on to the native decryption library.
        /// </summary>
        private IntPtr m_pfnDispatchMessageCallback;

        public unsafe iTunesDecryptImpl(IntPtr pfnDispatchMessageCallback)
        {
            m_hDll = null;
            m_pHnd = null;
            m_pCallbackImpl = null;
            m_pfnDispatchMessageCallback = pfnDispatchMessageCallback;
        }

        /// <summary>
        /// The native decryption library is not part of this build, so nothing is loaded.
        /// </summary>
        public override unsafe bool Load()
        {
            return m_hDll != null;
        }

        /// <summary>
        /// Starts only with a decryption object created by the loaded library.
        /// </summary>
        public override unsafe bool Start(string backupPath, string savePath, string password)
        {
            return m_pHnd != null;
        }

        public override void Stop()
        {
        }

        private unsafe void Free()
        {
            m_OnStarted = null;
            m_OnEnded = null;
            m_OnProcess = null;
            m_OnError = null;
            m_pCallbackImpl = null;
            m_pHnd = null;
            m_hDll = null;
        }
    }
}
