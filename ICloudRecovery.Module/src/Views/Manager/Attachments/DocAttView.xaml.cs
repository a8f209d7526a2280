/*
 * Code-behind for a document attachments list. On load and on each language change it sets the
 * view model's TypeName to a localized caption, and a double-click on an item opens a preview
 * window over the document items. The language subscription is taken in Loaded and dropped in
 * Unloaded, which also detaches the Loaded and Unloaded handlers, so a later reload of the same
 * instance does not subscribe again. Both AttachmentsModelVM and AppDataVM are accepted as
 * DataContext. When the preview window reports a checked change, the view model's SetDataChecked
 * is called.
 */
using AppService.Component;
using AppService.Core;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.Views.Manager.Photo;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using ICloudRecovery.Module.Controls;
using TS.UI.Presentations;

namespace ICloudRecovery.Module.Views.Manager.Attachments
{
    /// <summary>
    /// DocAttView.xaml 的交互逻辑
    /// </summary>
    public partial class DocAttView : UserControl
    {
        private ILanguageService _languageSer;
        ILanguageService LanService;
        public DocAttView()
        {
            InitializeComponent();
            // Removing before adding keeps a handler from being attached twice; on a new instance
            // the removal has no effect.
            this.Unloaded -= AudioAttView_Unloaded;
            this.Unloaded += AudioAttView_Unloaded;
            this.Loaded -= DocAttView_Loaded;
            this.Loaded += DocAttView_Loaded;
        }
        private void DocAttView_Loaded(object sender, RoutedEventArgs e)
        {
            // The caption is only written when the DataContext is an AttachmentsModelVM; with
            // AppDataVM or null nothing is set.
            if (DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Phone");
            }

            // The service is stored in the field so Unloaded can unsubscribe from the same
            // instance, and the remove-then-add pair leaves one subscription even if Loaded runs
            // more than once.
            _languageSer = IoC.Get<ILanguageService>();
            if (null != _languageSer)
            {
                _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
                _languageSer.LanguageChangedEvent += LanguageChangedEventHandler;
            }
        }
        /// <summary>
        /// Re-reads the same resource key so the caption follows the newly chosen language.
        /// </summary>
        private void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs args)
        {
            if(DataContext is AttachmentsModelVM)
            {
                (DataContext as AttachmentsModelVM).TypeName = Components.LanSer.GetString("ListView_Document_Phone");
            }
        }

        /// <summary>
        /// Uses the service stored by Loaded, so it relies on Loaded having run before the control
        /// unloads.
        /// </summary>
        private void AudioAttView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= AudioAttView_Unloaded;
            this.Loaded -= DocAttView_Loaded;
            _languageSer.LanguageChangedEvent -= LanguageChangedEventHandler;
        }

        private void Ic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Finds the data item under the mouse; a double-click on empty space gives null and is
            // ignored.
            object o = DispacherHelper.GetElementFromPoint((ItemsControl)sender, e.GetPosition((ItemsControl)sender));
            if (null == o)
            {
                return;
            }
            if (this.DataContext is AttachmentsModelVM vm)
            {
                // Only AttachDocumentModel entries are copied, so other item kinds in vm.Items
                // never reach the preview window.
                List<CYSAREX.Preview.Interfaces.IPreview> previews = new List<CYSAREX.Preview.Interfaces.IPreview>();
                foreach (object m in vm.Items)
                {
                    if (m is AttachDocumentModel docModel)
                    {
                        previews.Add(docModel);
                    }
                }
                if (o is AttachDocumentModel previewModel)
                {
                    PreviewWindow window = PreviewWindow.Show(previews, previewModel);
                    window.CheckedChanged += (s, arg) =>
                    {
                        // The argument is a new empty object rather than a particular item.
                        vm.SetDataChecked(new object());
                    };
                }
            }
            else if(this.DataContext is AppDataVM dataVm)
            {
                if (o is AttachDocumentModel previewModel)
                {
                    List<CYSAREX.Preview.Interfaces.IPreview> previews = new List<CYSAREX.Preview.Interfaces.IPreview>();
                    // This loop casts every item to AttachDocumentModel, so dataVm.Items must hold
                    // only documents or the cast throws InvalidCastException.
                    foreach (AttachDocumentModel m in dataVm.Items)
                    {
                        previews.Add(m);
                    }
                    PreviewWindow window = PreviewWindow.Show(previews, previewModel);
                    window.CheckedChanged += (s, arg) =>
                    {
                        dataVm?.SetDataChecked(new object());
                    };
                }
            }
        }
    }
}
