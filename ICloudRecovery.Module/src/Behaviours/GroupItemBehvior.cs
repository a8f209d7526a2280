/*
 * Keeps a process-wide registry from group name to GroupItem, so code outside the view can reach
 * grouped rows and drive their tri-state IsGroupChecked. Setting IsEnabled on a GroupItem
 * registers it under its CollectionViewGroup's Name, stores the group in Tag and computes the
 * initial check state; Unloaded removes it again. SetAllSelected, SetItemSelected and the getters
 * look items up by name, and the scan-type checks inspect only a group's first item. Clear empties
 * the registry.
 */
using ICloudRecovery.Module.Model;
using ICloudRecovery.Module.Model.iCloud;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICloudRecovery.Module.Behaviours
{
    public static class GroupItemBehvior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(GroupItemBehvior),
            new PropertyMetadata(false, OnIsEnabledClickCallback));
        /// <summary>
        /// Tri-state: true when every item in the group is checked, null when only some are, and
        /// false when none are or the group is empty.
        /// </summary>
        public static readonly DependencyProperty IsGroupCheckedProperty =
            DependencyProperty.RegisterAttached("IsGroupChecked", typeof(bool?), typeof(GroupItemBehvior),
            new PropertyMetadata(false));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)(obj.GetValue(IsEnabledProperty));
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static bool? GetIsGroupChecked(DependencyObject obj)
        {
            return (bool?)obj.GetValue(IsGroupCheckedProperty);
        }

        public static void SetIsGroupChecked(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsGroupCheckedProperty, value);
        }


        /// <summary>
        /// Static, so it is shared by every grouped view; an entry lives until its GroupItem
        /// unloads or Clear runs.
        /// </summary>
        private static readonly SafeDictionary<object, GroupItem> _groupDic = new SafeDictionary<object, GroupItem>();
        private static void OnIsEnabledClickCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The callback runs on any change of IsEnabled, including a change to false, and
                // does not read the new value. Only GroupItems whose DataContext is a
                // CollectionViewGroup are registered.
                if (!(obj is GroupItem item))
                {
                    return;
                }
                if (item.DataContext is CollectionViewGroup group)
                {
                    item.Unloaded -= OnItemUnloaded;
                    item.Unloaded += OnItemUnloaded;
                    // Tag carries the group so the unload handler and the lookups can recover it
                    // from the item alone.
                    item.Tag = group;
                    if (group.Name != null)
                    {
                        // A second GroupItem with the same group name replaces the first in the
                        // registry.
                        _groupDic[group.Name] = item;
                        SetGroupItemChecked(item, group);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void OnItemUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is GroupItem item))
                {
                    return;
                }
                item.Unloaded -= OnItemUnloaded;
                // Removes the entry only if it still points at this item. If an older item unloads
                // after a newer one has taken over the name, the newer entry stays in place.
                if (item.Tag is CollectionViewGroup group && group.Name != null &&
                    _groupDic.TryGetValue(group.Name, out var groupItem) && item == groupItem)
                {
                    _groupDic.TryRemove(group.Name, out var _);
                }
            }
            catch (Exception)
            {
            }
        }

        public static CollectionViewGroup GetCollectionViewGroup(string groupName)
        {
            if (groupName != null && _groupDic.ContainsKey(groupName))
            {
                return _groupDic[groupName].Tag as CollectionViewGroup;
            }
            return null;
        }

        public static GroupItem GetGroupItem(string groupName)
        {
            if (groupName != null && _groupDic.ContainsKey(groupName))
            {
                return _groupDic[groupName];
            }
            return null;
        }

        public static void SetAllSelected(bool? isChecked, FileScanType type)
        {
            try
            {
                var first = _groupDic.Values.FirstOrDefault();
                if (first?.Tag is CollectionViewGroup fGroup)
                {
                    // Only the first registered group's first item decides whether the whole
                    // registry holds files of the requested scan type. An empty group throws here,
                    // and the call then does nothing.
                    var fItem = fGroup.Items[0];
                    if (fItem is DiskBaseWrapper fBase && fBase.DiskData is DiskFile df && df.ScanType == type)
                    {
                        foreach (var key in _groupDic.Keys)
                        {
                            // Sets only each registered item's group checkbox state; the files'
                            // own IsChecked values are left unchanged.
                            SetIsGroupChecked(_groupDic[key], isChecked);
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SetItemSelected(string groupName, FileScanType type)
        {
            try
            {
                if (groupName != null && _groupDic.ContainsKey(groupName))
                {
                    var groupItem = _groupDic[groupName];
                    var group = groupItem.Tag as CollectionViewGroup;
                    if (group != null)
                    {
                        var item = group.Items[0];
                        if (item is DiskBaseWrapper d && d.DiskData is DiskFile df && df.ScanType == type)
                        {
                            // Recomputes this one group's state from its items' IsChecked values.
                            SetGroupItemChecked(groupItem, group);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static void SetGroupItemChecked(GroupItem item, CollectionViewGroup group)
        {
            if (item == null || group == null)
            {
                return;
            }
            if (group.ItemCount > 0)
            {
                // Items that are not DiskBaseWrapper count as unchecked. For example, three items
                // with two checked fail All and pass Any, which gives null.
                if (group.Items.All(p => p is DiskBaseWrapper model && model.DiskData.IsChecked == true))
                {
                    SetIsGroupChecked(item, true);
                }
                else if (group.Items.Any(p => p is DiskBaseWrapper model && model.DiskData.IsChecked == true))
                {
                    SetIsGroupChecked(item, null);
                }
                else
                {
                    SetIsGroupChecked(item, false);
                }
            }
            else
            {
                SetIsGroupChecked(item, false);
            }
        }

        public static void Clear()
        {
            try
            {
                // GroupItems that are still loaded keep their Unloaded handler; when they later
                // unload, the name is not found and nothing is removed.
                _groupDic?.Clear();
            }
            catch (Exception)
            {
            }
        }
    }
}
