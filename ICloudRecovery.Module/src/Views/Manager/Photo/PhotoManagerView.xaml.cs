/*
 * Code-behind for a WPF view that lists photos grouped by creation date in a virtualized panel and
 * keeps selection state in step with the PhotoManagerVM singleton. When a group header or group
 * grid loads, it finds the matching group model by the date of the group's first item and binds
 * header controls and item visibility to that model in code. Selection changes and header checkbox
 * clicks recompute SelectedType for each affected group and for the photo entry in DataManageVM.
 * Two clicks on a photo within 200 ms run ScanImageCommand, and thumbnails are read from disk as
 * the panel arranges items.
 */
using ICloudRecovery.Module.Controls;
using ICloudRecovery.Module.Helper;
using ICloudRecovery.Module.ViewModels;
using ICloudRecovery.Module.ViewModels.Manager.Photos;
using ICloudRecovery.Module.ViewModels.RecoverFromDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ICloudRecovery.Module.Views.Manager.Photo
{
    /// <summary>
    /// PhotoManagerView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoManagerView : UserControl
    {
        /// <summary>
        /// Counts clicks on photos; it goes back to 0 when a click timer ticks or when a second
        /// click is seen, so an even value marks a double click.
        /// </summary>
        int i = 0;//记录点击次数
        /// <summary>
        /// Set when a double click runs ScanImageCommand and cleared by the click timer;
        /// SelectFileDirectory only runs the single-click command while it is false.
        /// </summary>
        bool hasDoubleClick = false;//双击标记
        ListBoxAdorner myAdorner { get; set; }

        Point? myDragStartPoint { get; set; }

        /// <summary>
        /// The photo under the latest click, passed to LeftButtonSelectCommand by
        /// SelectFileDirectory.
        /// </summary>
        PhotoModel currentModel;//当前单击对象

        public PhotoManagerView()
        {
            InitializeComponent();
            // The DataContext is assigned through the dispatcher queue, so it is set only after
            // the constructor returns; until then the handlers below that test for PhotoManagerVM
            // return early.
            App.Current.Dispatcher.InvokeAsync(
                () =>
            {
                DataContext = PhotoManagerVM.Instance;
            });
        }

        private void Photo_Measured(object sender, RoutedEventArgs e)
        {
            if (DataContext is PhotoManagerVM vm)
            {
                if (e.OriginalSource is VirtualizingGroupPanelMeasuredEventArgs ags)
                {
                    if (ags.Arranged != null && ags.Arranged.Count > 0)
                    {
                        List<PhotoModel> lstItems = new List<PhotoModel>();
                        foreach (UIElement item in ags.Arranged)
                        {
                            var frameworkElement = item as FrameworkElement;
                            if (frameworkElement.DataContext is PhotoModel photo)
                            {
                                lstItems.Add(photo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The group header's DataContext is a CollectionViewGroup rather than a group model, so
        /// the bindings to the model are made here by hand. The group is found by matching the
        /// DateCreated of its first photo against vm.Groups, and any missing link in that chain
        /// quietly leaves the header unbound.
        /// </summary>
        private void DocPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var gi = VisualTreeHelperEx.GetParentObject<GroupItem>(sender as DependencyObject);
            if (gi == null)
            {
                return;
            }

            var cg = gi.DataContext as CollectionViewGroup;
            if (cg == null)
            {
                return;
            }

            if (cg.ItemCount <= 0)
            {
                return;
            }

            var objPhoto = cg.Items[0] as PhotoModel;
            if (objPhoto == null)
            {
                return;
            }

            var vm = this.DataContext as PhotoManagerVM;
            if (vm == null)
            {
                return;
            }

            if (vm.Groups == null)
            {
                return;
            }

            var photoModelGroup = vm.Groups.Find(p => p.DateCreated == objPhoto.DateCreated);
            if (photoModelGroup == null)
            {
                return;
            }

            var cb = VisualTreeHelperEx.GetChildObject<ExCheckBox>(sender as DependencyObject, "cb");
            if (cb != null)
            {
                // TwoWay lets a click on the header checkbox write the group's SelectedType back,
                // while the group's state set from code shows up on the checkbox.
                Binding cbBinding = new Binding("SelectedType");
                cbBinding.Source = photoModelGroup;
                cbBinding.Mode = BindingMode.TwoWay;
                cb.SetBinding(ExCheckBox.SelectTypeProperty, cbBinding);
            }

            var btn = VisualTreeHelperEx.GetChildObject<ToggleButton>(sender as DependencyObject, "tgBtn");
            if (btn != null)
            {
                // OneWay, so clicking the toggle changes its own check state without writing
                // GroupItemsVisible; the model value is changed elsewhere.
                Binding btnBinding = new Binding("GroupItemsVisible");
                btnBinding.Source = photoModelGroup;
                btnBinding.Mode = BindingMode.OneWay;
                btn.SetBinding(ToggleButton.IsCheckedProperty, btnBinding);
            }
        }

        /// <summary>
        /// Detects a double click with a per-click 200 ms timer: the first click makes i 1 and
        /// starts a timer whose tick resets i and hasDoubleClick; a second click inside that window
        /// makes i 2, and the even count runs the preview command.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            FileImage item = sender as FileImage;
            PhotoManagerVM pmvm = this.DataContext as PhotoManagerVM;

            PhotoModel model = item.DataContext as PhotoModel;
            currentModel = model;
            i++;

            // A new timer is made on every click, so each click starts its own 200 ms window.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += (s, e1) =>
             {
                 timer.IsEnabled = false;
                 i = 0;
                 hasDoubleClick = false;
             };
            timer.IsEnabled = true;

            if (i % 2 == 0)
            {
                timer.IsEnabled = false;
                i = 0;
                hasDoubleClick = true;
                // The view from the photoView resource is passed so the command receives the
                // photos in the sorted and grouped order the list shows, along with the clicked
                // model and the "Photo" tag.
                var view = (Resources["photoView"] as CollectionViewSource).View as ListCollectionView;

                var dic = new Dictionary<string, object>();
                dic.Add("context1", view);
                dic.Add("context2", model);
                dic.Add("context3", "Photo");

                pmvm.ScanImageCommand.Execute(dic);
            }
        }

        /// <summary>
        /// Runs the single-click selection command with the clicked photo and the list control, and
        /// does nothing while a double click is flagged.
        /// </summary>
        void SelectFileDirectory()
        {
            if (!hasDoubleClick)
            {
                PhotoManagerVM pmvm = this.DataContext as PhotoManagerVM;
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("context1", currentModel);
                dic.Add("context2", list);
                pmvm.LeftButtonSelectCommand.Execute(dic);
            }
        }

        /// <summary>
        /// Recomputes selection state for the whole photo type and for each date group touched by
        /// this change. For example, with 5 photos in one date group and 3 of them selected, that
        /// group becomes PartSelect; selecting all 5 makes it AllSelect.
        /// </summary>
        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            uint selectCount = 0;
            uint allCount = 0;

            // Per-date count of selected photos; dates of removed items are seeded with 0 so a
            // group that lost its last selected photo is still visited and set to UnSelect.
            Dictionary<DateTime, uint> objDt = new Dictionary<DateTime, uint>();
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (PhotoModel item in e.RemovedItems)
                {
                    if (!objDt.ContainsKey(item.DateCreated))
                    {
                        objDt.Add(item.DateCreated, 0);
                    }
                }
            }

            // The Photos entry in DataManageVM carries the overall state: nothing selected gives
            // UnSelect, every list item selected gives AllSelect, anything in between gives
            // PartSelect.
            var sm = DataManageVM.Instance.DataTypeItems.FirstOrDefault(x => x.SwitchType == Enum.DataManageType.Photos);


            selectCount = (uint)(this.list.SelectedItems == null ? 0 : this.list.SelectedItems.Count);
            allCount = (uint)(this.list.Items == null ? 0 : this.list.Items.Count);
            if (selectCount <= 0)
            {
                if (sm.SelectedType != Enum.DataSelectedType.UnSelect)
                {
                    sm.SelectedType = Enum.DataSelectedType.UnSelect;
                }
            }
            else
            {
                // Counts the current selection by date, adding to the zero entries seeded from
                // removed items.
                foreach (PhotoModel item in this.list.SelectedItems)
                {
                    if (objDt.ContainsKey(item.DateCreated))
                    {
                        objDt[item.DateCreated]++;
                    }
                    else
                    {
                        objDt.Add(item.DateCreated, 1);
                    }
                }

                if (selectCount == allCount)
                {
                    if (sm.SelectedType != Enum.DataSelectedType.AllSelect)
                    {
                        sm.SelectedType = Enum.DataSelectedType.AllSelect;
                    }
                }
                else
                {
                    if (sm.SelectedType != Enum.DataSelectedType.PartSelect)
                    {
                        sm.SelectedType = Enum.DataSelectedType.PartSelect;
                    }
                }
            }

            var vm = this.DataContext as PhotoManagerVM;
            if (vm == null)
            {
                return;
            }

            // Only dates present in objDt are updated; groups untouched by this change keep their
            // SelectedType.
            if (objDt.Count <= 0 || vm.Groups == null || vm.Groups.Count <= 0)
            {
                return;
            }

            foreach (var item in objDt)
            {
                var photoModelGroup = vm.Groups.Find(p => p.DateCreated == item.Key);
                if (photoModelGroup != null)
                {
                    if (item.Value <= 0)
                    {
                        if (photoModelGroup.SelectedType != Enum.DataSelectedType.UnSelect)
                        {
                            photoModelGroup.SelectedType = Enum.DataSelectedType.UnSelect;
                        }
                    }
                    else if (item.Value >= photoModelGroup.Count)
                    {
                        if (photoModelGroup.SelectedType != Enum.DataSelectedType.AllSelect)
                        {
                            photoModelGroup.SelectedType = Enum.DataSelectedType.AllSelect;
                        }
                    }
                    else
                    {
                        if (photoModelGroup.SelectedType != Enum.DataSelectedType.PartSelect)
                        {
                            photoModelGroup.SelectedType = Enum.DataSelectedType.PartSelect;
                        }
                    }
                }
            }

            // Run after every group's state has been updated in this handler.
            ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// Marking the event handled keeps the click from reaching the list item below the header.
        /// The click toggles the group between AllSelect and UnSelect; a PartSelect group becomes
        /// AllSelect.
        /// </summary>
        private void Cb_Click(object sender, RoutedEventArgs e)
        {
			e.Handled = true;
            ExCheckBox cb = sender as ExCheckBox;
            if (cb == null)
            {
                return;
            }
            var gi = VisualTreeHelperEx.GetParentObject<GroupItem>(cb);
            if (gi == null)
            {
                return;
            }

            var cg = gi.DataContext as CollectionViewGroup;
            if (cg == null)
            {
                return;
            }

            if (cg.Items == null || cg.Items.Count <= 0)
            {
                return;
            }

            List<object> allItems = new List<object>();
            foreach (var item in cg.Items)
            {
                allItems.Add(item);
            }

            var vm = this.DataContext as PhotoManagerVM;

            DateTime dt;
            // Only a group whose Name is a DateTime is handled, matched against the group models
            // by DateCreated.
            switch (cg.Name)
            {
                case DateTime _dt:
                    dt = _dt;
                    var photoModelGroup = vm.Groups.Find(p => p.DateCreated == dt);
                    if (photoModelGroup != null)
                    {
                        if (photoModelGroup.SelectedType != Enum.DataSelectedType.AllSelect)
                        {
                            photoModelGroup.SelectedType = Enum.DataSelectedType.AllSelect;
                        }
                        else
                        {
                            photoModelGroup.SelectedType = Enum.DataSelectedType.UnSelect;
                        }
                    }
                    break;
            }

            ICloudRecovery.Module.ViewModels.Common.SelectAllSelecteCtlType();
        }

        /// <summary>
        /// Binds the group's ItemsPresenter visibility to the group model's GroupItemsVisible,
        /// found by the same first-item date lookup as DocPanel_Loaded.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var gi = VisualTreeHelperEx.GetParentObject<GroupItem>(sender as DependencyObject);
            if (gi == null)
            {
                return;
            }

            var cg = gi.DataContext as CollectionViewGroup;
            if (cg == null)
            {
                return;
            }

            if (cg.ItemCount <= 0)
            {
                return;
            }

            var objPhoto = cg.Items[0] as PhotoModel;
            if (objPhoto == null)
            {
                return;
            }

            var vm = this.DataContext as PhotoManagerVM;
            if (vm == null)
            {
                return;
            }

            if (vm.Groups == null)
            {
                return;
            }

            var photoModelGroup = vm.Groups.Find(p => p.DateCreated == objPhoto.DateCreated);
            if (photoModelGroup == null)
            {
                return;
            }

            var ip = VisualTreeHelperEx.GetChildObject<ItemsPresenter>(sender as DependencyObject, "ip");
            if (ip != null)
            {
                Binding ipBinding = new Binding("GroupItemsVisible");
                ipBinding.Source = photoModelGroup;
                ipBinding.Mode = BindingMode.OneWay;
                // true maps to Visible and false to Collapsed, so a hidden group takes no space in
                // the layout.
                ipBinding.Converter = new BooleanToVisibilityConverter();
                ip.SetBinding(VisibilityProperty, ipBinding);
            }
        }

        /// <summary>
        /// Takes over wheel scrolling and moves a fixed 250 units per wheel event, whatever the
        /// size of Delta; a positive Delta scrolls up.
        /// </summary>
        private void List_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scb = VisualTreeHelperEx.GetChildObject<ScrollViewer>(sender as FrameworkElement);
            if (scb != null)
            {
                // Handled stops the default scroll from also running, which would move the list
                // twice.
                e.Handled = true;

                if (e.Delta > 0)
                {
                    scb.ScrollToVerticalOffset(scb.VerticalOffset - 250);
                }
                else
                {
                    scb.ScrollToVerticalOffset(scb.VerticalOffset + 250);
                }
            }
        }

        /// <summary>
        /// For each element the panel reports in Arranged, loads the photo's thumbnail file into
        /// the PhotoItem's imgPre image, so images are read only for arranged items. The read
        /// happens on the UI thread during the event.
        /// </summary>
        private void VirtualizingGroupPanel_Measured(object sender, RoutedEventArgs e)
        {
            if (DataContext is PhotoManagerVM vm)
            {
                if (e.OriginalSource is VirtualizingGroupPanelMeasuredEventArgs ags)
                {
                    if (ags.Arranged != null && ags.Arranged.Count > 0)
                    {
                        foreach (FrameworkElement item in ags.Arranged)
                        {
                            if (item.DataContext is PhotoModel photo)
                            {
                                var ii = VisualTreeHelperEx.GetChildObject<ICloudRecovery.Module.Controls.PhotoItem>(item);
                                if (ii != null)
                                {
                                    ii.imgPre.Source = GetThumbImage(photo.Thumbnail);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取缩略图
        /// </summary>
        /// <returns></returns>
        BitmapImage GetThumbImage(string filePath)
        {
            // A missing file, a failure opening it, or a failure decoding it all give the
            // ICR_ImagePreview application resource, which is null if that resource is not found
            // or is not a BitmapImage.
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        try
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            // OnLoad decodes the whole stream during EndInit, so the image stays
                            // valid after the using block disposes the file stream.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.StreamSource = fs;
                            bi.EndInit();
                            // Freezing makes the bitmap read-only, so it can be used from any
                            // thread.
                            bi.Freeze();
                            return bi;
                        }
                        catch (Exception)
                        {
                            return App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                        }
                    }
                }
                catch (Exception)
                {
                    return App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
                }
            }
            return App.Current.TryFindResource("ICR_ImagePreview") as BitmapImage;
        }
    }
}
