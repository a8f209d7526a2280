// Stand-in for the outside TS.Foundation library: shared primitives (scan state, a locked collection).
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace TS.Foundation.Core.Common.Primitives
{
    public enum ScanStatus
    {
        Ready,
        Start,
        Stop,
        Complete,
    }

    /// <summary>
    /// An observable collection whose changes are made under a lock. Callers create it on the UI
    /// thread and add to it from other threads, so bound views read it under the same lock.
    /// </summary>
    public class ConcurrentCollection<T>
    {
        private readonly object _lock = new object();

        public ConcurrentCollection(ObservableCollection<T> source)
        {
            Source = source;
            BindingOperations.EnableCollectionSynchronization(source, _lock);
        }

        public ObservableCollection<T> Source { get; }

        public int Count => Source.Count;

        public void Add(T item)
        {
            lock (_lock)
            {
                Source.Add(item);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Source.Clear();
            }
        }
    }
}
