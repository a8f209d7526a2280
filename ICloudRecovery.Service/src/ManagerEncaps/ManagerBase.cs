/*
 * Base class for manager wrappers. It takes the shared application context, gets its event
 * aggregator, attaches BasementCallBack to the aggregator's CallBack in the constructor and
 * detaches it in the finalizer. Subclasses override BasementCallBack to dispatch messages; the
 * base version ignores them.
 */
using TS.Foundation;

namespace ICloudRecovery.Service.ManagerEncaps
{
    public class ManagerBase : IEventManagerBase
    {
        protected ApplicationContext _AppContext = ApplicationContext.SignAppContext;
        private IEventAggregator _Aggregator;

        public ManagerBase()
        {
            _Aggregator = _AppContext.GetEventAggregator();
            Subscribe();
        }

        ~ManagerBase()
        {
            Unsubscribe();
        }

        protected virtual void BasementCallBack(object obj)
        {
            
        }

        public virtual void Subscribe()
        {
            _Aggregator.CallBack += BasementCallBack;
        }

        public virtual void Unsubscribe()
        {
            _Aggregator.CallBack -= BasementCallBack;
        }
    }
}
