/*
 * This dialog collects an iCloud verification code. It passes text changes and key presses to the
 * view model's commands and moves keyboard focus to the matching code box. It tracks one view
 * model and its DeviceCode and SMSCode objects through their PropertyChanged events. It attaches
 * on Loaded and on DataContext changes, and detaches everything on Closed. Focus goes to the box
 * with Uid "1" for device codes or "2" for SMS codes. This happens on load, when CodeType changes,
 * or when a code object's IsFocused becomes true.
 */
using ICloudRecovery.Module.Model.iCloud;
using ICloudRecovery.Module.ViewModels.RecoverFromiCloud;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ICloudRecovery.Module.Views.RecoverFromiCloud
{
    /// <summary>
    /// iCloudCodeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class iCloudCodeDialog : Window
    {
        /// <summary>
        /// Holds the view model currently subscribed to, or null when detached. The two code fields
        /// keep the objects that were subscribed, so their handlers can later be removed from those
        /// same instances.
        /// </summary>
        private iCloudCodeDialogVM _attachedViewModel;
        private ICloudCodeInfo _attachedDeviceCode;
        private ICloudCodeInfo _attachedSmsCode;
        public iCloudCodeDialog()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.Closed += OnClosed;
            this.DataContextChanged += OnDataContextChanged;
        }
        /// <summary>
        /// The event args are the command parameter. Nothing runs if DataContext is not an
        /// iCloudCodeDialogVM, the command is null, or CanExecute returns false.
        /// </summary>
        private void CodeTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.DataContext is iCloudCodeDialogVM vm && vm.ExecuteCodeTextChanged != null)
            {
                if (vm.ExecuteCodeTextChanged.CanExecute(e))
                {
                    vm.ExecuteCodeTextChanged.Execute(e);
                }
            }
        }
        /// <summary>
        /// Uses the same pattern as text changes, so the view model sees key presses before the
        /// TextBox handles them.
        /// </summary>
        private void CodeTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.DataContext is iCloudCodeDialogVM vm && vm.ExecuteCodeKeyDown != null)
            {
                if (vm.ExecuteCodeKeyDown.CanExecute(e))
                {
                    vm.ExecuteCodeKeyDown.Execute(e);
                }
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachViewModel(this.DataContext as iCloudCodeDialogVM);
            FocusCurrentCodeTextBox();
        }
        private void OnClosed(object sender, EventArgs e)
        {
            DetachViewModel();
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AttachViewModel(e.NewValue as iCloudCodeDialogVM);
        }
        /// <summary>
        /// Re-attaching the same instance does nothing, so Loaded after a DataContext change does
        /// not subscribe twice. A different view model first fully detaches the old one; null
        /// leaves the dialog detached.
        /// </summary>
        private void AttachViewModel(iCloudCodeDialogVM vm)
        {
            if (ReferenceEquals(_attachedViewModel, vm))
            {
                return;
            }
            DetachViewModel();
            if (vm == null)
            {
                return;
            }
            _attachedViewModel = vm;
            _attachedViewModel.PropertyChanged += OnViewModelPropertyChanged;
            AttachDeviceCode(_attachedViewModel.DeviceCode);
            AttachSmsCode(_attachedViewModel.SMSCode);
        }
        /// <summary>
        /// Passing null to the attach helpers unsubscribes from the old code objects before the
        /// view model reference is cleared.
        /// </summary>
        private void DetachViewModel()
        {
            if (_attachedViewModel == null)
            {
                return;
            }
            _attachedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            AttachDeviceCode(null);
            AttachSmsCode(null);
            _attachedViewModel = null;
        }
        /// <summary>
        /// When DeviceCode or SMSCode is replaced, the subscription moves to the new object, so the
        /// old one's IsFocused is no longer watched.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_attachedViewModel == null)
            {
                return;
            }
            if (e.PropertyName == nameof(iCloudCodeDialogVM.CodeType))
            {
                FocusCurrentCodeTextBox();
                return;
            }
            if (e.PropertyName == nameof(iCloudCodeDialogVM.DeviceCode))
            {
                AttachDeviceCode(_attachedViewModel.DeviceCode);
                return;
            }
            if (e.PropertyName == nameof(iCloudCodeDialogVM.SMSCode))
            {
                AttachSmsCode(_attachedViewModel.SMSCode);
            }
        }
        /// <summary>
        /// Reacts only when IsFocused becomes true; clearing it does not move focus.
        /// </summary>
        private void OnDeviceCodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICloudCodeInfo.IsFocused)
                && sender is ICloudCodeInfo code
                && code.IsFocused)
            {
                FocusCodeTextBox("1");
            }
        }
        private void OnSmsCodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICloudCodeInfo.IsFocused)
                && sender is ICloudCodeInfo code
                && code.IsFocused)
            {
                FocusCodeTextBox("2");
            }
        }
        /// <summary>
        /// A CodeType other than SMS or Device leaves focus unchanged.
        /// </summary>
        private void FocusCurrentCodeTextBox()
        {
            if (_attachedViewModel == null)
            {
                return;
            }
            if (_attachedViewModel.CodeType == CloudCodeType.SMS)
            {
                FocusCodeTextBox("2");
                return;
            }
            if (_attachedViewModel.CodeType == CloudCodeType.Device)
            {
                FocusCodeTextBox("1");
            }
        }
        private void FocusCodeTextBox(string uid)
        {
            // The work is queued at Input priority, below Loaded and Render, so pending layout
            // runs first and a newly shown box can pass the IsVisible check.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var textBox = FindCodeTextBox(this, uid);
                if (textBox == null)
                {
                    return;
                }
                textBox.Focus();
                Keyboard.Focus(textBox);
                // Puts the caret after any existing text; a null Text gives index 0.
                textBox.CaretIndex = textBox.Text?.Length ?? 0;
            }), DispatcherPriority.Input);
        }
        /// <summary>
        /// Unsubscribing from the previous object before storing the new one means at most one
        /// device-code object raises OnDeviceCodePropertyChanged at a time.
        /// </summary>
        private void AttachDeviceCode(ICloudCodeInfo deviceCode)
        {
            if (_attachedDeviceCode != null)
            {
                _attachedDeviceCode.PropertyChanged -= OnDeviceCodePropertyChanged;
            }
            _attachedDeviceCode = deviceCode;
            if (_attachedDeviceCode != null)
            {
                _attachedDeviceCode.PropertyChanged += OnDeviceCodePropertyChanged;
            }
        }
        private void AttachSmsCode(ICloudCodeInfo smsCode)
        {
            if (_attachedSmsCode != null)
            {
                _attachedSmsCode.PropertyChanged -= OnSmsCodePropertyChanged;
            }
            _attachedSmsCode = smsCode;
            if (_attachedSmsCode != null)
            {
                _attachedSmsCode.PropertyChanged += OnSmsCodePropertyChanged;
            }
        }
        /// <summary>
        /// A depth-first search that returns the first TextBox that is visible, enabled, has the
        /// given Uid and has TabIndex 1. Hidden or disabled boxes with the same Uid are skipped.
        /// </summary>
        private TextBox FindCodeTextBox(DependencyObject root, string uid)
        {
            if (root == null)
            {
                return null;
            }
            int childCount = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is TextBox textBox
                    && textBox.IsVisible
                    && textBox.IsEnabled
                    && textBox.Uid == uid
                    && KeyboardNavigation.GetTabIndex(textBox) == 1)
                {
                    return textBox;
                }
                var result = FindCodeTextBox(child, uid);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
