/*
 * Stores the most recent pushes in a fixed-size array and overwrites the oldest once the array is
 * full. _index counts every push ever made. Indices passed to the indexer are these absolute
 * counts, taken modulo the capacity.
 */
using System;

namespace Mineria.Data
{
    public class CircularBuffer<T>
    {
        public CircularBuffer(int numberOfItems)
        {
            _rgBuffer = new T[numberOfItems];
            _index = 0;
        }

        public void Push(T item)
        {
            _rgBuffer[_index % _rgBuffer.Length] = item;
            ++_index;
        }

        public void Clear()
        {
            // This only rewinds the counter. Old items stay in the array, but Length becomes 0.
            _index = 0;
        }

        public int FirstIndex
        {
            get
            {
                // With capacity 3 after 5 pushes, FirstIndex is 2, and Last reads absolute index
                // 4, which lands in slot 1.
                return Math.Max(0, (_index - _rgBuffer.Length));
            }
        }

        public int Length
        {
            get
            {
                return (_index >= _rgBuffer.Length) ? _rgBuffer.Length : _index;
            }
        }

        public T First
        {
            get
            {
                return (Length > 0) ?
                    this[FirstIndex] :
                    default(T);
            }
        }
        public T Last
        {
            get
            {
                return (Length > 0) ?
                    this[_index - 1] :
                    default(T);
            }
        }

        public int CurrentIndex
        {
            get 
            {
                return _index;
            }
        }

        public T this[int idx]
        {
            get
            {
                return _rgBuffer[idx % _rgBuffer.Length];
            }
        }

        private T[] _rgBuffer;
        private int _index;
    }
}
