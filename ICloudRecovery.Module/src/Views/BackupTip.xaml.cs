/*
 * Hosts a tip control whose content template is chosen by a string key kept on the shared
 * MainViewModel. The second constructor stores that key. The template selector then looks up a
 * DataTemplate resource with that key from the presenting container.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace ICloudRecovery.Module.Views
{
    /// <summary>
    /// BackupTip.xaml 的交互逻辑
    /// </summary>
    public partial class BackupTip : UserControl
    {
        private ILanguageService lanService;
        public BackupTip()
        {
            InitializeComponent();
            lanService = IoC.Get<ILanguageService>();
        }

        public BackupTip(string contenttip,string templateKey):this()
        {
            // The key is stored on the singleton, so the most recent tip built decides the
            // template for every selector that runs afterwards.
            MainViewModel.Instance.DataTemplateStrKey = templateKey;
        }
    }

    public class ContentControlTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The base result is computed first and used as the fallback.
            var template = base.SelectTemplate(MainViewModel.Instance.DataTemplateStrKey, container);
            if (container != null)
            {
                var content = container as ContentPresenter;
                try
                {
                    // If the container is not a ContentPresenter, or the key is null, an exception
                    // is thrown and caught, and the base template is returned. A key with no
                    // matching resource returns null instead.
                    return (content.TryFindResource(MainViewModel.Instance.DataTemplateStrKey.ToString()) as DataTemplate);
                }
                catch
                {
                    return template;
                }
            }
            else
            {
                return template;
            }

        }
    }
}
