/*
 * Resets a DataGrid's column sort arrows to one chosen column. On every Loaded, and again whenever
 * IsReset changes, every column's SortDirection is cleared, and then the column whose
 * SortMemberPath matches SortMemberPath gets SortDirection. DataGridColumn.SortDirection only
 * drives the header arrow; the rows in the view are not re-sorted here.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TS.MvvmLight.Interactivity;

namespace ICloudRecovery.Module.Behaviours
{
    public class DataGridSortResetBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Any change of IsReset, true to false as well as false to true, reruns the reset; the
        /// value itself is never read.
        /// </summary>
        public static readonly DependencyProperty IsResetProperty =
            DependencyProperty.Register("IsReset", typeof(bool), typeof(DataGridSortResetBehavior), new PropertyMetadata(false, OnPropertyChangedCallback));

        public static readonly DependencyProperty SortMemberPathProperty =
            DependencyProperty.Register("SortMemberPath", typeof(string), typeof(DataGridSortResetBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Null leaves the matched column with no arrow, the same as every other column.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(DataGridSortResetBehavior), new PropertyMetadata(null));

        public bool IsReset
        {
            get { return (bool)GetValue(IsResetProperty); }
            set { SetValue(IsResetProperty, value); }
        }

        public string SortMemberPath
        {
            get { return (string)GetValue(SortMemberPathProperty); }
            set { SetValue(SortMemberPathProperty, value); }
        }
        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Because every column is cleared first, a blank SortMemberPath or one matching no
                // column leaves the grid with no arrow at all.
                foreach (var col in AssociatedObject.Columns)
                {
                    col.SortDirection = null;
                }
                if (!string.IsNullOrWhiteSpace(SortMemberPath))
                {
                    // Takes the first match in Columns order when several columns share the same
                    // SortMemberPath.
                    var column = AssociatedObject.Columns.FirstOrDefault(p => p.SortMemberPath == SortMemberPath);
                    if (column != null)
                    {
                        column.SortDirection = SortDirection;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Before OnAttached there is no grid to reset, so changes set ahead of attachment
                // are skipped; Loaded performs the reset later.
                if (!(d is DataGridSortResetBehavior behavior) || behavior.AssociatedObject == null)
                {
                    return;
                }
                if (e.Property == IsResetProperty)
                {
                    behavior.OnAssociatedObjectLoaded(null, null);
                }
            }
            catch (Exception)
            {
            }
        }


    }
}
