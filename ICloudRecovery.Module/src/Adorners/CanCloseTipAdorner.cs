/*
 * Shows a closable tip box over an element through WPF's adorner layer, driven by attached
 * properties set on that element. Setting IsShow to true builds a CanCloseTipAdorner and adds it
 * to the element's adorner layer, waiting for the element's Loaded event when no layer exists yet;
 * setting it false removes the adorner. Each new adorner stamps a fresh Guid into the element's
 * read-only Id property, and GetAdorner finds an adorner by matching that Id, so only the most
 * recently built adorner for an element is found. Tip, size, alignment and margin are read once in
 * the constructor, so later changes do not affect an adorner already shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace ICloudRecovery.Module.Adorners
{
    /// <summary>
    /// Hosts a single Border as its only visual child; the border holds a two-row Grid with the
    /// close image on top and the tip below.
    /// </summary>
    public class CanCloseTipAdorner : Adorner
    {
        public CanCloseTipAdorner(UIElement adornedElement) : base(adornedElement)
        {
            Id = Guid.NewGuid().ToString();
            // Width and height come from the attached properties (20 each by default) and fix the
            // box size; ArrangeOverride reuses them.
            _width = GetWidth(adornedElement);
            _height = GetHeight(adornedElement);
            // Writing the new Id onto the element makes GetAdorner match this instance; any
            // earlier adorner on the same element stops being found from here on.
            adornedElement.SetValue(IdPropertyKey, Id);
            BrushConverter brushConverter = new BrushConverter();
            // Keeps the box in step with the element's visibility, so hiding the element collapses
            // the border.
            adornedElement.IsVisibleChanged += new DependencyPropertyChangedEventHandler(element_IsVisibleChanged);
            _border = new Border()
            {
                HorizontalAlignment = GetHorizontalAlignment(adornedElement),
                VerticalAlignment = GetVerticalAlignment(adornedElement),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)brushConverter.ConvertFromString("#9D9D9D"),
                Background = (Brush)brushConverter.ConvertFromString("#FFFFFF"),
                Width = _width,
                Height = _height
            };
            // The adorner takes the border's alignment and its margin from the attached Margin,
            // which places the box relative to the element.
            VerticalAlignment = _border.VerticalAlignment;
            HorizontalAlignment = _border.HorizontalAlignment;
            this.Margin = GetMargin(adornedElement);
            var panel = new Grid();
            // Row 0 sizes to the close image; row 1 takes the remaining height for the tip.
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            
            var img = new Image()
            {
                Source = (DrawingImage)App.Current.FindResource("ICR_CloseDrawingImage"),
                Width = 7,
                Height = 7,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 3, 3, 0),
                Cursor = Cursors.Hand
            };
            // Setting IsShow false lets its change callback remove the adorner; if IsShow was
            // already false, no callback runs, so the handler looks the adorner up and removes it
            // itself.
            img.MouseLeftButtonDown += (sender, e) =>
           {
               SetIsShow(adornedElement, false);
               var adorner = GetAdorner(adornedElement);
               if (adorner == null)
                   return;
               AdornerLayer.GetAdornerLayer(adornedElement).Remove(adorner);
           };
            panel.Children.Add(img);
            var tip = GetTip(adornedElement);
            // A UIElement tip is hosted as is. Anything else is shown as text; a null Tip (the
            // default) shows none.
            if (tip is UIElement tipUiElement)
            {
                Grid.SetRow(tipUiElement, 1);
                panel.Children.Add(tipUiElement);
            }
            else
            {
                // The text wraps inside the fixed box width; a null tip leaves the block empty.
                var textBlock = new TextBlock()
                {
                    Text = tip?.ToString(),
                    FontSize = 11,
                    Foreground = (Brush)brushConverter.ConvertFromString("#111111"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(10, 0, 10, 6)
                };
                Grid.SetRow(textBlock, 1);
                panel.Children.Add(textBlock);
            }
            _border.Child = panel;
            AddVisualChild(_border);
        }

        /// <summary>
        /// There is one visual child, so every index returns the border.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _border;
        }

        protected override int VisualChildrenCount => 1;

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The size offered by layout is ignored, and the box is arranged at the attached Width
            // and Height, for example 20 by 20 when neither is set.
            finalSize = new Size(_width, _height);
            _border.Arrange(new Rect(finalSize));
            return base.ArrangeOverride(finalSize);
        }

        public static string GetId(DependencyObject obj)
        {
            // Returns null when no adorner has stamped the element yet.
            return obj.GetValue(IdProperty)?.ToString();
        }

        /// <summary>
        /// Each new adorner sets this value through the key; readers go through IdProperty.
        /// </summary>
        public static readonly DependencyPropertyKey IdPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "Id", typeof(string), typeof(CanCloseTipAdorner),
            new PropertyMetadata(default(string)));

        public static DependencyProperty IdProperty =
            IdPropertyKey.DependencyProperty;



        /// <summary>
        /// The default is null, and any object is accepted; the constructor decides whether it is
        /// hosted as an element or shown as text.
        /// </summary>
        public static readonly DependencyProperty TipProperty =
            DependencyProperty.RegisterAttached("Tip", typeof(object), typeof(CanCloseTipAdorner), new PropertyMetadata(default(string)));

        public static object GetTip(DependencyObject obj)
        {
            return obj.GetValue(TipProperty);
        }

        public static void SetTip(DependencyObject obj, object value)
        {
            obj.SetValue(TipProperty, value);
        }



        /// <summary>
        /// Both alignments default to Center.
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.RegisterAttached("VerticalAlignment", typeof(VerticalAlignment), typeof(CanCloseTipAdorner), new PropertyMetadata(VerticalAlignment.Center));

        public static VerticalAlignment GetVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(VerticalAlignmentProperty);
        }

        public static void SetVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(VerticalAlignmentProperty, value);
        }


        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("HorizontalAlignment", typeof(HorizontalAlignment), typeof(CanCloseTipAdorner), new PropertyMetadata(HorizontalAlignment.Center));

        
        public static HorizontalAlignment GetHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(HorizontalAlignmentProperty);
        }

        
        public static void SetHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(HorizontalAlignmentProperty, value);
        }





        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(CanCloseTipAdorner), new PropertyMetadata(default(Thickness)));

        public static Thickness GetMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MarginProperty, value);
        }


        /// <summary>
        /// Width and Height both default to 20 device-independent units.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(double), typeof(CanCloseTipAdorner), new PropertyMetadata(20.00));

        public static double GetWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(WidthProperty);
        }

        public static void SetWidth(DependencyObject obj, double value)
        {
            obj.SetValue(WidthProperty, value);
        }

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.RegisterAttached("Height", typeof(double), typeof(CanCloseTipAdorner), new PropertyMetadata(20.00));

        public static double GetHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(HeightProperty);
        }

        public static void SetHeight(DependencyObject obj, double value)
        {
            obj.SetValue(HeightProperty, value);
        }



        public string Id { get; }

        private Border _border;
        private double _width;
        private double _height;



        /// <summary>
        /// Changes to this value drive showing and hiding through IsShowChangedCallBack; setting
        /// the same value again raises no callback.
        /// </summary>
        public static readonly DependencyProperty IsShowProperty =
            DependencyProperty.RegisterAttached("IsShow", typeof(bool), typeof(CanCloseTipAdorner), new PropertyMetadata(default(bool), new PropertyChangedCallback(IsShowChangedCallBack)));

        public static bool GetIsShow(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsShowProperty);
        }

        public static void SetIsShow(DependencyObject obj, bool value)
        {
            obj.SetValue(IsShowProperty, value);
        }
        private static void IsShowChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements are handled, since deferring needs their Loaded event.
            if (!(d is FrameworkElement element))
                return;
            if (e.NewValue is true)
            {
              var layer=  AdornerLayer.GetAdornerLayer(element);
              // With no adorner layer yet, for example before the element is loaded into a tree
              // that has one, showing waits for Loaded.
              if (layer == null)
              {
                  RoutedEventHandler onLoaded = null;
                  onLoaded = (s1, e1) =>
                  {
                      // The handler detaches first so it runs once, then rechecks, because IsShow
                      // may have been turned off or an adorner added before the element loaded.
                      element.Loaded -= onLoaded;
                      if (!GetIsShow(element) || GetAdorner(element) != null)
                          return;
                      var adorner = new CanCloseTipAdorner(element);
                      AdornerLayer.GetAdornerLayer(element).Add(adorner);
                  };
                  element.Loaded += onLoaded;
                  return;
              }
              // No existing adorner is checked for here; the new one takes over the Id, so
              // GetAdorner will find only it.
              layer.Add(new CanCloseTipAdorner(element));

            }
            else
            {
                var adorner = GetAdorner(d);
                if (adorner == null)
                    return;
                AdornerLayer.GetAdornerLayer(element).Remove(adorner);
            }
        }

        void element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a boxed true counts as visible.
            _border.Visibility = Equals(true,e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Searches the element's adorners for the one whose Id equals the Id now stored on the
        /// element; returns null for a non-FrameworkElement, a missing layer, or no match.
        /// </summary>
        private static CanCloseTipAdorner GetAdorner(DependencyObject d)
        {
            if (d is FrameworkElement frameworkElement)
            {
                var layer = AdornerLayer.GetAdornerLayer(frameworkElement);
                if (layer != null)
                {
                    var adorners = layer.GetAdorners(frameworkElement);
                    if (adorners != null)
                    {
                        foreach (var adorner in adorners)
                        {
                            if (adorner is CanCloseTipAdorner tipAdorner && tipAdorner.Id == GetId(frameworkElement))
                                return tipAdorner;
                        }
                    }
                }
            }

            return null;
        }
    }
}
