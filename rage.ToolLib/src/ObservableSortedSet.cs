/*
 * A sorted set that tells listeners about changes, meant for UI data binding, built on a private
 * SortedSet that holds the items. Each mutating method takes a Monitor lock on a private object
 * with a 100 ms timeout, changes the inner set, then raises CollectionChanged and a "Count"
 * PropertyChanged. Both raisers take the same lock again, which works because Monitor is reentrant
 * on the same thread. Handlers whose target is a WPF DispatcherObject on another thread are moved
 * to that object's dispatcher. If the lock is not obtained in time, the call does nothing and
 * returns false or nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace rage.ToolLib
{
    public sealed class ObservableSortedSet<T> : ISet<T>, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Holds all items in the order set by its comparer; every public member reads from or
        /// writes to this field.
        /// </summary>
        private readonly SortedSet<T> _sortedSet;
        /// <summary>
        /// Shared by mutators, the enumerator snapshot and both event raisers; nested TryEnter
        /// calls from the same thread succeed because Monitor is reentrant.
        /// </summary>
        private readonly Object _locker = new Object();

        public ObservableSortedSet()
        {
            _sortedSet = new SortedSet<T>();
        }

        /// <summary>
        /// Duplicates in the collection collapse into one item, and no events are raised during
        /// construction.
        /// </summary>
        public ObservableSortedSet(IEnumerable<T> collection)
        {
            _sortedSet = new SortedSet<T>(collection);
        }

        /// <summary>
        /// The comparer sets both the sort order and which items count as equal; an item that
        /// compares as 0 to one already present is not added.
        /// </summary>
        public ObservableSortedSet(IComparer<T> comparer)
        {
            _sortedSet = new SortedSet<T>(comparer);
        }

        public Boolean Add(T item)
        {
            // On timeout this returns false without adding, so a caller cannot tell a busy lock
            // from a duplicate item.
            if (Monitor.TryEnter(_locker, 100))
            {
                var sRet = false;

                try
                {
                    sRet = _sortedSet.Add(item);
                    if (sRet)
                    {
                        // The index is the item's position in sorted order, found by copying the
                        // set to a list, which costs O(n). Adding 2 to {1,3} gives index 1.
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _sortedSet.ToList().IndexOf(item)));
                        OnPropertyChanged("Count");
                    }
                }
                finally
                {
                    Monitor.Exit(_locker);
                }

                return sRet;
            }

            return false;
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            // Reset and Count are raised whenever the lock is taken, even if nothing in other was
            // present.
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    _sortedSet.ExceptWith(other);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    OnPropertyChanged("Count");
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }

        }

        public void IntersectWith(IEnumerable<T> other)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    // The items about to be removed are computed first only to decide whether to
                    // notify. For {1,2,3} intersected with {2,3,4}, remove is [1] and a Reset
                    // follows; for {2,3} it is empty and nothing is raised. other may be
                    // enumerated more than once.
                    var remove = _sortedSet.Where(x => !other.Contains(x)).ToList();

                    _sortedSet.IntersectWith(other);

                    if (remove.Count > 0)
                    {
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        OnPropertyChanged("Count");
                    }
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
        }

        /// <summary>
        /// The set comparisons here, and Contains, CopyTo and Count below, read the inner set
        /// without taking the lock.
        /// </summary>
        public Boolean IsProperSubsetOf(IEnumerable<T> other)
        {
            return _sortedSet.IsProperSubsetOf(other);
        }

        public Boolean IsProperSupersetOf(IEnumerable<T> other)
        {
            return _sortedSet.IsProperSupersetOf(other);
        }

        public Boolean IsSubsetOf(IEnumerable<T> other)
        {
            return _sortedSet.IsSubsetOf(other);
        }

        public Boolean IsSupersetOf(IEnumerable<T> other)
        {
            return _sortedSet.IsSupersetOf(other);
        }

        public Boolean Overlaps(IEnumerable<T> other)
        {
            return _sortedSet.Overlaps(other);
        }

        public Boolean SetEquals(IEnumerable<T> other)
        {
            return _sortedSet.SetEquals(other);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    _sortedSet.SymmetricExceptWith(other);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    OnPropertyChanged("Count");
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
        }

        public void UnionWith(IEnumerable<T> other)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    _sortedSet.UnionWith(other);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    OnPropertyChanged("Count");
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
        }

        /// <summary>
        /// The explicit interface version drops the bool, so through ICollection a duplicate or a
        /// lock timeout gives no sign.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        /// <summary>
        /// Returns true only if every item was newly added; a single duplicate makes it false, but
        /// the remaining items are still tried.
        /// </summary>
        public Boolean AddRange(IEnumerable<T> items)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                var sRet = false;

                try
                {
                    sRet = true;

                    foreach (var item in items)
                    {
                        // Add takes the lock again on this thread and raises its own Add event
                        // with index and its own Count change for each new item.
                        if (!Add(item))
                        {
                            sRet = false;
                            continue;
                        }
                    }

                    // A further "Count" notice is raised after the loop, even when no item was
                    // added.
                    OnPropertyChanged("Count");
                }
                finally
                {
                    Monitor.Exit(_locker);
                }

                return sRet;
            }

            return false;
        }

        public void Clear()
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    // An empty set raises nothing, so clearing twice notifies listeners only once.
                    if (_sortedSet.Count > 0)
                    {
                        // The items are copied before clearing so that the Remove event can carry
                        // them, followed by a Reset for listeners that rebuild from the source.
                        var backup = _sortedSet.ToList();
                        _sortedSet.Clear();
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, backup));
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        OnPropertyChanged("Count");                    
                    }
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
        }

        public Boolean Contains(T item)
        {
            return _sortedSet.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _sortedSet.CopyTo(array, arrayIndex);
        }

        public Int32 Count
        {
            get { return _sortedSet.Count; }
        }

        public Boolean IsReadOnly
        {
            get { return (((ICollection<T>)_sortedSet).IsReadOnly); }
        }

        public Boolean Remove(T item)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    var sRet = _sortedSet.Remove(item);

                    if (sRet)
                    {                    
                        // The removed item is passed as a one-item list with no index, and a Reset
                        // follows as in Clear.
                        var removedItems = new List<T>{item};
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        OnPropertyChanged("Count");
                    }

                    return sRet;
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }

            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration runs over a copy, so changes made during a foreach do not affect the
            // loop.
            var snapshot = new List<T>();

            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    snapshot = _sortedSet.ToList();
                }
                finally
                {
                    Monitor.Exit(_locker);
                }

                return snapshot.GetEnumerator();
            }

            // If the lock is not obtained within 100 ms, callers get an empty sequence, not the
            // current items.
            return snapshot.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Handlers are called one by one below, each on its own dispatcher when needed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String property)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    // The delegate is copied to a local first, so handlers added or removed during
                    // the loop do not change this round.
                    PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
                    if (propertyChanged != null)
                    {
                        var handlers = propertyChanged.GetInvocationList().ToList();

                        foreach (PropertyChangedEventHandler nh in handlers)
                        {
                            // Handlers on a DispatcherObject that belongs to another thread are
                            // queued asynchronously at DataBind priority; all others run at once
                            // on the calling thread.
                            if (nh.Target is DispatcherObject d)
                            {
                                var dispatcher = d.Dispatcher;
                                if (dispatcher != null && !dispatcher.CheckAccess())
                                {
                                    // Because BeginInvoke does not wait, such a handler may read
                                    // Count after later changes have been made.
                                    dispatcher.BeginInvoke(
                                        (Action) (() => nh.Invoke(this, new PropertyChangedEventArgs(property))),
                                        DispatcherPriority.DataBind);
                                    continue;
                                }
                            }

                            nh.Invoke(this, new PropertyChangedEventArgs(property));
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }

        }

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (Monitor.TryEnter(_locker, 100))
            {
                try
                {
                    var collectionChanged = CollectionChanged;
                    if (collectionChanged != null)
                    {
                        var delegates = collectionChanged.GetInvocationList();

                        foreach (NotifyCollectionChangedEventHandler nh in delegates)
                        {
                            // Unlike property notices, cross-thread collection handlers are run
                            // with the synchronous Dispatcher.Invoke, so the calling thread waits
                            // for them while still holding the lock.
                            if (nh.Target is DispatcherObject d && !d.CheckAccess())
                                d.Dispatcher.Invoke(DispatcherPriority.DataBind, nh, this, e);
                            else
                                nh(this, e);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_locker);
                }
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Releases the lock once, and only if the calling thread currently holds it; the set
            // stays usable afterwards.
            if (_locker != null && Monitor.IsEntered(_locker)) { Monitor.Exit(_locker); }
        }

        #endregion
    }
}
