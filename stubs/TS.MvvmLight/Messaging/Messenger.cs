// Stand-in for TS.MvvmLight.Messaging.Messenger (a fork of MVVM Light): MvvmLightLibs' Messenger does the work.
// Its Default is also made MvvmLightLibs' default, so both names reach the same recipients.
namespace TS.MvvmLight.Messaging
{
    public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger
    {
        private static readonly object CreationLock = new object();
        private static Messenger _default;

        public new static Messenger Default
        {
            get
            {
                if (_default == null)
                {
                    lock (CreationLock)
                    {
                        if (_default == null)
                        {
                            _default = new Messenger();
                            OverrideDefault(_default);
                        }
                    }
                }
                return _default;
            }
        }
    }
}
