/*
 * Mirrors a PasswordBox's text into a bindable attached Password property and back. Setting Attach
 * to true subscribes the box's PasswordChanged and GotFocus events. Each edit then copies the
 * box's Password into the attached property, and a change to the attached property, such as one
 * from a binding, is written into the box. The private IsUpdating flag is set only around that
 * copy and breaks the loop between the two directions. On focus, a non-public Select method found
 * by reflection is invoked on the box.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Behaviours
{
    public static class PasswordBoxBehavior
    {
        /// <summary>
        /// The default is the empty string, so a box whose binding never supplies a value is not
        /// written to by OnPasswordPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string),
            typeof(PasswordBoxBehavior), new PropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", 
            typeof(bool), typeof(PasswordBoxBehavior), new PropertyMetadata(false, Attach));

        /// <summary>
        /// A per-box flag that is true only while PasswordChanged pushes the box's text into
        /// Password.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxBehavior));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // The handler is removed before the write and re-added after it, so assigning Password
            // here does not raise a PasswordChanged that copies the value straight back. Re-adding
            // also leaves the box subscribed even if Attach was never set.
            passwordBox.PasswordChanged -= PasswordChanged;
            // When the change came from the box itself, the box already holds this text, so it is
            // not assigned again.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // Removing the handlers before adding them keeps a single subscription when Attach
                // is set to true more than once.
                passwordBox.PasswordChanged -= PasswordChanged;
                passwordBox.PasswordChanged += PasswordChanged;
                passwordBox.GotFocus -= OnPasswordBoxGotFocus;
                passwordBox.GotFocus += OnPasswordBoxGotFocus;
            }
            else
            {
                passwordBox.PasswordChanged -= PasswordChanged;
                passwordBox.GotFocus -= OnPasswordBoxGotFocus;
            }
        }

        private static void OnPasswordBoxGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var passwordBox = sender as PasswordBox;
                var method = passwordBox?.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                if (method == null)
                {
                    return;
                }
                // The arguments are the password length and zero, for example (8, 0) for eight
                // characters. Read as start and length, this is an empty selection after the last
                // character. Any failure, including a missing method, ends silently.
                method.Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
            }
            catch (Exception)
            {
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // IsUpdating is set before Password so that OnPasswordPropertyChanged, which runs
            // inside SetPassword, skips writing the value back to the box.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
