// Stand-in for the control library's bindable collection (TS.ControlLibV2.Extends.BindableCollection<T>).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TS.ControlLibV2.Extends
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>Adds the items at index, or at the end when index is negative.</summary>
        public void AddRange(IEnumerable<T> items, int index = -1)
        {
            foreach (var item in items)
            {
                if (index < 0)
                {
                    Items.Add(item);
                }
                else
                {
                    Items.Insert(index++, item);
                }
            }
            Refresh();
        }

        /// <summary>Tells the bindings to read the whole collection again.</summary>
        public void Refresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
