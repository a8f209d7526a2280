// Stand-in for TS.MvvmLight.Threading.DispatcherHelper (a fork of MVVM Light): MvvmLightLibs' DispatcherHelper
// keeps the UI dispatcher; SyncRunOnUI waits for the action, AsyncRunOnUI queues it.
using System;

namespace TS.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static void Initialize()
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        }

        public static void SyncRunOnUI(Action action)
        {
            var dispatcher = GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static void AsyncRunOnUI(Action action)
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(action);
        }
    }
}
