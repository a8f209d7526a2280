/*
 * Exported as IProfileManager, this partial class holds native profile-manager and
 * profile-query-callback pointers. Dispose(true) hands cleanup to Free and then suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using TS.Foundation;
using System.ComponentModel.Composition;
using libts.service.ios;

[Export(typeof (IProfileManager))]
public partial class ProfileManagerImpl : IProfileManager,IDisposable
{
    private unsafe TSProfileManager* m_pProfileManager;
    private unsafe TSProfileQueryCallback* m_pProfileQueryCallback;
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
