/*
 * Keeps items in a list-backed binary min-heap, with the item that CompareTo ranks smallest at
 * index 0. Insert appends the item and sifts it up. Delete moves the last item to the root and
 * sifts it down. Update re-sifts one item in place after its key changes. Items that implement
 * IHeapIndex get their current position written back on every move, so Update can usually find
 * them without a search.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mineria.Data
{
	public class BinaryHeap<T> : DisposableObject, IEnumerable
        where T : IComparable<T>
    {
        public BinaryHeap()
        {

        }

		private int _Parent(int a)
		{
			// Index 4 gives 1. Index 0 gives (−1)>>1 = −1 because the shift is arithmetic, so −1
			// means there is no parent.
			return (a - 1) >> 1;
		}

		private int _LeftChild(int a)
		{
			// Index 1 gives 3, and the right child is always the next index after the left.
			return (a << 1) + 1;
		}

        private void _UpdateHeapIndex(T a, int b)
        {
            IHeapIndex idx = a as IHeapIndex;

            if (idx != null)
            {
                idx.HeapIndex = b;
            }
        }

		private void _UpHeap(int a)
		{
			// The moving item is held aside while larger parents shift down into the gap, and it
			// is written once at its final slot.
			T i = _data[a];
			int e = a;
			int p = _Parent(e);
			
			while(p > -1 && i.CompareTo(_data[p]) < 0)
			{
				_data[e] = _data[p];
                _UpdateHeapIndex(_data[e], e);
				e = p;
				p = _Parent(e);
			}
			
			_data[e] = i;
            _UpdateHeapIndex(_data[e], e);
		}

		private void _DownHeap(int a)
		{
			T e = _data[a];
			int p = a;
			
			while(true)
			{
				int c = _LeftChild(p);
				
				if (c < _data.Count)
				{
					if(c + 1 < _data.Count)
					{
						// This picks the smaller child, and on a tie the left one stays chosen.
						if (_data[c + 1].CompareTo(_data[c]) < 0)
						{
							c++;
						}
					}

					// Sifting stops when the item is no larger than its smaller child, so equal
					// keys are not moved.
					if (e.CompareTo(_data[c]) > 0)
					{
						_data[p] = _data[c];
                        _UpdateHeapIndex(_data[p], p);
						p = c;
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			
			_data[p] = e;
            _UpdateHeapIndex(_data[p], p);
		}

        protected override void _DisposeInternal()
        {
            if (_data != null)
            {
                _data.Clear();
                _data = null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _data.GetEnumerator();
        }

		public void Insert(T obj)
		{
			_data.Add(obj);
		    _UpHeap(_data.Count - 1);
		}

		public T Delete()
		{
			// An empty heap yields default(T) and is left unchanged.
			T root = default(T);
			
			if (_data.Count > 0)
			{
				root = _data[0];
				_data[0] = _data[_data.Count - 1];
				_data.RemoveAt(_data.Count - 1);
				
				// This is skipped when the removed root was the only item, since index 0 no longer
				// exists.
				if (_data.Count > 0)
				{
					_DownHeap(0);
				}
			}
			
			return root;
		}

        public void Update(T a)
        {
            int idx = -1;
            IHeapIndex idxer = a as IHeapIndex;

            if (idxer != null)
            {
                // A stored index is used only if it is in range and the element there equals a.
                // Otherwise a linear IndexOf search finds it. For items that are not IHeapIndex,
                // idx stays −1 and Update does nothing.
                if (0 <= idxer.HeapIndex && 
                    idxer.HeapIndex < _data.Count && 
                    _data[idxer.HeapIndex].Equals(a))
                {
                    idx = idxer.HeapIndex;
                }
                else
                {
                    idx = _data.IndexOf(a);
                }
            }

            if (idx != -1)
            {
                _data[idx] = a;

                // The item is sifted up only when it is now smaller than its parent. Otherwise it
                // is sifted down, which stops at once if it is already in order.
                int parent = _Parent(idx);
                if (parent > -1 && a.CompareTo(_data[parent]) < 0)
                {
                    _UpHeap(idx);
                }
                else
                {
                    _DownHeap(idx);
                }
            }
        }

        public T Root
        {
            get
            {
                T root = default(T);

                if (_data.Count > 0)
                {
                    root = _data[0];
                }

                return root;
            }
        }

        public int Count
        {
            get
            {
                return _data.Count;
            }
        }

		private List<T> _data = new List<T>();
	}
}
