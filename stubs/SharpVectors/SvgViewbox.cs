// Stand-in for SharpVectors (SVG for WPF): SvgViewbox shows the SVG named by Source. The Svg package renders
// the file to a bitmap, which is handed to WPF as an ImageDrawing.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
    }
}

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Uri), typeof(SvgViewbox), new PropertyMetadata(null, OnSourceChanged));

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewbox = (SvgViewbox)d;
            var drawing = e.NewValue == null ? null : viewbox.CreateDrawing((Uri)e.NewValue, new WpfDrawingSettings());
            viewbox.Child = drawing == null ? null : new Image { Source = new DrawingImage(drawing) };
        }

        /// <summary>
        /// The settings are ignored and the SVG is drawn to a bitmap at its own size, so scaling in
        /// the Viewbox enlarges pixels; the library builds vector drawings that honour the
        /// settings.
        /// </summary>
        protected virtual DrawingGroup CreateDrawing(Uri svgSource, WpfDrawingSettings settings)
        {
            Stream stream = svgSource.IsAbsoluteUri && svgSource.IsFile
                ? File.OpenRead(svgSource.LocalPath)
                : Application.GetResourceStream(svgSource).Stream;
            using (stream)
            using (var bitmap = Svg.SvgDocument.Open<Svg.SvgDocument>(stream).Draw())
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                var image = BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                var group = new DrawingGroup();
                group.Children.Add(new ImageDrawing(image, new Rect(0, 0, image.Width, image.Height)));
                return group;
            }
        }
    }
}
