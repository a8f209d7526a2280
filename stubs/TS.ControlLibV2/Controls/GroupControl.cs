// Stand-in for the control library's grouped check list (TS.ControlLibV2.Controls.GroupControl): shows
// IGroupSubItem items and keeps the check-all state in step with them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TS.ControlLibV2.Interfaces;

namespace TS.ControlLibV2.Controls
{
    public class GroupControl : ItemsControl
    {
        private bool _updating;

        public static readonly RoutedEvent CheckedChangedEvent = EventManager.RegisterRoutedEvent(nameof(CheckedChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GroupControl));

        public event RoutedEventHandler CheckedChanged
        {
            add { AddHandler(CheckedChangedEvent, value); }
            remove { RemoveHandler(CheckedChangedEvent, value); }
        }

        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register(nameof(Groups), typeof(IEnumerable), typeof(GroupControl),
            new PropertyMetadata(null, (d, e) => ((GroupControl)d).OnGroupsChanged(e.NewValue, e.OldValue)));

        public IEnumerable Groups
        {
            get { return (IEnumerable)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        public static readonly DependencyProperty IsAllCheckedProperty = DependencyProperty.Register(nameof(IsAllChecked), typeof(bool?), typeof(GroupControl),
            new PropertyMetadata(false, (d, e) => ((GroupControl)d).OnIsAllCheckedChanged((bool?)e.NewValue)));

        public bool? IsAllChecked
        {
            get { return (bool?)GetValue(IsAllCheckedProperty); }
            set { SetValue(IsAllCheckedProperty, value); }
        }

        public GroupControl()
        {
            Loaded += (s, e) => OnLoaded();
            Unloaded += (s, e) => OnUnLoaded();
        }

        private IEnumerable<IGroupSubItem> SubItems => (Groups ?? Items).OfType<IGroupSubItem>();

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnUnLoaded()
        {
        }

        protected virtual void OnGroupsChanged(object newValue, object oldValue)
        {
            ItemsSource = newValue as IEnumerable;
        }

        /// <summary>Runs after one item's check changed.</summary>
        protected virtual void ExcuteCheckCallback()
        {
            UpdateAllChecked();
            RaiseEvent(new RoutedEventArgs(CheckedChangedEvent, this));
        }

        /// <summary>Runs after a group's (or all) checks changed.</summary>
        protected virtual void ExcuteCheckGroupCallback()
        {
            UpdateAllGroupChecked();
            RaiseEvent(new RoutedEventArgs(CheckedChangedEvent, this));
        }

        public void UpdateAllChecked()
        {
            SetAllChecked(Combine(SubItems.Select(x => x.IsSelected)));
        }

        /// <summary>Works out each group's state, then the overall state from the groups.</summary>
        public void UpdateAllGroupChecked()
        {
            SetAllChecked(Combine(SubItems.GroupBy(x => x.GroupName).Select(g => Combine(g.Select(x => x.IsSelected)))));
        }

        private static bool? Combine(IEnumerable<bool?> states)
        {
            var distinct = states.Distinct().ToList();
            if (distinct.Count == 0)
            {
                return false;
            }
            return distinct.Count == 1 ? distinct[0] : null;
        }

        private void SetAllChecked(bool? value)
        {
            _updating = true;
            IsAllChecked = value;
            _updating = false;
        }

        private void OnIsAllCheckedChanged(bool? value)
        {
            if (_updating || value == null)
            {
                return;
            }
            foreach (var item in SubItems)
            {
                item.IsSelected = value;
            }
            ExcuteCheckGroupCallback();
        }
    }
}
