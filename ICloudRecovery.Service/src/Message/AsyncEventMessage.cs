/*
 * Adds registration with an injected event aggregator to the wait and complete handshake inherited
 * from AsyncMessage, so the message itself can be subscribed and unsubscribed.
 */
using System;

namespace ICloudRecovery.Service.Message
{
    public class AsyncEventMessage : AsyncMessage, IAsyncEvent
    {
        protected TS.Foundation.IEventAggregator eventAggregator;
        /// <summary>
        /// The aggregator is stored without a null check, and both Subscribe and Unsubscribe call
        /// it directly.
        /// </summary>
        public AsyncEventMessage(TS.Foundation.IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }
        public void Subscribe()
        {
            eventAggregator.Subscribe(this);
        }
        public void Unsubscribe()
        {
            eventAggregator.Unsubscribe(this);
        }
    }
}
