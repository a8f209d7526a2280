using libts.service.ios;

public partial class ProfileManagerImpl
{
    /// <summary>
    /// Deletes the query callback; the native manager itself belongs to the system context.
    /// </summary>
    private unsafe void Free()
    {
        if (m_pProfileQueryCallback != null)
        {
            libts.service.ios.Module1.delete(m_pProfileQueryCallback, 8);
            m_pProfileQueryCallback = (TSProfileQueryCallback*)System.IntPtr.Zero;
        }
    }
}
