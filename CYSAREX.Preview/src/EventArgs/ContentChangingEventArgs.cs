/*
 * Routed event data for an item whose content is changing. Item is fixed when the object is built,
 * while IsError and Error stay writable afterwards, so a handler can set them.
 */
using System;
using System.Windows;
using CYSAREX.Preview.Enums;

namespace CYSAREX.Preview.EventArgs
{
    public class ContentChangingEventArgs : RoutedEventArgs
    {
        public ContentChangingEventArgs(RoutedEvent id, object item)
        {
            RoutedEvent = id;
            Item = item;
        }

        public object Item { get; }

        public bool IsError { get; set; }

        public PreviewErrorType Error { get; set; }
    }
}
