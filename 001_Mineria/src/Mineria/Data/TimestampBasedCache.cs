/*
 * Holds one item per ItemID and merges incoming copies by their Timestamp. UpdateItem merges one
 * item, Assign merges a whole set and drops every cached ID the set lacks, and RemoveItem drops
 * one ID. All three end in _OnChanged, which raises Remove, Add and Replace events in that order
 * and skips empty ones. The dictionary has already changed by the time the events fire.
 */
using System;
using System.Collections.Generic;

namespace Mineria.Data
{
    /// <summary>
    /// Items by ItemID. An update older than the cached item is ignored. With assignInPlace a newer
    /// update is copied into the cached IAssignable instance, so its holders see the change;
    /// otherwise it replaces that instance. Changes are reported through CollectionChanged.
    /// </summary>
    public class TimestampBasedCache<T> : INotifyCollectionChanged where T : class, ITimestampBasedCacheItem
    {
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

        private readonly Dictionary<string, T> m_Items = new Dictionary<string, T>();
        private readonly bool m_AssignInPlace;

        public TimestampBasedCache(bool assignInPlace)
        {
            m_AssignInPlace = assignInPlace;
        }

        /// <summary>
        /// A live view of the dictionary's values in no guaranteed order; ToArray gives a snapshot
        /// instead.
        /// </summary>
        public ICollection<T> Items
        {
            get { return m_Items.Values; }
        }

        /// <summary>
        /// Null when no item has this ID.
        /// </summary>
        public T this[string itemId]
        {
            // A null itemId throws from Dictionary.TryGetValue.
            get
            {
                T item;
                m_Items.TryGetValue(itemId, out item);
                return item;
            }
        }

        public T[] ToArray()
        {
            T[] result = new T[m_Items.Count];
            m_Items.Values.CopyTo(result, 0);
            return result;
        }

        public void UpdateItem(T item)
        {
            List<T> added = new List<T>();
            List<T> replaced = new List<T>();
            List<T> old = new List<T>();
            _Update(item, added, replaced, old);
            _OnChanged(added, replaced, old, null);
        }

        public void RemoveItem(T item)
        {
            // The lookup is by ID only, so the instance the cache holds under that ID is removed
            // and reported, which is not necessarily the instance passed in.
            T cached = this[item.ItemID];
            if (cached != null)
            {
                m_Items.Remove(item.ItemID);
                _OnChanged(null, null, null, new List<T> { cached });
            }
        }

        /// <summary>
        /// Makes the cache hold exactly the given items (null means none), each merged as by
        /// UpdateItem.
        /// </summary>
        public void Assign(IEnumerable<T> items)
        {
            Dictionary<string, T> incoming = new Dictionary<string, T>();
            if (items != null)
            {
                foreach (T item in items)
                {
                    if (item != null)
                    {
                        // A later item with the same ID overwrites an earlier one, and null items
                        // are skipped.
                        incoming[item.ItemID] = item;
                    }
                }
            }
            List<T> removed = new List<T>();
            // Removals are collected first because m_Items can't be changed while it is being
            // enumerated.
            foreach (KeyValuePair<string, T> pair in m_Items)
            {
                if (!incoming.ContainsKey(pair.Key))
                {
                    removed.Add(pair.Value);
                }
            }
            for (int i = 0; i < removed.Count; i++)
            {
                m_Items.Remove(removed[i].ItemID);
            }
            List<T> added = new List<T>();
            List<T> replaced = new List<T>();
            List<T> old = new List<T>();
            foreach (T item in incoming.Values)
            {
                _Update(item, added, replaced, old);
            }
            _OnChanged(added, replaced, old, removed);
        }

        private void _Update(T item, List<T> added, List<T> replaced, List<T> old)
        {
            // With no cached item, the item is added. A different instance whose Timestamp is not
            // older replaces the cached one, since an equal Timestamp counts as newer. The same
            // instance, or an older one, changes nothing and leaves every list empty, so
            // UpdateItem then raises no event.
            T cached = this[item.ItemID];
            if (cached == null)
            {
                m_Items[item.ItemID] = item;
                added.Add(item);
            }
            else if (cached != item && item.Timestamp >= cached.Timestamp)
            {
                IAssignable assignable = cached as IAssignable;
                if (m_AssignInPlace && assignable != null)
                {
                    // In place, the cached instance stays in the dictionary, already holding the
                    // new data, and appears in both replaced and old.
                    assignable.Assign(item);
                    replaced.Add(cached);
                }
                else
                {
                    m_Items[item.ItemID] = item;
                    replaced.Add(item);
                }
                old.Add(cached);
            }
        }

        private void _OnChanged(List<T> added, List<T> replaced, List<T> old, List<T> removed)
        {
            EventHandler<CollectionChangedEventArgs> handler = CollectionChanged;
            // Without a handler nothing is reported, but the changes have already been made.
            if (handler == null)
            {
                return;
            }
            if (removed != null && removed.Count > 0)
            {
                handler(this, new CollectionChangedEventArgs { Action = NotifyCollectionChangedAction.Remove, OldItems = removed });
            }
            if (added != null && added.Count > 0)
            {
                handler(this, new CollectionChangedEventArgs { Action = NotifyCollectionChangedAction.Add, NewItems = added });
            }
            if (replaced != null && replaced.Count > 0)
            {
                handler(this, new CollectionChangedEventArgs { Action = NotifyCollectionChangedAction.Replace, NewItems = replaced, OldItems = old });
            }
        }
    }
}
