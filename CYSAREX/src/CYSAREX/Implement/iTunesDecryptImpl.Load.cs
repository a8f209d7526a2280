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
        /// Loads the native decryption library and creates its decryption object, which posts its
        /// messages through the dispatch callback.
        /// </summary>
        public override unsafe bool Load()
        {
            if (m_hDll == null)
            {
                m_hDll = libts.service.itunes.Module1.load_decrypter();
            }
            if (m_hDll != null && m_pHnd == null)
            {
                m_pHnd = libts.service.itunes.Module1.create_decrypter(m_hDll, m_pfnDispatchMessageCallback);
            }
            return m_pHnd != null;
        }

        /// <summary>
        /// Starts only with a decryption object created by the loaded library.
        /// </summary>
        public override unsafe bool Start(string backupPath, string savePath, string password)
        {
            return m_pHnd != null && libts.service.itunes.Module1.start_decrypt(m_pHnd, backupPath, savePath, password) == 0;
        }

        public override unsafe void Stop()
        {
            if (m_pHnd != null)
            {
                libts.service.itunes.Module1.stop_decrypt(m_pHnd);
            }
        }

        private unsafe void Free()
        {
            if (m_hDll != null)
            {
                libts.service.itunes.Module1.release_decrypter(m_hDll, m_pHnd);
            }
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
