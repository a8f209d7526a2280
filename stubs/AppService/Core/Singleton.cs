// Stand-in for the host shell's core helpers (AppService.Core.Singleton<T> / BindableBase).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppService.Core
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly object Sync = new object();
        private static T _instance;

        public static T GetInstance()
        {
            lock (Sync)
            {
                return _instance ?? (_instance = new T());
            }
        }
    }

    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
