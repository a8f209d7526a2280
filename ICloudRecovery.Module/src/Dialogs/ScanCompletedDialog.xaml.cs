/*
 * Shows a non-modal notice after a scan finishes, telling how many items were analysed, and flags
 * MainViewModel.IsOcclusion for as long as the window is loaded. The static Show method is the
 * only way to build it, and a small view model carries the count and formatted tip.
 */
using AppService.Component;
using AppService.Core;
using System.Windows;
using System.Windows.Input;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// ScanCompletedDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ScanCompletedDialog : Window
    {
        private ScanCompletedDialog(int num)
        {
            InitializeComponent();
            var lanSer = IoC.Get<ILanguageService>();
            // The localized ICR_ScanCompletedTip string is a format string and num fills its first
            // placeholder.
            this.DataContext = new ScanCompletedDialogVM()
            {
                Num = num,
                Tip = string.Format(lanSer.GetString("ICR_ScanCompletedTip"), num)
            };
            this.Owner = App.Current.MainWindow;
            // Binds the system close command so a close button using it closes the window.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, CloseWindow));
        }

        /// <summary>
        /// 显示对话框
        /// </summary>
        /// <param name="num">共计分析数量</param>
        public static void Show(int num)
        {
            // Show returns at once; each call opens a separate window.
            new ScanCompletedDialog(num).Show();
        }
        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //对话框遮挡问题。
            MainViewModel.Instance.IsOcclusion = true;
        }
        private void Window_Closed(object sender, System.EventArgs e)
        {
            MainViewModel.Instance.IsOcclusion = false;
        }
    }

    public class ScanCompletedDialogVM : TS.ControlLibV2.Bases.NotifyPropertyChangedBase
    {
        private int _num;
        public int Num
        {
            get { return _num; }
            set
            {
                // Both setters skip equal values, so bindings are notified only on a real change.
                if (_num == value)
                    return;

                _num = value;
                this.OnPropertyChanged("Num");
            }
        }

        private string _tip;
        public string Tip
        {
            get { return _tip; }
            set
            {
                if (_tip == value)
                    return;

                _tip = value;
                this.OnPropertyChanged("Tip");
            }
        }
    }
}
