/*
 * Keeps a binary min-heap in one flat array, where the parent of index i sits at (i - 1) / 2 and
 * its children at 2i + 1 and 2i + 2. Enqueue writes at the end and sifts up. RemoveAt, and Dequeue
 * through it, moves the last entry into the hole and sifts it whichever way it needs. IndexOf
 * scans linearly by Equals, so an entry can be found and then taken out with RemoveAt.
 */
namespace Fennelia.Pathfinding.Internal.Jobs
{
    using System;
    using Unity.Collections;

    /// <summary>
    /// Fixed-capacity binary min-heap, the open list of the searches: Dequeue gives the lowest entry
    /// by CompareTo. Entries and count live in native containers, so every copy of the heap, such as
    /// the one a job holds, sees the same heap.
    /// </summary>
    public struct NativeBinaryHeap<T> : IDisposable where T : struct, IComparable<T>, IEquatable<T>
    {
        private NativeArray<T> _items;
        private NativeArray<int> _count;

        public NativeBinaryHeap(int capacity, Allocator allocator)
        {
            // Slots at or past Count hold no entry, and Reset and RemoveAt only move Count, so old
            // values stay there.
            _items = new NativeArray<T>(capacity, allocator, NativeArrayOptions.UninitializedMemory);
            _count = new NativeArray<int>(1, allocator);
        }

        public int Count => _count[0];
        public int Capacity => _items.Length;

        public T this[int index] => _items[index];

        public void Enqueue(T item)
        {
            // Count must be below Capacity here, or the write falls outside _items.
            _items[Count] = item;
            _count[0]++;
            SiftUp(Count - 1);
        }

        public T Dequeue()
        {
            T first = _items[0];
            RemoveAt(0);
            return first;
        }

        /// <summary>
        /// Finds an entry by Equals; -1 when the heap holds none.
        /// </summary>
        public int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_items[i].Equals(item))
                {
                    return i;
                }
            }

            return -1;
        }

        public void RemoveAt(int index)
        {
            _count[0]--;
            // Removing the last slot leaves nothing out of order.
            if (index == Count)
            {
                return;
            }

            // The last entry fills the hole. It may be smaller than the hole's parent or larger
            // than its children, so both sifts run, and at most one of them moves it.
            _items[index] = _items[Count];
            SiftUp(index);
            SiftDown(index);
        }

        public void Reset()
        {
            _count[0] = 0;
        }

        public void Dispose()
        {
            _items.Dispose();
            _count.Dispose();
        }

        private void SiftUp(int index)
        {
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                // A tie stops the climb, so an equal entry stays below its parent.
                if (_items[index].CompareTo(_items[parent]) >= 0)
                {
                    return;
                }

                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int smallest = index;
                int left = 2 * index + 1;
                int right = left + 1;

                // Children at or past Count lie outside the heap and are skipped.
                if (left < Count && _items[left].CompareTo(_items[smallest]) < 0)
                {
                    smallest = left;
                }

                if (right < Count && _items[right].CompareTo(_items[smallest]) < 0)
                {
                    smallest = right;
                }

                if (smallest == index)
                {
                    return;
                }

                Swap(index, smallest);
                index = smallest;
            }
        }

        private void Swap(int a, int b)
        {
            T item = _items[a];
            _items[a] = _items[b];
            _items[b] = item;
        }
    }
}
