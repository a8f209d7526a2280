/*
 * Runs an action on a dedicated thread and runs a completion callback when the action returns,
 * throws (the exception is logged), or Stop is called. Over sets _isEnd under _endLock, and End
 * stores the callback and reads _isEnd under the same lock. So a callback registered before the
 * end is run by Over, one registered after is run at once by End, and Over's guard keeps it from
 * running twice. If End is called several times before the end, only the last callback is kept.
 */
using DeviceProcessor.Utils;
using System;
using System.Threading;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 可取消的线程
    /// </summary>
    public class CancellableThread
    {
        private Thread _thread;
        private Action _action;
        private bool _isEnd;
        private Action _endAction;
        private readonly object _endLock = new object();

        /// <summary>
        /// 开始
        /// </summary>
        public static CancellableThread Run(Action action)
        {
            // Run is a factory method: it builds the object, starts the thread, and returns it so
            // the caller can call End or Stop.
            CancellableThread cancellableThread = new CancellableThread();
            cancellableThread._action = action;
            cancellableThread._thread = new Thread(cancellableThread.Run);
            cancellableThread._thread.Start();
            return cancellableThread;
        }
        /// <summary>
        /// Thread body. Exceptions from the action are logged rather than rethrown, and Over(false)
        /// then runs the end callback on this worker thread.
        /// </summary>
        private void Run()
        {
            try
            {
                _action?.Invoke();
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex.Message, ex);
            }
            Over(false);
        }

        /// <summary>
        /// 停止线程
        /// </summary>
        public void Stop()
        {
            // Over runs first, so the end callback runs on the caller's thread before the abort is
            // requested. Its _isEnd guard keeps the worker's own Over call from running the
            // callback again.
            Over(true);
            _thread.Abort();
        }

        private void Over(bool isAbort)
        {
            Action endAction;
            lock (_endLock)
            {
                // Returns early for every call after the first, so only the first of natural
                // completion and Stop runs the callback.
                if (_isEnd)
                    return;

                _isEnd = true;
                endAction = _endAction;
            }
            // The callback runs outside the lock, so it may call End or Stop without deadlocking
            // on _endLock.
            endAction?.Invoke();
        }

        /// <summary>
        /// 线程结束
        /// </summary>
        /// <param name="action"></param>
        public void End(Action action)
        {
            bool ended;
            lock (_endLock)
            {
                _endAction = action;
                ended = _isEnd;
            }
            if (ended)
                action?.Invoke();
        }
    }
}
