/*
 * Code-behind for the photo and video manager list, which is bound to PhotoVideoManageVM.Instance.
 * Photos are shown in groups, and each group matches an entry in vm.Groups by the DateCreated of
 * its first item. When a group's header or item area loads, handlers bind its checkbox, expand
 * toggle and item visibility to that entry. Selection changes in list are tallied per date to set
 * each group's SelectedType, and the overall counts set the PhotoVideo entry in
 * DataManageVM.DataTypeItems. A second press on a photo within 200 ms opens it through
 * ScanImageCommand, and thumbnails are read from disk as containers are arranged, with a resource
 * image as the fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.Manager.PhotoVideo;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;

namespace ICloudRecovery.Module.Views.Manager.PhotoVideo
{
    /// <summary>
    ///     Interaction logic for PhotoVideoManageView.xaml
    /// </summary>
    public partial class PhotoVideoManageView : UserControl
    {
        public PhotoVideoManageView()
        {
            InitializeComponent();
            this.DataContext = PhotoVideoManageVM.Instance;
        }

        /// <summary>
        /// Counts presses on photo tiles. An even count reached before a 200 ms timer resets it to
        /// 0 marks a double click.
        /// </summary>
        private int i;
        /// <summary>
        /// Set true when a double click is detected, and cleared again whenever a press's timer
        /// ticks.
        /// </summary>
        private bool hasDoubleClick = false;
        /// <summary>
        /// The PhotoModel under the most recent press. It is assigned on every press, whether or
        /// not that press completes a double click.
        /// </summary>
        PhotoModel currentModel;

        /// <summary>
        /// Runs when a group header loads. The header's DataContext is a CollectionViewGroup rather
        /// than the group model, so the bindings below name the vm.Groups entry as their explicit
        /// Source. If any step fails (no GroupItem ancestor, an empty group, no view model or
        /// groups, no date match), the header is left unbound.
        /// </summary>
        private void DocPanel_Loaded(object sender, RoutedEventArgs e)
        {
            //先获取当前组件DataContext 即当前对象
            var element = sender as DependencyObject;
            var objItem = VisualTreeHelperEx.GetParentObject<GroupItem>(element);
            if (objItem == null)
            {
                return;
            }

            var objView = objItem.DataContext as CollectionViewGroup;
            if (objView == null)
            {
                return;
            }

            if (objView.ItemCount <= 0)
            {
                return;
            }

            var objPhoto = objView.Items[0] as PhotoModel;
            if (objPhoto == null)
            {
                return;
            }

            var vm = this.DataContext as PhotoVideoManageVM;
            if (vm == null)
            {
                return;
            }

            if (vm.Groups == null)
            {
                return;
            }

            // Groups are matched by DateCreated equality with the first item. If several entries
            // share a date, Find returns the earliest one in the list.
            var group = vm.Groups.Find((p) => { return p.DateCreated == objPhoto.DateCreated; });
            if (group == null)
            {
                return;
            }

            var cb = VisualTreeHelperEx.GetChildObject<ExCheckBox>(sender as DependencyObject, "cb");
            if (cb != null)
            {
                // TwoWay, so ticking the header checkbox writes the group's SelectedType, and
                // later changes to SelectedType show on the checkbox.
                var binding1 = new Binding("SelectedType");
                binding1.Source = group;
                binding1.Mode = BindingMode.TwoWay;
                cb.SetBinding(ExCheckBox.SelectTypeProperty, binding1);
            }

            var tgBtn = VisualTreeHelperEx.GetChildObject<ToggleButton>(sender as DependencyObject, "tgBtn");
            if (tgBtn != null)
            {
                // OneWay: the toggle reflects GroupItemsVisible, but clicking it does not write
                // back through this binding.
                var binding2 = new Binding("GroupItemsVisible");
                binding2.Source = group;
                binding2.Mode = BindingMode.OneWay;
                tgBtn.SetBinding(ToggleButton.IsCheckedProperty, binding2);
            }
        }

        /// <summary>
        /// Detects a double click on a photo tile by counting presses against a short timer,
        /// because the press event itself carries no double-click information here.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ctrl = sender as FileImage;
            var vm = this.DataContext as PhotoVideoManageVM;
            var objPhoto = ctrl.DataContext as PhotoModel;
            currentModel = objPhoto;
            i++;
            // Each press creates its own timer. After 200 ms it ticks once, disables itself and
            // clears the counter and the flag.
            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;
                this.i = 0;
                this.hasDoubleClick = false;
            };
            timer.IsEnabled = true;
            // Example: the first press makes i equal 1 (odd), so it only starts a timer. A second
            // press within 200 ms makes i equal 2 and enters this branch. If the second press
            // comes later, the first timer has already reset i to 0, so the press counts as 1
            // again.
            if (i % 2 == 0)
            {
                timer.IsEnabled = false;
                this.i = 0;
                this.hasDoubleClick = true;

                // The command receives the current view of the photoVideoView resource, the
                // clicked photo and the PhotoVideo tag, under the keys context1 to context3.
                var model = (this.Resources["photoVideoView"] as CollectionViewSource).View as ListCollectionView;
                var dic = new Dictionary<string, object>();
                dic.Add("context1", model);
                dic.Add("context2", objPhoto);
                dic.Add("context3", "PhotoVideo");
                vm.ScanImageCommand.Execute(dic);
            }
        }

        /// <summary>
        /// Keeps two selection summaries in step with list: the PhotoVideo entry in
        /// DataManageVM.DataTypeItems, and the SelectedType of each date group touched by this
        /// change.
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            uint countSelect = 0;
            uint countSelectTotal = 0;
            // Maps each affected DateCreated to the number of its items that are now selected.
            var dic = new Dictionary<DateTime, uint>();

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                // The dates of deselected items are seeded with 0, so a group whose last selected
                // item was removed is still visited and can drop to UnSelect.
                foreach (PhotoModel m in e.RemovedItems)
                {
                    if (!dic.ContainsKey(m.DateCreated))
                    {
                        dic.Add(m.DateCreated, 0);
                    }
                }
            }

            {
                //源数据
                var model = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == DataManageType.PhotoVideo);
                // The overall state compares the selection count with the total number of items in
                // list. With 10 items, 0 selected gives UnSelect, 10 gives AllSelect and 4 gives
                // PartSelect.
                if (model != null && list != null)
                {
                    countSelect = (uint)(list.SelectedItems == null ? 0 : list.SelectedItems.Count);
                    countSelectTotal = (uint)(list.Items == null ? 0 : list.Items.Count);

                    if (countSelect <= 0)
                    {
                        if (model.SelectedType != DataSelectedType.UnSelect)
                        {
                            model.SelectedType = DataSelectedType.UnSelect;
                        }
                    }
                    else
                    {
                        #region 多选状态下判断按钮状态

                        // Counts the currently selected items per date, so a date seeded at 0
                        // above goes up if any of its items stay selected. This runs only when
                        // something is selected; with an empty selection, dic holds only the
                        // removed dates at 0.
                        foreach (PhotoModel m in list.SelectedItems)
                        {
                            if (dic.ContainsKey(m.DateCreated))
                            {
                                dic[m.DateCreated]++;
                            }
                            else
                            {
                                dic.Add(m.DateCreated, 1);
                            }
                        }

                        #endregion

                        if (countSelect == countSelectTotal)
                        {
                            if (model.SelectedType != DataSelectedType.AllSelect)
                            {
                                model.SelectedType = DataSelectedType.AllSelect;
                            }
                        }
                        else
                        {
                            if (model.SelectedType != DataSelectedType.PartSelect)
                            {
                                model.SelectedType = DataSelectedType.PartSelect;
                            }
                        }
                    }
                }
            }

            var vm = this.DataContext as PhotoVideoManageVM;
            if (vm == null)
            {
                return;
            }

            // There is nothing to update when no date was tallied or there are no groups. These
            // early returns also skip the SelectAllSelecteCtlType call at the end.
            if (dic.Count <= 0 || vm.Groups == null || vm.Groups.Count <= 0)
            {
                return;
            }

            foreach (var item in dic)
            {
                var group = vm.Groups.Find((p) => { return p.DateCreated == item.Key; });
                if (group != null)
                {
                    // Example for a group of 5 items: 0 selected gives UnSelect, 5 or more gives
                    // AllSelect, and 2 gives PartSelect. Groups with no removed or selected items
                    // in this change keep their current state.
                    if (item.Value <= 0)
                    {
                        if (group.SelectedType != DataSelectedType.UnSelect)
                        {
                            group.SelectedType = DataSelectedType.UnSelect;
                        }
                    }
                    else if (item.Value >= group.Count)
                    {
                        if (group.SelectedType != DataSelectedType.AllSelect)
                        {
                            group.SelectedType = DataSelectedType.AllSelect;
                        }
                    }
                    else
                    {
                        if (group.SelectedType != DataSelectedType.PartSelect)
                        {
                            group.SelectedType = DataSelectedType.PartSelect;
                        }
                    }
                }
            }
            Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// Mirrors the item checkbox onto the PhotoModel's IsSelected. The handler below clears it
        /// on uncheck.
        /// </summary>
        private void ExCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox).DataContext as PhotoModel).IsSelected = true;
        }

        private void ExCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ((sender as CheckBox).DataContext as PhotoModel).IsSelected = false;
        }

        /// <summary>
        /// Runs when a group's item area loads. It finds the group entry the same way as
        /// DocPanel_Loaded, then binds the ItemsPresenter named ip so the items are Visible when
        /// GroupItemsVisible is true and Collapsed when it is false.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as DependencyObject;
            var objItem = VisualTreeHelperEx.GetParentObject<GroupItem>(element);
            if (objItem == null)
            {
                return;
            }

            var objView = objItem.DataContext as CollectionViewGroup;
            if (objView == null)
            {
                return;
            }

            if (objView.ItemCount <= 0)
            {
                return;
            }

            var objPhoto = objView.Items[0] as PhotoModel;
            if (objPhoto == null)
            {
                return;
            }

            var vm = this.DataContext as PhotoVideoManageVM;
            if (vm == null)
            {
                return;
            }

            if (vm.Groups == null)
            {
                return;
            }

            var group = vm.Groups.Find((p) => { return p.DateCreated == objPhoto.DateCreated; });
            if (group == null)
            {
                return;
            }

            var ip = VisualTreeHelperEx.GetChildObject<System.Windows.Controls.ItemsPresenter>(sender as DependencyObject, "ip");
            if (ip != null)
            {
                var binding3 = new Binding("GroupItemsVisible");
                binding3.Converter = new BooleanToVisibilityConverter();
                binding3.Source = group;
                binding3.Mode = BindingMode.OneWay;
                ip.SetBinding(UIElement.VisibilityProperty, binding3);
            }
        }

        /// <summary>
        /// Replaces the default wheel scrolling. Marking the event handled stops the normal scroll,
        /// and each wheel event then moves a fixed 250 units: up for a positive Delta, down
        /// otherwise, whatever the Delta's size. If no ScrollViewer is found, the event passes on
        /// unchanged.
        /// </summary>
        private void List_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = VisualTreeHelperEx.GetChildObject<ScrollViewer>(sender as FrameworkElement);
            if (scrollViewer != null)
            {
                e.Handled = true;
                if (e.Delta > 0)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 250d);
                }
                else
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 250d);
                }
            }
        }

        /// <summary>
        /// Handles the panel's measured event. For each arranged container whose DataContext is a
        /// PhotoModel, it loads the Thumbnail file into the imgPre image of the PhotoItem inside
        /// it, so this handler reads images only for arranged containers.
        /// </summary>
        private void VirtualizingGroupPanel_Measured(object sender, RoutedEventArgs e)
        {
            var ev = e.OriginalSource as VirtualizingGroupPanelMeasuredEventArgs;
            if (ev != null)
            {
                if (ev.Arranged != null && ev.Arranged.Count > 0)
                {
                    foreach (FrameworkElement item in ev.Arranged)
                    {
                        var m = item.DataContext as PhotoModel;
                        if (m != null)
                        {
                            var pi = VisualTreeHelperEx.GetChildObject<PhotoItem>(item);
                            if (pi != null)
                            {
                                pi.imgPre.Source = GetThumbImage(m.Thumbnail);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an image file. When the file is missing or cannot be opened or decoded, it returns
        /// the ICR_ImagePreview application resource instead, which is null if that resource is
        /// absent or is not a BitmapImage.
        /// </summary>
        private BitmapImage GetThumbImage(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            var image = new BitmapImage();
                            image.BeginInit();
                            // IgnoreColorProfile skips any embedded color profile while decoding.
                            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad decodes the whole stream during EndInit, so the image stays
                            // usable after the using block disposes the stream.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.StreamSource = stream;
                            image.EndInit();
                            // Freezing makes the bitmap read-only and usable from any thread.
                            image.Freeze();
                            return image;
                        }
                        catch (Exception)
                        {
                            return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                        }
                    }
                }
                catch (Exception)
                {
                    return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                }
            }
            else
            {
                return Application.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
            }
        }
    }
}
