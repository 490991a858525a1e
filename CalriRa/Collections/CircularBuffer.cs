/*
 * A ring of items in one array that can grow or shrink at either end; when the array is full an
 * add throws, grows the array up to a cap, or drops the first or last item. Two CircularIndex
 * positions mark the first item and the slot after the last, and _full tells a full ring from an
 * empty one, since both have equal positions. Each add calls CheckAvailableRoom before it writes.
 */
using System;

using CalriRa.TellaTro.Units;

using System.Collections;
using System.Collections.Generic;

namespace CalriRa.Collections
{
    public class CircularBuffer<T> : IEnumerable<T>, IEnumerable
    {
        private T[] _array;
        /// <summary>
        /// Read only by the Resize behavior; zero or less means no cap.
        /// </summary>
        private readonly int _maxSize;
        private readonly CollectionFullBehavior _fullBehavior;
        private CircularIndex _startIndex;
        private CircularIndex _endIndex;
        /// <summary>
        /// Set when an add makes the positions meet or a release branch runs; any removal, Clear or
        /// growth resets it.
        /// </summary>
        private bool _full;

        public static CircularBuffer<T> NewCircularBufferErrorWhenFull(int size)
        {
            return new CircularBuffer<T>(size, size, CollectionFullBehavior.ThrowError);
        }

        public static CircularBuffer<T> NewCircularBufferResizeWhenFull(int initialSize, int maxSize)
        {
            return new CircularBuffer<T>(initialSize, maxSize, CollectionFullBehavior.Resize);
        }

        public static CircularBuffer<T> NewCircularBufferReleaseBeginningWhenFull(int size)
        {
            return new CircularBuffer<T>(size, size, CollectionFullBehavior.ReleaseBeginning);
        }

        public static CircularBuffer<T> NewCircularBufferReleaseEndWhenFull(int size)
        {
            return new CircularBuffer<T>(size, size, CollectionFullBehavior.ReleaseEnd);
        }

        /// <summary>
        /// A negative initial size becomes zero, so the first add finds no room: a ThrowError
        /// buffer then throws and a Resize buffer grows to one slot.
        /// </summary>
        private CircularBuffer(int initialSize, int maxSize, CollectionFullBehavior fullBehavior)
        {
            if (initialSize < 0)
            {
                initialSize = 0;
            }

            _array = new T[initialSize];
            _maxSize = maxSize;
            _fullBehavior = fullBehavior;
            _startIndex = new CircularIndex(_array.Length);
            _endIndex = new CircularIndex(_array.Length);
        }

        /// <summary>
        /// Writes at the end slot, then advances it; e.g. with capacity 3 holding 2 items the write
        /// fills the last free slot, the end lands on the start and _full is set.
        /// </summary>
        public void AddToEnd(T item)
        {
            CheckAvailableRoom();
            
            _array[_endIndex.Index] = item;
            _endIndex++;

            if (_endIndex == _startIndex)
            {
                _full = true;
            }
        }

        public void AddToBeginning(T item)
        {
            CheckAvailableRoom();

            // The start already points at an occupied slot, unlike the end, so it moves back
            // before the write.
            _startIndex--;
            _array[_startIndex.Index] = item;

            if (_endIndex == _startIndex)
            {
                _full = true;
            }
        }

        public void Clear()
        {
            // For class types the slots are reset so the array keeps no references to cleared
            // items; the positions alone decide what is counted.
            if (typeof(T).IsClass)
            {
                Array.Clear(_array, 0, _array.Length);
            }

            _startIndex = new CircularIndex(_array.Length);
            _endIndex = new CircularIndex(_array.Length);

            _full = false;
        }

        public T RemoveFromEnd()
        {
            if (Count <= 0)
            {
                throw new Exception("Collection is empty");
            }

            // The end points one past the last item, so it steps back before the read.
            _endIndex--;

            var item = _array[_endIndex.Index];

            // Drops this array's reference to the removed object for class types.
            if (typeof(T).IsClass)
            {
                _array[_endIndex.Index] = default(T);
            }

            _full = false;

            return item;
        }

        public T RemoveFromBeginning()
        {
            if (Count <= 0)
            {
                throw new Exception("Collection is empty");
            }

            // Unlike RemoveFromEnd, the item is read at the start itself and the start advances
            // only afterwards.
            var item = _array[_startIndex.Index];

            if (typeof(T).IsClass)
            {
                _array[_startIndex.Index] = default(T);
            }

            _startIndex++;
            _full = false;

            return item;
        }

        public T PeekEnd
        {
            get
            {
                if (Count > 0)
                {
                    var tempIndex = _endIndex;

                    tempIndex--;

                    return _array[tempIndex.Index];
                }
                else
                {
                    throw new Exception("Collection is empty");
                }
            }
        }

        public T PeekBeginning
        {
            get
            {
                if (Count > 0)
                {
                    return _array[_startIndex.Index];
                }
                else
                {
                    throw new Exception("Collection is empty");
                }
            }
        }

        public T this[int index]
        {
            get
            {
                if (index >= Count || index < 0)
                {
                    throw new IndexOutOfRangeException();
                }

                // Index 0 is the first item, counted from the start position rather than from slot
                // 0 of the array.
                var tempIndex = _startIndex + index;

                return _array[tempIndex.Index];
            }
        }

        public int Capacity
        {
            get { return _array.Length; }
        }

        public bool Full
        {
            get { return _full; }
        }

        public int Count
        {
            get
            {
                // Checked first, because a full ring also has equal start and end positions.
                if (_full)
                {
                    return _array.Length;
                }
                else if (_endIndex == _startIndex)
                {
                    return 0;
                }
                else
                {
                    var count = _endIndex - _startIndex;

                    // A negative difference means the items run past the array's last slot back to
                    // the front; a difference of -4 in a capacity of 8 gives 4 items.
                    if (count < 0)
                    {
                        count += _array.Length;
                    }

                    return count;
                }
            }
        }

        /// <summary>
        /// Copies every slot in item order from the first item, which matches the items only while
        /// the ring is full, as it is when growth calls this.
        /// </summary>
        private void CopyTo(T[] newArray)
        {
            var copyIndex = _startIndex;

            for (int i = 0; i < _array.Length; i++)
            {
                newArray[i] = _array[copyIndex.Index];
                copyIndex++;
            }
        }

        public T[] ToArray()
        {
            var arr = new T[Count];
            var copyIndex = _startIndex;

            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = _array[copyIndex.Index];
                copyIndex++;
            }

            return arr;
        }

        /// <summary>
        /// As an iterator, it reads Count and the start position when enumeration begins, not when
        /// the method is called.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            var arrayCount = Count;
            var currentIndex = _startIndex;

            for (int i = 0; i < arrayCount; i++)
            {
                yield return _array[currentIndex.Index];
                currentIndex++;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckAvailableRoom()
        {
            var currentFree = _array.Length - Count;

            if (currentFree > 0)
            {
                return;
            }
            else
            {
                switch (_fullBehavior)
                {
                    case CollectionFullBehavior.Resize:
                        // At the cap the buffer throws instead of growing; a cap of zero or less
                        // lets it keep doubling.
                        if (_array.Length >= _maxSize && _maxSize > 0)
                        {
                            throw new CollectionFullException();
                        }
                        else
                        {
                            // Doubling, capped at max size; from 6 with max 10 the new capacity is
                            // 10. An empty array grows to one slot.
                            var newCapacity = Math.Max(_array.Length * 2, 1);

                            if (newCapacity > _maxSize && _maxSize > 0)
                            {
                                newCapacity = _maxSize;
                            }

                            var newArray = new T[newCapacity];
                            
                            // The ring is full here, so all old items land in order from slot 0.
                            CopyTo(newArray);

                            _startIndex = new CircularIndex(newCapacity);
                            // The end goes just past the copied items, at the old length, so this
                            // must read _array before it is replaced below.
                            _endIndex = new CircularIndex(newCapacity, _array.Length);

                            _array = newArray;
                            _full = false;
                        }
                        break;

                    case CollectionFullBehavior.ReleaseBeginning:
                        // Dropping the first item frees its slot; the add that follows writes into
                        // that slot, so the positions meet again and _full stays true.
                        _startIndex++;
                        _full = true;
                        break;

                    case CollectionFullBehavior.ReleaseEnd:
                        // Dropping the last item frees the slot before the end; the following add
                        // writes there, so the buffer stays full.
                        _endIndex--;
                        _full = true;
                        break;

                    default:
                        throw new CollectionFullException();
                }
            }
        }
    }

    /// <summary>
    /// How a CircularBuffer reacts when an add finds no free slot; ThrowError is the zero default.
    /// </summary>
    public enum CollectionFullBehavior
    {
        ThrowError = 0,
        Resize,
        ReleaseBeginning,
        ReleaseEnd
    }


    public class CollectionFullException : Exception
    {
        public CollectionFullException()
        {
        }
    }
}
