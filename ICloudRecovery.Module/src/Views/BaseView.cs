/*
 * Module-level view base class that derives from the AppService BaseView and adds nothing of its
 * own.
 */
using AppService.VVM;
using System.Windows;

namespace ICloudRecovery.Module.Views
{
    public class BaseView : AppService.VVM.BaseView
    {
        public BaseView()
        {


        }
    }
}
