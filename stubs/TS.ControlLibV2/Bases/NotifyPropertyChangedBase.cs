// Stand-in for the control library's change-notification base (TS.ControlLibV2.Bases.NotifyPropertyChangedBase).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TS.ControlLibV2.Bases
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
