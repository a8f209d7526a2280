/*
 * Chooses the DataTemplate for the main preview content from the Type of an IPreview item. It
 * returns the matching Image, Audio, Video or Document template held on the owning Preview
 * control. Because the templates are read from that control each time a template is chosen,
 * changes to them take effect on the next selection.
 */
using System.Windows;
using System.Windows.Controls;
using CYSAREX.Preview.Controls;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace CYSAREX.Preview.Selectors.DataTemplateSelectors
{
    public class PreviewContentDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Must point to the owning Preview control before any template is chosen; if it is still
        /// null, a recognised FileType throws NullReferenceException.
        /// </summary>
        internal Controls.Preview _preview;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IPreview ip)
            {
                switch (ip.Type)
                {
                    case FileType.Image:
                        return _preview.PreviewContentImageTemplate;

                    case FileType.Audio:
                        return _preview.PreviewContentAudioTemplate;

                    case FileType.Video:
                        return _preview.PreviewContentVideoTemplate;

                    case FileType.Document:
                        return _preview.PreviewContentDocumentTemplate;
                }
            }

            // Items that are not IPreview, and types outside the four cases, get no template from
            // this selector.
            return null;
        }
    }
}
