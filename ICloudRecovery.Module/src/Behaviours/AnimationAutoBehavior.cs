/*
 * Starts and stops a Storyboard on the element the behavior is attached to, following the
 * element's load state, its visibility and the EnableAnmaition flag. OnAttached and OnDetaching
 * hook and unhook the same three element events. Loaded sets _isLoaded and points the storyboard
 * at the element. Visibility changes and flag changes both go through OnIsVisibleChanged, which
 * does nothing before Loaded has run or after Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class AnimationAutoBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.Register("Storyboard", typeof(Storyboard), typeof(AnimationAutoBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty EnableAnmaitionProperty =
            DependencyProperty.Register("EnableAnmaition", typeof(bool), typeof(AnimationAutoBehavior), new PropertyMetadata(false, OnEnableAnmaitionCallback));

        /// <summary>
        /// Set by Loaded and cleared by Unloaded; while false, visibility and flag changes are
        /// ignored, so the storyboard only starts on a loaded element.
        /// </summary>
        private bool _isLoaded;

        public Storyboard Storyboard
        {
            get { return (Storyboard)GetValue(StoryboardProperty); }
            set { SetValue(StoryboardProperty, value); }
        }

        public bool EnableAnmaition
        {
            get { return (bool)GetValue(EnableAnmaitionProperty); }
            set { SetValue(EnableAnmaitionProperty, value); }
        }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
            AssociatedObject.IsVisibleChanged += OnIsVisibleChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            AssociatedObject.IsVisibleChanged -= OnIsVisibleChanged;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _isLoaded = true;
                if (Storyboard != null)
                {
                    // Sets the target on the storyboard itself, so child animations without their
                    // own target act on the associated element; it is done on every load, before
                    // Begin.
                    Storyboard.SetTarget(Storyboard, AssociatedObject);
                }
                // Checks the element's own Visibility rather than IsVisible, so a Visible element
                // inside a collapsed parent still starts here.
                if (EnableAnmaition && AssociatedObject.Visibility == Visibility.Visible)
                {
                    Storyboard?.Begin();
                }
            }
            catch
            {
            }
        }

        private static void OnEnableAnmaitionCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }
            if (!(d is AnimationAutoBehavior animationAuto))
            {
                return;
            }
            // The flag change's own arguments are passed on, so e.NewValue is the new flag value:
            // true begins a stopped storyboard and false stops it, without looking at the
            // element's visibility.
            animationAuto.OnIsVisibleChanged(null, e);
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }
            try
            {
                if (true == (bool)e.NewValue)
                {
                    if (EnableAnmaition)
                    {
                        // Begins only from the Stopped state, so a storyboard that is already
                        // running is not restarted.
                        if (Storyboard != null && Storyboard.GetCurrentState() == ClockState.Stopped)
                        {
                            Storyboard?.Begin();
                        }
                    }
                    else
                    {
                        Storyboard?.Stop();
                    }
                }
                else
                {
                    Storyboard?.Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops Storyboard and keeps it, so a later Loaded starts it again.
        /// </summary>
        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _isLoaded = false;
                Storyboard?.Stop();
            }
            catch
            {
            }
        }
    }
}
