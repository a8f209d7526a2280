/*
 * Code-behind for the calendar view: it loads the XAML layout and then sets CalendarVM.Instance as
 * the DataContext, so every binding in the view resolves against that object.
 */
using System.Windows;
using System.Windows.Controls;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.ViewModels.Manager.Calendar;

namespace ICloudRecovery.Module.Views.Manager.Calendar
{
    /// <summary>
    /// Interaction logic for CalendarView.xaml
    /// </summary>
    public partial class CalendarView : UserControl
    {
        public CalendarView()
        {
            InitializeComponent();
            this.DataContext = CalendarVM.Instance;
        }
    }
}
