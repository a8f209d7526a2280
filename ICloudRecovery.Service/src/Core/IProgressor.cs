/*
 * Callback contract for a run's lifecycle: start, progress with a double, failure with a code,
 * success, completion and a cancellation query.
 */
namespace ICloudRecovery.Service.Core
{
    public interface IProgressor
    {
        void OnProgressStarted(object obj);

        void OnProgressCompleted(object obj);

        void OnProgressUpdated(double dblProgress, ProgressMsgArgs args);

        void OnProgressFailured(int iError, object obj);

        void OnProgressSucceed(object obj);

        bool OnProgressCancelled();
    }
}
