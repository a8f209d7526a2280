/*
 * Code-behind for the contacts view. At construction it picks ContactsVM.Instance when the data
 * type selected in DataManageVM is Contacts, and MessengerVM.Instance otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;
using ICloudRecovery.Module.ViewModels.Manager.Contacts;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;

namespace ICloudRecovery.Module.Views.Manager.Contact
{
    /// <summary>
    /// Interaction logic for ContactsView.xaml
    /// </summary>
    public partial class ContactsView : UserControl
    {
        public ContactsView()
        {
            InitializeComponent();
            // A null SelectedModel makes this comparison false, so it falls through to
            // MessengerVM. The choice is made once, at construction.
            if (DataManageVM.Instance.SelectedModel?.SwitchType == DataManageType.Contacts)
            {
                this.DataContext = ContactsVM.Instance;
                return;
            }
            this.DataContext = MessengerVM.Instance;
        }
    }
}
