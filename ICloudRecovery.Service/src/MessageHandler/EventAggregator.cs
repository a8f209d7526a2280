/*
 * Hands published messages to the CallBack event and to subscribers, whose handler interfaces are
 * found by reflection. Subscribe and Unsubscribe change the list under a lock. Publish copies the
 * list under that lock and delivers outside it, so a handler may subscribe or unsubscribe without
 * blocking and without changing the loop in progress. Dispose clears both the subscribers and the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TS.Foundation;

namespace ICloudRecovery.Service.MessageHandler
{
    /// <summary>
    /// Delivers each published message to CallBack and to every subscriber that handles its type
    /// (IHandle&lt;T&gt; for the message's type or a base of it).
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public event Action<object> CallBack;

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                // The same object is never listed twice.
                if (!_subscribers.Contains(subscriber))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }

        public void Publish(object message)
        {
            // CallBack receives every message, whatever its type, before any subscriber does.
            CallBack?.Invoke(message);
            object[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (object subscriber in subscribers)
            {
                // A subscriber that implements both IHandle<Base> and IHandle<Derived> matches
                // twice for a Derived message, so it receives that message twice.
                foreach (Type handler in subscriber.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)))
                {
                    if (handler.GetGenericArguments()[0].IsInstanceOfType(message))
                    {
                        // An exception thrown in Handle comes out wrapped in a
                        // TargetInvocationException and stops delivery to the remaining
                        // subscribers.
                        handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (_subscribers)
            {
                _subscribers.Clear();
            }
            CallBack = null;
        }
    }
}
