/*
 * Shows the Content of the shared MainViewModel.Instance inside a ContentControl bound one way, so
 * whatever view the model exposes as Content is what this control displays.
 */
namespace ICloudRecovery.Module.Hosting
{
    using System.Windows.Controls;
    using System.Windows.Data;
    using ICloudRecovery.Module.ViewModels;

    public sealed class ICloudRecoveryRootView : UserControl
    {
        public ICloudRecoveryRootView()
        {
            DataContext = MainViewModel.Instance;

            ContentControl contentControl = new ContentControl();
            contentControl.SetBinding(
                ContentControl.ContentProperty,
                new Binding("Content")
                {
                    Mode = BindingMode.OneWay
                });

            Content = contentControl;
        }
    }
}
