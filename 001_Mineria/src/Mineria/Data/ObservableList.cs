/*
 * Keeps a Collection<T> over a List<T> and turns every change into a CollectionChanged event. When
 * notifyChanges is set, a PropertyChanged event under the configured name follows. Add, Insert,
 * Remove, indexer writes and Clear reach the overridden InsertItem, RemoveItem, SetItem and
 * ClearItems hooks. AddRange and Sort work on the inner list directly, so a range or a reorder
 * gives a single event. With watchItems, each item that implements INotifyPropertyChanged is
 * subscribed while it is in the list and unsubscribed when it leaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Mineria.Data
{
    /// <summary>
    /// A list that reports adds and removes through CollectionChanged, with the items in a List.
    /// Built with a property name, it also raises PropertyChanged under that name when its contents
    /// change (notifyChanges) and passes on the PropertyChanged events of its items (watchItems).
    /// </summary>
    public class ObservableList<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly string m_PropertyName;
        private readonly bool m_WatchItems;
        private readonly bool m_NotifyChanges;

        /// <summary>
        /// The inner List&lt;T&gt; is what ToArray and Sort cast Items to. This constructor leaves
        /// the property name null and both flags off, so only CollectionChanged is raised.
        /// </summary>
        public ObservableList() : base(new List<T>())
        {
        }

        public ObservableList(string propertyName, bool watchItems, bool notifyChanges) : this()
        {
            m_PropertyName = propertyName;
            m_WatchItems = watchItems;
            m_NotifyChanges = notifyChanges;
        }

        public void AddRange(IEnumerable<T> items)
        {
            // The items are copied once, so a lazy sequence is enumerated a single time and the
            // copy doubles as the event's list. Writing to Items directly skips InsertItem and its
            // per-item event.
            List<T> added = new List<T>(items);
            for (int i = 0; i < added.Count; i++)
            {
                Items.Add(added[i]);
                _Watch(added[i], true);
            }
            if (added.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Add, added, null);
            }
        }

        public T[] ToArray()
        {
            return ((List<T>)Items).ToArray();
        }

        public void Sort()
        {
            ((List<T>)Items).Sort();
            // Sorting moves items without adding or removing any, so the Move event carries no
            // item lists. It is raised even when the order didn't change.
            _OnChanged(NotifyCollectionChangedAction.Move, null, null);
        }

        public void Sort(Comparison<T> comparison)
        {
            ((List<T>)Items).Sort(comparison);
            _OnChanged(NotifyCollectionChangedAction.Move, null, null);
        }

        public void Sort(IComparer<T> comparer)
        {
            ((List<T>)Items).Sort(comparer);
            _OnChanged(NotifyCollectionChangedAction.Move, null, null);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _Watch(item, true);
            _OnChanged(NotifyCollectionChangedAction.Add, new List<T> { item }, null);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            _Watch(item, false);
            _OnChanged(NotifyCollectionChangedAction.Remove, null, new List<T> { item });
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            // The old item is unsubscribed before the new one is subscribed, so writing an item
            // over itself leaves exactly one subscription.
            _Watch(old, false);
            _Watch(item, true);
            _OnChanged(NotifyCollectionChangedAction.Replace, new List<T> { item }, new List<T> { old });
        }

        /// <summary>
        /// There is no reset action, so a clear is reported as the removal of every item.
        /// </summary>
        protected override void ClearItems()
        {
            // Items are copied before the base clears them, so they can still be unsubscribed and
            // reported.
            List<T> removed = new List<T>(Items);
            base.ClearItems();
            for (int i = 0; i < removed.Count; i++)
            {
                _Watch(removed[i], false);
            }
            if (removed.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Remove, null, removed);
            }
        }

        /// <summary>
        /// An item that appears twice is subscribed twice and its changes are passed on twice; each
        /// removal takes away one subscription.
        /// </summary>
        private void _Watch(T item, bool watch)
        {
            INotifyPropertyChanged observable = item as INotifyPropertyChanged;
            if (m_WatchItems && observable != null)
            {
                if (watch)
                {
                    observable.PropertyChanged += _Item_OnPropertyChanged;
                }
                else
                {
                    observable.PropertyChanged -= _Item_OnPropertyChanged;
                }
            }
        }

        private void _Item_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The sender stays the item. The list's own notifications use the list as sender
                // and m_PropertyName as the name.
                handler(sender, e);
            }
        }

        private void _OnChanged(NotifyCollectionChangedAction action, List<T> newItems, List<T> oldItems)
        {
            // CollectionChanged is raised before PropertyChanged, so property listeners see the
            // list already in its new state.
            EventHandler<CollectionChangedEventArgs> handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, new CollectionChangedEventArgs { Action = action, NewItems = newItems, OldItems = oldItems });
            }
            PropertyChangedEventHandler propertyHandler = PropertyChanged;
            if (m_NotifyChanges && propertyHandler != null)
            {
                propertyHandler(this, new PropertyChangedEventArgs(m_PropertyName));
            }
        }
    }
}
