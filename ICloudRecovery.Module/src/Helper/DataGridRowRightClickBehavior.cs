/*
 * Provides an attached Command property for a DataGrid: when the right button is released over a
 * row, that row is selected and the command runs with the row's data item as parameter. Setting
 * the property on a DataGrid subscribes to PreviewMouseRightButtonUp, and setting it to null
 * unsubscribes. On other element types it has no effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    public static class DataGridRowRightClickBehavior
    {
        public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached(
        "Command",
        typeof(ICommand),
        typeof(DataGridRowRightClickBehavior),
        new PropertyMetadata(default(ICommand), OnCommandChanged));

        public static void SetCommand(DependencyObject d, ICommand value)
        {
            d.SetValue(CommandProperty, value);
        }

        public static ICommand GetCommand(DependencyObject d)
        {
            return (ICommand)d.GetValue(CommandProperty);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DataGrid dataGrid)
            {
                // Detaching first keeps one subscription per grid when the command is changed
                // repeatedly, since removing a handler that was never added does nothing.
                dataGrid.PreviewMouseRightButtonUp -= OnPreviewMouseRightButtonUp; // 移除之前的处理程序            
                if (e.NewValue != null)
                {
                    dataGrid.PreviewMouseRightButtonUp += OnPreviewMouseRightButtonUp;
                }
            }
        }

        private static void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;            
            var hit = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
            if (hit.VisualHit != null)
            {              
                // The enclosing DataGridRow is looked up from the hit visual; when none is found,
                // the event is left unhandled.
                var destHitObj = VisualTreeHelperEx.GetParentObject<DataGridRow>(hit.VisualHit);
                if (destHitObj != null)
                {
                    destHitObj.IsSelected = true;
                    var command = GetCommand(dataGrid);
                    var item = destHitObj.Item;
                    if (command != null && command.CanExecute(item))
                    {
                        command.Execute(item);
                    }
                    // Marked handled whenever a row was hit, even if the command is absent or
                    // CanExecute returns false.
                    e.Handled = true;
                }
            }

        }
    }
}
