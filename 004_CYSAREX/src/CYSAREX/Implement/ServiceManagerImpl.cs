using System;
using CYSAREX.Foundation;
using CYSAREX.Foundation.Device.Backup.GroupItems;
using CYSAREX.Foundation.Data.Book;
using CYSAREX.Framework.Patterns.Events;
using CYSAREX.Framework.Messages;
using CYSAREX.Client;
using CYSAREX.Foundation.Data.Device;
using CYSAREX.Foundation.Device.Database;
using libts.service.ios;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using CYSAREX.Foundation.Extensions;
using CYSAREX.Foundation.Data;

namespace CYSAREX.Implement
{
    [Export(typeof (IServiceManager))]
    public class ServiceManagerImpl : IServiceManager,IDisposable
    {
        /// <summary>
        /// The native pointer is accepted but not kept.
        /// </summary>
        public unsafe ServiceManagerImpl(TSServiceManager* pServiceManager)
        {
        }
        /// <summary>
        /// Has no body, so disposal frees nothing.
        /// </summary>
        private void Release()
        {
        }
        /// <summary>
        /// Release runs only on explicit disposal.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if(A_0)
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
