/*
 * Runs actions on the application's UI dispatcher and finds the data item shown under a point in
 * an ItemsControl. GetElementFromPoint hit-tests the point and then climbs the visual tree until
 * it reaches an item container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// UI线程调度器 帮助类
    /// </summary>
    public static class DispacherHelper
    {
        /// <summary>
        /// UI线程调度器
        /// </summary>
        /// <param name="action"></param>
        public static void DispatcherInvoke(System.Action action)
        {
            // A null action is ignored. Invoke blocks the caller until the action has run on the
            // UI thread.
            if (action != null)
                App.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Returns null when nothing is hit, when the climb reaches the ItemsControl itself before
        /// any container, or when it runs out of visual parents.
        /// </summary>
        public static object GetElementFromPoint(ItemsControl itemsControl, Point point)
        {
            // 获取点击的元素
            UIElement element = null;
            UIElement tempElement;

            if (itemsControl.InputHitTest(point) is DependencyObject dependencyObject)
            {
                // A Run is not a UIElement, so the climb starts from its parent. If that parent is
                // not a UIElement either, element stays null and the method returns null.
                if (dependencyObject is Run run)
                {
                    element = run.Parent as UIElement;
                }
                else
                {
                    element = itemsControl.InputHitTest(point) as UIElement;
                }
            }

            while (element != null)
            {
                //是否查到了控件容器 根据容器获取数据绑定的数据
                if (element == itemsControl)
                    return null;

                // ItemFromContainer returns DependencyProperty.UnsetValue for any element that is
                // not one of this control's item containers.
                if (!(itemsControl.ItemContainerGenerator.ItemFromContainer(element)
                            .Equals(DependencyProperty.UnsetValue)))
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(element);

                tempElement = (UIElement)VisualTreeHelper.GetParent(element);
                element = tempElement;
            }

            return null;
        }
    }
}
