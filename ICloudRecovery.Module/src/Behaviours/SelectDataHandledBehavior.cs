/*
 * Attaches to a Selector while it is loaded. When DisableUpDownKey is true, it swallows arrow and
 * W/A/S/D key presses at the preview stage so the control's own key handling does not act on them.
 * Loaded subscribes the preview mouse and key handlers, and Unloaded removes them. A mouse press
 * also records a click state in the control's Tag. The Tag is true for an ordinary press and false
 * for a Shift or Control press on a Border whose Tag is a ToggleButton. Any mouse move or release
 * sets it back to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class SelectDataHandledBehavior : Behavior<Selector>
    {
        public bool DisableUpDownKey
        {
            get { return (bool)GetValue(DisableUpDownKeyProperty); }
            set { SetValue(DisableUpDownKeyProperty, value); }
        }

        /// <summary>
        /// The default is false, so keys pass through unless the property is set.
        /// </summary>
        public static readonly DependencyProperty DisableUpDownKeyProperty =
            DependencyProperty.Register("DisableUpDownKey", typeof(bool), typeof(SelectDataHandledBehavior), new PropertyMetadata(false));

        protected override void OnAttached()
        {
            // Removing the preview handlers first means a second attach cannot leave them
            // subscribed twice. The handlers themselves are added only when Loaded fires.
            OnAssociatedObjectUnloaded(null, null);
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
        }

        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.PreviewMouseDown -= OnAssociatedObjectPreviewMouseDown;
            AssociatedObject.PreviewMouseMove -= OnAssociatedObjectPreviewMouseMove;
            AssociatedObject.PreviewMouseUp -= OnAssociatedObjectPreviewMouseUp;
            AssociatedObject.PreviewKeyDown -= OnAssociatedObjectPreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= OnAssociatedObjectPreviewKeyUp;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.PreviewMouseDown += OnAssociatedObjectPreviewMouseDown;
            AssociatedObject.PreviewMouseMove += OnAssociatedObjectPreviewMouseMove;
            AssociatedObject.PreviewMouseUp += OnAssociatedObjectPreviewMouseUp;
            AssociatedObject.PreviewKeyDown += OnAssociatedObjectPreviewKeyDown;
            AssociatedObject.PreviewKeyUp += OnAssociatedObjectPreviewKeyUp;
        }

        private void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AssociatedObject.Tag = true;
                // This is an exact type comparison, so a subclass of Border does not take this
                // branch.
                if (e.OriginalSource.GetType() == typeof(Border))
                {
                    var border = e.OriginalSource as Border;
                    // Either modifier counts, and holding both also matches.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        if (border.Tag is System.Windows.Controls.Primitives.ToggleButton)
                        {
                            // False marks a modifier click on a toggle button's border. Returning
                            // here skips the key handler call below.
                            AssociatedObject.Tag = false;
                            return;
                        }
                    }
                    // With null arguments, the key handler's e != null check makes it return
                    // without marking anything handled.
                    OnAssociatedObjectPreviewKeyDown(null, null);
                }
                else
                {
                    OnAssociatedObjectPreviewKeyDown(null, null);
                }
            }
            catch
            { }
        }

        private void OnAssociatedObjectPreviewMouseMove(object sender, MouseEventArgs e)
        {
            AssociatedObject.Tag = null;
        }

        private void OnAssociatedObjectPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.Tag = null;
        }

        private void OnAssociatedObjectPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DisableUpDownKey && e != null)
            {
                // The eight keys are the four arrows and W, A, S, D. Setting Handled in the
                // preview stage means the bubbling KeyDown reaches the control already handled, so
                // the control's ordinary handlers do not process it.
                if (e.Key == Key.Up
                    || e.Key == Key.Down
                    || e.Key == Key.Left
                    || e.Key == Key.Right
                    || e.Key == Key.W
                    || e.Key == Key.A
                    || e.Key == Key.S
                    || e.Key == Key.D)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void OnAssociatedObjectPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (DisableUpDownKey && e != null)
            {
                // Key release is swallowed under the same condition, so ordinary KeyUp handlers
                // never see these keys either.
                if (e.Key == Key.Up
                    || e.Key == Key.Down
                    || e.Key == Key.Left
                    || e.Key == Key.Right
                    || e.Key == Key.W
                    || e.Key == Key.A
                    || e.Key == Key.S
                    || e.Key == Key.D)
                {
                    e.Handled = true;
                    return;
                }
            }
        }
    }
}
