// Stand-in for TS.MvvmLight.Ioc (a fork of MVVM Light): MvvmLightLibs' SimpleIoc does the work.
namespace TS.MvvmLight.Ioc
{
    public interface ISimpleIoc : GalaSoft.MvvmLight.Ioc.ISimpleIoc
    {
    }

    public class SimpleIoc : GalaSoft.MvvmLight.Ioc.SimpleIoc, ISimpleIoc
    {
        private static readonly SimpleIoc DefaultInstance = new SimpleIoc();

        public new static SimpleIoc Default
        {
            get { return DefaultInstance; }
        }
    }
}
