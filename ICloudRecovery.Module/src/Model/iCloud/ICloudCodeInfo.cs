/*
 * Holds a six-character code entered one character per property, with change notification on each.
 * GetCode joins the six entries only when every one is filled. Reset clears all six and cycles the
 * focus flag.
 */
using TS.MvvmLight;

namespace ICloudRecovery.Module.Model.iCloud
{
    public class ICloudCodeInfo : TS.MvvmLight.BindBase
    {
        /// <summary>
        /// Starts true, so the entry is focused as soon as the object is created.
        /// </summary>
        private bool _isFocused = true;

        public bool IsFocused
        {
            get
            {
                return _isFocused;
            }
            set
            {
                if (_isFocused != value)
                {
                    _isFocused = value;
                    RaisePropertyChanged("IsFocused");
                }
            }
        }

        private string _one;
        public string One
        {
            get
            {
                return _one;
            }
            set
            {
                if (_one != value)
                {
                    _one = value;
                    RaisePropertyChanged("One");
                }
            }
        }

        private string _two;
        public string Two
        {
            get
            {
                return _two;
            }
            set
            {
                if (_two != value)
                {
                    _two = value;
                    RaisePropertyChanged("Two");
                }
            }
        }

        private string _three;
        public string Three
        {
            get
            {
                return _three;
            }
            set
            {
                if (_three != value)
                {
                    _three = value;
                    RaisePropertyChanged("Three");
                }
            }
        }

        private string _four;
        public string Four
        {
            get
            {
                return _four;
            }
            set
            {
                if (_four != value)
                {
                    _four = value;
                    RaisePropertyChanged("Four");
                }
            }
        }

        private string _five;
        public string Five
        {
            get
            {
                return _five;
            }
            set
            {
                if (_five != value)
                {
                    _five = value;
                    RaisePropertyChanged("Five");
                }
            }
        }

        private string _six;
        public string Six
        {
            get
            {
                return _six;
            }
            set
            {
                if (_six != value)
                {
                    _six = value;
                    RaisePropertyChanged("Six");
                }
            }
        }

        public string GetCode()
        {
            // Returns an empty string if any of the six entries is null, empty or whitespace. A
            // partly filled code never produces a shorter string.
            if (!string.IsNullOrWhiteSpace(One) && !string.IsNullOrWhiteSpace(Two) && !string.IsNullOrWhiteSpace(Three) && !string.IsNullOrWhiteSpace(Four)
                && !string.IsNullOrWhiteSpace(Five) && !string.IsNullOrWhiteSpace(Six))
            {
                // Plain concatenation in order, for example "1","2","3","4","5","6" gives
                // "123456". Entry lengths are not checked, so a box holding "12" would lengthen
                // the result.
                return One + Two + Three + Four + Five + Six;
            }
            return string.Empty;
        }

        public void Reset()
        {
            One = string.Empty;
            Two = string.Empty;
            Three = string.Empty;
            Four = string.Empty;
            Five = string.Empty;
            Six = string.Empty;
            // The setter notifies only on change, so going through false guarantees that listeners
            // see a change to true. This holds even when IsFocused was already true before Reset.
            IsFocused = false;
            IsFocused = true;
        }
    }
}
