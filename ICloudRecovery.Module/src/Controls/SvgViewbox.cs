/*
 * Renders an SVG like its SharpVectors base, but when building the drawing throws, it substitutes
 * the drawing group from the ICR_DefaultImageDrawingImage resource.
 */
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using System;
using System.Windows;
using System.Windows.Media;

namespace ICloudRecovery.Module.Controls
{
    public class SvgViewbox : SharpVectors.Converters.SvgViewbox
    {
        protected override DrawingGroup CreateDrawing(Uri svgSource, WpfDrawingSettings settings)
        {
            DrawingGroup group = null;
            try
            {
                group = base.CreateDrawing(svgSource, settings);
            }
            catch(Exception ex)
            {
                var drawingImage = App.Current.FindResource("ICR_DefaultImageDrawingImage") as DrawingImage;
                if (drawingImage != null)
                    if (drawingImage.Drawing is DrawingGroup)
                        group = drawingImage.Drawing as DrawingGroup;
            }
            // If that resource's drawing is not a DrawingGroup, null is returned.
            return group;
        }
    }
}
