using System;

namespace DeviceProcessor.Extends
{
    public static class CommonExtend
    {
        /// <summary>
        /// The parameter is a copy of the delegate reference, so removing handlers here leaves the
        /// caller's event and its subscribers unchanged.
        /// </summary>
        public static void Clear<T>(this EventHandler<T> events)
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
