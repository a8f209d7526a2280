/*
 * Chooses the DataTemplate for each entry in the preview list from the Type of an IPreview item.
 * It reads the list versions of the Image, Audio, Video and Document templates from the owning
 * Preview control. It mirrors the content selector, but uses the list templates so that entries
 * can look different from the main view.
 */
using System.Windows;
using System.Windows.Controls;
using CYSAREX.Preview.Controls;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace CYSAREX.Preview.Selectors.DataTemplateSelectors
{
    public class PreviewListDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Has to be set to the owning Preview control before WPF asks for a template; otherwise a
        /// recognised FileType leads to a NullReferenceException.
        /// </summary>
        internal Controls.Preview _preview;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IPreview ip)
            {
                switch (ip.Type)
                {
                    case FileType.Image:
                        return _preview.PreviewListImageTemplate;

                    case FileType.Audio:
                        return _preview.PreviewListAudioTemplate;

                    case FileType.Video:
                        return _preview.PreviewListVideoTemplate;

                    case FileType.Document:
                        return _preview.PreviewListDocumentTemplate;
                }
            }

            // A null result means the selector picks no template for objects that are not IPreview
            // or for types it does not handle.
            return null;
        }
    }
}
