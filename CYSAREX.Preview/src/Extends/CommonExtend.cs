using System;

namespace CYSAREX.Preview.Extends
{
    public static class CommonExtend
    {
        /// <summary>
        /// A null handler list returns at once, so callers need not check for subscribers. The
        /// event is passed by reference, so the handlers are removed from the caller's event.
        /// </summary>
        public static void Clear<T>(ref EventHandler<T> events)
        {
            if (events == null)
            {
                return;
            }

            // Only entries that are EventHandler<T> are considered for removal.
            foreach (Delegate @delegate in events.GetInvocationList())
            {
                if (@delegate is EventHandler<T> eventHandler)
                {
                    events -= eventHandler;
                }
            }
        }
    }
}
