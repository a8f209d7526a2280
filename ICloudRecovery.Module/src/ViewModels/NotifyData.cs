/*
 * Holds one value of any type and raises a "Value" change notification through
 * RaisePropertyChanged each time the property is assigned.
 */
using AppService.Core;

namespace ICloudRecovery.Module.ViewModels
{
    public class NotifyData<T> : BindableBase
    {
        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                // No equality check, so assigning the same value still notifies.
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public NotifyData(T value)
        {
            // Sets the field directly, so construction raises no notification.
            _value = value;
        }
    }

}
