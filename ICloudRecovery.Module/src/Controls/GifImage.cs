/*
 * Plain data types with no logic of their own. They are event arguments that carry an exception
 * through a routed event, a bundle of web request, buffer and streams for reading a response, and
 * one frame with its delay, path, bitmap and stream.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using TS.Json;
using log4net;
using TS.Common.Helper;

namespace ICloudRecovery.Module.Controls
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {

        /// <summary>
        /// The constructor does not set this field, so it stays null unless it is assigned after
        /// construction.
        /// </summary>
        public Exception ErrorException;

        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
        }
    }

    internal class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

    public class ImageFrame
    {
        public int Delay { get; set; }
        public string Path { get; set; }
        public BitmapSource BSource { get; set; }
        public Stream Stream { get; set; }
    }
}
