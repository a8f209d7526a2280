/*
 * Exported through MEF as IServiceManager. The constructor accepts a native TSServiceManager
 * pointer without storing it, and Dispose(true) calls the empty Release and then suppresses
 * finalization.
 */
using System;
using TS.Foundation;
using TS.Framework.Patterns.Events;
using TS.Foundation.Data.Device;
using libts.service.ios;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using TS.Foundation.Data;

namespace CYSAREX.Implement
{
    [Export(typeof (IServiceManager))]
    public class ServiceManagerImpl : IServiceManager,IDisposable
    {
        public unsafe ServiceManagerImpl(TSServiceManager* pServiceManager)
        {
        }
        private void Release()
        {
        }
        /// <summary>
        /// Release runs only when disposing is true.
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
