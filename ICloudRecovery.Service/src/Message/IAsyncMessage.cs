/*
 * Declares two parameterless void members: one signals completion and the other waits for it.
 */
namespace ICloudRecovery.Service.Message
{
    public interface IAsyncMessage
    {
        void NotifyCompleteMessage();

        void WaitForMessageCompleted();
    }
}
