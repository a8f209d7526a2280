/*
 * Lets one thread block in WaitForMessageCompleted until another calls NotifyCompleteMessage,
 * using an auto-reset event that is created unset.
 */
namespace ICloudRecovery.Service.Message
{
    public class AsyncMessage : IAsyncMessage
    {
        protected System.Threading.AutoResetEvent completeSignal;
        public AsyncMessage()
        {
            completeSignal = new System.Threading.AutoResetEvent(false);
        }
        public void NotifyCompleteMessage()
        {
            completeSignal.Set();
        }
        public void WaitForMessageCompleted()
        {
            completeSignal.WaitOne();
            // WaitOne has already cleared the event on release, so this Reset also discards any
            // Set that arrives in between.
            completeSignal.Reset();
        }
    }
}
