/*
 * Shows a modal message dialog owned by the application's main window, which the user can drag by
 * holding the left mouse button on it. Each button's Uid decides the result: "SURE" sets
 * DialogResult to true, and any other Uid sets it to false, which closes the modal window.
 * ShowDialogBox returns whether the user confirmed, and ShowBox shows a notice with a single
 * button.
 */
using System.Windows.Input;

namespace ICloudRecovery.Module.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : BaseWindow
    {
        public MessageBox()
        {
            InitializeComponent();
            this.Owner = App.Current.MainWindow;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var uid_obj = (e.Source as System.Windows.Controls.Button).Uid;
            if (uid_obj == "CLOSE" || uid_obj == "CANCEL")
            {
                this.DialogResult = false;
            }
            else if (uid_obj == "SURE")
            {
                this.DialogResult = true;
            }

            else
            {
                this.DialogResult = false;
            }
        }

        public static bool ShowDialogBox(string msg, string sureText = "OK")
        {
            var mb = new MessageBox
            {
                runContent = { Text = msg },
                btnSure0 = { Content = sureText }
            };
            var r = mb.ShowDialog();

            // ShowDialog returns a nullable bool, so a window closed without a result counts as
            // false.
            return r==true;
        }

        public static void ShowBox(string msg)
        {
            var mb = new MessageBox();
            mb.runContent.Text = msg;
            // Swaps the two-button layout for the lone btnSure1; the dialog result is ignored.
            mb.btnCancel.Visibility = mb.btnSure0.Visibility = System.Windows.Visibility.Collapsed;
            mb.btnSure1.Visibility = System.Windows.Visibility.Visible;
            mb.ShowDialog();
        }
    }
}
