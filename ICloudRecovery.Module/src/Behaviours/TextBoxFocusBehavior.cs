/*
 * Drives keyboard focus into a TextBox from the bindable IsFocused property and keeps the caret at
 * the end of the text. Setting IsFocused to true records a pending request and queues a focus
 * attempt on the dispatcher at ContextIdle. The attempt acts only once the box is loaded, visible
 * and enabled, and a request that could not be met is retried when the box becomes visible. A
 * change to IsResetCaret, and every GotFocus, moves the caret after the last character. The
 * behavior also writes an attached IsClick value onto the box: true after a mouse or touch press
 * on it, and false after a text change or loss of focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class TextBoxFocusBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Set by OnLoaded and not cleared afterwards. TryFocusAssociatedObject will not focus the
        /// box until it is true.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// A local copy of the IsClick value last written to the box, used to skip repeated writes
        /// of the same value.
        /// </summary>
        private bool _isClick;
        /// <summary>
        /// True while IsFocused is true and focus has not yet landed on the box.
        /// </summary>
        private bool _pendingFocusRequest;
        /// <summary>
        /// Written onto the TextBox itself by the handlers below, not onto the behavior.
        /// </summary>
        public static readonly DependencyProperty IsClickProperty =
           DependencyProperty.RegisterAttached("IsClick", typeof(bool), typeof(TextBoxFocusBehavior), new PropertyMetadata(false));

        public static bool GetIsClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsClickProperty);
        }

        public static void SetIsClick(DependencyObject obj, bool value)
        {
            obj.SetValue(IsClickProperty, value);
        }

        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register("IsFocused", typeof(bool), typeof(TextBoxFocusBehavior), new PropertyMetadata(false, OnPropertyChangedCallback));
        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            set { SetValue(IsFocusedProperty, value); }
        }

        /// <summary>
        /// The new value is never read, so any change, from true to false or from false to true,
        /// resets the caret.
        /// </summary>
        public static readonly DependencyProperty IsResetCaretProperty = DependencyProperty.Register("IsResetCaret", typeof(bool), typeof(TextBoxFocusBehavior), new PropertyMetadata(false, OnPropertyChangedCallback));
        public bool IsResetCaret
        {
            get { return (bool)GetValue(IsResetCaretProperty); }
            set { SetValue(IsResetCaretProperty, value); }
        }

        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBoxFocusBehavior control))
            {
                return;
            }
            try
            {
                // Changes made before the behavior is attached are dropped here. IsFocused is
                // picked up later, because OnLoaded calls RequestFocus, which reads the current
                // value.
                if (control.AssociatedObject == null)
                {
                    return;
                }
                if (e.Property == IsFocusedProperty)
                {
                    if (e.NewValue is bool state && state)
                    {
                        control.RequestFocus();
                    }
                    else
                    {
                        // Setting IsFocused to false cancels a queued attempt, because
                        // TryFocusAssociatedObject checks this flag before acting. It does not
                        // take focus away from the box.
                        control._pendingFocusRequest = false;
                    }
                }
                else if (e.Property == IsResetCaretProperty)
                {
                    // The caret goes to the text length, for example 5 for "hello", or 0 when Text
                    // is null.
                    control.AssociatedObject.CaretIndex = control.AssociatedObject.Text?.Length ?? 0;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAttached()
        {
            // Unsubscribing first keeps each handler to a single subscription if the behavior is
            // attached again.
            OnUnloaded(null, null);
            try
            {
                AssociatedObject.Loaded += OnLoaded;
                AssociatedObject.Unloaded += OnUnloaded;
                AssociatedObject.GotFocus += OnAssociatedObjectGotFocus;
                AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
                AssociatedObject.TextChanged += OnAssociatedObjectTextChanged;
                AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
                AssociatedObject.PreviewTouchDown += OnPreviewTouchDown;
                AssociatedObject.IsVisibleChanged += OnAssociatedObjectIsVisibleChanged;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDetaching()
        {
            OnUnloaded(null, null);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AssociatedObject == null)
                {
                    return;
                }
                AssociatedObject.Loaded -= OnLoaded;
                AssociatedObject.Unloaded -= OnUnloaded;
                AssociatedObject.GotFocus -= OnAssociatedObjectGotFocus;
                AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;
                AssociatedObject.TextChanged -= OnAssociatedObjectTextChanged;
                AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
                AssociatedObject.PreviewTouchDown -= OnPreviewTouchDown;
                AssociatedObject.IsVisibleChanged -= OnAssociatedObjectIsVisibleChanged;
            }
            catch (Exception)
            {
            }
        }
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender == AssociatedObject)
            {
                if (_isClick == false)
                {
                    _isClick = true;
                    // IsClick on the box is written only when the local flag actually changes.
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
            else
            {
                if (_isClick == true)
                {
                    _isClick = false;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
        }

        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (sender == AssociatedObject)
            {
                if (_isClick == false)
                {
                    _isClick = true;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
            else
            {
                if (_isClick == true)
                {
                    _isClick = false;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
        }

        private void OnAssociatedObjectTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing clears the click state, so IsClick is true only between a press on the box
            // and the next edit or loss of focus.
            if (_isClick == true)
            {
                _isClick = false;
                SetIsClick(AssociatedObject, _isClick);
            }
        }

        private void OnAssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                AssociatedObject.CaretIndex = AssociatedObject.Text?.Length ?? 0;
            }
            catch (Exception)
            {
            }
        }

        private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the other handlers, this writes IsClick even when it is already false.
            _isClick = false;
            SetIsClick(AssociatedObject, _isClick);
        }

        private void OnAssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Retries a request that was left pending because the box was hidden when the queued
            // attempt ran.
            if (e.NewValue is bool isVisible && isVisible && _pendingFocusRequest)
            {
                RequestFocus();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            RequestFocus();
        }

        private void RequestFocus()
        {
            // The pending flag always follows the current IsFocused value, so a call made while
            // IsFocused is false clears any earlier request.
            _pendingFocusRequest = IsFocused;
            if (!_pendingFocusRequest || AssociatedObject == null)
            {
                return;
            }

            // ContextIdle runs the attempt after higher-priority dispatcher work such as layout
            // and rendering, once the box has settled its visibility and enabled state.
            AssociatedObject.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ContextIdle,
                new Action(TryFocusAssociatedObject));
        }

        private void TryFocusAssociatedObject()
        {
            if (!_pendingFocusRequest || AssociatedObject == null)
            {
                return;
            }
            // A hidden, disabled or not-yet-loaded box leaves the request pending. A later
            // visibility change or RequestFocus call tries again.
            if (!_isLoaded || !AssociatedObject.IsVisible || !AssociatedObject.IsEnabled)
            {
                return;
            }

            AssociatedObject.Focus();
            // Both logical focus and keyboard focus are requested.
            Keyboard.Focus(AssociatedObject);
            AssociatedObject.CaretIndex = AssociatedObject.Text?.Length ?? 0;
            // If neither focus check succeeded, the request stays pending for the next visibility
            // change.
            _pendingFocusRequest = !AssociatedObject.IsFocused && !AssociatedObject.IsKeyboardFocused;
        }
    }
}
