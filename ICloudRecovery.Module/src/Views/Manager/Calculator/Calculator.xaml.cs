/*
 * Binds the calculator list to the shared CalculatorVM singleton and registers itself with that
 * view model on load. After each checkbox change, it recomputes the calculator entry's select
 * state in the data-type list and refreshes the overall select-all control.
 */
using ICloudRecovery.Module.ViewModels.Manager.Calculator;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ICloudRecovery.Module.Views.Manager.Calculator
{
    /// <summary>
    /// Calculator.xaml 的交互逻辑
    /// </summary>
    public partial class Calculator : UserControl
    {
        public Calculator()
        {
            InitializeComponent();
            this.DataContext = CalculatorVM.Instance;
        }

        private void GroupControl_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var item = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == Enum.DataManageType.Calculator);
            var selectedcount = CalculatorVM.Instance.FilterList.Count(x => x.IsSelected == true);
            var unselectedcount = CalculatorVM.Instance.FilterList.Count(x => x.IsSelected == false);
            var allcount = CalculatorVM.Instance.FilterList.Count;
            // Selected and unselected items are counted separately, so a mixed list falls through
            // to PartSelect (3 of 5 selected gives PartSelect). An empty list has a selected count
            // of 0, which equals allcount, so it reads as AllSelect.
            if (selectedcount == allcount)
                item.SelectedType = Enum.DataSelectedType.AllSelect;
            else if (unselectedcount == allcount)
                item.SelectedType = Enum.DataSelectedType.UnSelect;
            else
                item.SelectedType = Enum.DataSelectedType.PartSelect;
            ViewModels.Common.SelectAllSelecteCtlType();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CalculatorVM.Instance._view = this;
        }
    }
}
