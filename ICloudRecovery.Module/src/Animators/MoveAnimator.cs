/*
 * Attached properties that run an endlessly repeating vertical slide on any FrameworkElement.
 * Setting IsOpen to true subscribes to Loaded and Unloaded. StartAnimator then replaces the
 * element's RenderTransform with a TranslateTransform and animates its Y from From to To over
 * Duration. The running Storyboard is kept on the element in a private attached property so that
 * StopAnimator can find and stop it. Unloading the element, or setting IsOpen to false, stops the
 * storyboard and clears RenderTransform. Each start first stops any earlier storyboard, so
 * repeated Loaded events leave just one running.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ICloudRecovery.Module.Animators
{
    public class MoveAnimator
    {
        /// <summary>
        /// Start offset for Y in device-independent units. Null leaves the animation's From unset,
        /// so it starts from the base value of Y, which is 0 on the fresh TranslateTransform.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.RegisterAttached("From", typeof(double?), typeof(MoveAnimator),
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
        /// End offset for Y. Null with a non-null From makes the animation run from From back to
        /// the base value.
        /// </summary>
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.RegisterAttached("To", typeof(double?), typeof(MoveAnimator),
                new PropertyMetadata(null));
        public static double? GetTo(DependencyObject dp)
        {
            return (double?)dp.GetValue(ToProperty);
        }
        public static void SetTo(DependencyObject dp, double? value)
        {
            dp.SetValue(ToProperty, value);
        }

        /// <summary>
        /// Length of one pass. Like From and To, it is read only when StartAnimator runs, so a
        /// later change takes effect only at the next start.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(Duration), typeof(MoveAnimator),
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
        /// IsOpenChanged is the only change callback here, so this property is the switch that
        /// starts and stops the animation.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.RegisterAttached("IsOpen", typeof(bool), typeof(MoveAnimator),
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
        /// Private per-element slot for the storyboard that StartAnimator began. StopAnimator needs
        /// it because Stop must be called with the same element that was passed to Begin.
        /// </summary>
        private static readonly DependencyProperty ActiveStoryboardProperty =
            DependencyProperty.RegisterAttached("ActiveStoryboard", typeof(Storyboard), typeof(MoveAnimator),
                new PropertyMetadata(null));

        private static void StopAnimator(FrameworkElement element)
        {
            // Stop(element) matches Begin(element, true) in StartAnimator. Clearing the slot makes
            // a second stop do nothing.
            if (element.GetValue(ActiveStoryboardProperty) is Storyboard sb)
            {
                sb.Stop(element);
                element.ClearValue(ActiveStoryboardProperty);
            }
        }


        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            if (element == null)
                return;
            if ((bool)e.NewValue)
            {
                // The handlers are attached before the IsLoaded check so the animation restarts
                // whenever the element is loaded again. The callback runs only when the value
                // actually changes, so setting true twice cannot subscribe twice.
                element.Loaded += element_Loaded;
                element.Unloaded += element_Unloaded;
                // If the element is already loaded, Loaded will not fire for this load, so start
                // now.
                if (element.IsLoaded)
                    StartAnimator(element);
            }
            else
            {
                element.Loaded -= element_Loaded;
                element.Unloaded -= element_Unloaded;
                StopAnimator(element);
                // Dropping the TranslateTransform puts the element back at its untransformed
                // position.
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
            // A fresh TranslateTransform is needed because the property path below walks
            // RenderTransform as a TranslateTransform. Any transform set on the element earlier is
            // discarded.
            element.RenderTransform = new TranslateTransform();
            Storyboard sb = new Storyboard();
            DoubleAnimation translate = new DoubleAnimation();
            translate.From = GetFrom(element);
            translate.To = GetTo(element);
            translate.Duration = GetDuration(element);
            // Caps this animation at about 5 frames per second.
            Timeline.SetDesiredFrameRate(translate, 5);

            Storyboard.SetTarget(translate, element);
            Storyboard.SetTargetProperty(translate, new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));

            // There is no AutoReverse, so each pass jumps back to From. With From 0, To 10 and a
            // 1s Duration, the element moves down 10 units over one second, snaps back to 0 and
            // repeats.
            translate.RepeatBehavior = RepeatBehavior.Forever;
            sb.Children.Add(translate);
            element.SetValue(ActiveStoryboardProperty, sb);
            // The second argument makes the storyboard controllable, so StopAnimator can later
            // halt it with Stop(element).
            sb.Begin(element, true);
        }
    }
}
