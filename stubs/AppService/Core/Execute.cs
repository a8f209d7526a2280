// Stand-in for the host shell's UI-thread helper (AppService.Core.Execute): hands on to the application's Dispatcher.
using System;
using System.Windows;

namespace AppService.Core
{
    public static class Execute
    {
        /// <summary>Runs the action on the UI thread and waits for it; runs inline when already there.</summary>
        public static void OnUIThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>Queues the action on the UI thread without waiting.</summary>
        public static void UIThreadBeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
