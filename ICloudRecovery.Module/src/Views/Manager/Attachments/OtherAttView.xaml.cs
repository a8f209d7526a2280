/*
 * Code-behind for the list of other attachment types. It keeps the AttachmentsModelVM caption
 * localized on load and on language change, and on double-click it opens a preview window
 * positioned at the clicked AttachOtherDocModel. Only an AttachmentsModelVM DataContext opens a
 * preview here. When the window reports a checked change, SetDataChecked is called on the view
 * model.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Views.Manager.Photo;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// OtherAttView.xaml 的交互逻辑
    /// </summary>
    public partial class OtherAttView : UserControl
    {
        private ILanguageService _languageSer;
        public OtherAttView()
        {
            InitializeComponent();
            // Attached without a prior removal, since a new instance has no handlers yet.
            this.Unloaded += AudioAttView_Unloaded;
            this.Loaded += OtherAttView_Loaded;
        }
        ILanguageService LanService;
        private void OtherAttView_Loaded(object sender, RoutedEventArgs e)
        {
            // With any other DataContext the caption is left unchanged.
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Others");
            }

            // Kept in the field so Unloaded can remove the handler from this same service; the
            // remove-then-add pair prevents a duplicate subscription.
            _languageSer = IoC.Get<ILanguageService>();
            if (null != _languageSer)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
        }
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Others");
            }
        }
        /// <summary>
        /// Also detaches Loaded, so this instance does not resubscribe if it is loaded again; it
        /// uses the service stored by Loaded.
        /// </summary>
        private void AudioAttView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AudioAttView_Unloaded;
            this.Loaded -= OtherAttView_Loaded;
            _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }
        private void Ic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A null result, from a click on empty space, fails the type test below, so nothing
            // opens.
            object o = DispacherHelper.GetElementFromPoint((ItemsControl)sender, e.GetPosition((ItemsControl)sender));
            if (this.DataContext is AttachmentsModelVM vm)
            {
                if (o is AttachOtherDocModel image)
                {
                    List<CYSAREX.Preview.Interfaces.IPreview> previews = new List<CYSAREX.Preview.Interfaces.IPreview>();
                    // Every item is cast to IPreview with no filtering, so vm.Items must contain
                    // only previewable items.
                    foreach (CYSAREX.Preview.Interfaces.IPreview m in vm.Items)
                    {
                        previews.Add(m);
                    }
                    PreviewWindow window = PreviewWindow.Show(previews, image);
                    window.CheckedChanged += (s, arg) =>
                    {
                        vm.SetDataChecked(new object());
                    };
                }
            }
        }
    }
}
