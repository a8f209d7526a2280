using System;                                                    //no I18N
using System.Runtime.InteropServices;
using TS.Foundation;
using System.ComponentModel.Composition;
using libts.service.itunes;
using TS.Foundation.Data.Media;
namespace CYSAREX.Implement
{
    [Export(typeof (ILocalMediaManager))]
    public class LocalMediaManagerImpl : ILocalMediaManager,IDisposable
    {
        //定义一些成员变量
        private unsafe TSLocalMediaManager* m_pMediaAnalysizer;      //媒体文件分析器接口指针
        /// <summary>
        /// Release step for the analyser pointer; it currently releases nothing, so disposing
        /// leaves the pointer field untouched.
        /// </summary>
        private void Unload()
        {
        }
        /// <summary>
        /// Runs Unload only when disposing explicitly.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Unload();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
