/*
 * Lets the user drag a window by holding the left mouse button over the attached element. On each
 * mouse move with that button down, it finds the window and calls DragMove on it. The window is
 * the element itself if it is one, otherwise an ancestor of the event source found by
 * FindVisualParent.
 */
using ICloudRecovery.Module.Helper;
using System;
using System.Windows;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class WinMoveBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseMove += OnAssociatedObjectMouseMove;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseMove -= OnAssociatedObjectMouseMove;
        }

        private void OnAssociatedObjectMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    var window = (AssociatedObject as Window) ?? e.Source.FindVisualParent<Window>();
                    // Nothing happens when no window is found, and any exception from DragMove is
                    // swallowed.
                    window?.DragMove();
                }
                catch (Exception)
                { }
            }
        }
    }
}
