namespace CYSAREX.Implement
{
    public partial class iTunesEnvManagerImpl
    {
        /// <summary>
        /// Constructor and destructor of the callback class implemented in the environment-check library.
        /// </summary>
        private unsafe void* m_lpfnConstructor;
        private unsafe void* m_lpfnDestructor;

        private unsafe void Free()
        {
            m_OnStarted = null;
            m_OnEnded = null;
            m_OnProcess = null;
            m_OnError = null;
            m_pCallbackImpl = null;
            m_pManager = null;
            m_lpfnConstructor = null;
            m_lpfnDestructor = null;
            m_hDll = null;
        }
    }
}
