/*
 * Sets the main view model's IsOcclusion flag to true when this message box window loads and back
 * to false when it closes. This ties that shared flag to the window's lifetime.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.ViewModels;
using System.Windows.Media.Effects;
using AppService.Component;

namespace ICloudRecovery.Module.Events
{
  /// <summary>
  /// MessageBoxEvent.xaml 的交互逻辑
  /// </summary>
  public partial class MessageBoxEvent
  {
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      MainViewModel.Instance.IsOcclusion = true;

    }

    private void Window_Closed(object sender, RoutedEventArgs e)
    {
      MainViewModel.Instance.IsOcclusion = false;

    }
  }
}
