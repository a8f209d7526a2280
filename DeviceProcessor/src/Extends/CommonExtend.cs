using System;

namespace DeviceProcessor.Extends
{
    public static class CommonExtend
    {
        /// <summary>
        /// The event is passed by reference, so the handlers are removed from the caller's event.
        /// </summary>
        public static void Clear<T>(ref EventHandler<T> events)
        {
            if (events == null) return;
            Delegate[] dels = events.GetInvocationList();
            foreach (var del in dels)
            {
                EventHandler<T> handler = del as EventHandler<T>;
                if (handler != null) events -= handler;
            }
        }
    }
}
