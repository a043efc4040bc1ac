using System.Runtime.CompilerServices;


namespace ElleVia.DSA
{
    /// <summary>
    /// A generic binary heap (min-heap) queue implementation.
    /// </summary>
    /// <typeparam name="T">The type of items stored in the heap, which must implement IComparable&lt;T&gt;.</typeparam>
    public class HeapQueue<T> where T : IComparable<T>
    {
        #region Fields

        /// <summary>
        /// Items live in slots [0, Count). The children of slot i are 2i+1 and 2i+2, and slots from
        /// Count upward are kept at default.
        /// </summary>
        private T[] heap;
        public int Count { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the HeapQueue class with an optional initial capacity.
        /// </summary>
        /// <param name="capacity">The initial capacity of the heap. Defaults to 1024 if not specified.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public HeapQueue(int capacity = 1024)
        {
            // A capacity of 0 is accepted because Push grows the array to at least 4. A negative
            // capacity throws when the array is created.
            heap = new T[capacity];
            Count = 0;
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the heap is empty.
        /// </summary>
        public bool IsEmpty => Count == 0;

        #endregion

        #region Peek/Poll/Push/Clear/Indexer

        /// <summary>
        /// Returns the item at the root (top) of the heap without removing it.
        /// </summary>
        /// <returns>The item at the root of the heap.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the heap is empty.
        /// </exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Peek()
        {
            if (Count == 0)
                throw new InvalidOperationException("Heap is empty.");

            return heap[0];
        }

        /// <summary>
        /// Removes and returns the item at the root (top) of the heap.
        /// </summary>
        /// <returns>The item removed from the root of the heap.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the heap is empty.
        /// </exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Pop()
        {
            if (Count == 0)
                throw new InvalidOperationException("Heap is empty.");

            T returnValue = heap[0];

            // Count is decremented first, so heap[Count] is the old last item, which moves into
            // the root.
            heap[0] = heap[--Count];

            // Clears the vacated slot so the array stops referencing the removed item.
            heap[Count] = default;

            // When the last item was removed, the root slot was just cleared and there is nothing
            // to sift.
            if (Count > 0)
                SiftDown(0);

            return returnValue;
        }

        /// <summary>
        /// Inserts a new item into the heap.
        /// </summary>
        /// <param name="item">The item to be inserted into the heap.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Push(T item)
        {
            // Capacity doubles when full. The minimum of 4 covers a capacity of 0, where Count * 2
            // would stay 0.
            if (Count == heap.Length)
                Array.Resize(ref heap, Math.Max(Count * 2, 4));

            heap[Count] = item;
            SiftUp(Count);
            Count++;
        }

        /// <summary>
        /// Clears all items from the heap, resetting its count to zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            Array.Clear(heap, 0, Count);
            Count = 0;
        }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <param name="index">The index of the item to get.</param>
        /// <returns>The item at the specified index.</returns>
        /// <exception cref="IndexOutOfRangeException">
        /// Thrown if the index is out of bounds.
        /// </exception>
        public T this[int index]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // The unsigned cast rejects negative indexes with the same comparison. The index
                // follows array order, not sorted order, so only index 0 is guaranteed to be the
                // minimum.
                if ((uint)index >= (uint)Count)
                    throw new IndexOutOfRangeException($"Index {index} is out of range [0..{Count - 1}].");

                return heap[index];
            }
        }

        #endregion

        #region SiftUp/SiftDown

        /// <summary>
        /// Moves an item at the specified index up the heap to restore the heap property.
        /// </summary>
        /// <param name="index">The index of the item to move up.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SiftUp(int index)
        {
            T element = heap[index];
            while (index > 0)
            {
                // The parent is (i - 1) / 2, so slots 5 and 6 both have parent 2.
                int parentIndex = (index - 1) >> 1;
                T parent = heap[parentIndex];
                // Stopping on equality avoids needless moves, so equal items come out in no
                // guaranteed order.
                if (element.CompareTo(parent) >= 0)
                    break;
                // Parents shift down into the hole, and the element is written once when the loop
                // ends.
                heap[index] = parent;
                index = parentIndex;
            }
            heap[index] = element;
        }

        /// <summary>
        /// Moves an item at the specified index down the heap to restore the heap property.
        /// </summary>
        /// <param name="index">The index of the item to move down.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SiftDown(int index)
        {
            T element = heap[index];
            // Slots from Count / 2 upward are leaves, so with Count 7 the loop only visits slots 0
            // through 2.
            int half = Count >> 1;

            while (index < half)
            {
                int left = (index << 1) + 1;
                int right = left + 1;
                int smallestChild = left;

                // The right child exists only when its index is below Count.
                if (right < Count && heap[right].CompareTo(heap[left]) < 0)
                    smallestChild = right;

                // Stops when no child is smaller, so ties stay where they are.
                if (heap[smallestChild].CompareTo(element) >= 0)
                    break;

                heap[index] = heap[smallestChild];
                index = smallestChild;
            }
            heap[index] = element;
        }

        #endregion
    }
}
