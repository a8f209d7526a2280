/*
 * Draws ImageSource as the fill of a rounded rectangle that covers the element's render size,
 * using BorderCorner as both corner radii. Nothing is drawn while ImageSource is null.
 */
using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.Controls
{
    public class ImageFrameStroke : FrameworkElement
    {
        public static readonly DependencyProperty BorderCornerProperty = DependencyProperty.Register(nameof(BorderCorner),
            typeof(double), typeof(ImageFrameStroke), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(nameof(ImageSource),
            typeof(ImageSource), typeof(ImageFrameStroke), new PropertyMetadata(null));

        /// <summary>
        /// The pen has no brush, so the rectangle gets no visible outline and only the image fill
        /// shows.
        /// </summary>
        private Pen _pen = new Pen();

        public double BorderCorner
        {
            get { return (double)GetValue(BorderCornerProperty); }
            set { SetValue(BorderCornerProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ImageSource != null)
            {
                // An ImageBrush with its default Fill stretch scales the image to the whole
                // rectangle, ignoring its aspect ratio.
                drawingContext.DrawRoundedRectangle(new ImageBrush(ImageSource),
                    _pen, new Rect(0, 0, RenderSize.Width, RenderSize.Height), BorderCorner, BorderCorner);
            }
        }
    }
}
