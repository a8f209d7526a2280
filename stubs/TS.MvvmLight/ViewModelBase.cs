// Stand-in for TS.MvvmLight (a fork of MVVM Light): the view-model and bindable bases.
// MvvmLightLibs does the work; BindBase/SelectedBindBase are the fork's additions.
namespace TS.MvvmLight
{
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
    }

    public class BindBase : GalaSoft.MvvmLight.ObservableObject
    {
    }

    public class SelectedBindBase : BindBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }
    }
}
