/*
 * Code-behind for the audio attachment list. On load it sets the localized audio TypeName on an
 * AttachmentsModelVM context, subscribes to the language service to refresh that name, and shows
 * the status element only when the selected attachment type is Instagram; on unload it removes
 * these handlers. A double click finds the AttachAudioModel under the pointer and gathers the
 * audio items of the view model in DataContext into a preview list. It then opens PreviewWindow on
 * the clicked item, and every check change in that window calls the view model's SetDataChecked.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.Photo;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CYSAREX.Preview.Interfaces;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// AudioAttView.xaml 的交互逻辑
    /// </summary>
    public partial class AudioAttView : UserControl
    {
        private ILanguageService _languageSer;
        private ILanguageService LanService;
        public AudioAttView()
        {
            this.InitializeComponent();
            this.Unloaded -= AudioAttView_Unloaded;
            this.Unloaded += AudioAttView_Unloaded;
            this.Loaded -= AudioAttView_Loaded;
            this.Loaded += AudioAttView_Loaded;
        }

        private void AudioAttView_Loaded(object sender, RoutedEventArgs e) {
            // Only an AttachmentsModelVM context gets the label; with an AppDataVM context this
            // step is skipped.
            if (this.DataContext is AttachmentsModelVM vm) {
                vm.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Audios");
            }
            this._languageSer = IoC.Get<ILanguageService>();
            if (this._languageSer != null)
            {
                this._languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                this._languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
            // object.Equals boxes both enum values and compares them by value, so this is true
            // only for Instagram.
            if (object.Equals(SelectedAttachType.Instagram, AttachmentsVM.Instance.SelectedAttType))
            {
                status.Visibility = Visibility.Visible;
            }
        }
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if (this.DataContext is AttachmentsModelVM vm) {
                vm.TypeName = AppService.Component.Components.LanSer.GetString("ListView_Document_Audios");
            }
        }

        private void AudioAttView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AudioAttView_Unloaded;
            this.Loaded-= AudioAttView_Loaded;
            // _languageSer is assigned only in Loaded.
            this._languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        private void Ic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The lookup gives null when the pointer is not over an item, so a double click on
            // empty space does nothing.
            var model = DispacherHelper.GetElementFromPoint((ItemsControl)sender, e.GetPosition((ItemsControl)sender));
            if (model == null)
                return;

            if (this.DataContext is AttachmentsModelVM vm)
            {
                var datasources = new List<IPreview>();
                // Items that are not audio are skipped, so the preview only pages through audio
                // entries.
                foreach (var item in vm.Items)
                {
                    var vidvm = item as AttachAudioModel;
                    if (vidvm != null)
                    {
                        datasources.Add(vidvm);
                    }
                }

                // The clicked element must itself be an AttachAudioModel; otherwise no preview
                // opens, even though the list was built.
                if (model is AttachAudioModel item1)
                {
                    PreviewWindow.Show(datasources, item1, false)
                        .CheckedChanged += (s, arg) => { vm.SetDataChecked(new object()); };
                }
            }
            else{
                // An AppDataVM context is handled by the same steps, with the model check done
                // before the list is built.
                if (this.DataContext is AppDataVM dataVm)
               {
                    if (model is AttachAudioModel item)
                    {
                        var datasources = new List<IPreview>();
                        // This foreach casts each entry, so every item in dataVm.Items must be an
                        // AttachAudioModel or an InvalidCastException is thrown.
                        foreach (AttachAudioModel itemx in dataVm.Items)
                        {
                            datasources.Add(itemx);
                        }

                        PreviewWindow.Show(datasources, item, false)
                            .CheckedChanged += (s, arg) =>
                            {
                                dataVm?.SetDataChecked(new object());
                            };
                    }
                }

            }

        }
    }
}
