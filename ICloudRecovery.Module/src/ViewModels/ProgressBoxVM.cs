/*
 * Holds one recovery status for a progress box and raises a change notice only when a different
 * value is assigned.
 */
using ICloudRecovery.Module.Enum;
using TS.ControlLibV2.Bases;

namespace ICloudRecovery.Module.ViewModels
{
    public class ProgressBoxVM : NotifyPropertyChangedBase
    {
        public RecoverStatus _recoverStaus;
        public RecoverStatus RecoverSucc
        {
            get
            {
                return _recoverStaus;
            }
            set
            {
                if (_recoverStaus == value)
                {
                    return;
                }
                _recoverStaus = value;
                // The notice names the property, RecoverSucc, not the field.
                OnPropertyChanged("RecoverSucc");
            }
        }
    }
}
