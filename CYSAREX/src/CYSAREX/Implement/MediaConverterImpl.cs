/*
 * Reports conversion progress to ProgressEvent subscribers. OnProgress polls Module1.getcurprocess
 * about every 5 ms, caps each reading at 90, and sends a final 100 once Stop has set stopFlag.
 * Stop sets the flag before calling Module1.stopconver and returns that call's value unchanged.
 */
using TS.Foundation;
using System.ComponentModel.Composition;
using libts.common;
using System.Threading.Tasks;
using System.Threading;

namespace CYSAREX.Implement
{
    public partial class MediaConverterImpl : IMediaConverter
    {
        public virtual event ProgressEventHandler ProgressEvent;
        protected virtual void raise_ProgressEvent(double progress)
        {
            // Copying the delegate to a local first means that a subscriber removed between the
            // null check and the call cannot cause a null invocation.
            ProgressEventHandler handler = null;
            handler = ProgressEvent;
            if(handler != null)
            {
                handler(progress );
            }
        }

        public MediaConverterImpl()
        {
            progressTask = null;
            stopFlag = false;
        }

        public virtual int Stop()
        {
            stopFlag = true;
            int result;
            int ret = Module1.stopconver();
            result = ret;
            return result;
        }

        void OnProgress()
        {
            while(!stopFlag)
            {
                int progress = Module1.getcurprocess();
                // A reading of 97 is reported as 90, so only the exit path after the loop ever
                // reports 100.
                if (progress > 90)
                {
                    progress = 90;
                }
                raise_ProgressEvent(progress);
                System.Threading.Thread.Sleep(5);
            }
            raise_ProgressEvent(100);
        }
        Task progressTask;
        bool stopFlag;
    }

}
