// Stand-in for TS.MvvmLight.Interactivity.Behavior<T> (a fork of MVVM Light): System.Windows.Interactivity,
// which comes with MvvmLightLibs, does the work.
using System.Windows;

namespace TS.MvvmLight.Interactivity
{
    public abstract class Behavior<T> : System.Windows.Interactivity.Behavior<T> where T : DependencyObject
    {
    }
}
