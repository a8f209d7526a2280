/*
 * Lays out the items of one group as a grid of fixed-size cells and creates containers only for
 * the cells that overlap the visible part of the enclosing scroll viewer. Measure and arrange each
 * look up the ancestor ScrollContentPresenter, ScrollViewer and GroupItem, cache them in fields,
 * and read the item count from the GroupItem's CollectionViewGroup. Each pass turns the panel's
 * vertical offset inside the presenter into a visible band, then into a range of item indexes.
 * Measure generates and inserts containers for that range and removes the rest, while arrange
 * places the realized children in row-major cells and raises Measured.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ICloudRecovery.Module.Helper
{
    /// <summary>
    /// 分组虚拟化面板
    /// </summary>
    public class VirtualizingGroupPanel : VirtualizingPanel
    {
        /// <summary>
        /// 初始化 VirtualizingGroupPanel 类的新实例。
        /// </summary>
        public VirtualizingGroupPanel()
        {

        }

        /// <summary>
        /// Cached ancestor used as the coordinate reference for the panel's vertical offset; the
        /// lookup is retried on every pass until it succeeds.
        /// </summary>
        private ScrollContentPresenter _Presenter;

        /// <summary>
        /// Cached ancestor whose ActualHeight is taken as the height of the visible window.
        /// </summary>
        private ScrollViewer _Viewer;

        /// <summary>
        /// Cached ancestor whose DataContext supplies the CollectionViewGroup and its ItemCount;
        /// while any of the three ancestors is missing, measure and arrange skip all child work.
        /// </summary>
        private GroupItem _Group;

        #region Propertys

        /// <summary>
        /// 单元宽度
        /// </summary>
        public double UnitWidth
        {
            get { return (double)this.GetValue(UnitWidthProperty); }
            set { this.SetValue(UnitWidthProperty, value); }
        }

        /// <summary>
        /// 单元高度
        /// </summary>
        public double UnitHeight
        {
            get { return (double)this.GetValue(UnitHeightProperty); }
            set { this.SetValue(UnitHeightProperty, value); }
        }

        public double HeaderHeight
        {
            get { return (double)this.GetValue(HeaderHeightProperty); }
            set { this.SetValue(HeaderHeightProperty, value); }
        }
        #endregion

        #region Attacheds

        /// <summary>
        /// Changing the cell width re-runs measure and arrange, because it changes both how many
        /// cells fit in a row and every cell's x position; default 100.
        /// </summary>
        public static readonly DependencyProperty UnitWidthProperty =
             DependencyProperty.RegisterAttached("UnitWidth", typeof(double), typeof(VirtualizingGroupPanel),
             new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty UnitHeightProperty =
             DependencyProperty.RegisterAttached("UnitHeight", typeof(double), typeof(VirtualizingGroupPanel),
             new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));


        /// <summary>
        /// Read only in arrange, to decide when to set Cleared; it has no layout flags, so changing
        /// it does not start a new layout pass.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.RegisterAttached("HeaderHeight", typeof(double), typeof(VirtualizingGroupPanel),
            new FrameworkPropertyMetadata(50.0));

        #endregion

        #region RoutedEvents

        /// <summary>
        /// Uses direct routing, so only handlers attached to this panel receive it; it is raised
        /// from ArrangeOverride after the visible children are placed.
        /// </summary>
        public static readonly RoutedEvent MeasuredRoutedEvent =
            EventManager.RegisterRoutedEvent("Measured", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(VirtualizingGroupPanel));

        public event RoutedEventHandler Measured
        {
            add { this.AddHandler(MeasuredRoutedEvent, value); }
            remove { this.RemoveHandler(MeasuredRoutedEvent, value); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns the constraint unchanged, except that an infinite height is replaced by the full
        /// grid height so the panel reports its whole scrollable extent.
        /// </summary>
        protected override Size MeasureOverride(Size objConstraint)
        {
            double dblHeight = 0.0;

            if (_Presenter == null) _Presenter = VisualTreeHelperEx.GetParentObject<ScrollContentPresenter>(this);
            if (_Presenter == null) goto finish;

            if (_Viewer == null) _Viewer = VisualTreeHelperEx.GetParentObject<ScrollViewer>(this);
            if (_Viewer == null) goto finish;

            if (_Group == null) _Group = VisualTreeHelperEx.GetParentObject<GroupItem>(this);
            if (_Group == null) goto finish;


            var objGroup = _Group.DataContext as CollectionViewGroup;

            if (objGroup != null)
            {
                var objChildren = this.InternalChildren;
                var intChildrenPerRow = CalculateChildrenPerRow(objConstraint);

                // Full height is whole rows times cell height, e.g. 10 items at 3 per row gives
                // ceil(3.33) = 4 rows, so 4 × 100 = 400.
                dblHeight = Math.Ceiling((double)objGroup.ItemCount / intChildrenPerRow) * UnitHeight;

                // Offset of the panel's top-left corner within the presenter; a negative Y means
                // the panel's top has scrolled above the viewport.
                var objPosition = this.TranslatePoint(new Point(0, 0), _Presenter);


                // The panel starts at or below the bottom of the viewport, so none of its cells
                // are visible.
                if (objPosition.Y >= _Viewer.ActualHeight)
                {
                    CleanUpItems(0, objChildren.Count);
                    goto finish;
                }

                // The whole panel lies above the top of the viewport.
                if (objPosition.Y < 0 && -objPosition.Y > dblHeight)
                {
                    CleanUpItems(0, objChildren.Count);
                    goto finish;
                }

                var dblTop = 0.0;
                var dblBottom = 0.0;

                // Visible band in panel coordinates, e.g. Y = -250 with a viewer height of 300
                // gives top 250 and bottom 550, clipped to the 400 grid height.
                if (objPosition.Y >= 0)
                {
                    dblBottom = _Viewer.ActualHeight - objPosition.Y;
                }
                else
                {
                    dblTop = -objPosition.Y;
                    dblBottom = dblTop + _Viewer.ActualHeight;
                    if (dblBottom > dblHeight) dblBottom = dblHeight;
                }


                // Index of the first item in the top visible row; with top 250 and 3 per row,
                // floor(2.5) = 2 rows, so item 6.
                int intStart = (int)(Math.Floor(dblTop / UnitHeight) * intChildrenPerRow);

                if (intStart < 0)
                {
                    intStart = 0;
                }

                // Last item of the bottom visible row; with bottom 400 this is ceil(4) × 3 - 1 =
                // 11, which the next check clips to 9 for 10 items.
                int intEnd = (int)(Math.Ceiling(dblBottom / UnitHeight) * intChildrenPerRow) - 1;

                if (intEnd >= objGroup.ItemCount)
                {
                    intEnd = objGroup.ItemCount - 1;
                }

                var objGenerator = this.ItemContainerGenerator;
                var objStartPosition = objGenerator.GeneratorPositionFromIndex(intStart);

                // Offset 0 means the start item already has a container at child Index; otherwise
                // the start item sits after that child, so new containers are inserted from Index
                // + 1.
                int intChildIndex = objStartPosition.Offset == 0
                    ? objStartPosition.Index
                    : objStartPosition.Index + 1;

                // Passing true lets the generator return containers that already exist, which come
                // back with newlyRealized false and are only measured again.
                using (objGenerator.StartAt(objStartPosition, GeneratorDirection.Forward, true))
                {
                    var objSize = new Size(this.UnitWidth, this.UnitHeight);

                    for (int intIndex = intStart; intIndex <= intEnd; intIndex++)
                    {
                        bool blnNewlyRealized = true;

                        var objContainer = objGenerator.GenerateNext(out blnNewlyRealized) as UIElement;

                        // A null container means the generator has no more items, so the loop ends
                        // early.
                        if (objContainer == null) break;

                        // New containers are inserted at the child index that matches their item
                        // order, so child order follows item order; arrange and cleanup map child
                        // index to item index and rely on that.
                        if (blnNewlyRealized)
                        {
                            if (intChildIndex >= objChildren.Count)
                            {    // INSERT AFTER LAST ITEM
                                this.AddInternalChild(objContainer);
                            }
                            else
                            { // INSERT RIGHT BEFORE OLDER ITEM
                                this.InsertInternalChild(intChildIndex, objContainer);
                            }

                            this.ItemContainerGenerator.PrepareItemContainer(objContainer);
                        }

                        // Each child is measured at exactly one cell size, whatever its content
                        // asks for.
                        objContainer.Measure(objSize);
                        intChildIndex++;
                    }
                }

                // Drops every child whose item index falls outside the inclusive range just
                // realized.
                CleanUpItems(intStart, intEnd);
            }

            // Reached both after normal layout and when an ancestor is missing; in the latter case
            // the reported height stays 0.
            finish:
            if (Double.IsInfinity(objConstraint.Height))
            {
                objConstraint.Height = dblHeight;
            }

            return objConstraint;
        }

        /// <summary>
        /// Repeats measure's visible-range computation and positions only children whose item index
        /// falls in that range.
        /// </summary>
        protected override Size ArrangeOverride(Size objArranged)
        {
            if (_Presenter == null) _Presenter = VisualTreeHelperEx.GetParentObject<ScrollContentPresenter>(this);
            if (_Presenter == null) goto finish;

            if (_Viewer == null) _Viewer = VisualTreeHelperEx.GetParentObject<ScrollViewer>(this);
            if (_Viewer == null) goto finish;

            if (_Group == null) _Group = VisualTreeHelperEx.GetParentObject<GroupItem>(this);
            if (_Group == null) goto finish;

            var objGroup = _Group.DataContext as CollectionViewGroup;

            if (objGroup != null)
            {
                var intChildrenPerRow = CalculateChildrenPerRow(objArranged);

                double dblHeight = Math.Ceiling((double)objGroup.ItemCount / intChildrenPerRow) * UnitHeight;

                var objPosition = this.TranslatePoint(new Point(0, 0), _Presenter);


                // A zero offset together with no actual height means the panel has not been laid
                // out yet, so nothing is arranged.
                if (0 == objPosition.Y && 0 >= this.ActualHeight) goto finish;
                if (objPosition.Y >= _Viewer.ActualHeight) goto finish;
                if (objPosition.Y < 0 && -objPosition.Y > dblHeight) goto finish;

                var dblTop = 0.0;
                var dblBottom = 0.0;

                if (objPosition.Y >= 0)
                {
                    dblBottom = _Viewer.ActualHeight - objPosition.Y;
                }
                else
                {
                    dblTop = -objPosition.Y;
                    dblBottom = dblTop + _Viewer.ActualHeight;
                    if (dblBottom > dblHeight) dblBottom = dblHeight;
                }

                int intStart = (int)(Math.Floor(dblTop / UnitHeight) * intChildrenPerRow);

                if (intStart < 0)
                {
                    intStart = 0;
                }

                int intEnd = (int)(Math.Ceiling(dblBottom / UnitHeight) * intChildrenPerRow) - 1;

                if (intEnd >= objGroup.ItemCount)
                {
                    intEnd = objGroup.ItemCount - 1;
                }

                var objChildren = this.InternalChildren;

                var e = new VirtualizingGroupPanelMeasuredEventArgs();
                e.Arranged = new List<UIElement>();

                var objGenerator = this.ItemContainerGenerator;

                for (int intIndex = 0; intIndex < objChildren.Count; intIndex++)
                {
                    var objContainer = objChildren[intIndex];

                    if (null == objContainer) continue;

                    // Maps the child's index back to its item index in the group, using the same
                    // ordering that measure kept.
                    var intItemIndex = objGenerator.IndexFromGeneratorPosition(new GeneratorPosition(intIndex, 0));

                    if (intItemIndex < intStart || intItemIndex > intEnd) continue;

                    // Flags the first visible item when the panel's top is less than HeaderHeight
                    // below the presenter's top, which includes any case where it has scrolled
                    // above it.
                    if (intItemIndex == intStart && objPosition.Y < this.HeaderHeight)
                    {
                        e.Cleared = true; //当有复用容器时候，Header大小会被归零
                    }

                    // Row-major placement, e.g. item 7 at 3 per row lands in column 1 and row 2,
                    // at x = 100 and y = 200.
                    double x = (intItemIndex % intChildrenPerRow) * UnitWidth;
                    double y = Math.Floor((double)intItemIndex / intChildrenPerRow) * UnitHeight;

                    objContainer.Arrange(new Rect(x, y, UnitWidth, UnitHeight));
                    e.Arranged.Add(objContainer);
                }

                if (e.Arranged.Count > 0)
                {
                    // The event args object is passed as the routed event's source, so handlers
                    // read it from Source or OriginalSource rather than from a typed args
                    // parameter.
                    this.RaiseEvent(new RoutedEventArgs(MeasuredRoutedEvent, e));
                }
            }

            finish:
            return objArranged;
        }

        /// <summary>
        /// Only Remove, Replace and Move drop children, using the generator position and UI count
        /// from the args; Add and Reset leave the children untouched.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            if (NotifyCollectionChangedAction.Remove == args.Action ||
                NotifyCollectionChangedAction.Replace == args.Action ||
                NotifyCollectionChangedAction.Move == args.Action)
            {
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// 计算每行显示的数量
        /// </summary>
        /// <param name="objConstraint"></param>
        /// <returns></returns>
        private int CalculateChildrenPerRow(Size objConstraint)
        {
            // With a finite width this counts the whole cells that fit, at least 1, e.g. 350 / 100
            // gives 3; with an infinite width it uses the current child count.
            if (Double.PositiveInfinity != objConstraint.Width)
            {
                return Math.Max(1, (int)Math.Floor(objConstraint.Width / this.UnitWidth));
            }
            else
            {
                return this.Children.Count;
            }
        }

        /// <summary>
        /// 清除超出下标的元素集
        /// </summary>
        /// <param name="indexOfHead"></param>
        /// <param name="indexOfTail"></param>
        private void CleanUpItems(int indexOfHead, int indexOfTail)
        {
            var objGenerator = this.ItemContainerGenerator;

            // Walks backwards so that removing a child does not shift the indexes still to be
            // visited; both bounds are inclusive.
            for (int intIndex = this.InternalChildren.Count - 1; intIndex >= 0; intIndex--)
            {
                var objPosition = new GeneratorPosition(intIndex, 0);

                int intItemIndex = objGenerator.IndexFromGeneratorPosition(new GeneratorPosition(intIndex, 0));

                if (intItemIndex < indexOfHead || intItemIndex > indexOfTail)
                {
                    // Removes the container from the generator and then removes the matching
                    // visual child, so the generator and the child list stay aligned.
                    objGenerator.Remove(objPosition, 1);
                    RemoveInternalChildRange(intIndex, 1);
                }
            }
        }
        #endregion
    }
}
