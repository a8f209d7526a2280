// Stand-in for the host shell's view-model base (AppService.VVM.ViewModelBase / IView / BaseView).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using AppService.Component;

namespace AppService.VVM
{
    public interface IView
    {
    }

    public class BaseView : UserControl, IView
    {
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The shell's logger.</summary>
        protected ILog Logger => Components.Logger;

        /// <summary>The view the shell attached to this view model; this stand-in attaches none.</summary>
        public ViewBase View { get; set; }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises PropertyChanged for the property the expression names, as in () => Name.</summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>Called by the shell when the view model becomes the active one.</summary>
        public virtual void OnActivate()
        {
        }

        /// <summary>Called by the shell once the view bound to this view model has loaded.</summary>
        public virtual void OnViewLoaded(IView view)
        {
        }
    }
}
