/*
 * Wraps a private Dictionary and raises CollectionChanged only after a change has been written, so
 * handlers already see the new contents. Single writes raise one event each. AddRange,
 * RemoveRange, Assign and Clear batch their values into lists and raise at most one event per kind
 * of action. Events never carry keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mineria.Data
{
    /// <summary>
    /// A dictionary that reports changed entries through CollectionChanged. The event items are
    /// the values, in a List.
    /// </summary>
    public class ObservableDictionary<K, V> : IDictionary<K, V>, INotifyCollectionChanged
    {
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

        private readonly Dictionary<K, V> m_Items = new Dictionary<K, V>();

        public V this[K key]
        {
            get { return m_Items[key]; }
            set
            {
                V old;
                // An existing key gives a Replace event carrying the new and the old value, even
                // when the two are equal. A new key goes through Add and gives an Add event.
                if (m_Items.TryGetValue(key, out old))
                {
                    m_Items[key] = value;
                    _OnChanged(NotifyCollectionChangedAction.Replace, new List<V> { value }, new List<V> { old });
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Keys and Values are live read-only views of m_Items, not copies.
        /// </summary>
        public ICollection<K> Keys { get { return m_Items.Keys; } }
        public ICollection<V> Values { get { return m_Items.Values; } }
        public int Count { get { return m_Items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(K key, V value)
        {
            // Dictionary.Add throws on a key already present, before any event is raised; the
            // indexer overwrites instead.
            m_Items.Add(key, value);
            _OnChanged(NotifyCollectionChangedAction.Add, new List<V> { value }, null);
        }

        public bool Remove(K key)
        {
            V old;
            if (!m_Items.TryGetValue(key, out old))
            {
                return false;
            }
            m_Items.Remove(key);
            _OnChanged(NotifyCollectionChangedAction.Remove, null, new List<V> { old });
            return true;
        }

        /// <summary>
        /// Adds or replaces every entry; one Add and one Replace event cover the whole range.
        /// </summary>
        public void AddRange(IDictionary<K, V> items)
        {
            List<V> added = new List<V>();
            List<V> replaced = new List<V>();
            List<V> old = new List<V>();
            // Values equal under the default comparer are written again but not reported, so
            // reassigning an unchanged entry raises no event.
            foreach (KeyValuePair<K, V> pair in items)
            {
                V value;
                if (m_Items.TryGetValue(pair.Key, out value))
                {
                    if (!EqualityComparer<V>.Default.Equals(value, pair.Value))
                    {
                        old.Add(value);
                        replaced.Add(pair.Value);
                    }
                }
                else
                {
                    added.Add(pair.Value);
                }
                m_Items[pair.Key] = pair.Value;
            }
            // Events follow all the writes, Add before Replace. A range that adds and replaces
            // nothing raises none.
            if (added.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Add, added, null);
            }
            if (replaced.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Replace, replaced, old);
            }
        }

        public void RemoveRange(IEnumerable<K> keys)
        {
            List<V> removed = new List<V>();
            // Keys that are absent or given twice are skipped, so removed holds each removed value
            // once.
            foreach (K key in keys)
            {
                V value;
                if (m_Items.TryGetValue(key, out value))
                {
                    m_Items.Remove(key);
                    removed.Add(value);
                }
            }
            if (removed.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Remove, null, removed);
            }
        }

        /// <summary>
        /// Makes the contents equal to items: keys not in items are removed, the rest added or
        /// replaced.
        /// </summary>
        public void Assign(IDictionary<K, V> items)
        {
            List<K> gone = new List<K>();
            // Keys are collected first because removing from m_Items while enumerating its Keys
            // would throw.
            foreach (K key in m_Items.Keys)
            {
                if (!items.ContainsKey(key))
                {
                    gone.Add(key);
                }
            }
            // Removal runs before AddRange, so the events arrive as Remove, then Add, then
            // Replace.
            RemoveRange(gone);
            AddRange(items);
        }

        public void Clear()
        {
            // Values are copied before clearing so the event can still carry them. An empty
            // dictionary raises nothing.
            List<V> removed = new List<V>(m_Items.Values);
            m_Items.Clear();
            if (removed.Count > 0)
            {
                _OnChanged(NotifyCollectionChangedAction.Remove, null, removed);
            }
        }

        public bool ContainsKey(K key)
        {
            return m_Items.ContainsKey(key);
        }

        public bool TryGetValue(K key, out V value)
        {
            return m_Items.TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<K, V>>.Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<K, V>>.Contains(KeyValuePair<K, V> item)
        {
            return ((ICollection<KeyValuePair<K, V>>)m_Items).Contains(item);
        }

        void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int index)
        {
            ((ICollection<KeyValuePair<K, V>>)m_Items).CopyTo(array, index);
        }

        bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item)
        {
            // The pair is removed only when the key maps to an equal value. A matching key with a
            // different value leaves the entry in place and returns false.
            return ((ICollection<KeyValuePair<K, V>>)m_Items).Contains(item) && Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // The enumerator belongs to m_Items, so changing the dictionary during a foreach
            // throws as it would with Dictionary.
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        private void _OnChanged(NotifyCollectionChangedAction action, List<V> newItems, List<V> oldItems)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // can't leave a null to invoke.
            EventHandler<CollectionChangedEventArgs> handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, new CollectionChangedEventArgs { Action = action, NewItems = newItems, OldItems = oldItems });
            }
        }
    }
}
