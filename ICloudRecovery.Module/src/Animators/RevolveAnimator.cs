/*
 * Attached properties that spin a FrameworkElement endlessly. StartAnimator sets a new
 * RotateTransform, places its pivot through RenderTransformOrigin from X and Y, and animates Angle
 * from From to To over Duration, repeating forever. The storyboard is kept on the element in a
 * private attached property so StopAnimator can stop it. Setting IsOpen to false stops the
 * storyboard and clears RenderTransform. An element that is already loaded when IsOpen becomes
 * true starts at once without Loaded or Unloaded handlers. Only elements that were not yet loaded
 * at that moment are stopped on unload and restarted on reload.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ICloudRecovery.Module.Animators
{
    public class RevolveAnimator
    {
        /// <summary>
        /// Start angle in degrees. Null lets the animation start from the base Angle, which is 0 on
        /// the fresh RotateTransform.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
         DependencyProperty.RegisterAttached("From", typeof(double?), typeof(RevolveAnimator),
             new PropertyMetadata(null));
        public static double? GetFrom(DependencyObject dp)
        {
            return (double?)dp.GetValue(FromProperty);
        }
        public static void SetFrom(DependencyObject dp, double? value)
        {
            dp.SetValue(FromProperty, value);
        }

        /// <summary>
        /// End angle in degrees. From 0, To 360 and a 2s Duration give one full clockwise turn
        /// every two seconds, snapping back to 0 on each pass.
        /// </summary>
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.RegisterAttached("To", typeof(double?), typeof(RevolveAnimator),
                new PropertyMetadata(null));
        public static double? GetTo(DependencyObject dp)
        {
            return (double?)dp.GetValue(ToProperty);
        }
        public static void SetTo(DependencyObject dp, double? value)
        {
            dp.SetValue(ToProperty, value);
        }

        public static readonly DependencyProperty ByProperty =
            DependencyProperty.RegisterAttached("By", typeof(double?), typeof(RevolveAnimator),
                new PropertyMetadata(null));
        public static double? GetBy(DependencyObject dp)
        {
            return (double?)dp.GetValue(ByProperty);
        }
        public static void SetBy(DependencyObject dp, double? value)
        {
            dp.SetValue(ByProperty, value);
        }

        /// <summary>
        /// Read only in StartAnimator. Changing Duration, From, To, X or Y afterwards takes effect
        /// at the next start.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(Duration), typeof(RevolveAnimator),
                new PropertyMetadata(new Duration()));
        public static Duration GetDuration(DependencyObject dp)
        {
            return (Duration)dp.GetValue(DurationProperty);
        }
        public static void SetDuration(DependencyObject dp, Duration value)
        {
            dp.SetValue(DurationProperty, value);
        }

        /// <summary>
        /// Horizontal pivot as a fraction of the element's width, passed to RenderTransformOrigin.
        /// With Y at 0.5, the default 0.5 rotates about the centre, while 0 and 0 rotate about the
        /// top-left corner.
        /// </summary>
        public static readonly DependencyProperty XProperty =
            DependencyProperty.RegisterAttached("X", typeof(double), typeof(RevolveAnimator),
                new PropertyMetadata(0.5));
        public static double GetX(DependencyObject dp)
        {
            return (double)dp.GetValue(XProperty);
        }
        public static void SetX(DependencyObject dp, double value)
        {
            dp.SetValue(XProperty, value);
        }

        /// <summary>
        /// Vertical pivot as a fraction of the element's height, on the same scale as X.
        /// </summary>
        public static readonly DependencyProperty YProperty =
            DependencyProperty.RegisterAttached("Y", typeof(double), typeof(RevolveAnimator),
                new PropertyMetadata(0.5));
        public static double GetY(DependencyObject dp)
        {
            return (double)dp.GetValue(YProperty);
        }
        public static void SetY(DependencyObject dp, double value)
        {
            dp.SetValue(YProperty, value);
        }

        public static readonly DependencyProperty IsOpenProperty =
           DependencyProperty.RegisterAttached("IsOpen", typeof(bool), typeof(RevolveAnimator),
               new PropertyMetadata(false, IsOpenChanged));
        public static bool GetIsOpen(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsOpenProperty);
        }
        public static void SetIsOpen(DependencyObject dp, bool value)
        {
            dp.SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Private slot holding the storyboard that StartAnimator began for this element.
        /// </summary>
        private static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.RegisterAttached("Storyboard", typeof(Storyboard), typeof(RevolveAnimator),
                new PropertyMetadata(null));

        private static void StopAnimator(FrameworkElement element)
        {
            if (element.GetValue(StoryboardProperty) is Storyboard sb)
            {
                // Stopped without a containing object, matching the parameterless Begin in
                // StartAnimator.
                sb.Stop();
                element.ClearValue(StoryboardProperty);
            }
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            if (element == null)
                return;
            if ((bool)e.NewValue)
            {
                // An already loaded element starts immediately, and no Loaded or Unloaded handler
                // is added on this branch.
                if (element.IsLoaded)
                    StartAnimator(element);
                else
                {
                    // Handlers are attached only when the element is not loaded yet. From then on,
                    // an unload stops the animation and a reload starts it again.
                    element.Loaded += element_Loaded;
                    element.Unloaded += element_Unloaded;
                }
            }
            else
            {
                // Removing handlers that were never added does nothing, so this branch works for
                // both start paths.
                element.Loaded -= element_Loaded;
                element.Unloaded -= element_Unloaded;
                StopAnimator(element);
                element.RenderTransform = null;
            }
        }



        private static void element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                StopAnimator(element);
                element.RenderTransform = null;
            }
        }

        private static void element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
                StartAnimator(element);
        }

        private static void StartAnimator(FrameworkElement element)
        {
            StopAnimator(element);
            // The path "RenderTransform.Angle" resolves against this RotateTransform, so the
            // transform must be assigned before Begin.
            element.RenderTransform = new RotateTransform();
            // Origin is in relative units: X 0.5 and Y 0.5 on a 40x40 element pivot at (20,20).
            element.RenderTransformOrigin = new Point(GetX(element), GetY(element));

            DoubleAnimation animate = new DoubleAnimation();
            animate.From = GetFrom(element);
            animate.To = GetTo(element);
            animate.Duration = GetDuration(element);
            // Caps this animation at about 5 frames per second.
            Timeline.SetDesiredFrameRate(animate, 5);

            Storyboard sb = new Storyboard();
            Storyboard.SetTarget(animate, element);
            Storyboard.SetTargetProperty(animate, new PropertyPath("RenderTransform.Angle"));

            animate.RepeatBehavior = RepeatBehavior.Forever;
            sb.Children.Add(animate);
            element.SetValue(StoryboardProperty, sb);
            sb.Begin();
        }
    }
}
