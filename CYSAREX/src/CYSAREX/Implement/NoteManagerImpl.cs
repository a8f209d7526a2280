/*
 * Exported through MEF as INoteManager. The constructor takes a native TSNoteManager pointer but
 * keeps nothing from it, and Dispose(true) calls Release, which does nothing, then suppresses
 * finalization.
 */
using System;                                                    //no I18N
using System.Runtime.InteropServices;
using TS.Foundation;
using TS.Foundation.Data.Note;
using TS.Framework.Patterns.Events;
using System.ComponentModel.Composition;
using TS.Foundation.Data.Device;
using libts.service.ios.framework;
namespace CYSAREX.Implement
{
    [Export(typeof (INoteManager))]
    public class NoteManagerImpl : INoteManager,IDisposable
    {
        public unsafe NoteManagerImpl(TSNoteManager* pNoteManager)
        {
        }
        private void Release()
        {
        }
        /// <summary>
        /// The U1 attribute marshals the flag as a one-byte boolean, and with false nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Release();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
